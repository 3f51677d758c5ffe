/*
 * Runs one level of the cell game: it builds the cell hierarchy and quizzes from an XML config,
 * then each frame advances a five-day in-game clock and drives day/night, the good cells' helmet
 * and shield phases, pill effects, quiz availability and entity updates. Time is kept as seconds
 * within the current day (m_fTime) plus a day counter, and GameTime divides the total by
 * m_fTimeFactor to get seconds of play. Quizzes, pills and the pillbox all depend on m_nDay, while
 * Quizz, QuizzAnswer, QuizzEnd and PillAdministration pause or accelerate the clock. The level
 * ends through LevelOver on low cell health, a win, or the day limit.
 */
using System.Xml;
using System.Collections.Generic;
using System.IO;
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

public class Level : GameScene
{
	#region variables
   
	/// <summary>
	/// Average good-cell HP at or below the threshold loses the level; at or below the warning
	/// value only a sound plays.
	/// </summary>
	private	const	float	m_fGoodCellsAvgHpThreshold		= 0.2f;
	private	const	float	m_fGoodCellsAvgHpWarning		= 0.4f;
	private	const	float 	m_fStartTime					= 0f;
	/// <summary>
	/// One in-game day is 86400 seconds; the quiz window is a quarter of that, 21600 seconds.
	/// </summary>
	private	const	float 	m_fOneDayDuration				= 60f * 60f * 24f;
	private	const	float	m_fQuizzDuration				= 60f * 60f * (24.0f / 4f);
	/// <summary>
	/// Each real second advances the clock by 2400 in-game seconds, so a day lasts 36 real seconds,
	/// or 7.2 when accelerated.
	/// </summary>
	private	const	float	m_fTimeFactor					= 24f * 100f;
	private	const	float	m_fSpeedTimeFactor				= 5f;
	private const	float 	m_fPillAdministrationDuration	= 3f;
	private	const	int	 	m_nDaysLimit					= 5;

	private	GameObject			m_quizzVideo;
	private	MovieTexture		m_quizzVideoTexture;
	private	GameObject			m_quizzImage;
	private	List<Quizz>			m_quizzes;
	/// <summary>
	/// Negative means no pill is acting; otherwise the GameTime at which the current pill was
	/// taken.
	/// </summary>
	private	float 	 			m_fPillAdministrationStartTime	= -1f;
	/// <summary>
	/// One flag per day, true while that day's pill is still in the box; indexed by m_nDay and by
	/// the digit in pillbox sprite names.
	/// </summary>
	private	bool[]				m_bPills;

	private	GameObject			m_cellsObj;
	
	/// <summary>
	/// Seconds elapsed within the current day; NewDay keeps it below m_fOneDayDuration.
	/// </summary>
	private	float				m_fTime;
	/// <summary>
	/// Sound handles; -1 means the sound is not playing.
	/// </summary>
	private	int					m_nClockSound					= -1;
	private	int					m_nLevelSound					= -1;
	/// <summary>
	/// Index into m_quizzes of the quiz being offered, or -1 when none.
	/// </summary>
	private	int					m_nCurrentQuizz;
	private	int					m_nDay;

	private	bool				m_bDay;
	private	bool				m_bPause;
	private	bool				m_bCanAdministratePill			= true;
	private	bool				m_bAccelerateTime				= false;

	private	float				m_fGoodCellsHelmetTimeFactor	= 0.1f;
	private	float				m_fGoodCellsShieldTimeFactor	= 0.1f;
	private	float				m_fGoodCellsHelmetTimeOffset;	// Offset de temps
	private	float				m_fGoodCellsShieldTimeOffset;
	private	float				m_fGoodCellsHelmet;				// Valeur entre 0, 1
	private	float				m_fGoodCellsShield;
	
	/// <summary>
	/// Counts of cells placed so far, also used as the z depth of the next cell in LoadCells.
	/// </summary>
	private	int					m_nGoodCells;
	private	int					m_nBadCells;
	   
