using UnityEngine;
using System.Collections.Generic;

/*! \brief The game : runs the title screen, the dialogs and the levels, and plays the sounds */
public class GameSingleton : MonoBehaviour
{
	public const float BGM_VOLUME = 0.6f; /**< Background music's volume */
	public const float BGM_VOLUME_FADED = 0.2f; /**< Background music's volume under a voice */
	private const int m_nNumLevels = 3; /**< Levels 0..2, dialog 3 is the ending */
	
	public Hud m_hud; /**< The HUD */
	public Camera m_camera; /**< The GUI camera */
	private GameScene m_gameScene; /**< Title, dialog or level running */
	private int m_nCurrentLevel; /**< Level (or dialog) number */
	private Dictionary<int, AudioSource> m_sounds = new Dictionary<int, AudioSource>(); /**< Sounds played, by id */
	private int m_nNextSound; /**< Next sound's id */
	private bool m_bFullScreen; /**< Full screen at the last frame */
	
	private static GameSingleton m_instance = null;
	
	void Awake()
	{
		m_instance = this;
	}
	
	void Start()
	{
		Debug.Log( "Language : " + LangManager.Instance.GetCurrentLanguageName() );
		m_bFullScreen = Screen.fullScreen;
		SuperCamera.CheckResolution( m_bFullScreen );
		m_hud.Init();
		InitAccueil();
	}
	
	void Update()
	{
		SuperCamera.CheckFullScreen( m_bFullScreen );
		m_bFullScreen = Screen.fullScreen;
		if( m_gameScene != null )
			m_gameScene.Update();
	}
	
	#region Scenes
	/*! Title screen */
	public void InitAccueil()
	{
		DestroyScene();
		m_nCurrentLevel = 0;
		m_hud.ShowHideLevelHud( false );
		m_hud.ShowHideQuizzHud( false );
		m_hud.ShowHideAccueilHud( true, true );
		m_hud.ToggleHelpButton( false );
		m_hud.ToggleNextLevelButton( false );
		m_hud.SetLevelText( 0 );
		PlaySound( "Accueil", true, true, BGM_VOLUME );
		m_gameScene = new GameScene();
	}
	
	/*! Dialog before the level nLevel (3 : the ending) */
	public void InitDialog( int nLevel )
	{
		DestroyScene();
		m_nCurrentLevel = nLevel;
		m_gameScene = new Dialog( nLevel );
	}
	
	/*! Level nLevel, for the first time unless it is the running one */
	public void InitLevel( int nLevel )
	{
		bool bFirstTry = !( m_gameScene is Level ) || m_nCurrentLevel != nLevel;
		DestroyScene();
		m_nCurrentLevel = nLevel;
		m_gameScene = new Level( nLevel, bFirstTry );
	}
	
	/*! Dialog's next state */
	public void UpdateDialog()
	{
		m_gameScene.UpdateDialog();
	}
	
	private void DestroyScene()
	{
		if( m_gameScene != null )
			m_gameScene.Destroy();
		m_gameScene = null;
	}
	#endregion
	
	#region Objects
	/*! Instantiate a prefab (GameObject or component), under the GUI camera when bAttach */
	public Object InstantiateObject( Object obj, bool bAttach )
	{
		Object instance = Object.Instantiate( obj );
		GameObject go = instance as GameObject;
		if( instance is Component )
			go = ( (Component)instance ).gameObject;
		if( go != null )
			AttachObject( go, bAttach );
		return( instance );
	}
	
	/*! Put the object under the GUI camera when bAttach, at the root otherwise */
	public void AttachObject( GameObject go, bool bAttach )
	{
		go.transform.parent = bAttach ? m_camera.transform : null;
	}
	
	public void DestroyObj( GameObject go )
	{
		if( go != null )
			Destroy( go );
	}
	#endregion
	
	#region Sounds
	/*! Play a sound from Resources/Sounds */
	public int PlaySound( string sName, bool bLoop, bool bRestart, float fVolume )
	{
		return( PlaySound( Resources.Load( "Sounds/" + sName ) as AudioClip, bLoop, bRestart, fVolume ) );
	}
	
	/*! Play a clip and return its id (-1 without clip); a volume below 0 is full volume;
	 * unless bRestart, a clip already playing goes on and keeps its id */
	public int PlaySound( AudioClip clip, bool bLoop, bool bRestart, float fVolume )
	{
		if( clip == null )
			return( -1 );
		foreach( KeyValuePair<int, AudioSource> sound in new List<KeyValuePair<int, AudioSource>>( m_sounds ) )
		{
			if( !sound.Value.isPlaying )
			{
				Destroy( sound.Value );
				m_sounds.Remove( sound.Key );
			}
			else if( !bRestart && sound.Value.clip.name == clip.name )
			{
				return( sound.Key );
			}
		}
		AudioSource source = gameObject.AddComponent<AudioSource>();
		source.clip = clip;
		source.loop = bLoop;
		source.volume = fVolume < 0.0f ? 1.0f : fVolume;
		source.Play();
		m_sounds[m_nNextSound] = source;
		return( m_nNextSound++ );
	}
	
	/*! Stop a sound, or all of them with -1 */
	public void StopSound( int nId )
	{
		foreach( KeyValuePair<int, AudioSource> sound in m_sounds )
		{
			if( nId < 0 || sound.Key == nId )
				sound.Value.Stop();
		}
	}
	
	public bool IsSoundPlayed( int nId )
	{
		AudioSource source;
		return( m_sounds.TryGetValue( nId, out source ) && source.isPlaying );
	}
	
	public void SetVolume( int nId, float fVolume )
	{
		AudioSource source;
		if( m_sounds.TryGetValue( nId, out source ) )
			source.volume = fVolume;
	}
	#endregion
	
	#region Properties
	public static GameSingleton Instance
	{
		get
		{
			return( m_instance );
		}
	}
	
	public Hud Hud
	{
		get
		{
			return( m_hud );
		}
	}
	
	/*! The GUI camera */
	public Camera Camera
	{
		get
		{
			return( m_camera );
		}
	}
	
	public GameScene GameScene
	{
		get
		{
			return( m_gameScene );
		}
	}
	
	public int NumLevels
	{
		get
		{
			return( m_nNumLevels );
		}
	}
	
	public int CurrentLevel
	{
		get
		{
			return( m_nCurrentLevel );
		}
	}
	#endregion
}
