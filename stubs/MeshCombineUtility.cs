// Stand-in for MeshCombineUtility, a script of Unity's Standard Assets (outside code, written here from its caller
// StaticObjectsContainerBehaviour, not from Unity's source): merges mesh instances into one mesh.
using System.Collections.Generic;
using UnityEngine;

public class MeshCombineUtility
{
	public struct MeshInstance
	{
		public Mesh mesh;
		public int subMeshIndex;
		public Matrix4x4 transform;
	}

	// Each instance's vertices are moved by its matrix; the triangles of its chosen submesh are re-indexed into one
	// list. generateStrips asks for triangle strips, which the stand-in's renderer has no use for: it makes triangles.
	public static Mesh Combine(MeshInstance[] combines, bool generateStrips)
	{
		var vertices = new List<Vector3>();
		var normals = new List<Vector3>();
		var uv = new List<Vector2>();
		var triangles = new List<int>();
		foreach (MeshInstance combine in combines)
		{
			if (combine.mesh == null) continue;
			int offset = vertices.Count;
			Vector3[] v = combine.mesh.vertices;
			foreach (Vector3 p in v) vertices.Add(combine.transform.MultiplyPoint(p));
			Vector3[] n = combine.mesh.normals;
			for (int i = 0; i < v.Length; i++) normals.Add(i < n.Length ? combine.transform.MultiplyVector(n[i]).normalized : Vector3.up);
			Vector2[] t = combine.mesh.uv;
			for (int i = 0; i < v.Length; i++) uv.Add(i < t.Length ? t[i] : Vector2.zero);
			foreach (int index in combine.mesh.GetTriangles(combine.subMeshIndex)) triangles.Add(index + offset);
		}
		var mesh = new Mesh();
		mesh.name = "Combined Mesh";
		mesh.vertices = vertices.ToArray();
		mesh.normals = normals.ToArray();
		mesh.uv = uv.ToArray();
		mesh.triangles = triangles.ToArray();
		return mesh;
	}
}
