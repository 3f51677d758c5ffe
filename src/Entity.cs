using UnityEngine;

/*! \brief Base of the entities kept by EntityManager : the dialogs' NPCs and the levels' cells */
public abstract class Entity : MonoBehaviour
{
	protected const float m_fMaxHp = 100.0f;
	
	private float m_fHp = m_fMaxHp; /**< Health points, between 0 and 100 */
	protected float m_fHpBonus; /**< HP given back by HpBonus, none by default */
	
	/*! Health points, between 0 and 100 */
	public float HP
	{
		get
		{
			return( m_fHp );
		}
		set
		{
			m_fHp = Mathf.Clamp( value, 0.0f, m_fMaxHp );
		}
	}
	
	/*! Alive */
	public virtual bool Active
	{
		get
		{
			return( m_fHp > 0.0f );
		}
	}
	
	/*! Go to the entity's next state : VIRTUAL METHOD */
	public abstract void UpdateState();
	
	/*! Give back the entity's bonus HP (quizz right answer) */
	public void HpBonus()
	{
		if( Active )
			HP += m_fHpBonus;
	}
}
