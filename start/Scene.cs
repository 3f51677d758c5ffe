// The Unity player's part: builds the game's scene (the objects that the scripts look up, with the
// fields that Unity's inspector would fill), runs frames, hands clicks to the buttons and tells what is
// on screen. The start program and the tests both run the game through it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// Builds the game's objects with the fields an inspector would fill, runs fixed-length frames and
/// turns what is on screen into text; Build must run before Wait, Click or Describe, because they
/// read GameSingleton.Instance and the objects it makes.
/// </summary>
public static class Scene
{
	/// <summary>
	/// Every Engine.Step advances time by this much, so a wait of 1 second is 50 frames.
	/// </summary>
	public const float FRAME = 0.02f; /**< A frame's length in seconds */

	/// <summary>
	/// Must be set before Popup runs, because each popup's PanelSkin takes it as its sprite prefab.
	/// </summary>
	private static PackedSprite s_panelSprite;

	/*! A fresh player: the scene built and awake, GameSingleton not yet started (the first frame starts it) */
	public static GameSingleton Build(int nWidth = 1280, int nHeight = 800, bool bFullScreen = false)
	{
		// Invariant culture makes numbers parse and print with a dot, whatever the machine's
		// locale, for the typed wait seconds and the level line's numbers alike.
		CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		Engine.Reset();
		Engine.SetScreen(nWidth, nHeight, bFullScreen);
		SuperCamera.m_bLoaded = false;
		// The EntityManager singleton outlives a rebuild, so cells or NPCs from an earlier build
		// are destroyed and forgotten before the new scene starts.
		EntityManager.Instance.ClearEntities();
		// The camera scene is only registered by name here; it is built later, when something
		// loads "CameraScene".
		Engine.RegisterScene("CameraScene", BuildCameraScene);
		Engine.LoadScene(BuildGameScene);
		return GameSingleton.Instance;
	}

	/*! Runs the game's frames for fSeconds (one frame at least), until Quit */
	public static void Wait(float fSeconds)
	{
		// Rounds to whole frames with at least one, so wait 0 still runs a frame and wait 1 runs
		// 50.
		int nFrames = Math.Max(1, (int)Math.Round(fSeconds / FRAME));
		for (int i = 0; i < nFrames && !Engine.QuitRequested; ++i)
			Engine.Step(FRAME);
	}

