using UnityEngine;

/// <summary>
/// Camera-facing grass patches placed on a grid of points sampled from this object's collider. Only
/// points near the camera are drawn, through one mesh whose vertices are rewritten every frame.
/// </summary>
public class DynamicGrass : MonoBehaviour {
	
	int	m_iSizeX = 100, m_iSizeZ = 100;			///number of points along X and Z
	Vector3	m_vMin = Vector3.zero;				///plane min point
	Vector3[]		m_Points;					///terrain points
	bool[]			m_bPoints;					///points that are on the terrain
	
	float	m_fStep = 0.8f;				///distance between points
	int		m_iExtents = 40;			///number of points to draw around camera
	int		m_iMaxCount = 3600;			///max count of patches to draw 4 vertices each
	float	m_fDistance = 20.0f;		///distance to camera
	
	Mesh	m_GrassMesh;							///the mesh with patches
	
	public	Material	m_Material;					///material to use with shader
	public	Camera		m_Camera;					///camera from which view
	
	//has to have the same number of vertices as patch count
	//so I have to duplicate normals, uvs
	//patches will be always facing camera, so normals are unecessary
	Vector3[] m_vVerts;
	Vector3[] m_vNormals;
	Vector2[] m_vUVs;
	int[] m_iTriangles;
	
	///patches width and height
	public float m_fWidth = 0.6f;
	public float m_fHeight = 0.6f;
	
	///grass color, darker you want it - low values
	public Color	m_cColor = Color.white;
	
	///color fade distance, set it a little less than your terrain size
	public float	m_fFadeColor = 130.0f;
	
	void Start () {	
		//set camera if null
		if(m_Camera == null)
			m_Camera = CameraControllerBehaviour.Instance().transform.GetChild(0).camera;

		//calculate optimal extents and distnace/size
		m_iMaxCount = m_iExtents*m_iExtents*4;
		// With 40 extents and a 0.8 step this is 32 units. PrepareMesh below sizes its arrays from
		// m_iMaxCount, so it must run after this.
		m_fDistance = m_iExtents*m_fStep;
		
		//make patch mesh
		PrepareMesh();
		
		//build points cloud over terrain top
		Vector3 min = this.renderer.bounds.min;
		Vector3 max = this.renderer.bounds.max;
		
		m_vMin = min;
		// E.g. bounds 100 units wide with a 0.8 step give 125 points.
		m_iSizeX = (int)((max.x-min.x)/m_fStep);
		m_iSizeZ = (int)((max.z-min.z)/m_fStep);
		
		m_Points = new Vector3[m_iSizeX*m_iSizeZ];
		m_bPoints = new bool[m_iSizeX*m_iSizeZ];
		
		//adjust the points a little bit from ideal positions
		//so they do not look too even
		Vector3 v = Vector3.zero;
		v.y = max.y;
		// Jitter of up to a quarter step each way keeps every point inside its own cell.
		float adjust = 0.25f*m_fStep;
		
		//for each point, raycast over world and find terrain
		RaycastHit hit;
		for(int i=0; i<m_iSizeX; ++i)
		{
			for(int j=0; j<m_iSizeZ; ++j)
			{
				v.x = min.x + i*m_fStep + Random.Range(-adjust,adjust);
				v.z = min.z + j*m_fStep + Random.Range(-adjust,adjust);
				
				// Rays start at the top of the bounds and reach 100 units down. Points with no hit
				// are flagged false and never drawn.
				if(collider.Raycast(new Ray(v,Vector3.down),out hit,100.0f))
				{
					// Points are stored as x + z*m_iSizeX, the same layout Update reads.
					m_Points[i+j*m_iSizeX] = hit.point;
					m_bPoints[i+j*m_iSizeX] = true;
				}
				else
				{
					m_bPoints[i+j*m_iSizeX] = false;
				}				
			}
		}
	}
	
