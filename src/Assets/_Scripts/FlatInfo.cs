/*
 * Holds the data for one unit (flat, garage or commercial space): identifiers, floor, surface,
 * prices, status, sketch settings and model placement. In the editor it can also draw a preview
 * copy of its collider. OnDrawGizmos builds that helper object on first need, realigns it with
 * this transform on each pass, and destroys it when drawing is switched off. SetGarage shows or
 * hides a separate scene object found by id. The downloading flag and DestroySketch track the
 * sketch texture's lifetime.
 */
using UnityEngine;

public class FlatInfo : MonoBehaviour {

	public FlatType type;
	public string id = string.Empty;
	public string flatNr = string.Empty;
	public string blockNr = string.Empty;
	public string floor = string.Empty;
	public string surface = string.Empty;
	public string description = string.Empty;
	public string priceM2 = string.Empty;
	public string price = string.Empty;
	public string status = string.Empty;
	public string sketchURL = string.Empty;
	public float sketchScale = 1f;
	public Vector2 sketchOffset = Vector2.zero;
	/// <summary>
	/// Changed only by SetDownloadingSketch and DestroySketch, and read through
	/// IsDownloadingSketch.
	/// </summary>
	private bool downloadingSketch = false;
	public Texture2D sketch;
	public GameObject flatModel;
	public bool garage = false;
	public string externalSketchURL = string.Empty;
	public bool useExternalSketch = false;
	public bool showSketchInPDF = false;
	
	public bool m_bDrawMesh = false;
	/// <summary>
	/// Preview object created in OnDrawGizmos. It is not parented to this object, so its position,
	/// rotation and scale are copied on every pass.
	/// </summary>
	GameObject m_Mesh = null;
	public Material m_Material = null;
	BoxCollider m_BoxCollider = null;
	
	public Vector3 m_vModelOffset = Vector3.zero;
	
	public float m_fModelScale = 1.0f;
	public float m_fModelScaleXZ = 1.0f;
	
	public float m_fModelAngleY = 0;
	
	public GameObject m_HideParent = null;
	
	public string m_sFlatModelName = string.Empty;
	
	GameObject m_GarageModel;
	
	public enum FlatType
	{
		Flat,
		Garage,
		CommercialSpace
	}
	
	// Use this for initialization
	void Start() {
		
		// Clears the sketch reference at startup, so a texture assigned in the inspector is not
		// kept at runtime.
		sketch = null;
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	void OnDrawGizmos() {
		if(m_bDrawMesh) {
			if(m_Mesh == null) {
				// A BoxCollider takes priority and gives a unit cube scaled to the collider size.
				// Only without one is the MeshCollider's mesh copied.
				m_BoxCollider = gameObject.GetComponent<BoxCollider>();
				if(m_BoxCollider != null) {
					m_Mesh = GameObject.CreatePrimitive(PrimitiveType.Cube);
					m_Mesh.name = "m_" + name;
					m_Mesh.transform.localScale = m_BoxCollider.size;
				}
				else {
					MeshCollider mc = gameObject.GetComponent<MeshCollider>();
					if(mc != null) {
						m_Mesh = new GameObject("m_" + name);
						MeshFilter mf = (MeshFilter)m_Mesh.AddComponent("MeshFilter");
						mf.sharedMesh = mc.sharedMesh;
						MeshRenderer mr = (MeshRenderer)m_Mesh.AddComponent("MeshRenderer");						
						m_Mesh.transform.localScale = transform.localScale;												
					}
				}
				if(m_Mesh == null)
					return;
				if(m_Material != null) {					
					m_Mesh.renderer.material = m_Material;
				}
			}
			// Runs on every gizmo pass, so the preview follows any move or rotation of this
			// object.
			m_Mesh.transform.position = transform.position;
			m_Mesh.transform.rotation = transform.rotation;
			if(m_BoxCollider != null) {
				m_Mesh.transform.localScale = m_BoxCollider.size;
			}
			else {
				m_Mesh.transform.localScale = transform.localScale;
			}
		}
		else {
			
			if(m_Mesh != null) {
				// DestroyImmediate is needed because gizmo drawing also runs in edit mode, where
				// Destroy cannot be used.
				DestroyImmediate(m_Mesh);
				m_Mesh = null;			
			}
		}						
	}
	
	public void SetGarage(bool s) {
		
		garage = s;
		
		if(m_GarageModel == null) {			
			// Searched only while nothing is cached. For id "A12" the name is "garage_A12". If
			// nothing is found, only the flag changes.
			m_GarageModel = GameObject.Find("garage_" + id);		
		}
		
		if(m_GarageModel != null) {
			m_GarageModel.SetActive(s);
		}
	}

	public bool IsDownloadingSketch() {
		return downloadingSketch;
	}
	
	public void SetDownloadingSketch(bool s) {
		downloadingSketch = s;
	}
	
	public void DestroySketch() {
		if(sketch != null) {
			// The downloading flag is reset only when a sketch existed.
			Destroy(sketch);
			sketch = null;
			downloadingSketch = false;
		}
	}
}
