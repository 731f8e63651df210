/*
 * Keeps a path as key points (position, look direction, steering weight, speed multiplier) and
 * resamples them into a closed loop of points m_fStepSize apart, which the distance queries then
 * walk. Key points come from PathPointEditor children via EditorRebuild, from the add, insert and
 * remove calls, or from LoadFromFile. The sampled list and total length change only when Rebuild
 * runs. The add, insert and remove calls run it themselves, but the loader and the Offset, Rotate
 * and Scale transforms do not.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System;
using System.Globalization;

public class PathController : MonoBehaviour
{
    public class PathPoint
    {
        /// <summary>
        /// Rebuild uses a key point's m_fSpeed as the weight that pulls the heading toward the next
        /// key point on each step, and uses half of it to turn the look direction.
        /// </summary>
        public float m_fSpeed = 0.55f;
        public float m_fSpeedMul = 1f;
        public Vector3 m_vPos = Vector3.zero;
        public Vector3 m_vDir = Vector3.forward;

        public PathPoint()
        {
        }

        public PathPoint(Vector3 vPos, Vector3 vLookDir, float fMul)
        {
            m_vPos = vPos;
            m_vDir = vLookDir;
            m_fSpeedMul = fMul;
        }

        public PathPoint(Vector3 vPos, Vector3 vLookDir, float fSpeed, float fMul)
        {
            m_vPos = vPos;
            m_vDir = vLookDir;
            m_fSpeed = fSpeed;
            m_fSpeedMul = fMul;
        }
    }

    public bool m_bDebug = false;

    public bool m_bRebuildNow = false;
    /// <summary>
    /// Equals the sampled point count times m_fStepSize, and stays zero until Rebuild runs with at
    /// least two key points.
    /// </summary>
    private float m_fTotalDistance = 0f;
    public float m_fTest = 0f;

    // in editor we store these
    private ArrayList m_KeyPoints = new ArrayList();

    // in runtimes we have these rebuilt every level load
    private ArrayList m_Points = new ArrayList();

    // the smaller this is, the more points we need
    //  the more points we have, the more precise distance we have
    public float m_fStepSize = 0.1f;

    // temp
    private Vector3 m_vOffset = Vector3.zero;
    private Vector3 m_vTemp = Vector3.zero;

    // the speed that we're changing between points with
    public float m_fCurrentSpeedMul = 1f;

    // debug
    public string m_sDebug = string.Empty;

    void OnDrawGizmos()
    {
        if (m_bDebug)
        {
            Gizmos.color = Color.red;
            for (int i = 0; i < m_KeyPoints.Count; ++i)
            {
                PathPoint pp = (PathPoint)m_KeyPoints[i];
                Gizmos.DrawSphere(pp.m_vPos, 0.015f);
                Gizmos.DrawLine(pp.m_vPos, pp.m_vPos + pp.m_vDir * .2f);
            }

            Gizmos.color = Color.cyan;
            for (int i = 0; i < m_Points.Count - 1; ++i)
            {
                PathPoint pp0 = (PathPoint)m_Points[i];
                PathPoint pp1 = (PathPoint)m_Points[i + 1];
                Gizmos.DrawLine(pp0.m_vPos, pp1.m_vPos);
            }
        }

        // Nothing clears this flag, so while it is set each gizmo pass re-reads the children and
        // resamples the path.
        if (m_bRebuildNow)
        {
            EditorRebuild();
            Rebuild();
        }
    }

    public void AddKeyPointAtEnd(Vector3 vAt, Vector3 vDir)
    {
        PathPoint pp = new PathPoint();
        pp.m_vPos = vAt;
        pp.m_vDir = vDir;

        m_KeyPoints.Add(pp);
        Rebuild();
    }

    /// <summary>
    /// Inserts a key point halfway to the next one, wrapping to key point 0 after the last, and
    /// faces it along the gap: neighbours at (0,0,0) and (2,0,0) give (1,0,0) facing (1,0,0). After
    /// the last index it appends, which splits the closing gap.
    /// </summary>
    public void InsertKeyPointAfter(int iPreID)
    {
        PathPoint pp0 = GetKeyPoint(iPreID);
        int iNextID = iPreID + 1;
        if (iNextID >= m_KeyPoints.Count)
        {
            iNextID = 0;
        }
        PathPoint pp1 = GetKeyPoint(iNextID);

        m_vTemp = pp1.m_vPos - pp0.m_vPos;

        PathPoint pp = new PathPoint();
        pp.m_vPos = pp0.m_vPos + 0.5f * m_vTemp.magnitude * m_vTemp.normalized;
        pp.m_vDir = m_vTemp.normalized;

        m_KeyPoints.Insert(iPreID + 1, pp);

        Rebuild();
    }

    public void RemoveKeyPoint(int idx)
    {
        m_KeyPoints.RemoveAt(idx);

        Rebuild();
    }

    public void Clear()
    {
        m_KeyPoints.Clear();
        m_Points.Clear();
        m_fTotalDistance = 0f;
    }

    /// <summary>
    /// Replaces the key points with one per direct child that carries PathPointEditor, in child
    /// order, using that child's world position, forward vector and speed values; Rebuild must be
    /// called afterwards.
    /// </summary>
    public void EditorRebuild()
    {
        // first rebuild the list to the children
        m_KeyPoints.Clear();
        for (int i = 0; i < transform.childCount; ++i)
        {
            PathPointEditor ppe = transform.GetChild(i).GetComponent<PathPointEditor>();
            if (ppe != null)
            {
                m_KeyPoints.Add(new PathPoint(ppe.transform.position, ppe.transform.forward, ppe.m_fSpeed, ppe.m_fSpeedMul));
            }
        }
    }

    public void Rebuild()
    {
        if (m_KeyPoints.Count < 2)
        {
            return;
        }

        // make the path
        m_Points.Clear();

        // add the first point
        PathPoint pa = (PathPoint)m_KeyPoints[0];
        PathPoint pb = (PathPoint)m_KeyPoints[1];
        Vector3 vCurPos = pa.m_vPos;
        Vector3 vCurDir = pb.m_vPos - pa.m_vPos;
        vCurDir.Normalize();
        Vector3 vCurLook = pa.m_vDir; vCurLook.Normalize();
        m_Points.Add(new PathPoint(vCurPos, vCurLook, pb.m_fSpeedMul));

        // The last key point is followed by key point 0, so the path always closes into a loop.
        for (int i = 0; i < m_KeyPoints.Count; ++i)
        {
            int iNext = i + 1;
            if (iNext >= m_KeyPoints.Count)
            {
                iNext = 0;
            }

            pa = (PathPoint)m_KeyPoints[i];
            pb = (PathPoint)m_KeyPoints[iNext];
            
            m_vTemp = pb.m_vPos - vCurPos;
            int iMaxSteps = 0;
            // Steps m_fStepSize along the heading, then turns the heading toward pb, until pb is
            // within one step or 101 points have been added; a straight 1.0 gap at step 0.1 adds
            // about nine points.
            while (m_vTemp.magnitude > m_fStepSize)
            {
                vCurPos += vCurDir * m_fStepSize;
                m_Points.Add(new PathPoint(vCurPos, vCurLook, pb.m_fSpeedMul));

                m_vTemp = pb.m_vPos - vCurPos;
                vCurDir += m_vTemp.normalized * pa.m_fSpeed;
                vCurDir.Normalize();

                vCurLook += pb.m_vDir * pa.m_fSpeed * .5f;
                vCurLook.Normalize();

                iMaxSteps++;
                if (iMaxSteps > 100)
                {
                    break;
                }
            }
        }

        // Counts every sampled point as one step: 50 points at step 0.1 give 5.0.
        m_fTotalDistance = m_fStepSize * m_Points.Count;
    }

    /// <summary>
    /// Also stores vOffset as the pivot for Rotate and Scale; repeated calls replace the pivot
    /// rather than add up.
    /// </summary>
    public void Offset(Vector3 vOffset)
    {
        for (int i = 0; i < m_KeyPoints.Count; ++i)
        {
            PathPoint pp = (PathPoint)m_KeyPoints[i];
            pp.m_vPos += vOffset;
        }
        m_vOffset = vOffset;
    }

    /// <summary>
    /// Turns positions about a vertical axis through the pivot, and turns look directions, by
    /// fAngleY degrees.
    /// </summary>
    public void Rotate(float fAngleY)
    {
        for (int i = 0; i < m_KeyPoints.Count; ++i)
        {
            PathPoint pp = (PathPoint)m_KeyPoints[i];
            m_vTemp = pp.m_vPos - m_vOffset;
            m_vTemp = Quaternion.AngleAxis(fAngleY, Vector3.up) * m_vTemp;
            pp.m_vPos = m_vOffset + m_vTemp;
            pp.m_vDir = Quaternion.AngleAxis(fAngleY, Vector3.up) * pp.m_vDir;
        }
    }

    public void Scale(float fScale)
    {
        for (int i = 0; i < m_KeyPoints.Count; ++i)
        {
            PathPoint pp = (PathPoint)m_KeyPoints[i];
            m_vTemp = pp.m_vPos - m_vOffset;
            m_vTemp *= fScale;
            pp.m_vPos = m_vOffset + m_vTemp;
        }
    }

    public int GetKeyPointNum()
    {
        return m_KeyPoints.Count;
    }

    public PathPoint GetKeyPoint(int idx)
    {
        return (PathPoint)m_KeyPoints[idx];
    }

    /// <summary>
    /// Since the total is step times count, the index works out to floor(fDist / m_fStepSize): step
    /// 0.1 and fDist 0.25 pick point 2 and move 0.05 toward point 3, wrapping to point 0 after the
    /// last. Distances at or past the total return the first point, so callers must wrap their own
    /// distance. This call also sets m_fCurrentSpeedMul.
    /// </summary>
    public Vector3 GetPositionAtDistance(float fDist)
    {
        float fDistPerc = fDist / m_fTotalDistance;

        if (fDistPerc >= 1f)
        {
            // we've reached the end
            PathPoint ppLooped = (PathPoint)m_Points[0];
            return ppLooped.m_vPos;
        }

        int idxPP = Mathf.FloorToInt(fDistPerc * m_Points.Count);
        int idxNextPP = idxPP + 1;
        if (idxNextPP >= m_Points.Count)
        {
            idxNextPP = 0;
        }

        float fRest = fDist - (float)(idxPP) * m_fStepSize;

        PathPoint pp = (PathPoint)m_Points[idxPP];
        PathPoint ppNext = (PathPoint)m_Points[idxNextPP];

        m_vTemp = ppNext.m_vPos - pp.m_vPos;

        m_fCurrentSpeedMul = ppNext.m_fSpeedMul;

        return pp.m_vPos + fRest * m_vTemp.normalized;
    }

    /// <summary>
    /// Uses the same index lookup, but blends the two look directions by the fraction of the step
    /// covered: 0.05 into a 0.1 step weighs each at 0.5. The result is not renormalized.
    /// </summary>
    public Vector3 GetDirectionAtDistance(float fDist)
    {
        float fDistPerc = fDist / m_fTotalDistance;

        if (fDistPerc >= 1f)
        {
            // we've reached the end
            PathPoint ppLooped = (PathPoint)m_Points[0];
            return ppLooped.m_vDir;
        }

        int idxPP = Mathf.FloorToInt(fDistPerc * m_Points.Count);
        int idxNextPP = idxPP + 1;
        if (idxNextPP >= m_Points.Count)
        {
            idxNextPP = 0;
        }

        float fRest = fDist - (idxPP * m_fStepSize);
        float fT = fRest / m_fStepSize;

        PathPoint pp = (PathPoint)m_Points[idxPP];
        PathPoint ppNext = (PathPoint)m_Points[idxNextPP];

        return pp.m_vDir * (1f - fT) + ppNext.m_vDir * fT;
    }

    public Vector3 GetStartPosition()
    {
        if (m_KeyPoints.Count == 0)
        {
            return Vector3.zero;
        }

        return ((PathPoint)m_KeyPoints[0]).m_vPos;
    }

    public Vector3 GetStartDirection()
    {
        if (m_KeyPoints.Count == 0)
        {
            return Vector3.zero;
        }

        return ((PathPoint)m_KeyPoints[0]).m_vDir;
    }

    public float GetTotalDistance()
    {
        return m_fTotalDistance;
    }

    public float GetCurrentSpeedMul()
    {
        return m_fCurrentSpeedMul;
    }

    // save
    public void SaveToFile(ref TextWriter tw)
    {
        // Writes a ")Path" line, then one "KP" line of eight invariant-culture numbers per key
        // point, then the "(" line that LoadFromFile stops at.
        tw.WriteLine(")" + "Path");
        for (int i = 0; i < m_KeyPoints.Count; ++i)
        {
            PathPoint pp = (PathPoint)m_KeyPoints[i];
            tw.WriteLine(String.Format(CultureInfo.InvariantCulture,
                "KP {0} {1} {2} {3} {4} {5} {6} {7}",
                pp.m_vPos.x, pp.m_vPos.y, pp.m_vPos.z,
                pp.m_vDir.x, pp.m_vDir.y, pp.m_vDir.z,
                pp.m_fSpeed, pp.m_fSpeedMul));
        }
        tw.WriteLine("(");
    }

    /// <summary>
    /// Clears the path, then reads tokens until "(" or the end of input, turning each "KP" entry
    /// into a key point in SaveToFile's field order and skipping other tokens. It does not call
    /// Rebuild.
    /// </summary>
    public void LoadFromFile(ref TextParser tp)
    {
        Clear();

        while (tp.IsToken("(") == false)
        {
            if (tp.Next() == false)
            {
                return;
            }

            if (tp.IsToken("KP"))
            {
                Vector3 vPos = Vector3.zero;
                Vector3 vDir = Vector3.zero;
                float fSpeed = 1f;
                float fMul = 1f;

                tp.Next(); vPos = tp.GetVector3();
                tp.Next(); vDir = tp.GetVector3();
                tp.Next(); fSpeed = tp.GetFloat();
                tp.Next(); fMul = tp.GetFloat();

                m_KeyPoints.Add(new PathPoint(vPos, vDir, fSpeed, fMul));
            }
        }
    }
};
