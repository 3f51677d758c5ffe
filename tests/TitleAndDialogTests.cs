/*
 * Drives the title screen and the dialogs between levels by clicks and waits. It covers the
 * title's texts and music and the dialog states with their popup or speech panels, arrows,
 * character animations, typed-out text and voices. It also covers skipping to a level and the last
 * dialog, which returns to the title. One test writes an extra dialog9.xml into the output's
 * Resources/Config folder and opens it with InitDialog(9) to check states with and without a
 * voice.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class TitleAndDialogTests
{
	[Fact]
	public void Title_ShowsIntroLevelTextAndStart_StartStopsItsMusicAndOpensDialog0()
	{
		Play.Start();
		string sScreen = Play.Screen;
		Assert.Contains("text: Welcome", sScreen);
		Assert.Contains("text: Chronotherapy", sScreen);
		Assert.Contains("button btnStart: Start", sScreen);
		// The Accueil clip plays on the title and stops when Start opens dialog 0.
		Assert.NotNull(Play.Sound("Accueil"));

		Play.Click("btnStart");
		sScreen = Play.Screen;
		Assert.Contains("text: Lea is in hospital. Sick cells are spreading in her body.", sScreen);
		Assert.DoesNotContain("btnStart", sScreen);
		Assert.Null(Play.Sound("Accueil"));
	}

	[Fact]
	public void Dialog0_NextWalksItsStates_ThenBeginStartsLevel0()
	{
		Play.Start();
		Play.Click("btnStart");
		// Dialog 0's states are walked with the Next button on the talker's side: btnNext, then
		// btnNextRight, then btnNextLeft.
		Assert.Contains("object Hospital", Play.Screen);
		Play.Click("btnNext");
		Assert.Contains("text: Doctor: every cell follows a clock, its circadian rhythm.", Play.Screen);
		Play.Click("btnNextRight");
		Assert.Contains("text: Lea: so the time I take the medicine matters?", Play.Screen);
		Play.Click("btnNextLeft");
		// This state types its text out, so five seconds pass before the whole line is checked.
		Scene.Wait(5);
		Assert.Contains("text: Yes. At the right time, the pill hits the sick cells and spares the healthy ones.", Play.Screen);
		Play.Click("btnNext");
		Assert.Contains("button btnBegin: Begin", Play.Screen);

		// Begin leaves the dialog for level 0, shown as "Level 1".
		Play.Click("btnBegin");
		Assert.IsType<Level>(GameSingleton.Instance.GameScene);
		Assert.Equal(0, GameSingleton.Instance.CurrentLevel);
		Assert.Contains("text: Level 1", Play.Screen);
		Assert.DoesNotContain("btnBegin", Play.Screen);
	}

	[Fact]
	public void DialogStates_PopupWithTitle_SpeechWithArrowAndNextOnTheTalkersSide_NpcAnims()
	{
		Play.Start();
		Play.Click("btnStart");
		// The first state is a popup with a title, and Lea plays anim 1.
		Assert.Contains("text: The diagnosis", Play.Screen);
		Assert.Contains("object Lea anim 1", Play.Screen);

		// In speech states the talker's side decides both the Next button and the arrow: the
		// Doctor on the right (x > 0), then Lea on the left (x < 0), each with anim 2.
		Play.Click("btnNext");
		Assert.DoesNotContain("The diagnosis", Play.Screen);
		Assert.Contains("button btnNextRight", Play.Screen);
		Assert.DoesNotContain("btnNextLeft", Play.Screen);
		Assert.True(ArrowX() > 0);
		Assert.Contains("object Doctor anim 2", Play.Screen);

		Play.Click("btnNextRight");
		Assert.Contains("button btnNextLeft", Play.Screen);
		Assert.DoesNotContain("btnNextRight", Play.Screen);
		Assert.True(ArrowX() < 0);
		Assert.Contains("object Lea anim 2", Play.Screen);
	}

	[Fact]
	public void CharByCharState_TextGrowsBetweenWaits_AndEndsWhole()
	{
		Play.Start();
		Play.Click("btnStart");
		Play.Click("btnNext");
		Play.Click("btnNextRight");
		Play.Click("btnNextLeft");
		SpriteText text = GameObject.Find("PopupPanel(Clone)").GetComponent<TextPopup>().m_infoText;
		string sWhole = "Yes. At the right time, the pill hits the sick cells and spares the healthy ones.";

		// Half a second shows a short non-empty prefix of the line, another half second a longer
		// prefix, and five more the whole line.
		Scene.Wait(0.5f);
		string sFirst = text.Text;
		Assert.True(sFirst.Length > 0 && sFirst.Length < 20 && sWhole.StartsWith(sFirst));
		Scene.Wait(0.5f);
		Assert.True(text.Text.Length > sFirst.Length && sWhole.StartsWith(text.Text));
		Scene.Wait(5);
		Assert.Equal(sWhole, text.Text);
	}

	[Fact]
	public void StateVoice_FadesTheMusicWhileItPlays_ThenBack_NextStopsIt()
	{
		Play.Start();
		Play.Click("btnStart");
		Assert.NotNull(Play.Sound("Voice0"));
		// The voice fades the Dialog music, and once it ends after 2.1 s the music is back to full
		// volume.
		Assert.Equal(GameSingleton.BGM_VOLUME_FADED, Play.Sound("Dialog").volume);

		Scene.Wait(2.1f);
		Assert.Null(Play.Sound("Voice0"));
		Assert.Equal(GameSingleton.BGM_VOLUME, Play.Sound("Dialog").volume);

		Play.Click("btnNext");
		Assert.NotNull(Play.Sound("Voice1"));
		Assert.Equal(GameSingleton.BGM_VOLUME_FADED, Play.Sound("Dialog").volume);
		// Moving to the next state stops a voice still playing.
		Play.Click("btnNextRight");
		Assert.Null(Play.Sound("Voice1"));
	}

	[Fact]
	public void StateWithoutVoice_PlaysNone_TheLaterStatePlaysItsOwn()
	{
		// A two-state dialog: the first state has no snd entry, the second has Voice3.
		File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Config", "dialog9.xml"),
			"<dialog><bgm asset=\"Dialog\"/><state><txt sKey=\"TXT_D0_00\"/></state><state><txt sKey=\"TXT_D0_03\"/><snd sKey=\"Voice3\"/></state></dialog>");
		Play.Start();
		GameSingleton.Instance.InitDialog(9);
		// The voiceless state plays nothing, not even the next state's voice; btnNext then plays
		// Voice3.
		Assert.Null(Play.Sound("Voice3"));
		Play.Click("btnNext");
		Assert.NotNull(Play.Sound("Voice3"));
	}

	[Fact]
	public void PopupSkinInitAgain_KeepsThePanelsSize()
	{
		Play.Start();
		Play.Click("btnStart");
		PanelSkin skin = GameObject.Find("PopupPanel(Clone)").GetComponent<PanelSkin>();
		// Calling InitPopupSkin again on an already sized panel must keep its width and height.
		Vector3 vSize = skin.GetSize();
		GameSingleton.Instance.Hud.InitPopupSkin();
		Scene.Wait(Scene.FRAME);
		Assert.Equal(vSize.x, skin.GetSize().x);
		Assert.Equal(vSize.y, skin.GetSize().y);
	}

	[Fact]
	public void Skip_StartsTheLevelAtOnce_LeavingTheDialogDestroysItsObjectsAndSounds()
	{
		Play.Start();
		Play.Click("btnStart");
		GameObject background = GameObject.Find("Hospital"), doctor = GameObject.Find("Doctor");

		// Skip goes to the level; the dialog's objects, compared with == because destroyed Unity
		// objects equal null, are gone along with its entity and sounds.
		Play.Click("btnSkip(Clone)");
		Assert.IsType<Level>(GameSingleton.Instance.GameScene);
		Assert.True(GameObject.Find("btnSkip(Clone)") == null);
		Assert.True(background == null && doctor == null);
		Assert.Null(Play.Cell("Doctor"));
		Assert.Null(Play.Sound("Dialog"));
		Assert.Null(Play.Sound("Voice0"));
	}

	[Fact]
	public void Dialog3_HasNoSkip_BeginReadsRestartAndReturnsToTitle_ThenTheStoryAgain()
	{
		// Levels 0 to 2 and one more next reach dialog 3, the ending, which has no Skip.
		Play.ToLevel(2);
		Play.Click("btnNextLevel");
		Assert.Equal(3, GameSingleton.Instance.CurrentLevel);
		Assert.Contains("text: Lea is healed thanks to chronotherapy.", Play.Screen);
		Assert.Null(Scene.FindButton("btnSkip(Clone)"));
		Play.Click("btnNext");
		Play.Click("btnNextRight");
		Assert.Contains("button btnBegin: Restart", Play.Screen);

		// Restart returns to the title, and Start then opens dialog 0 again at level 0 with Skip
		// back.
		Play.Click("btnBegin");
		Assert.Contains("button btnStart: Start", Play.Screen);
		Assert.Contains("text: Welcome", Play.Screen);
		Play.Click("btnStart");
		Assert.IsType<Dialog>(GameSingleton.Instance.GameScene);
		Assert.Equal(0, GameSingleton.Instance.CurrentLevel);
		Assert.Contains("text: Lea is in hospital. Sick cells are spreading in her body.", Play.Screen);
		Assert.NotNull(Scene.FindButton("btnSkip(Clone)"));
	}

	/*! x of the speech panel's arrow sprite */
	private static float ArrowX()
	{
		// Single throws unless exactly one bottom-centre anchored sprite is in the panel, so the
		// arrow must be unique.
		return GameObject.Find("DialogPanel(Clone)").GetComponentsInChildren<PackedSprite>()
			.Single(s => s.anchor == SpriteRoot.ANCHOR_METHOD.BOTTOM_CENTER).transform.localPosition.x;
	}
}
