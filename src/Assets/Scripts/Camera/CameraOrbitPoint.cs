/*
 * Describes an orbit region around this object for a camera: a radius, an outer orbit, a height
 * offset with limits, an optional yaw range, and enter and exit points. Refresh builds those
 * points; Start runs it once, and the selected-gizmo drawing reruns it when enter/exit display is
 * on, so the getters return values from the last Refresh. WillCrossAngleLimit steps an angle
 * toward a stop to test it against the yaw range.
 */
using UnityEngine;

public class CameraOrbitPoint : MonoBehaviour {

	public float m_fRadius = 20.0f;
	public float m_fMaxOrbit = 25.0f;
	public float m_fHeight = 2.0f;
	public float m_fHeightMax = 10.0f;
	public float m_fHeightMin = -10.0f;

	public bool m_bAngleLimit;
	public float m_fAngleLimit1;
	public float m_fAngleLimit2 = 360.0f;

	public float m_fInitialFOV = 60.0f;

	private Vector3 m_vTemp = Vector3.zero;
	private Quaternion m_qTemp = Quaternion.identity;
	public bool m_bShowEnterExitAngles;
	public float m_fEnterAngle;
	public float m_fExitAngle;
	private Vector3 m_vEnterPoint = Vector3.zero;
	public GameObject[] m_Targets;
	private Vector3 m_vExitPoint = Vector3.zero;

	private void Start()
	{
		Refresh();
	}

	private void Refresh()
	{
		// Entering points.
		m_vTemp = transform.forward;
		m_qTemp = Quaternion.AngleAxis(m_fEnterAngle, Vector3.up);
		// Example: forward (0,0,1), enter angle 90, radius 20 gives position + (20,0,0), then
		// raised by m_fHeight.
		m_vEnterPoint = transform.position + (m_qTemp * m_vTemp * m_fRadius);
		m_vEnterPoint.y += m_fHeight;
		
		m_vTemp = transform.forward;
		m_qTemp = Quaternion.AngleAxis(m_fExitAngle, Vector3.up);
		m_vExitPoint = transform.position + (m_qTemp * m_vTemp * m_fRadius);
		m_vExitPoint.y += m_fHeight;
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.magenta;

		// Base sphere.
		m_vTemp = transform.position;
		m_vTemp.y += m_fHeight;
		Gizmos.DrawWireSphere(m_vTemp, m_fRadius);

		// Orbit.
		Gizmos.DrawWireSphere(m_vTemp, m_fMaxOrbit);
		// Middle - head.
		Gizmos.DrawWireSphere(m_vTemp, 1.0f);

		// Height limits.
		m_vTemp = transform.position;
		m_vTemp.y += m_fHeightMax;
		Gizmos.DrawWireSphere(m_vTemp, 1.0f);
		m_vTemp = transform.position;
		m_vTemp.y += m_fHeightMin;
		Gizmos.DrawWireSphere(m_vTemp, 1.0f);

		// Angle limits.
		if(m_bAngleLimit)
		{
			m_vTemp = transform.forward;
			m_qTemp = Quaternion.AngleAxis(m_fAngleLimit1, Vector3.up);

			Gizmos.color = Color.red;
			// Scaled by 1.2 so the limit lines reach past the base sphere.
			Gizmos.DrawLine (transform.position, transform.position + (m_qTemp * m_vTemp * 1.2f * m_fRadius));

			m_vTemp = transform.forward;
			m_qTemp = Quaternion.AngleAxis(m_fAngleLimit2, Vector3.up);

			Gizmos.color = Color.yellow;
			Gizmos.DrawLine(transform.position, transform.position + (m_qTemp * m_vTemp * 1.2f * m_fRadius));
		}

		// Entering and exiting.
		if(m_bShowEnterExitAngles)
		{
			Refresh();

			Gizmos.color = Color.yellow;
			Gizmos.DrawWireSphere(m_vEnterPoint, 1.0f);

			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere(m_vExitPoint, 1.0f);
		}
	}

	public Vector3 GetEnterPoint()
	{
		return m_vEnterPoint;
	}

	public Vector3 GetExitPoint()
	{
		return m_vExitPoint;
	}
	
	public bool WillCrossAngleLimit(float fStartAngle, float fDir, float fStop)
	{
		// Each pass moves 10 degrees times fDir, for up to 14 passes (140 degrees when fDir is
		// ±1).
		for(int i=0; i<14; ++i)
		{
			fStartAngle += fDir * 10.0f;

			// If it's a same one, return that it won't cross.
			if(Mathf.Abs(fStartAngle - fStop) < 11.0f)
			{
				return false;
			}

			// If it's passed limit angle, return it will cross.
			if(fStartAngle < m_fAngleLimit1 ||
			   fStartAngle > m_fAngleLimit2)
			{
				return true;
			}
		}
		
		// Neither the stop nor a limit was reached within 14 steps.
		return false;
	}
}
