/*
 * Exercises the game's progress, unlocking, achievement, save, localization, path, stage-state,
 * music, ad and start-up rules against the real game classes, using the GameTest helpers to drive
 * menus and time. Most tests first reset saved data with TestSave.Start so each one sees a fresh
 * player. Player progress flows from MetaPlayer setters into SaveManager, and MetaManager,
 * AchievementManager and the menus read it back from there. Some tests flip static failure
 * switches on the platform, ad and store classes and reset them in finally blocks, because those
 * switches are shared by every later test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;

/// <summary>The rules the jobs rest on, in the game's own classes.</summary>
public class MetaPlayerTests : GameTest
{
	/// <summary>
	/// xUnit builds a new instance for every test, so each test in this class starts from freshly
	/// reset save data.
	/// </summary>
	public MetaPlayerTests()
	{
		TestSave.Start();
	}

	/// <summary>
	/// Completion only moves upward: ten over-par completions, then an under-par one, then one more
	/// over-par, still leave the level at under par. Repeating a completion never adds to the
	/// totals again.
	/// </summary>
	[Fact]
	public void CompletionIsNeverDowngradedAndEachLevelCountsOnceInTheTotals()
	{
		MetaPlayer player = MetaPlayer.Create(false);
		for (int i = 0; i < 10; i++)
		{
			player.SetLevelCompletedOverPar("easy-01");
		}
		player.SetLevelCompletedAtUnderPar("easy-01");
		player.SetLevelCompletedOverPar("easy-01");
		player.SetLevelCompletedAtUnderPar("easy-01");

		Assert.Equal(MetaPlayer.LEVEL_COMPLETE_AT_UNDER_PAR, player.GetLevelCompletionStatus("easy-01"));
		Assert.Equal(1, player.GetTotalLevelsCompleted());
		Assert.Equal(1, player.GetTotalLevelsCompletedAtUnderPar());
	}

	/// <summary>
	/// The loop runs one more time than the starting count, so with 2 credits it subtracts three
	/// times. The last subtraction must stop at zero rather than go negative.
	/// </summary>
	[Fact]
	public void HintCreditsNeverGoBelowZero()
	{
		MetaPlayer player = MetaPlayer.Create(false);
		for (int i = player.GetHintCreditCount(); i >= 0; i--)
		{
			player.SubtractHintCredit();
		}
		Assert.Equal(0, player.GetHintCreditCount());
	}

	/// <summary>
	/// A player created with true answers with fixed values: 10 credits and every level unlocked
	/// but unplayed. Its setters never reach SaveManager, so no save keys exist afterwards.
	/// </summary>
	[Fact]
	public void StageTestPlayerAnswersFixedValuesAndWritesNothing()
	{
		MetaPlayer player = MetaPlayer.Create(true);
		player.SetLevelCompletedAtUnderPar("easy-01");
		player.SubtractHintCredit();

		Assert.Equal(10, player.GetHintCreditCount());
		Assert.Equal(MetaPlayer.LEVEL_UNLOCKED, player.GetLevelUnlockStatus("master-02"));
		Assert.Equal(MetaPlayer.LEVEL_UNPLAYED, player.GetLevelCompletionStatus("easy-01"));
		Assert.Empty(SaveManager.GetSaveKeys());
	}

	/// <summary>
	/// Beating hard-09 leads FixSaveData to unlock hard-10 but not hard-09 itself. Beating hard-08
	/// and repairing again then unlocks hard-09, so each repair pass unlocks the level after every
	/// beaten one.
	/// </summary>
	[Fact]
	public void FixSaveDataUnlocksTheLevelAfterABeatenHardLevel()
	{
		MetaPlayer player = MetaPlayer.Create(false);
		player.SetLevelCompletedOverPar("hard-09");
		MetaPlayer.FixSaveData();
		Assert.Equal(MetaPlayer.LEVEL_UNLOCKED, player.GetLevelUnlockStatus("hard-10"));
		Assert.Equal(MetaPlayer.LEVEL_LOCKED, player.GetLevelUnlockStatus("hard-09"));

		player.SetLevelCompletedAtUnderPar("hard-08");
		MetaPlayer.FixSaveData();
		Assert.Equal(MetaPlayer.LEVEL_UNLOCKED, player.GetLevelUnlockStatus("hard-09"));
	}
}

public class StageListTests : GameTest
{
	static readonly string[] names = { "a", "b", "c" };

	/// <summary>
	/// Prev from the first stage wraps to the last, "c", and Next wraps back to "a". An unknown
	/// name passed to SetCurrentStage leaves the index where "b" put it, at 1.
	/// </summary>
	[Fact]
	public void CurrentWrapsAndAnUnknownNameKeepsIt()
	{
		MetaManager.StageList list = new MetaManager.StageList(names, names);
		list.Prev();
		Assert.Equal("c", list.GetCurrentName());
		list.Next();
		Assert.Equal("a", list.GetCurrentName());
		list.SetCurrentStage("b");
		list.SetCurrentStage("zzz");
		Assert.Equal(1, list.GetCurrentNumber());
	}

	/// <summary>
	/// With the current stage at "b", "b" beaten and "c" locked, the search wraps around to "a" at
	/// index 0. Once "a" is beaten too, no level qualifies and the result is -1.
	/// </summary>
	[Fact]
	public void NextUnbeatenSkipsBeatenAndLockedLevelsWithWrapAndIsMinusOneWhenNoneIsLeft()
	{
		TestSave.Start();
		MetaPlayer player = MetaPlayer.Create(false);
		MetaManager.StageList list = new MetaManager.StageList(names, names);
		foreach (string name in names)
		{
			player.SetLevelUnLocked(name);
		}
		list.SetCurrentStage("b");
		player.SetLevelCompletedOverPar("b");
		player.SetLevelLocked("c");
		Assert.Equal(0, list.GetNextUnbeaten(player));

		player.SetLevelCompletedAtUnderPar("a");
		Assert.Equal(-1, list.GetNextUnbeaten(player));
	}

	/// <summary>
	/// Uses the real map nodes from the started game, keyed by GameObject name, so it depends on
	/// the scene's node names and level lists.
	/// </summary>
	[Fact]
	public void GroupUnlockRulesOnTheMap()
	{
		Start();
		MetaManager metaManager = Find<MetaManager>();
		MetaPlayer player = metaManager.GetPlayer();
		Dictionary<string, MenuMainStageMenu> nodes = metaManager.GetAllNodesList().ToDictionary(n => n.name);
		MetaManager.StageList basics = nodes["Basics"].GetStageList(), easy = nodes["Easy"].GetStageList(), hard = nodes["Hard"].GetStageList();

		// Checking Basics unlocks only the next level, basics-02, and leaves basics-03 locked.
		Assert.True(metaManager.CheckUnlockLevel(basics, player));
		Assert.Equal(MetaPlayer.LEVEL_UNLOCKED, player.GetLevelUnlockStatus("basics-02"));
		Assert.Equal(MetaPlayer.LEVEL_LOCKED, player.GetLevelUnlockStatus("basics-03"));

		player.SetLevelCompletedOverPar("basics-01");
		player.SetLevelCompletedOverPar("basics-02");
		// With two of three Basics levels beaten, no node unlocks yet and the node is not
		// complete.
		Assert.Empty(metaManager.CheckUnlockBasicNodes(basics, player));
		Assert.False(metaManager.CheckNodeComplete(basics, player));
		player.SetLevelCompletedOverPar("basics-03");
		Assert.True(metaManager.CheckNodeComplete(basics, player));
		// Finishing Basics unlocks Easy and Hard in that order, and also unlocks levels inside
		// Hard such as hard-02.
		Assert.Equal(new[] { "Easy", "Hard" }, metaManager.CheckUnlockBasicNodes(basics, player).Select(n => n.name));
		Assert.Equal(MetaPlayer.LEVEL_UNLOCKED, player.GetLevelUnlockStatus("hard-02"));

		// Seven of the Easy and Hard levels beaten is one short of the Master threshold, so
		// checking from Easy unlocks nothing.
		foreach (string level in new[] { "easy-01", "easy-02", "easy-03", "hard-01", "hard-02", "hard-03", "hard-04" })
		{
			player.SetLevelCompletedOverPar(level);
		}
		Assert.Empty(metaManager.CheckUnlockNodes(easy, player));
		// The eighth beaten level makes Easy unlock exactly one node, Master, together with its
		// levels. Checking from Hard still unlocks nothing.
		player.SetLevelCompletedOverPar("hard-05");
		Assert.Equal("Master", metaManager.CheckUnlockNodes(easy, player).Single().name);
		Assert.Equal(MetaPlayer.LEVEL_UNLOCKED, player.GetLevelUnlockStatus("master-02"));
		Assert.Empty(metaManager.CheckUnlockNodes(hard, player));

		// Unlock goals per node as the scene defines them: Basics and Easy need 3, Master needs 1.
		Assert.Equal(3, nodes["Basics"].GetUnlockGoalCount());
		Assert.Equal(3, nodes["Easy"].GetUnlockGoalCount());
		Assert.Equal(1, nodes["Master"].GetUnlockGoalCount());
	}
}

public class MenuGameBaseTests : GameTest
{
	/// <summary>
	/// Counts the MenuGameBase callbacks so the test can see which game manager's events still
	/// reach the menu.
	/// </summary>
	class CountingMenu : MenuGameBase
	{
		public int wins, enters;
		protected override void OnGameWin() { wins++; }
		protected override void OnGameEnter() { enters++; }
	}

	[Fact]
	public void SettingAnotherGameManagerUnhooksTheOldOneAndTheSameOneDoesNotReenter()
	{
		CountingMenu menu = new GameObject("Menu").AddComponent<CountingMenu>();
		GamePlayManager first = new GameObject("First").AddComponent<GamePlayManager>();
		GamePlayManager second = new GameObject("Second").AddComponent<GamePlayManager>();

		// Switching to a second manager must clear the first one's onWin and onReset, so a stale
		// manager can no longer drive this menu.
		menu.SetGameManager(first);
		menu.SetGameManager(second);
		Assert.Null(first.onWin);
		Assert.Null(first.onReset);
		second.onWin();
		Assert.Equal(1, menu.wins);

		// Two resets with a repeated SetGameManager(second) between them still count one enter, so
		// setting the same manager again does not enter the game a second time.
		second.onReset();
		menu.SetGameManager(second);
		second.onReset();
		Assert.Equal(1, menu.enters);
	}
}

public class AchievementTests : GameTest
{
	/// <summary>
	/// Replaces the achievement level lists with small arrays, so two Basics levels and one Master
	/// level are enough to finish those families.
	/// </summary>
	public AchievementTests()
	{
		TestSave.Start();
		AchievementManager.SetBasicLevelArray(new[] { "basics-01", "basics-02" });
		AchievementManager.SetMasterLevelArray(new[] { "master-01" });
	}

	/// <summary>
	/// The first pass sets every total one below its threshold (9, 4, 49, 74, 24) and ends a level
	/// at par (3 moves, par 3), so no achievement fires. The second pass reaches each threshold
	/// (10, 5, 50, 75, 25), completes both Basics levels and the Master level, and ends 3 under par
	/// (2 moves, par 5).
	/// </summary>
	[Fact]
	public void EachFamilyUnlocksAtItsThresholdAndNotBelow()
	{
		List<Achievement> requests = new List<Achievement>();
		Action<Achievement> listener = requests.Add;
		AchievementManager.onUnlockAchievement += listener;
		try
		{
			MetaPlayer player = MetaPlayer.Create(false);
			player.SetLevelCompletedOverPar("basics-01");
			Totals(9, 4, 49, 74, 24);
			Check(player, 3, 3);
			Assert.Empty(requests);

			player.SetLevelCompletedOverPar("basics-02");
			player.SetLevelCompletedAtUnderPar("master-01");
			Totals(10, 5, 50, 75, 25);
			Check(player, 2, 5);
			// Listed in the order the Check calls raise requests; the assertion compares order as
			// well as content.
			Achievement[] expected = { Achievement.BasicsIntro, Achievement.Beat10Levels, Achievement.MasterLevels, Achievement.UnderPar,
				Achievement.ThreeUnderPar, Achievement.Beat5LevelsAtUnderPar, Achievement.Use50Pins, Achievement.Nudge75Blocks, Achievement.Remove25Blocks };
			Assert.Equal(expected, requests);
		}
		finally
		{
			AchievementManager.onUnlockAchievement -= listener;
		}
	}

	/// <summary>
	/// Writes the lifetime totals straight into SaveManager under MetaPlayer's keys, so the checks
	/// read them without playing any levels.
	/// </summary>
	static void Totals(int levels, int underPar, int pins, int nudged, int removed)
	{
		SaveManager.Set(MetaPlayer.TOTAL_LEVELS_COMPLETED, levels);
		SaveManager.Set(MetaPlayer.TOTAL_LEVELS_COMPLETED_AT_UNDER_PAR, underPar);
		SaveManager.Set(MetaPlayer.TOTAL_PINS_USED, pins);
		SaveManager.Set(MetaPlayer.TOTAL_BLOCKS_NUDGED, nudged);
		SaveManager.Set(MetaPlayer.TOTAL_BLOCKS_REMOVED, removed);
	}

	/// <summary>
	/// Runs the end-of-level check and then each total-based check, the same set a finished level
	/// triggers.
	/// </summary>
	static void Check(MetaPlayer player, int moves, int par)
	{
		AchievementManager.CheckEndLevelAchievements(player, moves, par);
		AchievementManager.CheckUsePinsAchievement(player);
		AchievementManager.CheckNudgeBlocksAchievement(player);
		AchievementManager.CheckRemoveBlocksAchievement(player);
	}

	/// <summary>
	/// A second unlock while the first is still pending sends no new request, and
	/// IsAchievementUnlocked already reports true. A completion reported as failed clears that
	/// state, so the next unlock requests again.
	/// </summary>
	[Fact]
	public void PendingCountsAsUnlockedAndAFailedUnlockIsTriedAgain()
	{
		List<Achievement> requests = new List<Achievement>();
		Action<Achievement> listener = requests.Add;
		AchievementManager.onUnlockAchievement += listener;
		try
		{
			AchievementManager.UnlockAchievement(Achievement.Use50Pins);
			AchievementManager.UnlockAchievement(Achievement.Use50Pins);
			Assert.Single(requests);
			Assert.True(AchievementManager.IsAchievementUnlocked(Achievement.Use50Pins));

			AchievementManager.AchievementUnlockComplete(Achievement.Use50Pins, false, DateTime.Now, false);
			Assert.False(AchievementManager.IsAchievementUnlocked(Achievement.Use50Pins));
			AchievementManager.UnlockAchievement(Achievement.Use50Pins);
			Assert.Equal(2, requests.Count);
		}
		finally
		{
			AchievementManager.onUnlockAchievement -= listener;
		}
	}

}

public class SaveManagerRuleTests : GameTest
{
	/// <summary>
	/// A stored int read back as a string yields the fallback instead of throwing. A Vector3 comes
	/// back as a Vector3 from both the typed Get and GetRaw.
	/// </summary>
	[Fact]
	public void AValueOfAnotherTypeGivesTheFallbackAndVectorsComeBackAsVectors()
	{
		TestSave.Start();
		SaveManager.Set("Count", 3);
		SaveManager.Set("Where", new Vector3(1f, 2f, 3f));
		Assert.Equal("fallback", SaveManager.Get<string>("Count", "fallback"));
		Assert.Equal(new Vector3(1f, 2f, 3f), SaveManager.Get<Vector3>("Where"));
		Assert.Equal(new Vector3(1f, 2f, 3f), SaveManager.GetRaw("Where"));
	}

	/// <summary>
	/// Writes bytes that do not decrypt as the save file before starting. Loading must then give an
	/// empty store, and a new player gets the default 2 hint credits.
	/// </summary>
	[Fact]
	public void AFileThatDoesNotDecryptLoadsNothing()
	{
		File.WriteAllBytes(Path.Combine(folder, "SaveData"), new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 });
		TestSave.Start();
		Assert.Empty(SaveManager.GetSaveKeys());
		Assert.Equal(2, MetaPlayer.Create(false).GetHintCreditCount());
	}

	[Fact]
	public void ACloudCopyThatFailsToOpenOrCommitIsReportedUnsavedAndOneNotReadIsNotOverwritten()
	{
		// The click and the Map tap record the first level as beaten at or under par, which the
		// final assertion expects to find in the cloud copy. Tapping Music then triggers a save.
		OpenLevel();
		Do("click 0 0.6 0.5", "tap Map", "tap Back", "tap Options");
		List<SaveManager.SaveLoadResult> results = new List<SaveManager.SaveLoadResult>();
		SaveManager.onSaveComplete += results.Add;
		try
		{
			// The first Music tap fails while opening the cloud copy and the second fails on
			// commit. Every reported save must still succeed locally and fail in the cloud.
			GooglePlayGames.PlayGamesPlatform.SimulateOpenFailure = true;
			Do("tap Music");
			GooglePlayGames.PlayGamesPlatform.SimulateOpenFailure = false;
			GooglePlayGames.PlayGamesPlatform.SimulateCommitFailure = true;
			Do("tap Music");
		}
		finally
		{
			SaveManager.onSaveComplete -= results.Add;
			GooglePlayGames.PlayGamesPlatform.SimulateOpenFailure = false;
			GooglePlayGames.PlayGamesPlatform.SimulateCommitFailure = false;
		}
		Assert.NotEmpty(results);
		Assert.All(results, r => Assert.Equal(SaveManager.SaveLoadResult.SuccessLocalFailCloud, r));

		// Another device whose cloud read fails: its own saves leave the cloud copy as it was.
		Stop();
		// A fresh local folder whose cloud read fails at start has never seen the cloud data. Its
		// own Music save must not replace the cloud copy.
		TestSave.NewFolder();
		GooglePlayGames.PlayGamesPlatform.SimulateOpenFailure = true;
		try
		{
			Start();
		}
		finally
		{
			GooglePlayGames.PlayGamesPlatform.SimulateOpenFailure = false;
		}
		Do("tap Options", "tap Music");
		Stop();
		// A third fresh device with working cloud access still reads the original progress.
		TestSave.NewFolder();
		Start();
		Assert.Contains("label StageAtUnderPar: [at or under par]", Do("tap Play"));
	}
}

public class LocalizationTests
{
	/// <summary>
	/// The "@" prefix marks a string as a key. Lookup works with or without the prefix, and an
	/// unknown key comes back as the key without the prefix.
	/// </summary>
	[Fact]
	public void KeysWithAndWithoutThePrefixAndUnknownKeys()
	{
		Assert.True(LocalizationManager.NeedsLocalization("@menu_button_play"));
		Assert.False(LocalizationManager.NeedsLocalization("Play"));
		Assert.Equal("Play", LocalizationManager.GetString("@menu_button_play"));
		Assert.Equal("Play", LocalizationManager.GetString("menu_button_play"));
		Assert.Equal("no_such_key", LocalizationManager.GetString("@no_such_key"));
	}
}

public class PathTests
{
	/// <summary>
	/// The control point sits on the line halfway between the ends, giving a straight path of
	/// length 4. A displacement of 2 maps to offset 0.5, and displacements of 9 and -1 clamp to 1
	/// and 0.
	/// </summary>
	[Fact]
	public void CurvedPathEndsLengthAndOffsetAtDisplacement()
	{
		CurvedPath path = new CurvedPath(Vector3.zero, new Vector3(4f, 0f, 0f), new Vector3(2f, 0f, 0f));
		Assert.Equal(Vector3.zero, path.CalcPositionAtOffset(0f));
		Assert.Equal(new Vector3(4f, 0f, 0f), path.CalcPositionAtOffset(1f));
		Assert.Equal(4f, path.GetLength(), 3);
		Assert.Equal(0.5f, path.CalcOffsetAtDisplacement(2f), 3);
		Assert.Equal(1f, path.CalcOffsetAtDisplacement(9f));
		Assert.Equal(0f, path.CalcOffsetAtDisplacement(-1f));
	}

	/// <summary>
	/// Two segments, with controls at x = 1 and x = 3 on a straight line to x = 4, give a total
	/// length of 4. Offset 0.5 lands near x = 2, and the tangent at 0.25 is the unit x axis.
	/// </summary>
	[Fact]
	public void BezierPathJoinsItsSegmentsByArcLength()
	{
		BezierPath path = new BezierPath(2);
		path.SetStart(Vector3.zero);
		path.SetControl(0, new Vector3(1f, 0f, 0f));
		path.SetControl(1, new Vector3(3f, 0f, 0f));
		path.SetEnd(new Vector3(4f, 0f, 0f));
		Assert.Equal(4f, path.GetLength(), 3);
		Assert.Equal(new Vector3(4f, 0f, 0f), path.CalcPositionAtOffset(1f));
		Assert.Equal(2f, path.CalcPositionAtOffset(0.5f).x, 2);
		Assert.Equal(new Vector3(1f, 0f, 0f), path.CalcTangentAtOffset(0.25f));

		// Moving the end must recompute the length, so the new length is close to 8 and not the
		// old 4.
		path.SetEnd(new Vector3(8f, 0f, 0f));
		Assert.True(path.GetLength() > 7.9f);
	}
}

public class StageStateTests : GameTest
{
	/// <summary>
	/// Blocks need a Rigidbody2D and a BoxCollider2D before GamePlayBlock is added, since restoring
	/// also resets physics settings such as gravityScale.
	/// </summary>
	[Fact]
	public void CaptureAndRestoreBlocksRefusingAnotherCount()
	{
		GamePlayBlock[] blocks = new GamePlayBlock[2];
		for (int i = 0; i < 2; i++)
		{
			GameObject go = new GameObject("Block " + i);
			go.AddComponent<Rigidbody2D>();
			go.AddComponent<BoxCollider2D>();
			blocks[i] = go.AddComponent<GamePlayBlock>();
			go.transform.localPosition = new Vector3(i, 1f, 0f);
		}
		GameStageStateData state = new GameStageStateData();
		state.Capture(blocks);
		blocks[1].transform.localPosition = new Vector3(5f, 5f, 0f);
		blocks[1].rigidbody2D.gravityScale = 0.5f;

		// A block array of a different size is refused and left as it was. The matching array gets
		// back the captured position (1, 1, 0) and the gravity scale of 1.
		Assert.False(state.Restore(new[] { blocks[1] }));
		Assert.Equal(new Vector3(5f, 5f, 0f), blocks[1].transform.localPosition);
		Assert.True(state.Restore(blocks));
		Assert.Equal(new Vector3(1f, 1f, 0f), blocks[1].transform.localPosition);
		Assert.Equal(1f, blocks[1].rigidbody2D.gravityScale);
		Assert.True(state.IsBlockActive(0));
	}

	/// <summary>
	/// Writes a level state file as three integers followed by a stack of states holding one state
	/// with 4 moves. The level must open fresh, with 0 moves and no hint text, so this saved state
	/// is not used.
	/// </summary>
	[Fact]
	public void ASavedLevelStateOfAnotherStageVersionIsIgnored()
	{
		using (MemoryStream stream = new MemoryStream())
		{
			BinaryFormatter formatter = new BinaryFormatter();
			formatter.Serialize(stream, 7);
			formatter.Serialize(stream, 2);
			formatter.Serialize(stream, 1);
			formatter.Serialize(stream, new Stack<GameStageStateData>(new[] { new GameStageStateData { movesCount = 4, pinsActive = new float[0][] } }));
			Seed(("basics-01.state", stream.ToArray()));
		}
		string view = OpenLevel();
		Assert.Contains("label Moves: 0", view);
		Assert.DoesNotContain("text Hint", view);
	}
}

public class MusicAndAdTests : GameTest
{
	/// <summary>
	/// Any source playing a clip counts, so the Single calls below also check that only one track
	/// ever plays.
	/// </summary>
	static List<AudioSource> Playing()
	{
		return GameObject.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying && s.clip != null).ToList();
	}

	/// <summary>
	/// Ten forced menu track changes each pick a different clip from the one playing, and after 1
	/// second the new source has faded up to MusicVolume. Stop fades out and leaves nothing playing
	/// a second later.
	/// </summary>
	[Fact]
	public void AForcedTrackIsNeverTheSameAndFadesToFullVolumeAndFadeOutStops()
	{
		Start();
		MusicManager music = Find<MetaManager>().GetMusicManager();
		for (int i = 0; i < 10; i++)
		{
			string before = Playing().Single().clip.name;
			music.PlayMenuTrack(true);
			Host.Wait(1f);
			AudioSource now = Playing().Single();
			Assert.NotEqual(before, now.clip.name);
			Assert.Equal(music.MusicVolume, now.volume);
		}

		music.Stop();
		Host.Wait(1f);
		Assert.Empty(Playing());
	}

	/// <summary>
	/// With loading forced to fail, one engine step is enough for the failure callback to fire
	/// once. No interstitial is then available to show.
	/// </summary>
	[Fact]
	public void AFailedLoadIsReportedAndNothingIsShown()
	{
		AdManager ads = new GameObject("Ads").AddComponent<AdManager>();
		int failures = 0;
		ads.onAdLoadFailed += () => failures++;
		GoogleMobileAds.Api.InterstitialAd.SimulateLoadFailure = true;
		try
		{
			ads.RequestInterstitial(true);
			Engine.Step();
			Assert.Equal(1, failures);
			Assert.False(ads.DisplayInterstitialIfAvailable(() => { }));
		}
		finally
		{
			GoogleMobileAds.Api.InterstitialAd.SimulateLoadFailure = false;
		}
	}

	/// <summary>
	/// 100 seconds of play is not enough but 121 is, so an ad falls due once play passes two
	/// minutes. Back on the Basics map after Exit, no ad is due.
	/// </summary>
	[Fact]
	public void AnInterstitialIsDueAfterTwoMinutesOfPlayAndNeverOnceUnlocked()
	{
		OpenLevel();
		MetaManager metaManager = Find<MetaManager>();
		Host.Wait(100f);
		Assert.False(metaManager.ShowAd());
		Host.Wait(21f);
		Assert.True(metaManager.ShowAd());

		string view = Do("tap Exit");
		Assert.Contains("label NodeTitle: Basics", view);
		Assert.False(metaManager.ShowAd());

		// After another 121 seconds of play, granting the unlock item unlocks the game. From then
		// on ShowAd stays false.
		Do("tap First Nudge", "wait 121");
		Soomla.Store.StoreInventory.GiveItem(PlinkStore.PLINK_UNLOCK_ID, 1);
		Assert.True(metaManager.IsGameUnlocked());
		Assert.False(metaManager.ShowAd());
	}
}

public class StartTests : GameTest
{
	/// <summary>
	/// Even when the store raises an unexpected error at start-up, the main menu loads with its
	/// Play button and the LoadManager marks the store as unavailable.
	/// </summary>
	[Fact]
	public void MainLoadsWhenTheStoreReportsAnUnexpectedErrorWhileItStarts()
	{
		Soomla.Store.SoomlaStore.SimulateUnexpectedError = true;
		try
		{
			Assert.Contains("button Play: Play", Start());
			Assert.False(Find<LoadManager>().StoreAvailable);
		}
		finally
		{
			Soomla.Store.SoomlaStore.SimulateUnexpectedError = false;
		}
	}

	/// <summary>
	/// Beats a level, then deletes the local save, so the progress exists only in the cloud copy. A
	/// failed sign-in at start means that copy is never read.
	/// </summary>
	[Fact]
	public void ASignInAfterAFailedOneReadsTheCloudCopy()
	{
		OpenLevel();
		Do("click 0 0.6 0.5", "tap Map");
		Stop();
		File.Delete(Path.Combine(folder, "SaveData"));

		Social.SimulateSignInFailure = true;
		try
		{
			Start();
		}
		finally
		{
			Social.SimulateSignInFailure = false;
		}
		Assert.DoesNotContain("[at or under par]", Do("tap Play"));
		// Signing in later from the GoogleGames button and waiting a second reads the cloud copy,
		// so the beaten level shows up again.
		Do("tap Home", "tap GoogleGames", "wait 1");
		Assert.Contains("label StageAtUnderPar: [at or under par]", Do("tap Play"));
	}
}