	/*! Presses and releases the visible button of that name, then runs a frame; false when there is none */
	public static bool Click(string sName)
	{
		UIButton button = FindButton(sName);
		if (button == null)
			return false;
		// A press followed by a tap on the same pointer acts as a full press and release; the
		// frame after it lets the game react before the screen is described.
		POINTER_INFO ptr = new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.PRESS };
		button.OnInput(ref ptr);
		ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
		button.OnInput(ref ptr);
		Wait(FRAME);
		return true;
	}

	public static UIButton FindButton(string sName)
	{
		// Returns the first match in Engine.Objects order, so among visible buttons with the same
		// name, such as the next buttons of several popups, the earliest one is pressed.
		foreach (GameObject go in Engine.Objects)
		{
			UIButton button = go.GetComponent<UIButton>();
			if (go.active && go.name == sName && button != null && !button.IsHidden())
				return button;
		}
		return null;
	}

	/*! What is on screen: visible texts and buttons, the dialog's or the quizz's objects, the level's gauges */
	public static string Describe()
	{
		StringBuilder screen = new StringBuilder();
		GameSingleton game = GameSingleton.Instance;
		foreach (GameObject go in Engine.Objects)
		{
			if (!go.active)
				continue;
			SpriteText text = go.GetComponent<SpriteText>();
			UIButton button = go.GetComponent<UIButton>();
			// A label whose parent is a button is skipped here, because the button line already
			// prints that button's text; newlines are escaped so each text stays on one output
			// line.
			if (text != null && text.Text != string.Empty && (go.transform.parent == null || go.transform.parent.GetComponent<UIButton>() == null))
				screen.AppendLine("text: " + text.Text.Replace("\n", "\\n"));
			if (button != null && !button.IsHidden())
			{
				screen.Append("button " + go.name + ": " + button.Text);
				if (button.controlState == UIButton.CONTROL_STATE.DISABLED)
					screen.Append(" (disabled)");
				// White has equal red and green and adds nothing; a tinted button is reported as
				// green when green outweighs red, red otherwise.
				if (button.color.r != button.color.g)
					screen.Append(button.color.g > button.color.r ? " (green)" : " (red)");
				screen.AppendLine();
			}
			// Lists the other objects put directly under the GUI camera, such as ones made by
			// InstantiateObject with bAttach; the HUD, the cells' holder, buttons and popups are
			// left out.
			if (go.transform.parent == game.Camera.transform && go.name != "Hud" && go.name != "Cells" && button == null && go.GetComponent<TextPopup>() == null)
			{
				PackedSprite sprite = go.GetComponent<PackedSprite>();
				screen.Append("object " + go.name);
				// Anim 0 is not printed, so only a changed anim shows.
				if (sprite != null && sprite.CurAnimIndex != 0)
					screen.Append(" anim " + sprite.CurAnimIndex);
				if (go.renderer != null && go.renderer.material.mainTexture is MovieTexture && ((MovieTexture)go.renderer.material.mainTexture).isPlaying)
					screen.Append(" playing");
				screen.AppendLine();
			}
		}
		foreach (PackedSprite panel in game.Hud.m_help.GetComponentsInChildren<PackedSprite>())
			screen.AppendLine("panel " + panel.name);
		// The level line appears only while the level HUD is active.
		if (game.Hud.m_level.active)
			screen.AppendLine(DescribeLevel(game.Hud));
		return screen.ToString();
	}

	private static string DescribeLevel(Hud hud)
	{
		Quaternion hours = hud.m_hoursSprite.transform.localRotation;
		// Turns the hour hand's z rotation into minutes on a 12-hour dial, with clockwise
		// positive: a hand turned 90 degrees clockwise gives 90 degrees, times 2 is 180 minutes,
		// which prints as 03:00. Adding 720 keeps the value positive before the modulo.
		float fMinutes = (-2.0f * (float)Math.Atan2(hours.z, hours.w) * 180.0f / (float)Math.PI + 720.0f) % 360.0f * 2.0f;
		int nPills = 0;
		// Inactive pills are fetched too and then counted only when active, so the count is the
		// pills still shown.
		foreach (PackedSprite pill in hud.m_pills.GetComponentsInChildren<PackedSprite>(true))
			nPills += pill.gameObject.active ? 1 : 0;
		// Index 0 counts good cells and 1 counts every other entity. Only active objects count,
		// and Cell.PillAdministration deactivates a cell at 0 HP, so killed cells drop out.
		int[] nCells = new int[2];
		foreach (KeyValuePair<string, Entity> entity in EntityManager.Instance.GetEntities())
			if (entity.Value.gameObject.active)
				nCells[entity.Value is GoodCell ? 0 : 1]++;
		// Bar percentages divide the current UV width by the width both bars start with below, so
		// a full bar reads 100%. The day is the calendar anim plus one, and dayNight anim 0 means
		// day.
		return string.Format(CultureInfo.InvariantCulture,
			"level: day {0}, clock {1:00}:{2:00}, {3}, good cells {4} ({5:0}%), bad cells {6} ({7:0}%), pills {8}{9}",
			hud.m_calendar.CurAnimIndex + 1, (int)(fMinutes / 60.0f), (int)(fMinutes % 60.0f),
			hud.m_dayNight.CurAnimIndex == 0 ? "day" : "night",
			nCells[0], hud.m_goodCellsBar.GetUVs().width / 0.31445312f * 100.0f,
			nCells[1], hud.m_badCellsBar.GetUVs().width / 0.31445312f * 100.0f,
			nPills, hud.m_timeAcc.gameObject.active ? ", time runs faster" : string.Empty);
	}

	/// <summary>
	/// The camera comes first because the HUD and every popup hang under it or point at it.
	/// </summary>
	private static void BuildGameScene()
	{
		Camera camera = Node("GUICamera", null).AddComponent<Camera>();
		Hud hud = Node("Hud", camera.transform).AddComponent<Hud>();
		GameSingleton game = Node("GameSingleton", null).AddComponent<GameSingleton>();
		game.m_hud = hud;
		game.m_camera = camera;
		Transform root = hud.transform;

		// Prefabs are built from factories, and the panel sprite is made before the first Popup
		// call that needs it.
		s_panelSprite = Engine.MakePrefab(() => new GameObject("PanelSprite")).AddComponent<PackedSprite>();
		// An empty title id gives the popup an untranslated title text; the dialog panel's null
		// title gives it none, and it gets right and left next buttons.
		hud.PopupPanelPrefab = Engine.MakePrefab(() => Popup("PopupPanel", null, camera, "", "", 0, 200, "btnNext").gameObject).GetComponent<TextPopup>();
		hud.DialogPanelPrefab = Engine.MakePrefab(() => Popup("DialogPanel", null, camera, null, "", 0, 0, "btnNextRight", "btnNextLeft").gameObject).GetComponent<TextPopup>();
		GameObject flash = Engine.MakePrefab(() => Node("CalendarFlash", null));
		hud.CalendarFlashPrefab = flash.AddComponent<PackedSprite>();
		Node("bg", flash.transform).AddComponent<PackedSprite>();
		// Resources.Load returns null for a missing file, so an absent background or rule sound
		// leaves a null entry.
		hud.m_levelsBackgroundPrefabs = new GameObject[3];
		for (int i = 0; i < 3; ++i)
			hud.m_levelsBackgroundPrefabs[i] = Resources.Load("Prefabs/Backgrounds/Level" + i) as GameObject;
		hud.m_rulesSounds = new AudioClip[4];
		for (int i = 0; i < 4; ++i)
			hud.m_rulesSounds[i] = Resources.Load("Sounds/Rules/Rule" + i) as AudioClip;
		hud.m_materialsToFlash = new[] { new Material() };

		hud.m_levelText = Label("levelText", root, null, 0, 370);
		// Both menu buttons share one place; the down button is deactivated at the end, so only
		// the up one shows at first.
		hud.m_menuUpButton = Button("btnMenuUp", root, "TXT_MENU", 560, -370);
		hud.m_menuDownButton = Button("btnMenuDown", root, "TXT_MENU", 560, -370);
		hud.m_helpButton = Button("btnHelp", root, "TXT_HELP", 560, 370);
		hud.m_nextLevelButton = Button("btnNextLevel", root, "TXT_NEXT_LEVEL", 560, 330);
		hud.m_beginButton = Button("btnBegin", root, "TXT_BEGIN", 0, -300);
		hud.m_beginText = hud.m_beginButton.GetComponentInChildren<SpriteText>();
		hud.m_quizzContinueButton = Button("btnQuizzContinue", root, "TXT_CONTINUE", 0, -300);

		hud.m_menu = Node("menu", root, 0, -450);
		hud.m_quitButton = Button("btnQuit", hud.m_menu.transform, "TXT_QUIT", -200, 0);
		hud.m_soundOnButton = Button("btnSoundOn", hud.m_menu.transform, "TXT_SOUND_ON", 200, 0);
		hud.m_soundOffButton = Button("btnSoundOff", hud.m_menu.transform, "TXT_SOUND_OFF", 200, 0);

		hud.m_accueil = Node("accueil", root);
		Popup("intro", hud.m_accueil.transform, camera, "TXT_TITLE", "TXT_INTRO", 0, 50);
		hud.m_startButton = Button("btnStart", hud.m_accueil.transform, "TXT_START", 0, -250);

		hud.m_level = Node("level", root);
		Transform level = hud.m_level.transform;
		hud.m_pillButton = Button("btnPill", level, "TXT_PILL", -500, -300);
		hud.m_clock = Node("clock", level, -500, 280);
		hud.m_hoursSprite = Sprite("hours", hud.m_clock.transform, 0, 0);
		hud.m_minutesSprite = Sprite("minutes", hud.m_clock.transform, 0, 0);
		hud.m_dayNight = Sprite("dayNight", level, -400, 300);
		hud.m_calendar = Sprite("calendar", level, -512, 140);
		hud.m_pills = Node("pills", level, -560, 0);
		for (int i = 0; i < 5; ++i)
			Sprite("pill" + i, hud.m_pills.transform, 0, 107 - 55 * i);
		hud.m_pillBar = Sprite("pillBar", level, -560, 107);
		hud.m_goodCellsBar = Sprite("goodCellsBar", level, 300, -340);
		hud.m_badCellsBar = Sprite("badCellsBar", level, 300, -370);
		// Both bars start at the same UV width, which DescribeLevel treats as 100%.
		hud.m_goodCellsBar.SetUVs(new Rect(0, 0, 0.31445312f, 0.1f));
		hud.m_badCellsBar.SetUVs(new Rect(0.5f, 0, 0.31445312f, 0.1f));
		hud.m_timeAcc = Sprite("timeAcc", level, -400, 240);
		hud.m_quizzButton = Button("btnQuizz", level, null, 0, 0);
		Sprite("quizzIcon", hud.m_quizzButton.transform, 0, 0);

		hud.m_quizz = Node("quizz", root);
		hud.m_questionPanel = Popup("question", hud.m_quizz.transform, camera, null, "", 0, 280);
		hud.m_answers = new UIActionBtn[3];
		for (int i = 0; i < 3; ++i)
			hud.m_answers[i] = Button("btnAnswer" + (i + 1), hud.m_quizz.transform, null, 0, 60 - 90 * i);

		hud.m_endLevel = Node("endLevel", root);
		hud.m_endLevelPanel = Popup("endLevelPanel", hud.m_endLevel.transform, camera, null, "", 0, 100);
		hud.m_levelContinueButton = Button("btnLevelContinue", hud.m_endLevel.transform, "TXT_CONTINUE", 0, -100);
		hud.m_levelRestartButton = Button("btnLevelRestart", hud.m_endLevel.transform, "TXT_RESTART", 0, -100);

		// Help shows the rules: the first help panel and the exit button are with them, the second
		// help panel beside them, and the exit button closes the whole help
		hud.m_help = Node("help", root);
		hud.m_rules = Node("rules", hud.m_help.transform);
		hud.m_rulesPanel = Node("rulesPanel", hud.m_rules.transform);
		for (int i = 0; i < 4; ++i)
			Sprite("rule" + i, hud.m_rulesPanel.transform, 0, 0);
		hud.m_rulesButton = Button("btnRules", hud.m_rules.transform, "TXT_NEXT", 400, -300);
		hud.m_rulesStartButton = Button("btnRulesStart", hud.m_rules.transform, null, 0, -300);
		hud.m_exitHelpButton = Button("btnExitHelp", hud.m_rules.transform, "TXT_EXIT", 400, 300);
		hud.m_helpPanels = new[] { Sprite("helpPanel0", hud.m_rules.transform, 0, 0), Sprite("helpPanel1", hud.m_help.transform, 0, 0) };
		for (int i = 0; i < 2; ++i)
			Button("btnHelpNext" + i, hud.m_helpPanels[i].transform, "TXT_NEXT", 300, -200);

		// The menu starts hidden along with the down button, as the menu is closed.
		hud.m_menu.SetActiveRecursively(false);
		hud.m_menuDownButton.gameObject.SetActiveRecursively(false);
	}

	/*! SuperCamera's scene, loaded when rendering into a texture: the screen's camera, the plane that shows the texture, the borders */
	private static void BuildCameraScene()
	{
		Node("SuperCamera", null).AddComponent<Camera>().gameObject.AddComponent<SuperCamera>();
		// The render plane gets a Renderer so the texture can go into its material.
		Node("RenderPlane", null).AddComponent<global::Sprite>().gameObject.AddComponent<Renderer>();
		foreach (string sBorder in new[] { "BorderRight", "BorderUp", "BorderLeft", "BorderDown" })
			Node(sBorder, null).AddComponent<global::Sprite>().Hide(true);
	}

	private static GameObject Node(string sName, Transform parent, float fX = 0, float fY = 0)
	{
		GameObject go = new GameObject(sName);
		go.transform.parent = parent;
		// Positions are local to the parent, at depth 0.
		go.transform.localPosition = new Vector3(fX, fY, 0);
		return go;
	}

	private static PackedSprite Sprite(string sName, Transform parent, float fX, float fY)
	{
		return Node(sName, parent, fX, fY).AddComponent<PackedSprite>();
	}

	/*! A text, translated from sTextId when it is given */
	private static SpriteText Label(string sName, Transform parent, string sTextId, float fX, float fY)
	{
		// Without a text id the label is left for the game's code to fill.
		SpriteText text = Node(sName, parent, fX, fY).AddComponent<SpriteText>();
		if (sTextId != null)
			text.gameObject.AddComponent<TranslationScript>().m_sTextID = sTextId;
		return text;
	}

	private static UIActionBtn Button(string sName, Transform parent, string sTextId, float fX, float fY)
	{
		UIActionBtn button = Node(sName, parent, fX, fY).AddComponent<UIActionBtn>();
		// The label child is named "text", which Describe reads through the button instead of
		// listing it.
		if (sTextId != null)
			Label("text", button.transform, sTextId, 0, 0);
		return button;
	}

	/*! A TextPopup with its skin, collider, texts (no title when sTitleId is null) and next buttons */
	private static TextPopup Popup(string sName, Transform parent, Camera camera, string sTitleId, string sTextId, float fX, float fY, params string[] sNextButtons)
	{
		GameObject go = Node(sName, parent, fX, fY);
		PanelSkin skin = go.AddComponent<PanelSkin>();
		skin.spritePrefab = s_panelSprite;
		TextPopup popup = go.AddComponent<TextPopup>();
		popup.m_camera = camera;
		popup.m_panelSkin = skin;
		popup.m_boxCollider = go.GetComponent<BoxCollider>();
		// Fixes the collider's size instead of leaving its default size of one.
		popup.m_boxCollider.size = new Vector3(600, 100, 1);
		if (sTitleId != null)
			popup.m_titleText = Label("title", go.transform, sTitleId == "" ? null : sTitleId, 0, 0);
		popup.m_infoText = Label("text", go.transform, sTextId == "" ? null : sTextId, 0, 0);
		popup.m_infoText.maxWidth = 600;
		popup.m_nextButtons = new UIActionBtn[sNextButtons.Length];
		for (int i = 0; i < sNextButtons.Length; ++i)
			popup.m_nextButtons[i] = Button(sNextButtons[i], go.transform, "TXT_NEXT", 0, 0);
		return popup;
	}
}
