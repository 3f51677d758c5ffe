/*
 * Walks the rules panels shown on level 0's first try, the Help screen that pauses a running
 * level, and the slide-up menu with its sound and quit buttons, all through clicks on visible
 * buttons. Pausing is read through IsPaused and the HUD clock. Music volume is read from the
 * Level1 source against BGM_VOLUME and BGM_VOLUME_FADED.
 */
using UnityEngine;
using Xunit;

public class RulesAndMenuTests
{
	[Fact]
	public void Level0FirstTry_StartsPausedWithTheRules_RulesButtonWalksThemWithTheirVoices_StartRuns()
	{
		Play.Start();
		Play.Click("btnStart");
		Play.Click("btnSkip(Clone)");
		Level level = (Level)GameSingleton.Instance.GameScene;
		// The first try opens paused on rule0 with its popup sound and voice, and the music faded
		// while the voice plays.
		Assert.True(level.IsPaused());
		Assert.Contains("panel rule0", Play.Screen);
		Assert.NotNull(Play.Sound("POP_Info_open_s"));
		Assert.NotNull(Play.Sound("Rule0"));
		Assert.Equal(GameSingleton.BGM_VOLUME_FADED, Play.Sound("Level1").volume);
		// After 2.1 s the voice has ended and the music is back to full, yet the clock still reads
		// 00:00 because the level stays paused.
		Scene.Wait(2.1f);
		Assert.Equal(GameSingleton.BGM_VOLUME, Play.Sound("Level1").volume);
		Assert.Contains("clock 00:00", Play.Screen);

		// Rules 1 to 3 each play their own voice and fade the music again; Begin is withheld until
		// all are seen.
		for (int i = 1; i < 4; ++i)
		{
			Play.Click("btnRules");
			Assert.Contains("panel rule" + i, Play.Screen);
			Assert.NotNull(Play.Sound("Rule" + i));
			Assert.Equal(GameSingleton.BGM_VOLUME_FADED, Play.Sound("Level1").volume);
			Assert.DoesNotContain("btnRulesStart", Play.Screen);
		}
		// The fourth click closes the panels with the close sound and shows Begin.
		Play.Click("btnRules");
		Assert.DoesNotContain("panel rule", Play.Screen);
		Assert.NotNull(Play.Sound("POP_Info_close_s"));
		Assert.Equal(GameSingleton.BGM_VOLUME, Play.Sound("Level1").volume);
		Assert.Contains("button btnRulesStart: Begin", Play.Screen);

		Play.Click("btnRulesStart");
		Assert.False(level.IsPaused());
		Assert.DoesNotContain("btnRules", Play.Screen);
		// One second of running gives 00:4x, about 40 clock minutes.
		Scene.Wait(1);
		Assert.Contains("clock 00:4", Play.Screen);
	}

	[Fact]
	public void Help_PausesAndShowsTheRules_HelpPanelsSwitch_ExitOrRulesStartCloseIt()
	{
		Level level = Play.ToLevel(0);
		Play.Until(5.5f);
		// At 5.5 the quiz button is already there; Help disables it with Help and Pill, and shows
		// rule0 with the first help panel.
		Play.Click("btnHelp");
		Assert.True(level.IsPaused());
		string sScreen = Play.Screen;
		Assert.Contains("button btnHelp: Help (disabled)", sScreen);
		Assert.Contains("button btnPill: Pill (disabled)", sScreen);
		Assert.Contains("button btnQuizz:  (disabled)", sScreen);
		Assert.Contains("panel rule0", sScreen);
		Assert.Contains("panel helpPanel0", sScreen);
		Assert.DoesNotContain("helpPanel1", sScreen);

		// Each help panel's next button swaps to the other, so two clicks come back to helpPanel0.
		Play.Click("btnHelpNext0");
		Assert.Contains("panel helpPanel1", Play.Screen);
		Assert.DoesNotContain("helpPanel0", Play.Screen);
		Play.Click("btnHelpNext1");
		Assert.Contains("panel helpPanel0", Play.Screen);
		Assert.DoesNotContain("helpPanel1", Play.Screen);

		// Exit resumes the level and removes every panel, and the clock moves again.
		Play.Click("btnExitHelp");
		Assert.False(level.IsPaused());
		Assert.DoesNotContain("panel", Play.Screen);
		Assert.Contains("button btnPill: Pill" + System.Environment.NewLine, Play.Screen);
		float fTime = level.GameTime;
		Scene.Wait(1);
		Assert.True(level.GameTime > fTime);

		// Walking the rules from Help ends with the start button reading Continue, and it also
		// closes Help.
		Play.Click("btnHelp");
		for (int i = 0; i < 4; ++i)
			Play.Click("btnRules");
		Assert.Contains("button btnRulesStart: Continue", Play.Screen);
		Play.Click("btnRulesStart");
		Assert.False(level.IsPaused());
		Assert.DoesNotContain("panel", Play.Screen);
	}

	[Fact]
	public void Menu_SlidesUpAndDownOverFrames_SoundButtonShowsAndTogglesTheSound_QuitEndsTheGame()
	{
		Play.Start();
		Transform menu = GameSingleton.Instance.Hud.m_menu.transform;
		// The menu slides over frames: just after the click it lies between -450 and -400, and it
		// reaches -400 within 0.6 s.
		Play.Click("btnMenuUp");
		Assert.Null(Scene.FindButton("btnMenuUp"));
		Assert.NotNull(Scene.FindButton("btnMenuDown"));
		Assert.InRange(menu.localPosition.y, -449.9f, -400.1f);
		Scene.Wait(0.6f);
		Assert.Equal(-400f, menu.localPosition.y);
		Assert.Contains("button btnSoundOn: Sound: on", Play.Screen);
		Assert.DoesNotContain("btnSoundOff", Play.Screen);

		// The sound button sets AudioListener.volume to 0 or 1 and swaps which of the two buttons
		// shows.
		Play.Click("btnSoundOn");
		Assert.Equal(0f, AudioListener.volume);
		Assert.Contains("button btnSoundOff: Sound: off", Play.Screen);
		Assert.DoesNotContain("btnSoundOn", Play.Screen);

		// Slid down, the menu is inactive; reopened, it still shows the off state chosen before.
		Play.Click("btnMenuDown");
		Scene.Wait(0.6f);
		Assert.False(menu.gameObject.active);
		Assert.Null(Scene.FindButton("btnQuit"));
		Play.Click("btnMenuUp");
		Assert.Contains("button btnSoundOff: Sound: off", Play.Screen);
		Assert.DoesNotContain("btnSoundOn", Play.Screen);
		Play.Click("btnSoundOff");
		Assert.Equal(1f, AudioListener.volume);

		Play.Click("btnQuit");
		Assert.True(Engine.QuitRequested);
	}
}