	#endregion
 
	#region Init
	/// <summary>
	/// Creates the "Cells" root with GoodCells and BadCells children, loads the level file into
	/// them, then sets up the HUD for day 0.
	/// </summary>
	public Level( int nLevel, bool bFirstTry )
    {
		Hud _hud						= GameSingleton.Instance.Hud;

		m_quizzes						= new List<Quizz>();
		
		m_fTime				  			= m_fStartTime;
		m_nDay							= 0;
		m_nCurrentQuizz					= -1;
		
		m_nGoodCells				  	= 0;
		m_nBadCells						= 0;
		m_fGoodCellsHelmet				= 0.0f;
		m_fGoodCellsShield				= 0.0f;
		
		m_bPills						= new[] { true, true, true, true, true };
		
		// Cellules
		m_cellsObj						= new GameObject();
		m_cellsObj.name					= "Cells";
		GameObject goodCellsObj			= new GameObject();
		goodCellsObj.transform.parent	= m_cellsObj.transform;
		goodCellsObj.name				= "GoodCells";
		GameObject badCellsObj			= new GameObject();
		badCellsObj.transform.parent	= m_cellsObj.transform;
		// Bad cells sit 100 units further along z than good cells.
		badCellsObj.transform.localPosition = new Vector3( 0, 0, 100f );
		badCellsObj.name				= "BadCells";
		LoadLevel( nLevel, goodCellsObj.transform, badCellsObj.transform );
		GameSingleton.Instance.AttachObject( m_cellsObj, true );
		
		_hud.ShowHideLevelHud( true, false );
		UpdateDayTime( true );
		_hud.ShowHideQuizzHud(false);
		_hud.UpdateCalendar( m_nDay );
		_hud.ResetLevelHud( nLevel );
		_hud.SetLevelText( 2, nLevel );

		// Music names are one-based, so level 0 plays "Level1".
		m_nLevelSound =  GameSingleton.Instance.PlaySound("Level" + (nLevel + 1), true, true, GameSingleton.BGM_VOLUME);
		// Only the first attempt at the first level starts paused on the rules screen with faded
		// music.
		if (nLevel <= 0 && bFirstTry)
        {
			GameSingleton.Instance.PlaySound( Resources.Load( @"Sounds/SFX/POP_Info_open_s" ) as AudioClip, false, true, -1 );
			
			m_bPause = true;
			_hud.Pause( m_bPause );
			_hud.ShowRules();
			FadeBGMVolume( true );
		}
		
		ManagePillbox();
	}
	#endregion

	#region Destroy
	public override void Destroy()
	{
		// Stops the level music and any clock sound, then removes the cell objects and every
		// registered entity.
		GameSingleton.Instance.StopSound(m_nLevelSound); 
		
		if( m_nClockSound >= 0 )
			GameSingleton.Instance.StopSound(m_nClockSound);

		GameSingleton.Instance.DestroyObj( m_cellsObj );
		
		EntityManager.Instance.ClearEntities();
	}
	#endregion
  
	#region Update
	public override void Update() 
	{
		// The ticking clock sound only plays while time is accelerated and not paused.
		if( !m_bAccelerateTime || m_bPause )
		{
			if( m_nClockSound >= 0 )
			{
				GameSingleton.Instance.StopSound(m_nClockSound);
				m_nClockSound = -1;
			}
		}

        if (m_bPause)
        {
	        GameSingleton.Instance.Hud.ToggleTimeAcc(false);
	        return;
        }

		Hud hud					= GameSingleton.Instance.Hud;
		hud.ToggleTimeAcc( m_bAccelerateTime );
		// Real frame time, five times larger when accelerated; it drives both the clock and the
		// pill effect.
		float deltaTime			= Time.deltaTime * ( m_bAccelerateTime ? m_fSpeedTimeFactor : 1.0f );
		
		m_fTime					+= ( deltaTime * m_fTimeFactor );
		
		// NewDay runs before the HUD clock is set so the clock shows a time within the current
		// day.
		NewDay();
		
		hud.SetClockTime( m_fTime );
		
		UpdateDayTime();
		UpdateCells();
		
		PillAct(deltaTime);
		
		UpdateQuizzButton();
		
		EntityManager.Instance.Update();
		
		if(m_bAccelerateTime && m_nClockSound <0 ) 
			m_nClockSound = GameSingleton.Instance.PlaySound("Clock", true , false, 0.5f);
	}
	#endregion
	
