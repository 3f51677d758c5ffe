/*
 * Plays level 0, and level 1 for decimal parsing, through Play.ToLevel and Play.Until to check the
 * level's cells, clock, pills, doses, delayed cell and its win and lose endings. The clock figures
 * fit about 40 clock minutes per unit of GameTime: 12 units reach 08:00 and 36 reach day 2.
 * Expected HP and bar widths follow from the game time at which a pill is clicked, so the tests
 * click at fixed times.
 */
using System.Globalization;
using UnityEngine;
using Xunit;

public class LevelTests
{
	[Fact]
	public void Level0_CellsFromItsXml_ClockDayAndNight_NewDayMovesCalendarAndPillbox()
	{
		Play.ToLevel(0);
		Transform cells = GameObject.Find("Cells").transform;
		// Four good and three bad cells are built from the XML, yet the HUD counts 2 bad cells:
		// the third is the delayed bad2 checked further down.
		Assert.Equal(4, cells.Find("GoodCells").GetComponentsInChildren<GoodCell>(true).Length);
		Assert.Equal(3, cells.Find("BadCells").GetComponentsInChildren<BadCell>(true).Length);
		Assert.Contains("text: Level 1", Play.Screen);
		Assert.Contains("level: day 1, clock 00:00, night, good cells 4 (100%), bad cells 2 (100%), pills 5", Play.Screen);

		// 12.1 units × 40 ≈ 484 minutes, so the clock reads 08:0x, day has begun and the DayNight
		// sound plays.
		Play.Until(12.1f);
		Assert.Contains("clock 08:0", Play.Screen);
		Assert.Contains(", day,", Play.Screen);
		Assert.NotNull(Play.Sound("DayNight"));

		// 36.1 passes 24 hours: day 2 starts, the calendar flashes, the pill bar sits at y 51 and
		// pill0's animation moves to index 1.
		Play.Until(36.1f);
		Hud hud = GameSingleton.Instance.Hud;
		Assert.Contains("level: day 2", Play.Screen);
		Assert.Contains("object CalendarFlash(Clone) anim 1", Play.Screen);
		Assert.NotNull(Play.Sound("Calendar"));
		Assert.Equal(51f, hud.m_pillBar.transform.localPosition.y);
		Assert.Equal(1, GameObject.Find("pill0").GetComponent<PackedSprite>().CurAnimIndex);
	}

	[Fact]
	public void Dose_HurtsEachCellByHowUnprotectedItIs_AtZeroHpTheCellDiesAndHides()
	{
		Level level = Play.ToLevel(0);
		Play.Until(9);
		// The damage depends on the time, so GameTime is read before dosing.
		float fTime = level.GameTime;
		Assert.Equal(1f, level.Helmet, 2);
		Assert.Equal(1f, level.Shield, 2);

		// With Helmet and Shield both ≈ 1 at time 9, good0 keeps 100 HP; each bad cell loses 15 HP
		// scaled by its unprotected share, 1 − |sin(time × 0.0873 + offset)|, with its own offset.
		EntityManager.Instance.PillAdministration(0.1f);
		Assert.Equal(100f, Play.Cell("good0").HP, 1);
		foreach (string sKey in new[] { "bad0", "bad1" })
		{
			float fOffset = sKey == "bad0" ? 2.356f : 1.833f;
			float fUnprotected = 1f - Mathf.Abs(Mathf.Sin(fTime * 0.0873f + fOffset));
			Assert.Equal(100f - 15f * fUnprotected, Play.Cell(sKey).HP, 1);
		}

		// A dose of 1 drives bad0 to exactly 0 HP, which deactivates it and hides its GameObject.
		EntityManager.Instance.PillAdministration(1f);
		Entity bad0 = Play.Cell("bad0");
		Assert.Equal(0f, bad0.HP);
		Assert.False(bad0.Active);
		Assert.False(bad0.gameObject.active);
	}

