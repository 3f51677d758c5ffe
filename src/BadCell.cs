using UnityEngine;

/*! \brief A sick cell : its helmet and shield follow its own time factors and offsets */
public class BadCell : Cell
{
	protected override void Appear( GameScene scene )
	{
		scene.IncrementNumBadCells();
	}
	
	protected override void UpdateProtection( GameScene scene )
	{
		m_fHelmet = Mathf.Abs( Mathf.Sin( scene.GameTime * m_fTimeFactors[0] + m_fTimeOffsets[0] ) );
		m_fShield = Mathf.Abs( Mathf.Sin( scene.GameTime * m_fTimeFactors[1] + m_fTimeOffsets[1] ) );
	}
}