	#region Cells
	/// <summary>
	/// Sets helmet and shield levels in 0..1 from GameTime, using factors and offsets read from the
	/// level file; levels other than 0, 1 and 2 leave them unchanged.
	/// </summary>
	private void UpdateCells()
	{
		switch( GameSingleton.Instance.CurrentLevel )
		{
			case 0:
				// Level 0 uses the absolute sine; with factor 0.1 and offset 0 it is 0 at t = 0
				// and 1 at t ≈ 15.7 seconds.
				m_fGoodCellsHelmet	= Mathf.Abs( Mathf.Sin( GameTime * ( m_fGoodCellsHelmetTimeFactor ) + m_fGoodCellsHelmetTimeOffset ) );
				m_fGoodCellsShield	= Mathf.Abs( Mathf.Sin( GameTime * ( m_fGoodCellsShieldTimeFactor ) + m_fGoodCellsShieldTimeOffset ) );
				break;
				
			case 1:
			case 2:
				// Levels 1 and 2 use a raised sine shifted by -π/2, so with offset 0 it starts at
				// 0 and reaches 1 when 2·t·factor = π; here the offset is in units of π.
				m_fGoodCellsHelmet	= ( 1 + Mathf.Sin( 2 * GameTime * ( m_fGoodCellsHelmetTimeFactor ) + m_fGoodCellsHelmetTimeOffset * Mathf.PI - Mathf.PI / 2 ) ) * 0.5f;
				m_fGoodCellsShield	= ( 1 + Mathf.Sin( 2 * GameTime * ( m_fGoodCellsShieldTimeFactor ) + m_fGoodCellsShieldTimeOffset * Mathf.PI - Mathf.PI / 2 ) ) * 0.5f;
				break;			
		}
	}
	#endregion
	
	#region Quizz
	/// <summary>
	/// Offers at most one quiz at a time: with none current it picks the first unanswered quiz
	/// whose window is open, and with one current it withdraws it once its window has passed.
	/// </summary>
	private void UpdateQuizzButton()
	{
		GameSingleton gameSingleton = GameSingleton.Instance;
		if( m_nCurrentQuizz < 0 )
		{
			for(int curQuizz = 0; curQuizz < m_quizzes.Count; ++curQuizz)
			{
				// A quiz is open from its time until m_fQuizzDuration later on the total clock;
				// e.g. time 1.5 in the XML gives 129600, open from 129600 up to 151200.
				if( !m_quizzes[curQuizz].Answered && m_fTime + m_nDay * m_fOneDayDuration >= m_quizzes[curQuizz].GetTime() && m_quizzes[curQuizz].GetTime() > m_fTime + m_nDay * m_fOneDayDuration - m_fQuizzDuration )
				{
					m_nCurrentQuizz = curQuizz;
					gameSingleton.Hud.ToggleQuizzButton( true, true );
					gameSingleton.PlaySound("Quizz", false, true, -1);
					AccelerateTime(false); 
			
					break;
				}
			}
		}
		else
		{
			if( m_quizzes[m_nCurrentQuizz].GetTime() < m_fTime + m_nDay * m_fOneDayDuration - m_fQuizzDuration )
				QuizzStop();
		}
	}
	#endregion
	#region DayTime
	private void UpdateDayTime( bool bForceUpdate = false )
	{
		// Day runs from (int)(86400/3) = 28800 to (int)(86400·0.875) = 75600 seconds, 08:00 to
		// 21:00. The HUD and sound change only on a transition, while bForceUpdate sets the HUD
		// without sound.
		if( m_fTime < (int)( m_fOneDayDuration / 3 ) || m_fTime > (int)( m_fOneDayDuration * 0.875f ) )
		{
			if( m_bDay || bForceUpdate )
			{
				m_bDay = false;
				GameSingleton.Instance.Hud.ToggleDayNight( m_bDay );
				if( !bForceUpdate ) GameSingleton.Instance.PlaySound("DayNight", false, false, 0.65f);
			}
		}
		else
		{
			if( !m_bDay || bForceUpdate )
			{
				m_bDay = true;
				GameSingleton.Instance.Hud.ToggleDayNight( m_bDay );
				if( !bForceUpdate ) GameSingleton.Instance.PlaySound("DayNight", false, false, 0.65f);
			}
		}
	}
	#endregion
	
