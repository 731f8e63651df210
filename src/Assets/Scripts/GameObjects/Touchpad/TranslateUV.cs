/*
 * Scrolls the main texture offset downward by m_fSpeed units per second and fades _TintColor in
 * over one second. After SetDead(true) it stops the particle emitter, fades back out at the same
 * rate and destroys the material and its game object.
 */
using UnityEngine;

public class TranslateUV : MonoBehaviour
{
	public float m_fSpeed = 1.0f;
	public Vector2	m_vTexOffset = Vector2.zero;
	
	private float	m_fFade;
	private bool	m_bDead ;
	private Color	m_cTemp = new Color( 1 , 1 , 1 , 0.0f);
	
	void Start()
	{
		m_vTexOffset	=	renderer.material.GetTextureOffset( "_MainTex" );
		Material	mtl	=	new Material( renderer.material );
		Destroy( renderer.material );
		renderer.material = mtl;
	}
	
	void Update()
	{
		m_vTexOffset.y -= Time.deltaTime*m_fSpeed;
		
		renderer.material.SetTextureOffset( "_MainTex" , m_vTexOffset );
		
		if( m_bDead )
		{
			if( m_fFade > 0.0f )
			{
				m_fFade = m_fFade-	Time.deltaTime;
				if( m_fFade <= 0.0f )
				{
					Destroy( renderer.material );
					Destroy( gameObject );
				}
				// All four channels follow m_fFade: 0.25 s before the end, the tint is (0.25,
				// 0.25, 0.25, 0.25).
				m_cTemp.r = m_cTemp.g = m_cTemp.b = m_cTemp.a = m_fFade ;
				renderer.material.SetColor( "_TintColor" , m_cTemp );
			}
		}
		else
		{
			if( m_fFade < 1.0f )
			{
				m_fFade += Time.deltaTime;
				if( m_fFade > 1.0f ){ m_fFade = 1.0f;}
				m_cTemp.r = m_cTemp.g = m_cTemp.b = m_cTemp.a = m_fFade ;
				renderer.material.SetColor( "_TintColor" , m_cTemp );
			}
		}
	}
	
	public void SetDead( bool s )
	{
		m_bDead	=	s;
		if( s )
		{
			particleEmitter.emit = false;
		}
	}
}
