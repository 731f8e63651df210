/*
 * Editor-time batch tool for the FlatInfo components on this object's direct children. Each public
 * checkbox works as a one-shot command. OnDrawGizmos checks it, applies the action to every child
 * that has a FlatInfo, then sets it back to false so the action runs once per tick of the box. The
 * actions set the preview-mesh flag and material, remove MeshRenderers, copy the object name into
 * id, derive a default model offset from collider bounds, replace a name prefix, and load model
 * placement values from a text file under the data path.
 */
using UnityEngine;

public class FlatInfoGroup : MonoBehaviour {
	
	
	public Material m_Material;
	
	public bool m_bClearAllFlatMeshes = false;
	public bool m_bShowAllFlatMeshes = false;
	
	public bool m_bDestroyMR = false;
	
	public bool m_bIDFromName = false;
	
	public bool m_bDefaultModelPos = false;
	
	public string m_sToReplace = string.Empty;
	public string m_sReplacement = string.Empty;
	public bool m_bReplaceInName = false;
	
	public bool m_bReadFromTempFile = false;
	
	void Start() {
		
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	void OnDrawGizmos() {
		
		// Both flags may be ticked at once. Show is applied after clear, so show wins. The group
		// material is copied to each child in either case.
		if(m_bClearAllFlatMeshes || m_bShowAllFlatMeshes) {
			for(int i=0; i<transform.childCount; i++) {
				
				GameObject child = transform.GetChild(i).gameObject;
				
				FlatInfo fi = child.GetComponent<FlatInfo>();
				if(fi != null) {
					fi.m_Material = m_Material;
					if(m_bClearAllFlatMeshes) {
						fi.m_bDrawMesh = false;
					}
					if(m_bShowAllFlatMeshes) {
						fi.m_bDrawMesh = true;
					}
				}
			}
			
			m_bClearAllFlatMeshes = false;
			m_bShowAllFlatMeshes = false;
		}
		
		if(m_bDestroyMR) {
			for(int i=0; i<transform.childCount; i++) {
				
				GameObject child = transform.GetChild(i).gameObject;
				
				FlatInfo fi = child.GetComponent<FlatInfo>();
				if(fi != null) {
					
					MeshRenderer mr = fi.GetComponent<MeshRenderer>();
					if(mr != null) {
						// DestroyImmediate because this runs from gizmo drawing in the editor.
						// Children without a FlatInfo keep their renderer.
						DestroyImmediate(mr);
					}
				}
			}			
			
			m_bDestroyMR = false;
		}
		
		if(m_bIDFromName) {
			for(int i=0; i<transform.childCount; i++) {
				
				GameObject child = transform.GetChild(i).gameObject;
				
				FlatInfo fi = child.GetComponent<FlatInfo>();
				if(fi != null) {				
					fi.id = fi.name;
				}
			}
			m_bIDFromName = false;
		}
		
		if(m_bDefaultModelPos) {
			for(int i=0; i<transform.childCount; i++) {
				
				GameObject child = transform.GetChild(i).gameObject;
				
				FlatInfo fi = child.GetComponent<FlatInfo>();
				if(fi != null) {
					
					// Starts from the world position, then lowers y to the collider's bottom. If
					// both colliders exist, the MeshCollider runs last and its bound wins.
					fi.m_vModelOffset = fi.transform.position;
										
					BoxCollider bc = fi.GetComponent<BoxCollider>();
					if(bc != null) {
						fi.m_vModelOffset.y = bc.bounds.min.y;
					}
					
					MeshCollider mc = fi.GetComponent<MeshCollider>();
					if(mc != null) {
						fi.m_vModelOffset.y = mc.bounds.min.y;
					}
				}
			}
			
			m_bDefaultModelPos = false;
		}
		
		if(m_bReplaceInName) {

			string name = string.Empty;
			
			for(int i=0; i<transform.childCount; i++) {
				
				GameObject child = transform.GetChild(i).gameObject;				
				FlatInfo fi = child.GetComponent<FlatInfo>();								
				// Ordinal prefix match. With "old_" and replacement "new_", "old_12" becomes
				// "new_12". An empty m_sToReplace matches every name and just prepends the
				// replacement.
				if(fi != null && fi.gameObject.name.StartsWith(m_sToReplace, System.StringComparison.Ordinal)) {
					name = fi.gameObject.name;
					fi.gameObject.name = m_sReplacement + name.Substring(m_sToReplace.Length, name.Length - m_sToReplace.Length);
				}
			}
			
			m_bReplaceInName = false;
		}
		
		if(m_bReadFromTempFile) {
			
			TextParser tp = new TextParser();
			// The expected layout: a ">" token, six numbers (x, y, z, Y angle, scale, XZ scale),
			// then object names up to a "<" token. Every name in the block gets those six values.
			tp.Load(false, Application.dataPath + "/Flats/!temp.txt");
			
			float x = 0;
			float y = 0;
			float z = 0;
			float a = 0;
			float s = 1;
			float sXZ = 1;
			
			while(tp.Next()) {
				
				if(tp.IsToken(">")) {
					
					tp.Next();
					x = tp.GetFloat();
					tp.Next();
					y = tp.GetFloat();
					tp.Next();
					z = tp.GetFloat();
				
					tp.Next();
					a = tp.GetFloat();
					
					tp.Next();
					s = tp.GetFloat();
					tp.Next();
					sXZ = tp.GetFloat();
					
					// Advances one token at a time. Each token before "<" is taken as a name and
					// compared against every child, so duplicate child names all receive the
					// values.
					while(!tp.IsToken("<")) {
						
						tp.Next();
						if(tp.IsToken("<")) {
							break;
						}
						
						string id = tp.GetToken();
						
						for(int i=0; i<transform.childCount; i++) {
				
							GameObject child = transform.GetChild(i).gameObject;				
							FlatInfo fi = child.GetComponent<FlatInfo>();								
							// Matches the GameObject name, not the FlatInfo id field.
							if(fi != null && fi.name == id) {									
								fi.m_vModelOffset.x = x;
								fi.m_vModelOffset.y = y;
								fi.m_vModelOffset.z = z;
								fi.m_fModelAngleY = a;
								fi.m_fModelScale = s;
								fi.m_fModelScaleXZ = sXZ;
								Debug.Log("> " + id + " -> " + x + "," + z);
							}
						}
					}
				}
			}
			
			m_bReadFromTempFile = false;
		}
		
	}
}
