/*
 * Fakes a mirror by rendering a child reflection camera into a private render texture shown on a
 * copy of this renderer's material. Each LateUpdate aims that camera along the main camera's view
 * reflected in the mirror plane, or disables it beyond a range. RefreshMaterial flips and centers
 * the texture.
 */
using UnityEngine;

public class DynamicMirror : MonoBehaviour {
	
	Camera m_ReflectionCamera;
	RenderTexture m_RTT;
	Camera m_MainCamera;
	Vector3 m_vTemp = Vector3.zero;
	Material m_Material;
	
	Vector2 m_vMatOffset = Vector2.zero;
	Vector2 m_vMatTiling = Vector2.one;
	
	public bool m_bAutoRefresh = true;
		
	public string mainCameraName=string.Empty;
	public int m_iRTTWidth = 256;
	public int m_iRTTHeight = 256;
	public float m_fRange = 10.0f;
	public float m_fReflectionScale = 1.0f;
	public bool m_bFlatAxis = false;
	
	void Start () {

		m_ReflectionCamera = transform.Find("ReflectionCamera").camera;
		
		m_RTT = new RenderTexture(m_iRTTWidth,m_iRTTHeight,24);
		m_RTT.hideFlags = HideFlags.DontSave;
		
		m_ReflectionCamera.targetTexture = m_RTT;
		
		m_Material = new Material(renderer.material);
		
		renderer.material = m_Material;
		
		m_Material.SetTexture("_MainTex",m_RTT);
		RefreshMaterial();
		
		if(mainCameraName != string.Empty)
			m_MainCamera = GameObject.Find(mainCameraName).camera;
		else
			m_MainCamera = Camera.main;
	}
	
	void OnDestroy () {
		Destroy(m_RTT);
		Destroy(m_Material);
	}
	
	void LateUpdate () {
	
		m_vTemp = transform.position - m_MainCamera.transform.position;
		
		// Reflect keeps the vector's length, so the range test below still measures the camera's
		// distance to the mirror.
		m_vTemp = Vector3.Reflect(m_vTemp,transform.right);
		
		if(m_vTemp.magnitude <= m_fRange)
		{
			m_ReflectionCamera.enabled = true;
			
			m_vTemp.y = -m_vTemp.y;
			
			if(m_bFlatAxis)
				m_vTemp.y = 0.0f;
			
			m_ReflectionCamera.transform.LookAt(m_ReflectionCamera.transform.position-m_vTemp,Vector3.up);
			
		}
		else
		{
			m_ReflectionCamera.enabled = false;
		}
		
		if(m_bAutoRefresh)
		{
			RefreshMaterial();
		}
		
			
	}
	
	void RefreshMaterial()
	{
		float scale = m_fReflectionScale;
		
		m_vMatTiling = new Vector2(-transform.localScale.x*scale,transform.localScale.y*scale);
		// Example: at scale 1 and localScale (1,1), tiling is (-1,1) and offset (1,0), so u maps
		// to 1-u and the image is flipped horizontally around its center.
		m_vMatOffset = new Vector2(0.5f*(1.0f+transform.localScale.x*scale),0.5f*(1.0f-transform.localScale.y*scale));
		
		m_Material.SetTextureScale("_MainTex",m_vMatTiling);
		m_Material.SetTextureOffset("_MainTex",m_vMatOffset);
	}
	
}
