/*! \brief A healthy cell : its helmet and shield follow the level's, a quizz's right answer heals it */
public class GoodCell : Cell
{
	private const float m_fQuizzHpBonus = 20.0f;
	
	protected override void Awake()
	{
		base.Awake();
		m_fHpBonus = m_fQuizzHpBonus;
	}
	
	protected override void Appear( GameScene scene )
	{
		scene.IncrementNumGoodCells();
	}
	
	protected override void UpdateProtection( GameScene scene )
	{
		m_fHelmet = scene.Helmet;
		m_fShield = scene.Shield;
	}
}
