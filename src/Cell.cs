using UnityEngine;

/*! \brief A level's cell : its helmet and shield (between 0 and 1) protect it from the pill's dose.
 * A delayed cell stays away until its time (RealGameTime) and appears only while its super cell lives */
public abstract class Cell : Entity
{
	private const float m_fDoseDamage = 150.0f; /**< HP lost by an unprotected cell for a whole dose */
	
	protected float m_fHelmet; /**< Helmet's strength, between 0 and 1 */
	protected float m_fShield; /**< Shield's strength, between 0 and 1 */
	protected float[] m_fTimeFactors = new float[] { 0.1f, 0.1f }; /**< Helmet's and shield's time factors */
	protected float[] m_fTimeOffsets = new float[] { 0.0f, 0.0f }; /**< Helmet's and shield's time offsets */
	private float m_fDelay; /**< Time (RealGameTime) when the cell appears */
	private bool m_bAppeared = true; /**< The cell is in the level */
	private string m_sSuperCell = string.Empty; /**< Key of the cell it comes from */
	private PackedSprite m_helmetSprite; /**< Helmet's sprite */
	private PackedSprite m_shieldSprite; /**< Shield's sprite */
	
	protected virtual void Awake()
	{
		m_helmetSprite = transform.Find( "helmet" ).GetComponent<PackedSprite>();
		m_shieldSprite = transform.Find( "shield" ).GetComponent<PackedSprite>();
	}
	
	/*! Time (RealGameTime) when the cell appears */
	public float Delay
	{
		get
		{
			return( m_fDelay );
		}
		set
		{
			m_fDelay = value;
			m_bAppeared = ( value <= 0.0f );
		}
	}
	
	/*! Alive and appeared */
	public override bool Active
	{
		get
		{
			return( m_bAppeared && base.Active );
		}
	}
	
	/*! Name the cell it comes from : it appears only while that one lives */
	public void SetSuperCell( string sKey )
	{
		m_sSuperCell = sKey;
	}
	
	/*! Set the helmet's or the shield's time factor */
	public void SetTimeFactor( float fTimeFactor, bool bHelmet )
	{
		m_fTimeFactors[bHelmet ? 0 : 1] = fTimeFactor;
	}
	
	/*! Set the helmet's or the shield's time offset */
	public void SetTimeOffset( float fTimeOffset, bool bHelmet )
	{
		m_fTimeOffsets[bHelmet ? 0 : 1] = fTimeOffset;
	}
	
	/*! Each level's frame : appear when it is time, then follow the protection */
	public override void UpdateState()
	{
		GameScene scene = GameSingleton.Instance.GameScene;
		if( !m_bAppeared )
		{
			if( scene.RealGameTime < m_fDelay )
				return;
			Entity superCell = EntityManager.Instance.GetEntity( m_sSuperCell );
			if( m_sSuperCell != string.Empty && ( superCell == null || !superCell.Active ) )
				return;
			m_bAppeared = true;
			gameObject.SetActiveRecursively( true );
			Appear( scene );
		}
		if( !Active )
			return;
		UpdateProtection( scene );
		ShowProtection( m_helmetSprite, m_fHelmet, scene );
		ShowProtection( m_shieldSprite, m_fShield, scene );
	}
	
	/*! Take a part of a dose : the cell loses HP by how unprotected it is, and dies at 0 HP */
	public void PillAdministration( float fDose )
	{
		HP -= fDose * m_fDoseDamage * ( 2.0f - m_fHelmet - m_fShield ) * 0.5f;
		if( HP <= 0.0f )
			gameObject.SetActiveRecursively( false );
	}
	
	/*! Count the cell in the level : VIRTUAL METHOD */
	protected abstract void Appear( GameScene scene );
	
	/*! Compute the helmet and the shield : VIRTUAL METHOD */
	protected abstract void UpdateProtection( GameScene scene );
	
	private void ShowProtection( PackedSprite sprite, float fValue, GameScene scene )
	{
		sprite.SetColor( new Color( 1.0f, 1.0f, 1.0f, scene.GetVulnerabilityOpacity( fValue ) ) );
		sprite.transform.localScale = Vector3.one * scene.GetVulnerabilitySize( fValue );
	}
}