	#region Pause
	public override void Pause( bool bPause = true )
	{
		m_bPause = bPause;
	}
	#endregion

	#region Loading
	/// <summary>
	/// Reads Config/level&lt;n&gt;; an empty or missing file loads nothing. Each section loader
	/// reads on the same reader up to its own end tag, so this loop resumes after that section.
	/// </summary>
	private void LoadLevel( int nLevel, Transform goodCellsTransform, Transform badCellsTransform )
	{
		string sXml = Tools.LoadTextFile( @"Config/level" + nLevel);
		if( sXml != string.Empty )
		{
			StringReader stringReader		= new StringReader(sXml);
			XmlReader xr					= XmlReader.Create(stringReader);
			while( xr.Read() )
			{
				if( xr.NodeType == XmlNodeType.Element )
				{
					switch( xr.Name )
					{
						case "goodCells" :
							LoadCells( ref xr, goodCellsTransform, true );
							break;
							
						case "badCells" :
							LoadCells( ref xr, badCellsTransform, false );
							break;
							
						case "quizz" :
							LoadQuizz( ref xr );
							break;
					}
				}
			}
		}
	}
	
	private void LoadCells( ref XmlReader xr, Transform parentTransform, bool bGood )
	{
		GameSingleton gs	= GameSingleton.Instance;
		Cell cell			= null;
		
		while( xr.Read() )
		{
			if( xr.NodeType == XmlNodeType.Element )
			{
				switch( xr.Name )
				{
					case "helmet" :
					case "shield" :
						bool bHelmet				= ( xr.Name == "helmet" );
						// Time and offset default to 0.1 and 0. For good cells they set the
						// level-wide phase used in UpdateCells; for bad cells they go to the last
						// cell read before this element and are dropped if no cell came first.
						float fTimeFactor			= Tools.GetXmlFloatAttribute( ref xr, "time", 0.1f );
						float fTimeOffset			= Tools.GetXmlFloatAttribute( ref xr, "offset", 0 );
						if( bGood )
						{
							if( bHelmet )
							{
								m_fGoodCellsHelmetTimeFactor	= fTimeFactor;
								m_fGoodCellsHelmetTimeOffset	= fTimeOffset;
							}
							else
							{
								m_fGoodCellsShieldTimeFactor	= fTimeFactor;
								m_fGoodCellsShieldTimeOffset	= fTimeOffset;
							}
						}
						else
						{
							if( cell != null )
							{
								cell.SetTimeFactor( fTimeFactor, bHelmet );
								cell.SetTimeOffset( fTimeOffset, bHelmet );
							}
						}
						break;
						
					case "cell" :
						// Attributs
						string sKey					= xr.GetAttribute( "sKey" );
						string sType;
						string sSuperCell			= Tools.GetXmlStringAttribute( ref xr, "super", string.Empty );
						
						// Position
						Vector3 vPos				= new Vector3();
						vPos.x						= Tools.GetXmlFloatAttribute( ref xr, "x", 0 );
						vPos.y						= Tools.GetXmlFloatAttribute( ref xr, "y", 0 );
						float fDelay				= Tools.GetXmlFloatAttribute( ref xr, "delay", 0 );
						// Si la caméra est ortho on convertit les coordonnées dans le Xml
						if( gs.Camera.isOrthoGraphic )
						{
							// With an orthographic camera, XML x and y are percentages of the half
							// view size: orthographicSize 5, aspect 1.6 and scale 1 turn x = 100
							// into 8 and y = 100 into 5.
							vPos.x *= gs.Camera.orthographicSize * gs.Camera.aspect * 0.01f / gs.Camera.transform.localScale.x;
							vPos.y *= gs.Camera.orthographicSize * 0.01f / gs.Camera.transform.localScale.y;
						}
						
						// Each cell takes the current count as its z; delayed cells are not
						// counted here.
						if( bGood )
						{
							vPos.z	= m_nGoodCells;
							if( fDelay <= 0 ) m_nGoodCells++;
							sType = "GoodCell";
						}
						else
						{
							vPos.z	= m_nBadCells;
							if( fDelay <= 0 ) m_nBadCells++;
							sType = "BadCell";
						}
						
						GameObject cellObj			= Object.Instantiate( Resources.Load( @"Prefabs/" + sType ) ) as GameObject;
						cellObj.name				= sKey;
						cellObj.transform.parent	= parentTransform;
						cellObj.transform.localPosition = vPos;
						if( bGood )
						{
							cell = cellObj.AddComponent<GoodCell>();
						}
						else
						{
							cell = cellObj.AddComponent<BadCell>();
						}
						
						// Delay is given in days and stored in seconds; delayed cells start
						// inactive.
						cell.Delay						= fDelay * m_fOneDayDuration;
						cell.SetSuperCell				( sSuperCell );
						if( fDelay > 0 )
							cellObj.SetActiveRecursively(false);
						// Entities are keyed by the sKey attribute.
						EntityManager.Instance.AddEntity( sKey, cell );
						break;
				}
			}
			else
			{
				if( xr.NodeType == XmlNodeType.EndElement &&
				   ( xr.Name == "goodCells" || xr.Name == "badCells" ) )
				{
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Builds one Quizz from a quizz element and its image, video, question and answer children;
	/// answers go to AddAnswer in file order.
	/// </summary>
	private void LoadQuizz( ref XmlReader xr )
	{
		// Crée un quizz
		float quizzTime	= Tools.GetXmlFloatAttribute( ref xr, "time", 1 );
		// Time is in days, default 1, stored as seconds on the total clock.
		Quizz quizz		= new Quizz( quizzTime * m_fOneDayDuration );
		
		// Attributs
		while( xr.Read() )
		{
			if( xr.NodeType == XmlNodeType.Element )
			{
				switch( xr.Name )
				{
					case "image" :
						string sKey					= Tools.GetXmlStringAttribute( ref xr, "sKey", string.Empty );
						quizz.Image					= Resources.Load( @"Prefabs/Quizz/Images/" + sKey ) as GameObject;
						break;
						
					case "video" :
						sKey						= Tools.GetXmlStringAttribute( ref xr, "sKey", string.Empty );
						quizz.Video					= Resources.Load( @"Prefabs/Quizz/Videos/" + sKey ) as GameObject;
						break;
						
					case "question" :
						sKey						= Tools.GetXmlStringAttribute( ref xr, "sKey", string.Empty );
						quizz.QuestionID			= sKey;
						break;
						
					case "answer" :
						sKey						= Tools.GetXmlStringAttribute( ref xr, "sKey", string.Empty );
						bool bCorrect				= Tools.GetXmlBoolAttribute	 ( ref xr, "correct", false );
						quizz.AddAnswer				( sKey, bCorrect );
						break;
				}
			}
			else
			{
				if(	xr.NodeType == XmlNodeType.EndElement &&
				   	xr.Name == "quizz" )
				{
					break;
				}
			}
		}
		
		m_quizzes.Add( quizz );
	}
	
	/// <summary>
	/// Shows the current quiz: pauses the HUD, hides the cells and fills the question with answers
	/// 0 to 2; a video loops with its audio. Expects m_nCurrentQuizz set by UpdateQuizzButton, and
	/// returns false without doing anything while paused.
	/// </summary>
	public override bool Quizz()
	{
		if(m_bPause)
			return false;
		
		GameSingleton.Instance.Hud.Pause( true );
		m_cellsObj.SetActiveRecursively( false );
		GameSingleton.Instance.Hud.SetQuizzTexts( m_quizzes[m_nCurrentQuizz].QuestionID, m_quizzes[m_nCurrentQuizz].GetAnswer(0), m_quizzes[m_nCurrentQuizz].GetAnswer(1), m_quizzes[m_nCurrentQuizz].GetAnswer(2) );
		
		GameObject video	= m_quizzes[m_nCurrentQuizz].Video;	
		GameObject image	= m_quizzes[m_nCurrentQuizz].Image;
		
		if( video != null )
		{
			m_quizzVideo			= GameSingleton.Instance.InstantiateObject( video, true ) as GameObject;
			m_quizzVideoTexture		= m_quizzVideo.renderer.material.mainTexture as MovieTexture;
			m_quizzVideoTexture.loop= true;
			m_quizzVideo.audio.loop	= true;
			m_quizzVideoTexture.Play();
			m_quizzVideo.audio.Play();
		}
		
		if( image != null )
		{
			m_quizzImage			= GameSingleton.Instance.InstantiateObject( image, true ) as GameObject;
		}
		
		return(true);
	}
	#endregion
 
	#region Time Management
	private void NewDay()
	{
		GameSingleton gs	= GameSingleton.Instance;
		// Rolls the clock over at the end of a day by removing one day from m_fTime.
		if( m_fTime >= m_fOneDayDuration )
		{
			m_nDay++;
			m_fTime			-= m_fOneDayDuration;
			
			ManagePillbox();
			
			// Reaching day 5 ends the level with type 3; otherwise the new day starts with the
			// pill available, the calendar updated and normal speed.
			if( m_nDay >= m_nDaysLimit )
			{
				LevelOver(3);
			}
			else
			{
				m_bCanAdministratePill = true;
				gs.Hud.TogglePillButton(true);
				gs.Hud.UpdateCalendar( m_nDay );
				gs.PlaySound("Calendar", false, true, -1);
				AccelerateTime( false );
			}
		}
	}
	
	/// <summary>
	/// Starts a pill: records its start, spends today's pill and blocks another until the next day.
	/// Returns false while paused.
	/// </summary>
	public override bool PillAdministration()
	{
		if(m_bPause)
			return false;
		
		m_fPillAdministrationStartTime = GameTime;
		m_bCanAdministratePill = false;
		m_bPills[m_nDay] = false;
		ManagePillbox();
		
		return(true);
	}
	
	/// <summary>
	/// Spreads one pill's effect over m_fPillAdministrationDuration seconds of GameTime: each frame
	/// passes fDeltaTime / 3, so the fractions over the window add up to about 1.
	/// </summary>
	private void PillAct( float fDeltaTime )
	{
		if( m_fPillAdministrationStartTime < 0 )
			return;
		
		if( GameTime >= m_fPillAdministrationStartTime + m_fPillAdministrationDuration )
		{
			// When the effect ends, time accelerates unless a quiz is waiting.
			if( !GameSingleton.Instance.Hud.IsQuizzButtonActive )
				AccelerateTime( true );
			
			m_fPillAdministrationStartTime = -1.0f;
		}
		else
		{
			EntityManager.Instance.PillAdministration( fDeltaTime / m_fPillAdministrationDuration );
			GameSingleton.Instance.Hud.PillAct();
		}
	}
	#endregion
	#region Level Over
	/// <summary>
	/// Low HP is checked first, so it loses even when bWin is set. LevelOver types are 0 win, 1 HP
	/// too low, 2 accelerating past day 3, and 3 from NewDay at the day limit.
	/// </summary>
	public override void CheckLevelOver( float fGoodCellsAvgHp, bool bWin )
	{
		if( fGoodCellsAvgHp <= m_fGoodCellsAvgHpWarning )
		{
			GameSingleton.Instance.PlaySound( "Warning", false, false, -1);
		}
		
		if( fGoodCellsAvgHp <= m_fGoodCellsAvgHpThreshold )
		{
			LevelOver(1);
		}
		else if (bWin)
		{
			LevelOver(0);
		}	
		else if( m_nDay > 3 && m_bAccelerateTime ) // Si on accélère et qu'on a pas gagné, il y aura une quickTime
		{
		   LevelOver(2);
		}
	}
	#endregion
	
	#region Quizzs
	/// <summary>
	/// Clears the quiz media, marks the quiz answered so it is not offered again, and returns its
	/// correct index through nRightAnswer. A right answer gives every entity HpBonus and withdraws
	/// the quiz; a wrong one leaves it current until its window runs out.
	/// </summary>
	public override bool QuizzAnswer( int nAnswer, ref int nRightAnswer )
	{
		if( m_quizzImage != null )
		{
			GameSingleton.Instance.DestroyObj( m_quizzImage.gameObject );
			m_quizzImage = null;
		}
		
		if( m_quizzVideo != null )
		{
			m_quizzVideo.audio.Stop();
			m_quizzVideoTexture.Stop();
			GameSingleton.Instance.DestroyObj( m_quizzVideo.gameObject );
			m_quizzVideo			= null;
			m_quizzVideoTexture		= null;
		}
		
		nRightAnswer				= m_quizzes[m_nCurrentQuizz].RightAnswer;
		m_quizzes[m_nCurrentQuizz].Answered = true;
		
		if( nAnswer == nRightAnswer )
		{
			foreach( KeyValuePair<string, Entity> entity in EntityManager.Instance.GetEntities() )
			{
				 entity.Value.HpBonus();
			}
			QuizzStop();
			return( true );
		}	
		
		return(false);
	}
	
	public override void QuizzEnd()
	{
		Hud hud			= GameSingleton.Instance.Hud;
		// Remet les bouts de code masqués
		hud.Pause( false );
		m_cellsObj.SetActiveRecursively( true );
		hud.RefreshGoodCellsHpBar();
		
		// Ferme le quizz
		hud.ShowHideQuizzHud( false );
		
		// Affiche la vue générale
			bool bNextDay = false;
			// Only when no pill is acting: with the pill button inactive and the day past noon
			// (43200 seconds) it jumps to the next day, otherwise it accelerates exactly when the
			// pill button is inactive.
			if( m_fPillAdministrationStartTime < 0 )
			{
				if( !hud.IsPillButtonActive && m_fTime > m_fOneDayDuration / 24f * 12f )
				{
					GoToNextDay();
					bNextDay = true;
				}
				else
				{
					AccelerateTime( !hud.IsPillButtonActive );
				}
			}
				
			hud.ShowHideLevelHud( true, bNextDay );
			
		HideInactiveCells();
		ManagePillbox();
	}
	
	private void GoToNextDay()
	{
		// Puts the clock at the end of the day so the next Update's NewDay starts the following
		// day.
		m_fTime		= m_fOneDayDuration;
		AccelerateTime( false );
	}
	
	public override void IncrementNumBadCells()
	{
		m_nBadCells++;
	}
	
	public override void IncrementNumGoodCells()
	{
		m_nGoodCells++;
	}
	
	private void QuizzStop()
	{
		// Withdraws the current quiz and hides its button.
		Hud hud	= GameSingleton.Instance.Hud;
		m_nCurrentQuizz = -1;
		hud.ToggleQuizzButton( false, false );
	}
	#endregion
	
	#region Utility
	private void AccelerateTime( bool bValue )
	{
		m_bAccelerateTime	= bValue;
	}
	
	public override float GetVulnerabilityOpacity( float fValue )
	{
		// Four steps: 0.6 gives 0.66 opacity and 0.8 size; below 0.25 gives 0 and 0.4.
		if( fValue >= 0.75f ) 	return 1.0f;
		if( fValue >= 0.50f ) 	return 0.66f;
		if( fValue >= 0.25f )	return 0.33f;
		return 0.0f;
	}
	
	public override float GetVulnerabilitySize( float fValue )
	{
		if( fValue >= 0.75f ) 	return 1.0f;
		if( fValue >= 0.50f ) 	return 0.8f;
		if( fValue >= 0.25f )	return 0.6f;
		return 0.4f;
	}
	
	public override bool IsPaused()
	{
		return( m_bPause );
	}
	private void LevelOver( int nType )
	{
		// Pauses the HUD and shows the end screen for nType; m_bPause is not changed here.
		GameSingleton.Instance.Hud.Pause(true);
		GameSingleton.Instance.Hud.EndLevel(nType);
	}
	#endregion
	
	#region pillbox
	private void ManagePillbox()
	{
		// Updates the HUD sprites named pill<d>, where the last character is the day index, e.g.
		// "pill3" is day 3. Taken pills are hidden; the rest play animation 1 if their day has
		// passed, else 0.
		PackedSprite[] _sprites = GameSingleton.Instance.Hud.Pills.GetComponentsInChildren<PackedSprite>();
		foreach( PackedSprite _sprite in _sprites )
		{
			if( _sprite.name.Length > 4 && _sprite.name.Substring( 0, 4 ) == "pill" )
			{
				int _nDay = int.Parse( _sprite.name.Substring( _sprite.name.Length - 1 ,1) );
				if( !m_bPills[_nDay] )
				{
					_sprite.gameObject.SetActiveRecursively( false );
				}
				else
				{
					_sprite.PlayAnim( _nDay < m_nDay ? 1 : 0 );
				}
			}
				
		}
	}
	#endregion
	
	#region cells visibility
	private	void	HideInactiveCells()
	{
		// Deactivates the objects of entities whose Active is false; QuizzEnd calls this after
		// reactivating all cells.
		foreach( KeyValuePair<string, Entity> entity in EntityManager.Instance.GetEntities() )
		{
			if( !entity.Value.Active )
				entity.Value.gameObject.SetActiveRecursively( false );
		}
	}
	#endregion

	public override void FadeBGMVolume(bool bFade)
	{
		GameSingleton.Instance.SetVolume( m_nLevelSound, bFade ? GameSingleton.BGM_VOLUME_FADED : GameSingleton.BGM_VOLUME);
	}
 
	#region Properties
	public override float GameTime
	{
		get
		{
			// Total in-game seconds divided by m_fTimeFactor; e.g. day 1 at noon gives 129600 /
			// 2400 = 54.
			return( ( m_nDay * m_fOneDayDuration + m_fTime) / m_fTimeFactor );
		}
	}
	
	public override float RealGameTime
	{
		get
		{
			// Total in-game seconds since the level started.
			return( ( m_nDay * m_fOneDayDuration + m_fTime) );
		}
	}
	
	public override int NumGoodCells
	{
		get
		{
			return( m_nGoodCells );
		}
	}
	
	public override int NumBadCells
	{
		get
		{
			return( m_nBadCells );
		}
	}
	
	public override float Helmet
	{
		get
		{
			return( m_fGoodCellsHelmet );
		}
	}
	
	public override float Shield
	{
		get
		{
			return( m_fGoodCellsShield );
		}
	}
	public override bool IsPillAdministrationPossible
	{
		get
		{
			return( m_bCanAdministratePill );
		}
	}
	public override bool IsQuizzActive
	{
		get
		{
			// True while a quiz is offered.
			return( m_nCurrentQuizz < 0 ? false : true );
		}
	}
	#endregion
}
