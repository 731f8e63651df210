using UnityEngine;

/// <summary>
/// Safe start points of the free and FPS cameras: every child of this object is a point.
/// </summary>
public class SafePointManager : MonoBehaviour
{
	private static SafePointManager instance;

	public static SafePointManager GetInstance()
	{
		return instance;
	}

	void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Returns the position of the point closest to the given position (the position itself when there are no points)
	/// </summary>
	public Vector3 GetClosest(Vector3 position)
	{
		Vector3 closest = position;
		float minDistance = Mathf.Infinity;
		foreach (Transform point in transform)
		{
			float distance = (point.position - position).sqrMagnitude;
			if (distance < minDistance)
			{
				minDistance = distance;
				closest = point.position;
			}
		}
		return closest;
	}
}
