using UnityEngine;
using System.Collections;
using System;

/// <summary>
/// At Awake, merges child meshes into one mesh per material, splitting children into groups when
/// there are too many vertices.
/// </summary>
public class StaticObjectsContainerBehaviour : MonoBehaviour
{
	#region Field Inspector

	public bool castShadow = true;
	public bool receiveShadow = true;
		
	#endregion // Field Inspector

	#region Unity Methods

	void Awake ()
	{
		int verticesNumber = CountVertices(this.gameObject);

		Debug.Log(gameObject.name + " - total vertices number: " + verticesNumber);
		// Keeps each combined mesh under the 65535-vertex limit of 16-bit indices. Example: 130000
		// vertices gives ceil(2.17), so 3 parts.
		if(verticesNumber < 60000)
		{
			CombineMeshes(this.gameObject);
		}
		else
		{
			int partsNumber = Mathf.CeilToInt((float)verticesNumber/(float)60000);
			GameObject[] parts = DivideObjectsIntoGroups(this.gameObject, partsNumber);

			for(int i=0; i<parts.Length; i++)
			{
				CombineMeshes(parts[i]);
			}
		}
	}

	void Update ()
	{
	
	}
		
	#endregion // Unity Methods

	#region Private Methods


	private GameObject[] DivideObjectsIntoGroups(GameObject parent, int partsNumber)
	{
		int index = 0;
		int tempGroupIndex = 0;
		GameObject[] parts = new GameObject[partsNumber];
		// Children are split evenly by count, not by vertices. Example: 10 children in 3 parts
		// gives a group size of 4, so groups of 4, 4 and 2.
		int groupSize = Mathf.CeilToInt((float)parent.transform.childCount / (float)partsNumber);
		
		Transform[] objectsGroup = new Transform[parent.transform.childCount];
		// Children are copied out first because reparenting them changes the child list being
		// iterated.
		foreach (Transform child in parent.transform)
		{
			objectsGroup[index] = child;
			index++;
		}
		
		for(int i=0; i<parts.Length; i++)
		{
			// Zero-pads to two digits: part_01 to part_09, then part_10.
			if(i < 9)
			{
				parts[i] = new GameObject("part_0" + (i+1));
			}
			else
			{
				parts[i] = new GameObject("part_" + (i+1));
			}
			parts[i].transform.parent = parent.transform;
		}
		
		index = 0;
		for(int i=0; i<objectsGroup.Length; i++)
		{
			objectsGroup[i].parent = parts[tempGroupIndex].transform;
			index++;
			if(index == groupSize)
			{
				index = 0;
				tempGroupIndex++;
			}	
		}
		
		return parts;
	}

	
	private int CountVertices(GameObject parent)
	{
		int verticesNumber = 0;
		
		MeshFilter[] meshFilters = parent.GetComponentsInChildren<MeshFilter>();
		for(int i=0; i<meshFilters.Length; i++)
		{
			verticesNumber += meshFilters[i].mesh.vertices.Length;
		}
		
		return verticesNumber;
	}


	private void CombineMeshes(GameObject parent)
	{
		// gather all mesh filters with materials not null nor equal to "none" and store the data (mesh, transform matrix, and submesh index) in 'MeshCombineUtility.MeshInstance' structs
		//
		// @type MeshFilter
		Component[] filters = parent.GetComponentsInChildren( typeof( MeshFilter ) );


		// @mt - world to local matrix
		Matrix4x4 mt = parent.transform.worldToLocalMatrix;

		// Maps each material to the list of MeshInstances drawn with it.
		Hashtable materialToMesh = new Hashtable ();

		for (int i=0; i < filters.Length; i++) {
			MeshFilter filter = (MeshFilter)filters [i];
			Renderer curRenderer = filters [i].renderer;
			MeshCombineUtility.MeshInstance instance = new MeshCombineUtility.MeshInstance ();
			instance.mesh = filter.sharedMesh;
						
			if( curRenderer != null && curRenderer.enabled && instance.mesh != null ) {
				
				Material[] materials = curRenderer.sharedMaterials;
				// update transformation matrix
				instance.transform = mt * filter.transform.localToWorldMatrix;

				// cycle trough all materials done with current renderer and add their meshes to list
				for( int m=0; m < materials.Length; m++ ) {	
					if( materials[m] == null ) continue;
					// A material index past the last submesh reuses the last submesh.
					instance.subMeshIndex = System.Math.Min( m, instance.mesh.subMeshCount - 1 );

					ArrayList objects = (ArrayList)materialToMesh[materials[m]];
					if (objects != null) {
						objects.Add (instance);
					} else {
						objects = new ArrayList ();
						objects.Add (instance);
						materialToMesh.Add (materials[m], objects);
					}	
				}


				curRenderer.enabled = false;
			}
		}

		// Combine matching meshes as the max triangle count of combined mesh can't be more than 65000.
		// This gives us scene split based on material. Different techniques can be used, if one uses mostly single material (texture atlas),
		// as well as some kind of BSP or Octree for detecting which meshes are in sight.
		foreach(DictionaryEntry de in materialToMesh) {
			ArrayList elements = (ArrayList)de.Value;
			MeshCombineUtility.MeshInstance[] instances = (MeshCombineUtility.MeshInstance[])elements.ToArray(typeof(MeshCombineUtility.MeshInstance));

			// A single material puts the mesh on the parent itself. Otherwise each material gets
			// its own "combined_mesh" child.
			if (materialToMesh.Count == 1) {
				if( parent.GetComponent( typeof( MeshFilter ) ) == null ) {
					parent.AddComponent( typeof( MeshFilter ) );
				}

				if( parent.GetComponent( typeof( MeshRenderer ) ) == null ) {
					parent.AddComponent( typeof( MeshRenderer ) );
				}

				MeshFilter filter = (MeshFilter)parent.GetComponent( typeof( MeshFilter ) );
				filter.mesh = MeshCombineUtility.Combine( instances, true );
				parent.renderer.material = (Material)de.Key;
				parent.renderer.enabled = true;
				parent.renderer.castShadows = castShadow;
				parent.renderer.receiveShadows = receiveShadow;
			} else {
				GameObject go = new GameObject( "combined_mesh" );

				go.transform.parent = parent.transform;
				// An identity local transform matches the parent-local matrix used above.
				go.transform.localScale = Vector3.one;
				go.transform.localRotation = Quaternion.identity;
				go.transform.localPosition = Vector3.zero;

				MeshFilter filter = (MeshFilter)go.AddComponent( typeof( MeshFilter ) );

				filter.mesh = MeshCombineUtility.Combine( instances, true );
				go.AddComponent("MeshRenderer");
				go.renderer.material = (Material)de.Key;
				go.renderer.enabled = true;
				go.renderer.castShadows = castShadow;
				go.renderer.receiveShadows = receiveShadow;
			}
			
		}


		// destroy other children
		foreach (Transform child in parent.transform) {
						
			// Only children named "combined_mesh" survive, including any original child with that
			// name.
			if( child.name != "combined_mesh" ) {
				GameObject.Destroy( child.gameObject );
			}
		}
	}


	#endregion // Private Methods


  
}
