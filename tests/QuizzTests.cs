/*
 * Follows the quiz button of levels 0 and 1 through Play: when it appears and goes, the paused
 * quiz screen with its answers and colours, the HP a right answer gives and the looping video of
 * level 1. It also checks how Continue hands back to the running level, or to the next day once
 * that day's pill is past noon.
 */
using System;
using UnityEngine;
using Xunit;

public class QuizzTests
{
	[Fact]
	public void Quizz_AppearsAtItsHour_RightAnswerHealsTheGoodCells_ContinueReturns_ItDoesNotComeBack()
	{
		Level level = Play.ToLevel(0);
		Hud hud = GameSingleton.Instance.Hud;
		Play.Until(2);
		Play.Click("btnPill");
		// 3.05 s covers the pill's three-second dose, after which the faster clock is shown.
		Scene.Wait(3.05f);
		Assert.Contains("time runs faster", Play.Screen);
		Play.Until(5.45f);
		Assert.NotNull(Scene.FindButton("btnQuizz"));
		Assert.NotNull(Play.Sound("Quizz"));
		Scene.Wait(3.1f);
		Assert.DoesNotContain("time runs faster", Play.Screen);
		// 3.1 s after the quiz appears, the faster clock is off and the button rests at this local
		// position.
		Assert.Equal(new Vector3(512.5f, 240f, -50f), hud.m_quizzButton.transform.localPosition);

		float fGood = Play.Cell("good0").HP, fBad = Play.Cell("bad0").HP;
		Play.Click("btnQuizz");
		Assert.True(level.IsPaused());
		Assert.False(Play.Cell("good0").gameObject.active);
		Assert.Contains("text: At what time is our body temperature lowest?", Play.Screen);
		Assert.Contains("button btnAnswer2: Around 4 am", Play.Screen);
		Assert.Contains("object Clock(Clone)", Play.Screen);

		// Answer 2 is the right one: it turns green and disabled, good0 gains 20 HP capped at 100
		// (92 → 100), bad0 is untouched and the clock object is removed.
		Play.Click("btnAnswer2");
		Assert.Contains("button btnAnswer2: Around 4 am (disabled) (green)", Play.Screen);
		Assert.Contains("text: Our body temperature is lowest around 4 am and highest in the late afternoon.", Play.Screen);
		Assert.Contains("button btnQuizzContinue: Continue", Play.Screen);
		Assert.Equal(Math.Min(100f, fGood + 20f), Play.Cell("good0").HP);
		Assert.Equal(fBad, Play.Cell("bad0").HP);
		Assert.DoesNotContain("Clock(Clone)", Play.Screen);

		// Continue unpauses, shows the cells again and updates the good bar at once; a second
		// later the quiz button has not come back.
		Play.Click("btnQuizzContinue");
		Assert.False(level.IsPaused());
		Assert.True(Play.Cell("good0").gameObject.active);
		Assert.Equal(Play.Cell("good0").HP / 100f * 0.31445312f, hud.m_goodCellsBar.GetUVs().width, 3);
		Assert.DoesNotContain("btnAnswer", Play.Screen);
		Assert.DoesNotContain("btnQuizzContinue", Play.Screen);
		Scene.Wait(1);
		Assert.Null(Scene.FindButton("btnQuizz"));
	}

	[Fact]
	public void Quizz_GoesAwayWhenItsWindowPassesUnanswered_WrongAnswerShowsRedAndTheRightOneGreen()
	{
		Level level = Play.ToLevel(0);
		Play.Until(5.5f);
		Assert.NotNull(Scene.FindButton("btnQuizz"));
		// Left unanswered, the button is gone by 14.5 and IsQuizzActive is false.
		Play.Until(14.5f);
		Assert.Null(Scene.FindButton("btnQuizz"));
		Assert.False(level.IsQuizzActive);

		Play.ToLevel(0);
		Play.Until(5.5f);
		Play.Click("btnQuizz");
		// A wrong answer shows red, the right one green and the third only disabled; the NewLine
		// after "(disabled)" checks that no colour follows it.
		Play.Click("btnAnswer1");
		string sScreen = Play.Screen;
		Assert.Contains("button btnAnswer1: Around noon (disabled) (red)", sScreen);
		Assert.Contains("button btnAnswer2: Around 4 am (disabled) (green)", sScreen);
		Assert.Contains("button btnAnswer3: Around 8 pm (disabled)" + Environment.NewLine, sScreen);
		Assert.Contains("button btnQuizzContinue: Continue", sScreen);
	}

	[Fact]
	public void VideoQuizz_PlaysLoopingWithItsSound_StoppedAndDestroyedByTheAnswer()
	{
		Play.ToLevel(1);
		Play.Until(10.9f);
		Play.Click("btnQuizz");
		GameObject video = GameObject.Find("Rhythm(Clone)");
		MovieTexture movie = (MovieTexture)video.renderer.material.mainTexture;
		Assert.True(movie.isPlaying && movie.loop);
		Assert.True(video.audio.isPlaying && video.audio.loop);

		Play.Click("btnAnswer3");
		// Destroyed Unity objects compare equal to null through ==, which Assert.Null would not
		// see, so == is used here.
		Assert.True(video == null);
		Assert.False(movie.isPlaying);
	}

	[Fact]
	public void QuizzContinue_AfterTheDaysPillPastNoon_GoesToTheNextDay_DeadCellsStayHidden()
	{
		Play.ToLevel(1);
		// 18.5 units is past 18, noon at 40 minutes a unit, and bad0 has died from the pill taken
		// at 13.5.
		Play.Until(13.5f);
		Play.Click("btnPill");
		Play.Until(18.5f);
		Assert.False(Play.Cell("bad0").Active);
		Play.Click("btnQuizz");
		Play.Click("btnAnswer3");
		// Continue then moves straight to day 2, re-enables the pill button and keeps dead cells
		// hidden while living ones show again.
		Play.Click("btnQuizzContinue");
		Assert.Contains("level: day 2", Play.Screen);
		Assert.True(GameSingleton.Instance.Hud.IsPillButtonActive);
		Assert.False(Play.Cell("bad0").gameObject.active);
		Assert.True(Play.Cell("good0").gameObject.active);
	}
}
