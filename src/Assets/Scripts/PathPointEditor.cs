/*
 * Marks a child as a path key point: PathController.EditorRebuild reads its transform and these
 * two speeds, and Start removes its renderer at runtime.
 */
using UnityEngine;

public class PathPointEditor : MonoBehaviour
{
    public float m_fSpeed = 0.55f;
    public float m_fSpeedMul = 1f;

    void Start()
    {
        if (renderer != null)
        {
            Destroy(renderer);
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.cyan;
        Gizmos.DrawCube(transform.position, Vector3.one * .1f);
    }
};
