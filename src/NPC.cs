using UnityEngine;
using System.Collections.Generic;

/*! \brief A dialog's character : plays one anim per dialog state */
public class NPC : Entity
{
	private List<int> m_nAnims = new List<int>(); /**< Each dialog state's anim */
	private int m_nCurrentState = -1; /**< Current dialog state */
	
	/*! Add the next dialog state's anim */
	public void AddState( int nAnim )
	{
		m_nAnims.Add( nAnim );
	}
	
	/*! Play the next state's anim */
	public override void UpdateState()
	{
		++m_nCurrentState;
		PackedSprite sprite = GetComponent<PackedSprite>();
		if( sprite != null && m_nCurrentState < m_nAnims.Count )
			sprite.PlayAnim( m_nAnims[m_nCurrentState] );
	}
}
