/*
 * Checks that LangManager switches, keeps and parses its languages, seen through the screen
 * description and PlayerPrefs. It also checks that a wide full screen is drawn through a render
 * texture with side borders and a remapped mouse, while the 1280x800 window is left as it is.
 * Last, it checks that UIActionBtn.Create gives placed buttons that take clicks. The engine and
 * singletons are static, so tests run one at a time, and the texts test puts back the asset text
 * it edits.
 */
using UnityEngine;
using Xunit;

public class LanguageScreenAndButtonTests
{
	[Fact]
	public void ChangeCurrentLanguage_ForwardBackAndById_UpdatesTheLabels_TheNameAndPlayerPrefs()
	{
		// Play.Start builds the default 1280x800 window, and English is expected when no language
		// was kept.
		Play.Start();
		LangManager lang = LangManager.Instance;
		Assert.Equal("English", lang.GetCurrentLanguageName());

		// Stepping forward from English gives Français, whose id 0 is written under "Language";
		// the labels are expected rewritten at once, with no frame waited.
		lang.ChangeCurrentLanguage(true);
		Assert.Equal("Français", lang.GetCurrentLanguageName());
		Assert.Contains("button btnStart: Commencer", Play.Screen);
		Assert.Contains("text: Chronothérapie", Play.Screen);
		Assert.Equal(0, PlayerPrefs.GetInt("Language", -1));

		lang.ChangeCurrentLanguage(false);
		Assert.Equal("English", lang.GetCurrentLanguageName());
		Assert.Contains("button btnStart: Start", Play.Screen);
		Assert.Equal(1, PlayerPrefs.GetInt("Language", -1));
		// A second step back from English lands on Français again, so with these two languages
		// stepping wraps around at both ends.
		lang.ChangeCurrentLanguage(false);
		Assert.Equal("Français", lang.GetCurrentLanguageName());

		// The id form selects directly: 1 is English, the same id stored in PlayerPrefs above.
		lang.ChangeCurrentLanguage(1);
		Assert.Equal("English", lang.GetCurrentLanguageName());
		Assert.Contains("button btnMenuUp: Menu", Play.Screen);
		Assert.Contains("button btnStart: Start", Play.Screen);
		Assert.Equal(1, PlayerPrefs.GetInt("Language", -1));
	}

	[Fact]
	public void LangManager_StartsInTheKeptLanguage_ReadsNewLines_UnknownOrEmptyKeyIsEmpty()
	{
		// Engine.Reset drops the singletons, so the value 0 kept before LangManager.Instance is
		// first read decides the starting language.
		Engine.Reset();
		PlayerPrefs.SetInt("Language", 0);
		LangManager lang = LangManager.Instance;
		Assert.Equal("Français", lang.GetCurrentLanguageName());
		// The intro must come back with a real newline character between its sentences.
		Assert.StartsWith("Soignez Léa en cinq jours.\nChaque jour", lang.GetString("TXT_INTRO"));
		// An unknown key and an empty key both give an empty string, not null.
		Assert.Equal(string.Empty, lang.GetString("TXT_NONE"));
		Assert.Equal(string.Empty, lang.GetString(string.Empty));
	}

	[Fact]
	public void TextsWithAShortRowAndARepeatedId_FillEveryLanguage()
	{
		Engine.Reset();
		// The asset's text is edited before LangManager.Instance is created after the reset, so
		// the extra rows are read with the table.
		TextAsset texts = Resources.Load("Texts/Texts") as TextAsset;
		string sTexts = texts.text;
		// The first added row has only a French column; the second repeats TXT_START, and its
		// later English value "Go" is expected to win.
		texts.text += "TXT_SHORT;Seulement en français\nTXT_START;Démarrer;Go\n";
		try
		{
			LangManager lang = LangManager.Instance;
			Assert.Equal("Go", lang.GetString("TXT_START"));
			Assert.Equal("Welcome", lang.GetString("TXT_ACCUEIL"));
			// The short row leaves English empty while its French value is still kept, as the
			// switch to id 0 shows.
			Assert.Equal(string.Empty, lang.GetString("TXT_SHORT"));
			lang.ChangeCurrentLanguage(0);
			Assert.Equal("Seulement en français", lang.GetString("TXT_SHORT"));
		}
		finally
		{
			// Put back in finally, even when an assertion throws, so the appended rows do not
			// reach later tests.
			texts.text = sTexts;
		}
	}

