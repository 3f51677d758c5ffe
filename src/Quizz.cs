using UnityEngine;
using System.Collections.Generic;

/*! \brief A level's quizz: a question, three answers (one right), an image or a video, asked at its time */
public class Quizz
{
	private float			m_fTime;			/**< Time (RealGameTime) when the quizz is asked */
	private List<string>	m_sAnswers;			/**< Answers' keys in lang */
	private int				m_nRightAnswer;		/**< Index of the right answer */
	
	public Quizz( float fTime )
	{
		m_fTime				= fTime;
		m_sAnswers			= new List<string>();
		m_nRightAnswer		= -1;
	}
	
	/*! Time when the quizz is asked */
	public float GetTime()
	{
		return( m_fTime );
	}
	
	/*! Add an answer, the right one when bCorrect */
	public void AddAnswer( string sKey, bool bCorrect )
	{
		if( bCorrect )
			m_nRightAnswer	= m_sAnswers.Count;
		m_sAnswers.Add( sKey );
	}
	
	/*! Answer's key, empty when there is no such answer */
	public string GetAnswer( int nAnswer )
	{
		return( nAnswer < m_sAnswers.Count ? m_sAnswers[nAnswer] : string.Empty );
	}
	
	/*! Index of the right answer */
	public int RightAnswer
	{
		get
		{
			return( m_nRightAnswer );
		}
	}
	
	/*! The quizz was answered : it is not asked again */
	public bool Answered { get; set; }
	
	/*! Question's key in lang */
	public string QuestionID { get; set; }
	
	/*! Image prefab shown with the question (can be null) */
	public GameObject Image { get; set; }
	
	/*! Video prefab played with the question (can be null) */
	public GameObject Video { get; set; }
}
