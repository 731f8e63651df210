/*
 * Runs in edit mode to place decoration objects. It keeps one preview instance of the selected
 * prefab from details, optionally randomly rotated and scaled, and that preview can be swapped,
 * nudged or destroyed while placing is on.
 */
using UnityEngine;

// EDITOR
[ExecuteInEditMode()]
public class PlaceDetails : MonoBehaviour 
{
	public GameObject[] details;
	public GameObject detailsParent;
	public GameObject activeDetail;
	public int activeDetailNr;
	public bool placeDetails;
	public bool randomRotateDetail;
	public bool randomScaleDetail;
	
	public float maxScale = 1.1f;
	public float minScale = 0.9f;
	
	public Vector3 rotateVector = new Vector3(0,0,0);
	public Vector3 scaleVector = new Vector3(0,0,0);

	public void PlaceDetail(bool start)
	{
		if (start)
		{
			CreateDetail();
			placeDetails = true;
		}
		else
		{
			DestroyDetail();
			placeDetails = false;
		}
	}
	
	public void SetActiveDetail(int i)
	{
		if (placeDetails)
		{
			DestroyDetail();
			activeDetailNr = i;
			CreateDetail();
		}
		else
		{
			activeDetailNr = i;
		}
	}
	
	public void CreateDetail()
	{
		activeDetail = (GameObject)Instantiate(details[activeDetailNr]);
		if (detailsParent!=null)
		{
			activeDetail.transform.parent = detailsParent.transform;
		}
		// Each rotateVector component scales a random 0 to 360 degree angle for its axis, so
		// (0,1,0) spins the preview only about Y.
		if (randomRotateDetail)
		{
			activeDetail.transform.Rotate(
				rotateVector.x * Random.Range(0f,360),
				rotateVector.y * Random.Range(0f,360),
				rotateVector.z * Random.Range(0f,360));
		}
		if (randomScaleDetail)
		{
			// One random factor is applied to all axes: scaleVector (1,1,1) with a factor of 0.95
			// gives 0.95 on each axis.
			activeDetail.transform.localScale = scaleVector * Random.Range(minScale,maxScale);
		}
	}
	
	void DestroyDetail()
	{
		// DestroyImmediate is used because Destroy cannot be used in edit mode.
		DestroyImmediate(activeDetail);
	}
	
	public void ScaleDetail(Vector3 sizeVector,float value)
	{
		activeDetail.transform.localScale += sizeVector*value;
	}
	
	public void RotateDetail(Vector3 rotateVector,float angle)
	{
		activeDetail.transform.Rotate(rotateVector*angle);
	}

	/// <summary>
	/// Resizes details, keeping the entries up to the shorter of the two lengths; any added slots
	/// start null.
	/// </summary>
	public void SetNewDetailsLength(int nb)
	{
		GameObject[] arrayOfDetails = details;
		details = new GameObject[nb];
		
		if(details.Length>=arrayOfDetails.Length)
		{
			for(int i = 0; i<arrayOfDetails.Length;i++)
			{
				details[i] = arrayOfDetails[i];
			}
		}
		else if(details.Length<arrayOfDetails.Length)
		{
			for(int i = 0; i<details.Length;i++)
			{
				details[i] = arrayOfDetails[i];
			}
		}
	}
}
