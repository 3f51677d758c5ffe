/*
 * Runs the game's on-screen interface: level, quiz, menu, rules, help and end-of-level panels, the
 * clock, calendar, day/night sprite and cell health bars. Init must be called before the rest,
 * because it builds the popup, dialog, calendar-flash and background objects and hooks every
 * button to its handler. Public methods set timestamps such as the calendar, sun and quiz-button
 * start times, where -1 means idle. Update reads those each frame and animates against
 * GameScene.GameTime until each one is reset to -1. Button handlers forward player actions to
 * GameSingleton and its GameScene, and the rules panel index and rules sound id are shared between
 * ShowRules, OnRulesPress, OnNextLevelPress and Update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Hud : MonoBehaviour
{
	/// <summary>
	/// Amount per second by which the flash grey drops back toward 0.5, so a flash started at 1
	/// fades out in 2 seconds.
	/// </summary>
	private const float m_fMaterialsToFlashFactor = 0.25f;
	/// <summary>
	/// Game seconds a sun or calendar zoom lasts before Update resets it.
	/// </summary>
	private const float m_fZoomDuration = 1.5f;
	/// <summary>
	/// Z the calendar returns to after its zoom pulls it forward to -5.
	/// </summary>
	private const float m_fCalendarDefaultZoomPosition = -2f;
	private const float m_fSunDefaultZoomPosition = -1f;
	private const float m_fCellsBarWidth = 322f;
	/// <summary>
	/// Seconds the calendar flash pulses in the centre before it starts flying back to the
	/// calendar.
	/// </summary>
	private const float m_fCalendarFlashWaitDuration = 2f;
	/// <summary>
	/// Half the pulse period: the triangle wave in Update goes 1 to 0 in this time and back to 1 in
	/// the next, so one full pulse takes 1 second.
	/// </summary>
	private const float m_fCalendarFlashLerpDuration = 0.5f;
	/// <summary>
	/// Seconds the quiz button waits after its first activation before sliding to its corner.
	/// </summary>
	private const float m_fQuizzButtonWaitDuration = 2f;
	private const float m_fQuizzButtonLerpDuration = 1f;
	/// <summary>
	/// Materials whose grey level is driven by m_fMaterialsToFlashColor: raised to 1 on a pill,
	/// then decayed in Update.
	/// </summary>
	public Material[] m_materialsToFlash;
    public TextPopup PopupPanelPrefab;
    public TextPopup DialogPanelPrefab;
    public PackedSprite CalendarFlashPrefab;
	public GameObject[] m_levelsBackgroundPrefabs;
    public GameObject m_menu;
    public GameObject m_level;
    public GameObject m_quizz;
    public GameObject m_accueil;
    public GameObject m_endLevel;
    public GameObject m_rules;
    public GameObject m_help;
    public GameObject m_pills;
    public GameObject m_clock;
	public GameObject m_rulesPanel;
    public TextPopup m_questionPanel;
    public TextPopup m_endLevelPanel; 
    public UIActionBtn m_menuUpButton;
    public UIActionBtn m_menuDownButton;
    public UIActionBtn m_quitButton;
    public UIActionBtn m_soundOnButton;
    public UIActionBtn m_soundOffButton;
    public UIActionBtn m_startButton;
    public UIActionBtn m_pillButton;
    public UIActionBtn m_rulesButton;
    public UIActionBtn m_rulesStartButton;
    public UIActionBtn m_quizzButton;
    public UIActionBtn m_beginButton;
	public UIActionBtn m_nextLevelButton;
	public UIActionBtn m_quizzContinueButton;
    public UIActionBtn m_levelContinueButton;
    public UIActionBtn m_levelRestartButton;
    public UIActionBtn m_helpButton; 
    public UIActionBtn m_exitHelpButton;
    public PackedSprite m_dayNight;
    public PackedSprite m_hoursSprite;
    public PackedSprite m_minutesSprite;
    public PackedSprite m_goodCellsBar;
    public PackedSprite m_badCellsBar;
    public PackedSprite m_calendar;
	public PackedSprite m_pillBar;
    public PackedSprite m_timeAcc;
    public UIActionBtn[] m_answers;
    public SpriteText m_levelText;
    public SpriteText m_beginText;
    public AudioClip[] m_rulesSounds;
	public PackedSprite[] m_helpPanels;
    /// <summary>
    /// Instances built from m_levelsBackgroundPrefabs in the same order, so index i matches the
    /// level number passed to ResetLevelHud.
    /// </summary>
    private List<GameObject> m_levelsBackground;
    private TextPopup m_popupPanel;
    private TextPopup m_dialogPanel;
    private PackedSprite m_calendarFlash;
    /// <summary>
    /// UV x of the bad cells bar read in Init; the bar's width changes are offset from this value.
    /// </summary>
    private float m_fStartBadCellsBarXUV;
    /// <summary>
    /// Whether the quiz button should be shown, blinking and spinning; Update only animates it
    /// while this is true.
    /// </summary>
    private bool m_bQuizzButtonActive;
    private bool m_bQuizzButtonOvered;
	/// <summary>
	/// Y positions of the pill bar, indexed by the day passed to UpdateCalendar, so valid days are
	/// 0 to 4.
	/// </summary>
	private float[] m_heightPillBarPositions = new float[] { 107f, 51f, -4f, -60f, -115f };
	/// <summary>
	/// Where the calendar flash ends its fly-back; its x and y are the lerp targets, and z is used
	/// directly from the start of the fly-back.
	/// </summary>
	private Vector3 m_calendarPosition = new Vector3( -512.5f, 140f, 490f );
	/// <summary>
	/// The x value is the calendar scale at rest, and the x/y midpoint (0.85) is the other end of
	/// the pulse.
	/// </summary>
	private Vector2 m_calendarScale = new Vector2( 0.7f, 1f );
	/// <summary>
	/// The x value is the normal sun scale, and y is the enlarged scale used during a zoom.
	/// </summary>
	private Vector2 m_sunScale = new Vector2( 1f, 1.4f );
	/// <summary>
	/// Corner position the quiz button slides to; the lerp starts from the origin on every axis.
	/// </summary>
	private Vector3 m_quizzButtonPosition = new Vector3( 512.5f, 240f, -50f );
	/// <summary>
	/// Current grey level of the flashed materials; 0.5 is rest, anything above makes Update fade
	/// it down.
	/// </summary>
	private float m_fMaterialsToFlashColor = 0.5f;
    /// <summary>
    /// Game time of the last blink toggle or pointer event on the quiz button; -1 lets the first
    /// toggle happen at once.
    /// </summary>
    private float m_fQuizzButtonLastStateTime = -1f;
    private float m_fCalendarZoomTime = -1f;
    private float m_fSunZoomTime = -1f;
    private float m_fQuizzButtonChangeStateDelay = 0.5f;
    /// <summary>
    /// Start of the calendar flash animation, or -1 when no flash runs.
    /// </summary>
    private float m_fCalendarFlashStartTime = -1f;
    /// <summary>
    /// Start of the quiz button slide, or -1 when no slide is pending.
    /// </summary>
    private float m_fQuizzButtonStartTime = -1f;
	/// <summary>
	/// Index of the rules panel shown; -1 means none, and each advance adds one before use.
	/// </summary>
	private int m_nCurrentRulesPanel = -1;
	/// <summary>
	/// Id returned by PlaySound for the current rules voice, or -1 when none is tracked.
	/// </summary>
	private int m_nCurrentRulesSound = -1;
	#region Public methods
    public void Init()
    {
		// Material 0 is set to white here, but the loop near the end of Init sets every material,
		// this one included, to the 0.5 grey.
		if ( m_materialsToFlash != null && m_materialsToFlash.Length > 0 )
			m_materialsToFlash[0].color = new Color( 1f, 1f, 1f );
		if ( PopupPanelPrefab != null )
			m_popupPanel = GameSingleton.Instance.InstantiateObject( PopupPanelPrefab, true ) as TextPopup;
		if ( DialogPanelPrefab != null )
			m_dialogPanel = GameSingleton.Instance.InstantiateObject( DialogPanelPrefab, false ) as TextPopup;
		if ( CalendarFlashPrefab != null )
        {
			// The flash object is created hidden; UpdateCalendar shows it and Update animates it.
			m_calendarFlash = GameSingleton.Instance.InstantiateObject( CalendarFlashPrefab, true ) as PackedSprite;
            m_calendarFlash.gameObject.SetActiveRecursively( false );
        }
		if ( m_levelsBackgroundPrefabs != null )
        {
			m_levelsBackground = new List<GameObject>();
			foreach ( GameObject GO in m_levelsBackgroundPrefabs )
            {
				// Each background is instantiated and hidden at once; ResetLevelHud later
				// activates only the one for the current level.
				m_levelsBackground.Add( GameSingleton.Instance.InstantiateObject( GO, true ) as GameObject );
                m_levelsBackground[m_levelsBackground.Count-1].SetActiveRecursively( false );
            }
        }
        m_menuUpButton.AddValueChangedDelegate( OnMenuUpPress );
        m_menuDownButton.AddValueChangedDelegate( OnMenuDownPress );
        m_quitButton.AddValueChangedDelegate( OnQuitPress );
        m_soundOnButton.AddValueChangedDelegate( OnSoundOnPress );
        m_soundOffButton.AddValueChangedDelegate( OnSoundOffPress );
        m_startButton.AddValueChangedDelegate( OnStartPress );
        m_pillButton.AddValueChangedDelegate( OnPillPress );
        m_rulesButton.AddValueChangedDelegate( OnRulesPress );
        m_rulesStartButton.AddValueChangedDelegate( OnRulesStartPress );
        m_quizzButton.AddValueChangedDelegate( OnQuizzPress );
        // The quiz button also gets a raw input delegate so hover state can stop its blinking.
        m_quizzButton.AddInputDelegate( OnQuizzInput );
        m_beginButton.AddValueChangedDelegate( OnBeginPress );
		m_nextLevelButton.AddValueChangedDelegate( OnNextLevelPress );
		m_quizzContinueButton.AddValueChangedDelegate( OnQuizzContinuePress );
        m_levelContinueButton.AddValueChangedDelegate( OnLevelContinuePress );
        m_levelRestartButton.AddValueChangedDelegate( OnLevelRestartPress );
        m_helpButton.AddValueChangedDelegate( OnHelpPress );
        m_exitHelpButton.AddValueChangedDelegate( OnExitHelpPress );
		for ( int i = 0; i < m_helpPanels.Length; i++ )
		{
			// Each help panel is expected to hold a UIActionBtn child, and all of them share one
			// handler that swaps panels.
			UIActionBtn helpNextButton = m_helpPanels[i].GetComponentInChildren<UIActionBtn>();
			helpNextButton.AddValueChangedDelegate( OnHelpNextPress );
		}
        foreach ( UIActionBtn button in m_answers )
            button.AddValueChangedDelegate( OnAnswerPress );
        // The end-level, rules, help, begin and quiz-continue elements start hidden and are shown
        // by EndLevel, ShowRules, ShowBeginButton and OnAnswerPress.
        m_endLevel.SetActiveRecursively( false );
        m_rules.SetActiveRecursively( false );
        m_help.SetActiveRecursively( false );
        m_beginButton.gameObject.SetActiveRecursively( false );
		m_quizzContinueButton.gameObject.SetActiveRecursively( false );
        ShowHideAccueilHud( false );
		foreach ( Material material in m_materialsToFlash )
			material.color = new Color( m_fMaterialsToFlashColor, m_fMaterialsToFlashColor, m_fMaterialsToFlashColor );
        // Must run before ResetLevelHud or RefreshBadCellsHpBar, which shift the bar's UV x
        // relative to this value.
        m_fStartBadCellsBarXUV = m_badCellsBar.GetUVs().x;
    }
    void Update()
    {
		// Fade of the pill flash: at 0.25 per second the grey goes from 1 to 0.5 in 2 seconds and
		// is clamped so it never goes under rest.
		if ( m_fMaterialsToFlashColor > 0.5f )
		{
			m_fMaterialsToFlashColor -= m_fMaterialsToFlashFactor * Time.deltaTime;
			if ( m_fMaterialsToFlashColor < 0.5f )
				m_fMaterialsToFlashColor = 0.5f;
			foreach ( Material material in m_materialsToFlash )
				material.color = new Color( m_fMaterialsToFlashColor, m_fMaterialsToFlashColor,
					m_fMaterialsToFlashColor );
		}
        if ( GameSingleton.Instance.GameScene != null && m_bQuizzButtonActive )
        {
            float fGameTime = GameSingleton.Instance.GameScene.GameTime;
            // The spinner sprite is a child of the quiz button; it is hidden while the scene is
            // paused and otherwise rotated 0.5 degrees per frame.
            PackedSprite ps = m_quizzButton.GetComponentInChildren<PackedSprite>();
            // Rotation
            if ( ps != null )
            {
                if ( GameSingleton.Instance.GameScene.IsPaused() )
                    ps.gameObject.SetActiveRecursively( false );
                else
                {
                    if ( !ps.gameObject.active )
                        ps.gameObject.SetActiveRecursively( true );
                    ps.transform.localRotation = ps.transform.localRotation * Quaternion.AngleAxis( -0.5f, Vector3.forward );
                }
            }
            // 1er etat
            if ( !m_bQuizzButtonOvered && fGameTime >= m_fQuizzButtonLastStateTime + m_fQuizzButtonChangeStateDelay )
            {
                if ( m_quizzButton.controlState == UIButton.CONTROL_STATE.NORMAL )
                    m_quizzButton.SetControlState( UIButton.CONTROL_STATE.OVER );
                else
                    m_quizzButton.SetControlState( UIButton.CONTROL_STATE.NORMAL );
                m_fQuizzButtonLastStateTime = GameSingleton.Instance.GameScene.GameTime;
            }
            // 2eme etat
            if ( m_fQuizzButtonStartTime >= 0f && fGameTime >= m_fQuizzButtonStartTime + m_fQuizzButtonWaitDuration )
            {
                float fCurrentLerpDuration = ( fGameTime - m_fQuizzButtonStartTime - m_fQuizzButtonWaitDuration ) / m_fQuizzButtonLerpDuration;
                if ( fCurrentLerpDuration >= 1f )
                {
                    // Clearing the start time ends the slide, and clamping t to 1 leaves the
                    // button exactly at its corner.
                    m_fQuizzButtonStartTime = -1f;
                    fCurrentLerpDuration = 1f;
                }
                m_quizzButton.transform.localPosition = new Vector3( Mathf.Lerp( 0f, m_quizzButtonPosition.x, fCurrentLerpDuration ),
                    Mathf.Lerp( 0f, m_quizzButtonPosition.y, fCurrentLerpDuration ),
                    Mathf.Lerp( 0f, m_quizzButtonPosition.z, fCurrentLerpDuration ) );
                ps.transform.localScale = Vector3.one * Mathf.Lerp( 1f, 0.35f, fCurrentLerpDuration );
            }
        }
        // Calendrier flash
        if ( GameSingleton.Instance.GameScene != null && m_fCalendarFlashStartTime >= 0f )
        {
            float fGameTime = GameSingleton.Instance.GameScene.GameTime;
            // Etape IV. Retour a la position du calendrier
            if ( fGameTime >= m_fCalendarFlashStartTime + m_fCalendarFlashWaitDuration )
            {
                // t grows from 0 to 1 over one second. Because each lerp starts from the current
                // scale instead of a fixed one, the scale closes part of the remaining gap every
                // frame and only lands on 0.7 when t reaches 1.
                float fCurrentLerpDuration = ( fGameTime - m_fCalendarFlashStartTime - m_fCalendarFlashWaitDuration ) / 1f;
                float fCurrentScale = Mathf.Lerp( m_calendarFlash.transform.localScale.x, m_calendarScale.x, fCurrentLerpDuration );
                m_calendarFlash.transform.localPosition = new Vector3( Mathf.Lerp( 0f, m_calendarPosition.x, fCurrentLerpDuration ), Mathf.Lerp( 0f, m_calendarPosition.y, fCurrentLerpDuration ), m_calendarPosition.z );
                m_calendarFlash.transform.localScale = new Vector3( fCurrentScale, fCurrentScale, fCurrentScale );
                PackedSprite[] psArray = m_calendarFlash.gameObject.GetComponentsInChildren<PackedSprite>();
                foreach ( PackedSprite ps in psArray )
                {
                    // Only the first child sprite named "bg" is scaled; it is given the same 0.7
                    // target as the parent.
                    if ( ps.name == "bg" )
                    {
                        fCurrentScale = Mathf.Lerp( ps.transform.localScale.x, m_calendarScale.x, fCurrentLerpDuration );
                        ps.transform.localScale = Vector3.one * fCurrentScale;
                        break;
                    }
                }
                // When the fly-back completes, the flash is hidden and its timer is cleared so
                // this block stops running.
                if ( fCurrentLerpDuration >= 1f )
                {
                    m_fCalendarFlashStartTime = -1f;
                    m_calendarFlash.gameObject.SetActiveRecursively( false );
                }
            }
            // Effet flash calendrier. Formule : abs( (time/0.5)%2-1 )
            else
            {
                // Triangle wave with a period of 1 s: 1 at 0 s elapsed, 0 at 0.5 s, 1 again at 1
                // s.
                float fCurrentLerp = Mathf.Abs( ( ( fGameTime - m_fCalendarFlashStartTime ) / m_fCalendarFlashLerpDuration ) % 2f - 1 );
                float fCurrentScale = Mathf.Lerp( m_calendarScale.x, ( m_calendarScale.x + m_calendarScale.y ) * .5f, fCurrentLerp );
                // The bg child's local scale divides out the parent scale so the bg on screen
                // follows its own lerp. At t=1 the parent is 0.85 and the bg 1, so 0.85 on screen;
                // at t=0 the parent is 0.7 and the bg 1/0.7, about 1.43, so 1.0 on screen. The
                // frame pulses between 0.7 and 0.85 while the bg pulses between 1.0 and 0.85.
                float fCurrentBGScale = 1f / fCurrentScale * Mathf.Lerp( m_calendarScale.y, ( m_calendarScale.x + m_calendarScale.y ) * .5f, fCurrentLerp );
                m_calendarFlash.transform.localScale = Vector3.one * fCurrentScale;
                PackedSprite[] psArray = m_calendarFlash.gameObject.GetComponentsInChildren<PackedSprite>();
                foreach ( PackedSprite ps in psArray )
                {
                    if ( ps.name == "bg" )
                    {
                        ps.transform.localScale = Vector3.one * fCurrentBGScale;
                        break;
                    }
                }
            }
        }
        // Fin des zooms
        if ( m_fSunZoomTime >= 0f && GameSingleton.Instance.GameScene.GameTime - m_fZoomDuration >= m_fSunZoomTime )
            ResetSunZoom();
        // Zooms started by ToggleDayNight and UpdateCalendar are undone 1.5 game seconds later.
        if ( m_fCalendarZoomTime >= 0f && GameSingleton.Instance.GameScene.GameTime - m_fZoomDuration >= m_fCalendarZoomTime )
            ResetCalendarZoom();
		// Regles, verif : fin son
		if ( m_nCurrentRulesSound >= 0 && !GameSingleton.Instance.IsSoundPlayed( m_nCurrentRulesSound ) )
			GameSingleton.Instance.GameScene.FadeBGMVolume( false );
    }
    /// <summary>
    /// Hiding calls ToggleQuizzButton with false, which clears m_bQuizzButtonActive, so a later
    /// show does not bring the quiz button back; it has to be re-enabled through ToggleQuizzButton.
    /// </summary>
    public void ShowHideLevelHud( bool bLevel, bool bShowCalendarFlash = false )
    {
        m_level.SetActiveRecursively( bLevel );
        m_calendarFlash.gameObject.SetActiveRecursively( bShowCalendarFlash );
        ToggleQuizzButton( ( bLevel ) ? m_bQuizzButtonActive : false, false );
    }
    public void ShowHideQuizzHud( bool bActivate )
    {
        m_quizz.SetActiveRecursively( bActivate );
    }
    public void ShowHideAccueilHud( bool bActivate, bool bSkin = false )
    {
        m_accueil.SetActiveRecursively( bActivate );
        // With bSkin, the first TextPopup under the home screen root has its skin refreshed.
        if ( bSkin )
            m_accueil.GetComponentInChildren<TextPopup>().UpdateSkin( false, -1 );
    }
	/// <summary>
	/// nType 0 is a win, which hides the restart button; 1, 2 and 3 pick one of three loss texts
	/// and hide the continue button. Any other value passes an empty text id.
	/// </summary>
	public void EndLevel( int nType )
    {
        // Activating the root recursively re-enables both end buttons first, so the switch only
        // has to hide the one that does not apply.
        m_endLevel.SetActiveRecursively( true );
        m_calendarFlash.gameObject.SetActiveRecursively( false );

        string sTxtId = String.Empty;
        switch ( nType )
        {
            case 0: 
                sTxtId = "TXT_WIN";
                m_levelRestartButton.gameObject.SetActiveRecursively( false );
                break;
            case 1: 
                sTxtId = "TXT_LOOSE_0";
                m_levelContinueButton.gameObject.SetActiveRecursively( false );
                break;
            case 2: 
                sTxtId = "TXT_LOOSE_1";
                m_levelContinueButton.gameObject.SetActiveRecursively( false );
                break;
            case 3: 
                sTxtId = "TXT_LOOSE_2";
                m_levelContinueButton.gameObject.SetActiveRecursively( false );
                break;
        }
        m_endLevelPanel.SetTextId( sTxtId, false );
        
    }
	/// <summary>
	/// Shows the dialog panel and hides the popup, so that between this method and ShowPopup only
	/// one of the two is visible at a time.
	/// </summary>
	public void ShowSentence( string sTxtId, float fArrowOffset = 0f, int nTalker = -1 )
    {
        m_popupPanel.ShowHide( false );
        Vector3 vPos = Vector3.zero;
		if ( nTalker >= 0 )
			m_dialogPanel.InitSkin( nTalker, fArrowOffset );
        m_dialogPanel.SetTextId( sTxtId, true );
        vPos = m_dialogPanel.transform.localPosition;
        // The dialog is reparented under this HUD before its local position is set, so the
        // coordinates are in HUD space.
        m_dialogPanel.transform.parent = this.transform;
        vPos.x = 0f;
        // The collider height is read after the new text is set. The panel centre is placed half
        // its height above -350; for a height of 200, y becomes -250.
        vPos.y = -350f + m_dialogPanel.m_boxCollider.size.y * 0.5f;
        m_dialogPanel.transform.localPosition = vPos;
        m_dialogPanel.ShowHide( true );
    }
    public void ShowPopup( string sTxtId, string sTitleId, bool bCharByChar )
    {
        m_dialogPanel.ShowHide( false );
        m_popupPanel.SetTitleId( sTitleId );
        m_popupPanel.SetTextId( sTxtId, false );
        if ( bCharByChar )
            m_popupPanel.DisplayTextCharByChar();
        m_popupPanel.ShowHide( true );
    }
	public void ShowRules()
	{
		// Opens the rules from the help button: the index advances from -1 to the first panel, and
		// the start button stays hidden until OnRulesPress runs past the last panel.
		m_rules.SetActiveRecursively( true );
		m_rulesStartButton.gameObject.SetActiveRecursively( false );
		m_nCurrentRulesPanel++;
		ShowRule();
		// The sound is picked by the same index as the panel, so the rules sound array is indexed
		// in step with the panels.
		if ( m_rulesSounds != null && m_rulesSounds.Length > 0 )
			m_nCurrentRulesSound = GameSingleton.Instance.PlaySound( m_rulesSounds[m_nCurrentRulesPanel], false, true, -1f );
    }
    public void ShowBeginButton()
    {
        m_popupPanel.ShowHide( false );
        m_dialogPanel.ShowHide( false );
        m_beginButton.gameObject.SetActiveRecursively( true );
        // Once the current level has reached the level count, the begin label reads restart;
        // OnBeginPress then returns to the home screen and puts the label back.
        if ( GameSingleton.Instance.CurrentLevel >= GameSingleton.Instance.NumLevels )
            m_beginText.Text = LangManager.Instance.GetString( "TXT_RESTART" );
    }
    #endregion
    #region Public getter/setter methods
    public GameObject Pills
    {
        get { return m_pills; }
    }
    #endregion
    #region UI Accessor methods
    public void TogglePillButton( bool bEnable )
    {
        m_pillButton.SetControlState( ( bEnable ) ? UIButton.CONTROL_STATE.NORMAL : UIButton.CONTROL_STATE.DISABLED );
    }
    public bool IsPillButtonActive
    {
        // Any state other than DISABLED, OVER included, counts as active.
        get { return ( m_pillButton.controlState == UIButton.CONTROL_STATE.DISABLED ) ? false : true; }
    }
    public void ToggleHelpButton( bool bEnable )
    {
        m_helpButton.SetControlState( ( bEnable ) ? UIButton.CONTROL_STATE.NORMAL : UIButton.CONTROL_STATE.DISABLED );
    }
    public void ToggleNextLevelButton( bool bEnable )
    {
        m_nextLevelButton.SetControlState( ( bEnable ) ? UIButton.CONTROL_STATE.NORMAL : UIButton.CONTROL_STATE.DISABLED );
    }
    /// <summary>
    /// Every call resets the hover flag and blink timer. bFirst places the button at the centre at
    /// full spinner scale and stamps the start time that Update uses for its delayed slide to the
    /// corner.
    /// </summary>
    public void ToggleQuizzButton( bool bEnable, bool bFirst )
    {
        m_bQuizzButtonActive = bEnable;
        m_bQuizzButtonOvered = false;
        m_fQuizzButtonLastStateTime = -1f;
        if ( !m_bQuizzButtonActive )
        {
            m_quizzButton.SetControlState( UIButton.CONTROL_STATE.DISABLED );
            m_quizzButton.gameObject.SetActiveRecursively( false );
        }
        else 
            m_quizzButton.gameObject.SetActiveRecursively( true );
        if ( bFirst )
        {
            m_fQuizzButtonStartTime = GameSingleton.Instance.GameScene.GameTime;
            m_quizzButton.transform.localPosition = new Vector3( 0f, 0f, -50f );
            m_quizzButton.GetComponentInChildren<PackedSprite>().transform.localScale = Vector3.one;
        }
    }
    /// <summary>
    /// Reads the control state, not m_bQuizzButtonActive, so Pause can make this false while the
    /// flag is still true.
    /// </summary>
    public bool IsQuizzButtonActive
    {
        get { return ( m_quizzButton.controlState == UIButton.CONTROL_STATE.DISABLED ) ? false : true; }
    }
    
    public void ToggleDayNight( bool bDay )
    {
        // Animation 0 is day and 1 is night. With a scene loaded, the sun is also enlarged to 1.4,
        // pulled to z -5 and timed, so Update calls ResetSunZoom 1.5 s later.
        m_dayNight.PlayAnim( bDay ? 0 : 1 );
        if ( GameSingleton.Instance.GameScene != null )
        {
            Vector3 vPos = m_dayNight.gameObject.transform.localPosition;
            m_dayNight.gameObject.transform.localScale = new Vector3( m_sunScale.y, m_sunScale.y, m_sunScale.y );
            m_dayNight.gameObject.transform.localPosition = new Vector3( vPos.x, vPos.y, -5f );
            m_fSunZoomTime = GameSingleton.Instance.GameScene.GameTime;
        }
    }
    public void ToggleTimeAcc( bool bValue )
    {
        if ( m_timeAcc.gameObject.active != bValue )
            m_timeAcc.gameObject.SetActiveRecursively( bValue );
    }
    /// <summary>
    /// The minute hand turns fTime/10 degrees and the hour hand fTime/120, so 3600 units make one
    /// full minute-hand turn and 43200 one hour-hand turn; at 3600 the hour hand sits at -30
    /// degrees.
    /// </summary>
    public void SetClockTime( float fTime )
    {
        if ( m_hoursSprite != null )
            m_hoursSprite.transform.localRotation = Quaternion.AngleAxis( -fTime / 120f, Vector3.forward );
        if ( m_minutesSprite != null )
            m_minutesSprite.transform.localRotation = Quaternion.AngleAxis( -fTime / 10f, Vector3.forward );
    }

    /// <summary>
    /// The new size is compared with the current x scale before it is written. Growing moves the
    /// clock 3 units toward negative z and shrinking moves it 3 back, and equal sizes leave z
    /// alone; the shift is relative, so repeated growth adds up.
    /// </summary>
    public void SetClockSize( float fSize )
    {
        // Changement position Z horologe
		if ( fSize > m_clock.transform.localScale.x )
			m_clock.transform.localPosition += -3f * Vector3.forward;
		else if ( fSize  < m_clock.transform.localScale.x )
			m_clock.transform.localPosition += 3f * Vector3.forward;
        m_clock.transform.localScale = new Vector3( fSize, fSize, fSize );
    }

    /// <summary>
    /// Type 0 shows the home text, 1 the dialog text for nLevel, and 2 the level label with
    /// nLevel+1, so level 0 reads as 1. Other types leave the text unchanged.
    /// </summary>
    public void SetLevelText( int nType, int nLevel = 0 )
    {
        switch ( nType )
        {
            case 0: 
                m_levelText.Text = LangManager.Instance.GetString( "TXT_ACCUEIL" );
                break;
            case 1: 
                // The key is built by plain concatenation, so nLevel 2 gives "TXT_DIALOG_02" and
                // nLevel 10 gives "TXT_DIALOG_010".
                m_levelText.Text = LangManager.Instance.GetString( "TXT_DIALOG_0" + nLevel );
                break;
            case 2: 
                m_levelText.Text = LangManager.Instance.GetString( "TXT_LEVEL" ) + " " + ( nLevel + 1 );
                break;
        }
    }
    /// <summary>
    /// Without a scene only the day frame changes. With one, the calendar zooms to z -5, the flash
    /// restarts from the centre with the same day frame, and the pill bar moves to that day's slot,
    /// so nDay must index m_heightPillBarPositions.
    /// </summary>
    public void UpdateCalendar( int nDay )
    {
        m_calendar.PlayAnim( nDay );
        if ( GameSingleton.Instance.GameScene != null )
        {
            Vector3 vPos = m_calendar.gameObject.transform.localPosition;
            m_calendar.gameObject.transform.localPosition = new Vector3( vPos.x, vPos.y, -5f  );
            m_fCalendarZoomTime = GameSingleton.Instance.GameScene.GameTime;
            // The flash is recentred before its start time is stamped, because both of Update's
            // phases lerp its position from the origin.
            m_calendarFlash.transform.localPosition = new Vector3( 0f, 0f, m_calendarFlash.transform.localPosition.z );
            m_calendarFlash.gameObject.SetActiveRecursively( true );
            m_calendarFlash.PlayAnim( nDay );
            m_fCalendarFlashStartTime = GameSingleton.Instance.GameScene.GameTime;
			m_pillBar.transform.localPosition = new Vector3( 0f, m_heightPillBarPositions[nDay], 0f );
        }
    }
    private void ResetCalendarZoom()
    {
        Vector3 vPos = m_calendar.gameObject.transform.localPosition;
        m_calendar.gameObject.transform.localPosition = new Vector3( vPos.x, vPos.y, m_fCalendarDefaultZoomPosition );
        m_fCalendarZoomTime = -1f;
    }
    private void ResetSunZoom()
    {
        Vector3 vPos = m_dayNight.gameObject.transform.localPosition;
        m_dayNight.gameObject.transform.localScale = new Vector3( m_sunScale.x, m_sunScale.x, m_sunScale.x );
        m_dayNight.gameObject.transform.localPosition = new Vector3( vPos.x, vPos.y, m_fSunDefaultZoomPosition );
        m_fSunZoomTime = -1f;
    }
	#endregion
	#region Events
	/// <summary>
	/// Returns every level element to its start state. Rules panel -1 makes the next ShowRules
	/// start at the first panel.
	/// </summary>
	public void ResetLevelHud(int nLevel)
    {
        // Patch generique
        TogglePillButton( true );
        ToggleQuizzButton( false, false );
        ToggleHelpButton( true );
        ToggleNextLevelButton( true );
        m_timeAcc.gameObject.SetActiveRecursively( false );
        m_calendarFlash.gameObject.SetActiveRecursively( false );
        m_rulesStartButton.Text = LangManager.Instance.GetString( "TXT_BEGIN" );
        m_nCurrentRulesPanel = -1;
        float fCellsBarWidth = 0.31445312f;
        // Barre de vie bonnes cellules
        Rect r = m_goodCellsBar.GetUVs();
        r.width = fCellsBarWidth;
        m_goodCellsBar.SetUVs( r );
        // Barre de vie mauvaises cellules
        r = m_badCellsBar.GetUVs();
        r.x = m_fStartBadCellsBarXUV;
        r.width = fCellsBarWidth;
        m_badCellsBar.SetUVs( r );
        ResetCalendarZoom();
        ResetSunZoom();
        // Only the background whose index equals nLevel is shown; a level with no matching
        // background leaves them all hidden.
        for ( int i = 0; i < m_levelsBackground.Count; i++ )
        {
            if ( i == nLevel )
                m_levelsBackground[i].SetActiveRecursively( true );
            else
                m_levelsBackground[i].SetActiveRecursively( false );
        }
        // The pill bar goes back to day 0's slot.
        m_pillBar.transform.localPosition = new Vector3( 0f, m_heightPillBarPositions[0], 0f );
    }
    /// <summary>
    /// Assumes m_answers holds at least three buttons; question text goes through the panel,
    /// answers through LangManager lookups.
    /// </summary>
    public void SetQuizzTexts( string sQuestionId, string sAnswerId1, string sAnswerId2, string sAnswerId3 )
    {
        LangManager lm = LangManager.Instance;
        m_questionPanel.SetTextId( sQuestionId, false );
        m_answers[0].Text = lm.GetString( sAnswerId1 );
        m_answers[1].Text = lm.GetString( sAnswerId2 );
        m_answers[2].Text = lm.GetString( sAnswerId3 );
    }
    #region Menu
    /// <summary>
    /// Coroutine that slides the menu 100 units per second between y -450 (hidden) and -400
    /// (shown), so a full slide takes half a second.
    /// </summary>
    private IEnumerator ShowMenu( bool bShow )
    {
        if ( bShow )
        {
            m_menu.SetActiveRecursively( true );
            // Activating the menu turns on both sound buttons, so the one that does not match the
            // current volume is hidden again: when muted only the sound-off button stays,
            // otherwise only the sound-on button.
            if ( AudioListener.volume == 0f )
                m_soundOnButton.gameObject.SetActiveRecursively( false );
            else
                m_soundOffButton.gameObject.SetActiveRecursively( false );
        }
        while ( bShow ? m_menu.transform.localPosition.y < -400f : m_menu.transform.localPosition.y > -450f )
        {
            m_menu.transform.localPosition += Vector3.up * Time.deltaTime * ( bShow ? 100f : -100f );
            yield return new WaitForFixedUpdate();
        }
        // Showing snaps y to exactly -400 after the loop overshoots; hiding deactivates the menu
        // once it is at or below -450.
        if ( !bShow )
            m_menu.SetActiveRecursively( false );
        else
            m_menu.transform.localPosition = new Vector3( m_menu.transform.localPosition.x, -400f, m_menu.transform.localPosition.z );
    }
    private void OnMenuUpPress( IUIObject obj )
    {
        m_menuUpButton.gameObject.SetActiveRecursively( false );
        m_menuDownButton.gameObject.SetActiveRecursively( true );
        // The coroutine is started by name so the slide in the other direction can be stopped
        // first; a reversal continues from the menu's current y.
        StopCoroutine( "ShowMenu" );
        StartCoroutine( "ShowMenu", true );
    }
    private void OnMenuDownPress( IUIObject obj )
    {
        m_menuUpButton.gameObject.SetActiveRecursively( true );
        m_menuDownButton.gameObject.SetActiveRecursively( false );
        StopCoroutine( "ShowMenu" );
        StartCoroutine( "ShowMenu", false );
    }
    private void OnQuitPress( IUIObject obj )
    {
        Application.Quit();
    }
    private void OnSoundOnPress( IUIObject obj )
    {
        // Pressing the sound-on button mutes the whole audio listener and swaps in the sound-off
        // button, which restores volume 1.
        AudioListener.volume = 0f;
        m_soundOnButton.gameObject.SetActiveRecursively( false );
        m_soundOffButton.gameObject.SetActiveRecursively( true );
    }
    private void OnSoundOffPress( IUIObject obj )
    {
        AudioListener.volume = 1f;
        m_soundOnButton.gameObject.SetActiveRecursively( true );
        m_soundOffButton.gameObject.SetActiveRecursively( false );
    }
    #endregion
    private void OnStartPress( IUIObject obj )
    {
		GameSingleton.Instance.StopSound( -1 );
        GameSingleton.Instance.InitDialog( 0 );
    }
    private void OnPillPress( IUIObject obj )
    {
        // When the scene refuses the pill nothing changes; otherwise the button is disabled and
        // the material flash starts at full brightness for Update to fade.
        if ( !GameSingleton.Instance.GameScene.PillAdministration() )
            return;
        TogglePillButton( false );
		m_fMaterialsToFlashColor = 1f;
    }
    public void InitPopupSkin()
    {
        m_popupPanel.InitSkin( 0, 0f );
    }
    // Actions des pilules envoyees par level.cs
    public void PillAct()
    {
        // Good cells are refreshed first; the scene gets the good-cell health fraction and whether
        // no active bad cell is left.
        GameSingleton.Instance.GameScene.CheckLevelOver( RefreshGoodCellsHpBar(), RefreshBadCellsHpBar() );
    }
    /// <summary>
    /// Sums the HP of active BadCell entities and divides by NumBadCells and by 100, so 3 cells
    /// holding 150 HP give 0.5. A total of zero or less becomes 0.0001 so the bar keeps a tiny
    /// width. Returns true only when no active BadCell exists; an active one at 0 HP still makes it
    /// false.
    /// </summary>
    public bool RefreshBadCellsHpBar()
    {
        Dictionary<string, Entity> entityDict = EntityManager.Instance.GetEntities();
        int nCellCount = GameSingleton.Instance.GameScene.NumBadCells;
        float fHp = 0f;
        bool bNull = true;
        foreach ( var entity in entityDict )
        {
            if ( entity.Value.Active && entity.Value is BadCell )
            {
                fHp += entity.Value.HP;
                bNull = false;
            }
        }
        if ( fHp <= 0f )
            fHp = 0.0001f;
        else
            fHp = fHp / nCellCount * 0.01f;
        float fBadCellsBarWidth = 0.31445312f;
        // Applique la nouvelle taille de la barre a l'uv
        Rect rUVs = m_badCellsBar.GetUVs();
        // The UV x moves right as the width shrinks, so the bar keeps its right end fixed; at 0.5
        // the x moves by half the full width.
        rUVs.x = m_fStartBadCellsBarXUV + fBadCellsBarWidth * ( 1f - fHp );
        rUVs.width = fBadCellsBarWidth * fHp;
        m_badCellsBar.SetUVs( rUVs );
        return bNull;
    }
    /// <summary>
    /// Same sum for active GoodCell entities, without a floor, so zero health gives zero width. The
    /// bar shrinks from its right end because its UV x is left untouched, and the fraction is
    /// returned to the caller.
    /// </summary>
    public float RefreshGoodCellsHpBar()
    {
        Dictionary<string, Entity> entityDict = EntityManager.Instance.GetEntities();
        int nCellCount = GameSingleton.Instance.GameScene.NumGoodCells;
        float fHp = 0f;
        foreach ( var entity in entityDict )
        {
            if ( entity.Value.Active && entity.Value is GoodCell )
                fHp += entity.Value.HP;
        }
        fHp = fHp / nCellCount * 0.01f;
        float fGoodCellsBarWidth = 0.31445312f;
        // Applique la nouvelle taille de la barre a l'uv
        Rect rUVs = m_goodCellsBar.GetUVs();
        rUVs.width = fGoodCellsBarWidth * fHp;
        m_goodCellsBar.SetUVs( rUVs );
        return fHp;
    }
    private void OnLevelContinuePress( IUIObject obj )
    {
        m_endLevel.SetActiveRecursively( false );
        GameSingleton gs = GameSingleton.Instance;
        // Continuing after a win opens the dialog of the following level; restart reloads the
        // current one.
        gs.InitDialog( gs.CurrentLevel + 1 );
    }
    private void OnLevelRestartPress( IUIObject obj )
    {
        GameSingleton gs = GameSingleton.Instance;
        m_endLevel.SetActiveRecursively( false );
        gs.InitLevel( gs.CurrentLevel );
    }
    private void OnHelpPress( IUIObject obj )
    {
        // Ignored while paused, which also covers presses made while the rules are already open.
        if ( GameSingleton.Instance.GameScene.IsPaused() )
            return;
		Pause( true );
		ShowRules();
    }
    private void OnExitHelpPress( IUIObject obj )
    {
        m_help.gameObject.SetActiveRecursively( false );
		Pause( false );
    }
	private void OnHelpNextPress( IUIObject obj )
	{
		// Flips the active state of every help panel, so with one of two panels visible each press
		// swaps which one shows.
		for ( int i = 0; i < m_helpPanels.Length; i++ )
    	{
    		if ( m_helpPanels[i].gameObject.active )
    			m_helpPanels[i].gameObject.SetActiveRecursively( false );
			else
				m_helpPanels[i].gameObject.SetActiveRecursively( true );
    	}
	}
	/// <summary>
	/// Pauses or resumes the scene and sets button states. On resume the quiz and pill buttons
	/// return to NORMAL only if the scene reports a quiz active or a pill possible, and they stay
	/// DISABLED otherwise. Without a scene both follow the pause state, and help always does.
	/// </summary>
	public void Pause( bool bPause )
	{
		GameScene gs = GameSingleton.Instance.GameScene;
        if ( gs != null )
            gs.Pause( bPause );
        UIButton.CONTROL_STATE state = ( bPause ) ? UIButton.CONTROL_STATE.DISABLED : UIButton.CONTROL_STATE.NORMAL;
        // L'etat du quizz et la pilule affectent l'etat du bouton
        if ( gs != null )
        {
            m_quizzButton.SetControlState( ( gs.IsQuizzActive ) ? state : UIButton.CONTROL_STATE.DISABLED );
            m_pillButton.SetControlState( ( gs.IsPillAdministrationPossible ) ? state : UIButton.CONTROL_STATE.DISABLED );
        }
        else
        {
            m_quizzButton.SetControlState( state );
            m_pillButton.SetControlState( state );
        }
        m_helpButton.SetControlState( state );
	}
    /// <summary>
    /// Stops the current voice, advances the panel, and either shows the next panel or, in a Level
    /// scene past panel 3, closes the sequence. Outside a Level the index keeps growing and
    /// ShowRule then hides every panel.
    /// </summary>
    private void OnRulesPress( IUIObject obj )
    {
		if ( m_nCurrentRulesSound >= 0 )
			GameSingleton.Instance.StopSound( m_nCurrentRulesSound );
		m_nCurrentRulesPanel++;
		if ( GameSingleton.Instance.GameScene is Level && m_nCurrentRulesPanel > 3 )
		{
			// Closing resets both indices so the next ShowRules starts at the first panel, and
			// shows the start button that leads to OnRulesStartPress.
			m_nCurrentRulesSound = -1;
			m_nCurrentRulesPanel = -1;
			m_rulesPanel.SetActiveRecursively( false );
			m_rulesStartButton.gameObject.SetActiveRecursively( true );
			GameSingleton.Instance.PlaySound( Resources.Load( "Sounds/SFX/POP_Info_close_s" ) as AudioClip, false, true, -1f );
			GameSingleton.Instance.GameScene.FadeBGMVolume( false );
		}
		else
		{
			ShowRule();
			// A voice plays only while the index is inside the sound array, and the background
			// music is faded while it plays; Update fades it back once the voice has ended.
			if ( m_rulesSounds != null && m_nCurrentRulesPanel < m_rulesSounds.Length )
			{
				m_nCurrentRulesSound = GameSingleton.Instance.PlaySound( m_rulesSounds[m_nCurrentRulesPanel], false, true, -1f );
				GameSingleton.Instance.GameScene.FadeBGMVolume( true );
			}
		}
    }
	private void ShowRule()
	{
		// Inactive children are included, so panels hidden earlier can be shown again. Only the
		// child at the current index is active; -1 or an index past the end hides them all.
		PackedSprite[] allRules = m_rulesPanel.GetComponentsInChildren<PackedSprite>( true );
		for ( int i = 0; i < allRules.Length; i++ )
			allRules[i].gameObject.SetActiveRecursively( i == m_nCurrentRulesPanel );
	}
    private void OnRulesStartPress( IUIObject obj )
    {
        m_rules.SetActiveRecursively( false );
        // Later openings of the rules show "continue" on this button until ResetLevelHud sets it
        // back to begin.
        m_rulesStartButton.Text = LangManager.Instance.GetString( "TXT_CONTINUE" );
        Pause( false );
    }
    /// <summary>
    /// MOVE marks the pointer as over the button and MOVE_OFF clears it. Every event restamps the
    /// blink timer, so blinking resumes 0.5 s after the pointer leaves.
    /// </summary>
    private void OnQuizzInput( ref POINTER_INFO ptr )
    {
        if ( ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE )
            m_bQuizzButtonOvered = true;
        if ( ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF )
            m_bQuizzButtonOvered = false;
        m_fQuizzButtonLastStateTime = GameSingleton.Instance.GameScene.GameTime;
    }
    private void OnQuizzPress( IUIObject obj )
    {
        // When the scene refuses the quiz nothing changes. Otherwise the question panel goes back
        // to y 280 and the answers are re-enabled and set back to white, undoing OnAnswerPress,
        // before the level HUD is swapped for the quiz HUD.
        if ( !GameSingleton.Instance.GameScene.Quizz() )
            return;
        m_questionPanel.transform.localPosition = new Vector3( 0f, 280f, 0f );
        for ( int i = 0; i < m_answers.Length; i++ )
        {
            m_answers[i].SetControlState( UIButton.CONTROL_STATE.NORMAL );
            m_answers[i].SetColor( new Color( 1f, 1f, 1f, 1f ) );
        }
        ToggleQuizzButton( false, false );
        ShowHideLevelHud( false );
        ShowHideQuizzHud( true );
    }
    public void OnBeginPress( IUIObject obj )
    {
        GameSingleton gs = GameSingleton.Instance;
        int nLevel = gs.CurrentLevel;
        // Still some level to do
        if ( nLevel < gs.NumLevels )
            gs.InitLevel( nLevel );
        // Accueil, auquel cas retour au debut
        else
        {
            m_beginText.Text = LangManager.Instance.GetString( "TXT_BEGIN" );
            gs.InitAccueil();
        }
        m_beginButton.gameObject.SetActiveRecursively( false );
    }

	private void OnNextLevelPress( IUIObject obj )
    {
        GameSingleton gs = GameSingleton.Instance;
		if ( m_nCurrentRulesSound >= 0 )
		{
			gs.StopSound( m_nCurrentRulesSound );
			m_nCurrentRulesSound = -1;
		}
		m_rules.SetActiveRecursively( false );
        gs.InitDialog( gs.CurrentLevel + 1 );
    }

	private void OnQuizzContinuePress( IUIObject obj )
    {
        obj.gameObject.SetActiveRecursively( false );
        GameSingleton.Instance.GameScene.QuizzEnd();
    }

    private void OnAnswerPress( IUIObject obj )
    {
        GameSingleton gs = GameSingleton.Instance;
        // The chosen index comes from the last character of the button's name minus one, so
        // "Answer2" gives 1; a name not ending in a digit makes int.Parse throw.
        int nChosen = int.Parse( obj.name.Substring( obj.name.Length - 1 ) ) - 1;
        int nCorrect = 0;
        // QuizzAnswer reports whether the choice is right and writes the correct index into
        // nCorrect.
        bool bValid = GameSingleton.Instance.GameScene.QuizzAnswer( nChosen, ref nCorrect );
        m_quizzContinueButton.gameObject.SetActiveRecursively( true );
        // The question panel switches to the level's explanation text, e.g. "TXT_EXP1_00" for
        // level 1, and moves down to y 200.
        m_questionPanel.SetTextId( "TXT_EXP" + gs.CurrentLevel + "_00", false );
        m_questionPanel.transform.localPosition = new Vector3( 0f, 200f, 0f );
        // All answers are disabled. The chosen one turns green when valid and red when not, and
        // any other answer whose index equals nCorrect turns green, so a wrong pick shows both
        // colours.
        for ( int i = 0; i < m_answers.Length; i++ )
        {
            m_answers[i].SetControlState( UIButton.CONTROL_STATE.DISABLED );
            if ( i == nChosen )
            {
                if ( bValid )
                    m_answers[i].SetColor( new Color( 0f, 1f, 0f, 1f ) );
                else
                    m_answers[i].SetColor( new Color( 1f, 0f, 0f, 1f ) );
            }
            else if ( i == nCorrect )
                m_answers[i].SetColor( new Color( 0f, 1f, 0f, 1f ) );
        }
    }
    #endregion
}