	[Fact]
	public void LevelXml_ReadsItsDecimals_OnADeviceWithACommaDecimalSeparator()
	{
		Play.ToLevel(0);
		// A culture with a comma decimal and a dot group separator, so a decimal in the level XML
		// read by the current culture would come out wrong and the Helmet check would fail.
		CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
		comma.NumberFormat.NumberDecimalSeparator = ",";
		comma.NumberFormat.NumberGroupSeparator = ".";
		CultureInfo culture = CultureInfo.CurrentCulture;
		// CurrentCulture is process state, restored in finally so the comma culture cannot reach
		// later tests.
		CultureInfo.CurrentCulture = comma;
		try
		{
			Play.Click("btnNextLevel");
			Play.Click("btnSkip(Clone)");
			Level level = (Level)GameSingleton.Instance.GameScene;
			Play.Until(15);
			Assert.Equal((1f + Mathf.Sin(2f * level.GameTime * 0.0873f + 0.25f * Mathf.PI - Mathf.PI / 2f)) * 0.5f, level.Helmet, 2);
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void DelayedCell_AppearsAtItsTimeAndIsCounted_OnlyWhileItsSuperCellLives()
	{
		Level level = Play.ToLevel(0);
		// At 17.5 bad2 is still inactive and uncounted; by 18.5 it has appeared and the count is
		// 3.
		Play.Until(17.5f);
		Assert.False(Play.Cell("bad2").Active);
		Assert.Equal(2, level.NumBadCells);
		Play.Until(18.5f);
		Assert.True(Play.Cell("bad2").Active && Play.Cell("bad2").gameObject.active);
		Assert.Equal(3, level.NumBadCells);

		// Second run: a pill at 9 kills bad0 before 18, and bad2 then neither appears nor counts,
		// because it depends on bad0 living.
		level = Play.ToLevel(0);
		Play.Until(9);
		Play.Click("btnPill");
		Play.Until(20);
		Assert.False(Play.Cell("bad0").Active);
		Assert.False(Play.Cell("bad2").Active || Play.Cell("bad2").gameObject.active);
		Assert.Equal(2, level.NumBadCells);
	}

	[Fact]
	public void FiveDaysWithoutWinning_LoseTheLevel()
	{
		Play.ToLevel(0);
		// 180.5 is five days of 36 units plus half a unit; losing on time offers only Restart.
		Scene.Wait(180.5f);
		Assert.Contains("text: Lost: the five days are over.", Play.Screen);
		Assert.Contains("button btnLevelRestart", Play.Screen);
		Assert.DoesNotContain("btnLevelContinue", Play.Screen);
	}

	[Fact]
	public void Pill_GivesADoseOverThreeSeconds_BarsFollow_ButtonWaitsForTheNextDay_TimeRunsFaster()
	{
		Play.ToLevel(0);
		Hud hud = GameSingleton.Instance.Hud;
		Play.Until(15);
		// The button disables and the count drops from 5 to 4 at the click, while the dose itself
		// is spread over three seconds.
		Play.Click("btnPill");
		Assert.False(hud.IsPillButtonActive);
		Assert.Contains("pills 4", Play.Screen);

		Scene.Wait(1);
		// One second in, bad1 is only partly hurt and the bad bar is narrower than the 0.31445312
		// a full bar has.
		Assert.InRange(Play.Cell("bad1").HP, 1f, 99f);
		Assert.InRange(hud.m_badCellsBar.GetUVs().width, 0.01f, 0.31f);
		Scene.Wait(2.1f);
		Assert.False(Play.Cell("bad1").Active);
		Assert.InRange(Play.Cell("good0").HP, 60f, 99f);
		// The good bar's UV width is HP/100 of 0.31445312, e.g. 80 HP gives ≈ 0.2516.
		Assert.Equal(Play.Cell("good0").HP / 100f * 0.31445312f, hud.m_goodCellsBar.GetUVs().width, 3);
		Assert.Contains("time runs faster", Play.Screen);
		Assert.NotNull(Play.Sound("Clock"));
		// A second click on the same day is ignored, so the count stays 4.
		Play.Click("btnPill");
		Assert.Contains("pills 4", Play.Screen);

		// At normal speed, 15 + 7.1 units fall well short of 36, so reaching day 2 here rests on
		// the faster clock, which stops with the new day.
		Scene.Wait(4);
		Assert.Contains("level: day 2", Play.Screen);
		Assert.True(hud.IsPillButtonActive);
		Assert.DoesNotContain("time runs faster", Play.Screen);
	}

	[Fact]
	public void PillAtTheWrongHour_WarnsThenLoses_OnlyRestart_WhichRestartsWithoutRules_NextLevelAtOnce()
	{
		Play.ToLevel(0);
		Play.Until(27);
		Play.Click("btnPill");
		// Waits at most 200 frames for the end panel, since the loss comes after the warning, not
		// at the click.
		for (int i = 0; i < 200 && !GameSingleton.Instance.Hud.m_endLevel.active; ++i)
			Scene.Wait(Scene.FRAME);
		Assert.NotNull(Play.Sound("Warning"));
		Assert.Contains("text: Lost: the healthy cells are too weak.", Play.Screen);
		Assert.Contains("button btnLevelRestart: Restart", Play.Screen);
		Assert.DoesNotContain("btnLevelContinue", Play.Screen);
		Assert.True(GameSingleton.Instance.GameScene.IsPaused());

		// Restart brings back the day-1 state unpaused and without the rules.
		Play.Click("btnLevelRestart");
		Assert.False(GameSingleton.Instance.GameScene.IsPaused());
		Assert.DoesNotContain("panel rule", Play.Screen);
		Assert.DoesNotContain("Lost", Play.Screen);
		Assert.Contains("level: day 1, clock 00:00, night, good cells 4 (100%), bad cells 2 (100%), pills 5", Play.Screen);

		// From the restarted level, btnNextLevel goes straight to the next dialog with
		// CurrentLevel 1.
		Play.Click("btnNextLevel");
		Assert.IsType<Dialog>(GameSingleton.Instance.GameScene);
		Assert.Equal(1, GameSingleton.Instance.CurrentLevel);
	}

	[Fact]
	public void NoBadCellLeft_WinsTheLevel_OnlyContinue_WhichOpensTheNextDialog()
	{
		Play.ToLevel(0);
		// Pills at 9 on day 1 and at 45 on day 2 (36 + 9), then three seconds for the second dose,
		// leave no bad cell, which wins.
		Play.Until(9);
		Play.Click("btnPill");
		Play.Until(45);
		Play.Click("btnPill");
		Scene.Wait(3);
		Assert.Contains("text: Well done! The sick cells are destroyed.", Play.Screen);
		Assert.Contains("button btnLevelContinue: Continue", Play.Screen);
		Assert.DoesNotContain("btnLevelRestart", Play.Screen);

		Play.Click("btnLevelContinue");
		Assert.IsType<Dialog>(GameSingleton.Instance.GameScene);
		Assert.Contains("text: The sick cells have changed their rhythm.", Play.Screen);
	}
}