	void Update () {
			
		//based on 6 points and cameras location, we can quickly reposition every patch
		
		Vector3 dir = -m_Camera.transform.forward;
		dir.y = 0.0f;
		dir.Normalize();
		
		Vector3 right = m_Camera.transform.right*m_fWidth;
		Vector3 up = Vector3.up*m_fHeight;
		
		// dir is the flattened backward vector, so this moves the window centre m_fDistance ahead
		// of the camera. Since m_fDistance equals extents*step, the window's near edge falls about
		// at the camera.
		Vector3 cameraBack = m_Camera.transform.position - dir*m_fDistance;
		
		int sx = (int)((cameraBack.x-m_vMin.x)/m_fStep);
		int sz = (int)((cameraBack.z-m_vMin.z)/m_fStep);
		
		int x=0;
		int z=0;
		int k=0;		
		
		for(int i=-m_iExtents; i<m_iExtents; ++i)
		{			
			x = sx + i;
			
			if(x < 0 || x >= m_iSizeX)
				continue;
			
			for(int j=-m_iExtents; j<m_iExtents; ++j)
			{
				z = sz + j;
				 
				if(z < 0 || z >= m_iSizeZ)
					continue;				
				
				if(m_bPoints[x+z*m_iSizeX])
				{					
					SetPiece(k,m_Points[x+z*m_iSizeX],right,up);
					++k;
					
					if(k>m_iMaxCount)
						return;
				}
				
			}			
		}
		
		// Zeroing the unused patches collapses them, so positions left from earlier frames are not
		// drawn.
		System.Array.Clear(m_vVerts,k*4,m_vVerts.Length-k*4);
		m_GrassMesh.vertices = m_vVerts;
		
		//recalculate bounds every frame
		m_GrassMesh.RecalculateBounds();
	}
		
	void PrepareMesh()
	{
		//make object that will hold mesh
		GameObject obj = new GameObject("GrassMesh");
		obj.transform.parent = this.transform;
		
		//make mesh and set filter/renderer
		m_GrassMesh = new Mesh();
		m_GrassMesh.name = "GrassMesh";
		MeshFilter filter = obj.AddComponent<MeshFilter>();
		filter.mesh = m_GrassMesh;
		MeshRenderer renderer = obj.AddComponent<MeshRenderer>();
		renderer.material = m_Material;	
		renderer.material.SetColor("_Color",m_cColor);
		renderer.material.SetFloat("_FadeRange",m_fFadeColor);
		renderer.castShadows = false;
		
		//make arrays
		m_vVerts = new Vector3[m_iMaxCount*4];
		// Normals, UVs and triangles are laid out once, so only vertex positions change per frame.
		m_vNormals = new Vector3[m_vVerts.Length];
		m_vUVs = new Vector2[m_vVerts.Length];
		m_iTriangles = new int[m_iMaxCount*6];
		
		//prelayout normals
		for(int i=0; i<m_vVerts.Length; ++i)		
			m_vNormals[i] = Vector3.up;
		
		//prelayout uvs
		int k=0;
		for(int i=0; i<m_iMaxCount; ++i)
		{
			m_vUVs[k] = new Vector2(0.0f,0.0f);
			m_vUVs[k+1] = new Vector2(1.0f,0.0f);
			m_vUVs[k+2] = new Vector2(0.0f,1.0f);
			m_vUVs[k+3] = new Vector2(1.0f,1.0f);	
			k+=4;
		}			

		//prelayout triangles
		k = 0;
		int kp = 0;
		for(int i=0; i<m_iMaxCount; ++i)
		{            
            // Each patch is two triangles, (2,1,0) and (2,3,1). With SetPiece's order (0
            // bottom-left, 1 bottom-right, 2 top-left, 3 top-right), this winding decides the
            // visible side.
            m_iTriangles[k] = kp + 2;
            m_iTriangles[k+1] = kp + 1;
            m_iTriangles[k+2] = kp + 0;
            m_iTriangles[k+3] = kp + 2;
            m_iTriangles[k+4] = kp + 3;
            m_iTriangles[k+5] = kp + 1;
            k+=6;
			kp+=4;
		}
		
		//apply all data to mesh
		m_GrassMesh.Clear();
		m_GrassMesh.vertices = m_vVerts;
		m_GrassMesh.normals = m_vNormals;
		m_GrassMesh.uv = m_vUVs;
		m_GrassMesh.triangles = m_iTriangles;		
	}
		
	/// <summary>
	/// The base spans ±vRight, so a patch is 2*m_fWidth wide and m_fHeight tall; vRight comes from
	/// the camera, so patches face it sideways.
	/// </summary>
	void SetPiece(int id,Vector3 vPos,Vector3 vRight, Vector3 vUp)
	{			
		id*=4;
		m_vVerts[id] = vPos-vRight;
		m_vVerts[id+1] = vPos+vRight;
		m_vVerts[id+2] = vPos-vRight+vUp;
		m_vVerts[id+3] = vPos+vRight+vUp;
	}
}