	[Fact]
	public void WideScreen_RendersIntoATextureWithBorders_RemapsTheMouse_ReChecksWhenFullScreenIsSwitched()
	{
		// 1920/1080 ≈ 1.778 is wider than 1280/800 = 1.6, so the game is expected to draw into a
		// 1280-wide render texture shown on a plane.
		Play.Start(1920, 1080, true);
		Scene.Wait(Scene.FRAME);
		Camera gui = GameSingleton.Instance.Camera;
		global::Sprite plane = GameObject.Find("RenderPlane").GetComponent<global::Sprite>();
		RenderTexture texture = (RenderTexture)plane.renderer.material.mainTexture;
		Assert.Same(texture, gui.targetTexture);
		Assert.Equal(1280, texture.width);
		// Worked numbers: x scale = 1.778 / 1.6 ≈ 1.111; the plane is 1082 high and 1082 × 1.6 =
		// 1731.2 wide; the side borders sit at half that width, ±865.6, and no top border exists
		// since the extra room is only at the sides.
		Assert.Equal(1920f / 1080f / 1.6f, gui.transform.localScale.x, 4);
		Assert.Equal(1731.2f, plane.width, 2);
		Assert.Equal(1082f, plane.height, 2);
		GameObject right = GameObject.Find("BorderRight");
		Assert.Equal(865.6f, right.transform.localPosition.x, 2);
		Assert.False(right.GetComponent<global::Sprite>().IsHidden());
		Assert.Equal(-865.6f, GameObject.Find("BorderLeft").transform.localPosition.x, 2);
		Assert.Null(GameObject.Find("BorderUp"));

		// The screen centre (960, 540) maps to the texture centre (640, 400); RemapScreenPos goes
		// back the other way, to half the plane's size, (865.6, 541).
		Vector3 mouse = UIManager.instance.m_cbkRemapPosition(new Vector3(960, 540, 0));
		Assert.Equal(640f, mouse.x, 2);
		Assert.Equal(400f, mouse.y, 2);
		Vector2 screen = SuperCamera.RemapScreenPos(new Vector2(640, 400));
		Assert.Equal(865.6f, screen.x, 2);
		Assert.Equal(541f, screen.y, 2);

		// Leaving full screen brings the window back to 1280x800, and the texture's filter is then
		// expected to be Point.
		Screen.fullScreen = false;
		Scene.Wait(Scene.FRAME);
		Assert.Equal(1280, Screen.width);
		Assert.Equal(800, Screen.height);
		Assert.Equal(FilterMode.Point, texture.filterMode);
	}

	[Fact]
	public void Window1280x800_NothingChanges()
	{
		// At the native size there is no render plane, target texture or mouse callback, and
		// RemapScreenPos returns its input unchanged.
		Play.Start();
		Scene.Wait(Scene.FRAME);
		Assert.Null(GameObject.Find("RenderPlane"));
		Assert.Null(GameSingleton.Instance.Camera.targetTexture);
		Assert.Null(UIManager.instance.m_cbkRemapPosition);
		Assert.Equal(new Vector2(3, 4), SuperCamera.RemapScreenPos(new Vector2(3, 4)));
	}

	[Fact]
	public void UIActionBtnCreate_BothForms_GivePlacedButtonsThatTakeClicks_AndSetTheRayState()
	{
		Play.Start();
		UIActionBtn button = UIActionBtn.Create("btnCreated", new Vector3(10, 20, 5));
		int nClicks = 0;
		// Clicks are counted through the value-changed delegate; a click also leaves the ray state
		// Momentary.
		button.AddValueChangedDelegate(obj => ++nClicks);
		Assert.Equal(new Vector3(10, 20, 5), button.transform.position);
		Play.Click("btnCreated");
		Assert.Equal(1, nClicks);
		Assert.Equal(UIManager.RAY_ACTIVE_STATE.Momentary, UIManager.instance.RayActive);
		// A disabled button takes no click, so the count stays at 1.
		button.SetControlState(UIButton.CONTROL_STATE.DISABLED);
		Play.Click("btnCreated");
		Assert.Equal(1, nClicks);

		Quaternion rotation = Quaternion.AngleAxis(90, Vector3.forward);
		UIActionBtn held = UIActionBtn.Create("btnHeld", Vector3.zero, rotation);
		Assert.Equal(rotation, held.transform.rotation);
		// With repeat on, the first PRESS leaves the ray Inactive and the second makes it
		// Constant.
		held.repeat = true;
		POINTER_INFO ptr = new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.PRESS };
		held.OnInput(ref ptr);
		Assert.Equal(UIManager.RAY_ACTIVE_STATE.Inactive, UIManager.instance.RayActive);
		held.OnInput(ref ptr);
		Assert.Equal(UIManager.RAY_ACTIVE_STATE.Constant, UIManager.instance.RayActive);
	}
}
