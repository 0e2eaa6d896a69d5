/*
 * Drives the game through whole user jobs and checks each result in the text view that Start and
 * Do return. The view is a list of lines such as "button Play: Play" or "label Moves: 1", and the
 * tests match them with Contains, DoesNotContain or line-prefix counts. Each Do step is a string
 * naming an action (tap, click, drag, swipe, key or wait), its target and any numbers. Some tests
 * also read state behind the view: components through Find or FindObjectsOfType, the save folder,
 * the cloud save and static fields. Tests that alter shared resource files or the system language
 * restore them in finally blocks, so later tests see the files as shipped.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>One short test a job, through the example's scenes as the program runs them.</summary>
public class JobTests : GameTest
{
	[Fact]
	public void Job01_StartLoadsSaveSignsInStartsStoreThenLoadsMainWithoutSplash()
	{
		// The options menu's music key is seeded as false before Start, and the first assert
		// checks that the music manager took that value at load.
		Seed((MenuMainOptionsMenu.SAVE_MUSIC, false));
		string view = Start();

		Assert.False(Find<MetaManager>().GetMusicManager().MusicEnabled);
		Assert.True(Social.localUser.authenticated);
		Assert.NotNull(Find<MetaManager>().GetSocialManager());
		Assert.True(Find<LoadManager>().StoreAvailable);
		// The main menu is reached with no MenuSplash left in the scene, so Find gives null.
		Assert.Null(Find<MenuSplash>());
		Assert.Contains("button Play: Play", view);
	}

	[Fact]
	public void Job02_MapTravelsAlongPathsHomeAndEscapeAndQuits()
	{
		string view = Start();
		Assert.Contains("button GoogleGames", view);
		Assert.DoesNotContain("AchievementsButton", view);
		// The UI camera's orthographic size of 1.2 is also the factor that turns screen pixels
		// into drag units below.
		Assert.Equal(1.2f, Find<UICamera>().camera.orthographicSize);

		MenuMainGestureDetector detector = Find<MenuMainGestureDetector>();
		Vector2 dragged = Vector2.zero;
		bool released = false;
		// These listeners record what the swipe delivers: the summed drag delta, and whether a
		// release followed.
		detector.onDrag += delta => dragged += delta;
		detector.onDragRelease += () => released = true;
		// A downward swipe carries the view from home along the path to the Basics node, whose
		// title then shows.
		view = Do("swipe 0 -400");
		Assert.Contains("label NodeTitle: Basics", view);
		// A 400-pixel downward swipe arrives as -400 × 1.2 = -480 drag units, compared to two
		// decimal places.
		Assert.Equal(-400f * 1.2f, dragged.y, 2);
		Assert.True(released);
		view = Do("tap Home");
		Assert.Contains("button Play", view);

		view = Do("tap CreditsButton");
		Assert.Contains("label CreditsHeading: Credits", view);
		// Escape closes the credits, returns to the Play view and leaves the credits object
		// inactive.
		view = Do("key Escape");
		Assert.Contains("button Play", view);
		Assert.False(Find<MenuMainCreditsMenu>().credits.activeSelf);

		// Escape while the camera is still on its way to Basics: the title keeps the focus.
		detector.onSwipe(new Vector2(0f, -400f));
		// The swipe is fired through onSwipe with no wait after it, so this Escape arrives while
		// the camera is still moving and no HomeButton appears.
		view = Do("key Escape");
		Assert.Contains("button Play", view);
		Assert.DoesNotContain("HomeButton", view);
		Assert.False(Engine.Quitting);
		// A second Escape from the title makes the program quit, which shows as Engine.Quitting
		// turning true.
		Do("key Escape");
		Assert.True(Engine.Quitting);
	}

	[Fact]
	public void Job03_StageGroupsListLevelsProgressAndWhatLockedGroupsNeed()
	{
		// A stage list saved with a trailing newline lists the same levels.
		string basics = Path.Combine(System.AppContext.BaseDirectory, "Resources", "Stages", "basics.txt");
		string list = File.ReadAllText(basics);
		// The file gets an extra trailing newline before Start reads it, and finally restores it
		// even if Start throws, so other tests load it unchanged.
		File.WriteAllText(basics, list + "\n");
		try
		{
			Start();
		}
		finally
		{
			File.WriteAllText(basics, list);
		}
		// Of the three Basics levels, the first is a button and the second is listed as off. Two
		// lines start with "label Lock:", found by splitting the view at newlines.
		string view = Do("tap Play");
		Assert.Contains("button LevelButton: First Nudge", view);
		Assert.Contains("off LevelButton: Take It Away", view);
		Assert.Equal(2, view.Split('\n').Count(l => l.StartsWith("label Lock:")));
		Assert.Contains("label Message: 0 of 3 complete", view);

		// Tapping the path to Easy shows what it needs: the Basics group, with 0 of its 3 levels
		// done.
		view = Do("tap ToEasy");
		Assert.Contains("label Message: Locked", view);
		Assert.Contains("label RequiredGroup: Basics", view);
		Assert.Contains("label RequiredLevels: 0/3", view);
		// While Easy is locked, the Basics-to-Easy path is drawn at alpha 0.25; renderer.material
		// reads the path's own copy of its material.
		Assert.Equal(0.25f, GameObject.FindObjectsOfType<MetaCameraPath>().First(p => p.name == "Path Basics-Easy").renderer.material.color.a);
	}

	[Fact]
	public void Job04_TappingALevelHidesTheMapAndShowsTheHud()
	{
		string view = OpenLevel();

		// Opening a level deactivates the map's root object itself (activeSelf), not just one of
		// its parents.
		Assert.False(Find<MetaManager>().GetMenuMain().gameObject.activeSelf);
		Assert.Contains("label Level: First Nudge", view);
		Assert.Contains("label Par: 3", view);
		Assert.Contains("label Moves: 0", view);
		Assert.Contains("label Pins: 2/2", view);
		Assert.Contains("label Hints: 2", view);
		Assert.True(Find<MetaManager>().menuGamePlayLandscape.IsVisible());

		// Switching to a 720 × 1280 portrait screen and waiting a tenth of a second swaps the
		// landscape gameplay menu for the portrait one.
		Screen.SetResolution(720, 1280, true);
		Host.Wait(0.1f);
		Assert.True(Find<MetaManager>().menuGamePlayPortrait.IsVisible());
		Assert.False(Find<MetaManager>().menuGamePlayLandscape.IsVisible());
	}

	[Fact]
	public void Job05_NudgeRemovePinAndUnpinCountMoves()
	{
		OpenLevel();
		// A click 2 on the goal block removes nothing and costs no move. The same click on the
		// heavy block at (-0.6, -0.3) removes it and counts the first move.
		string view = Do("click 2 0.6 0.5");
		Assert.Contains("block Goal Block", view);
		Assert.Contains("label Moves: 0", view);
		view = Do("click 2 -0.6 -0.3");
		Assert.DoesNotContain("Heavy Block", view);
		Assert.Contains("label Moves: 1", view);

		// A click 1 at (-0.7, 0.5) pins the standard block that sits at (-0.60, 0.50), using one
		// of the 2 pins. The click 0 at the same spot later unpins it and frees the pin.
		view = Do("click 1 -0.7 0.5");
		Assert.Contains("block Standard Block (-0.60, 0.50) pinned", view);
		Assert.Contains("label Pins: 1/2", view);
		view = Do("click 0 -0.6 0.5");
		Assert.Contains("label Moves: 2", view);
		view = Do("click 0 -0.7 0.5");
		Assert.DoesNotContain("pinned", view);
		Assert.Contains("label Pins: 2/2", view);

		// The tools do the same by drag: the eraser removes the fragile block at the origin, and
		// the pin tool pins at (-0.5, 0.5). After the unpin makes 3, these two steps add one move
		// each, for 5, and Undo becomes available.
		view = Do("drag EraserTool 0 0");
		Assert.DoesNotContain("Fragile Block", view);
		view = Do("drag PinTool -0.5 0.5");
		Assert.Contains("pinned", view);
		Assert.Contains("label Moves: 5", view);
		Assert.Contains("button Undo", view);
	}

	[Fact]
	public void Job06_UndoAndResetRestoreBlocksPinsAndMoves()
	{
		OpenLevel();
		// Undo takes back only the last action, the pin, and leaves the removal and its one move.
		// Reset then restores the heavy block at (-0.60, -0.30), clears the moves and turns Undo
		// off again.
		Do("click 2 -0.6 -0.3", "click 1 -0.7 0.5");

		string view = Do("tap Undo");
		Assert.DoesNotContain("pinned", view);
		Assert.DoesNotContain("Heavy Block", view);
		Assert.Contains("label Moves: 1", view);

		view = Do("tap Reset");
		Assert.Contains("block Heavy Block (-0.60, -0.30)", view);
		Assert.Contains("label Moves: 0", view);
		Assert.Contains("off Undo", view);
	}

	[Fact]
	public void Job07_ACreditRevealsTheNextHint()
	{
		OpenLevel();
		// Each BuyHint spends one of the 2 credits to reveal the next numbered hint, and at 0
		// credits the button is shown as off.
		string view = Do("tap BuyHint");
		Assert.Contains("text Hint 1: 1", view);
		Assert.DoesNotContain("Hint 2", view);
		Assert.Contains("label Hints: 1", view);

		view = Do("tap BuyHint");
		Assert.Contains("text Hint 2: 2", view);
		Assert.Contains("label Hints: 0", view);
		Assert.Contains("off BuyHint", view);
	}

	[Fact]
	public void Job08_WinningSavesUnlocksAndLeadsOn()
	{
		OpenLevel();
		// Click 0 at (0.6, 0.5) wins First Nudge in one move, under its par of 3. The win saves
		// the status and adds a credit, taking hints from 2 to 3.
		string view = Do("click 0 0.6 0.5");
		Assert.Contains("label Result: Complete under par!", view);
		Assert.Contains("label Unlocked: Hint credit", view);
		Assert.Contains("label Unlocked: Next level", view);
		Assert.Contains("label NextStage: Take It Away", view);
		Assert.Equal(MetaPlayer.LEVEL_COMPLETE_AT_UNDER_PAR, Player.GetLevelCompletionStatus("basics-01"));
		Assert.Equal(3, Player.GetHintCreditCount());

		// Next, followed by the same winning click, twice more finishes all three Basics levels,
		// which unlocks both the Easy and Hard groups.
		view = Do("tap Next", "click 0 0.6 0.5", "tap Next", "click 0 0.6 0.5");
		Assert.Contains("label NodeCompleteText: BASICS COMPLETE!", view);
		Assert.Contains("label Unlocked: Easy", view);
		Assert.Contains("label Unlocked: Hard", view);

		// Next after a finished group leads to the group chooser, and Go opens Easy's first level.
		view = Do("tap Next");
		Assert.Contains("label NodesHeading: Choose a group", view);
		view = Do("tap Go");
		Assert.Contains("label Level: Easy Does It", view);
	}

	[Fact]
	public void Job09_ExitSavesTheLevelStateAndReturningRestoresIt()
	{
		OpenLevel();
		// A removal and a bought hint are stored as basics-01.state on Exit, and restored when the
		// level is tapped again from the map.
		Do("click 2 -0.6 -0.3", "tap BuyHint");
		string view = Do("tap Exit");
		Assert.Contains("label NodeTitle: Basics", view);
		Assert.True(SaveManager.Has("basics-01.state"));

		view = Do("tap First Nudge");
		Assert.Contains("label Moves: 1", view);
		Assert.DoesNotContain("Heavy Block", view);
		Assert.Contains("text Hint 1: 1", view);

		// Clear Data in Options, reached from the level through the map, deletes the stored level
		// state.
		Do("tap Exit", "tap Back", "tap Options", "tap ClearData");
		Assert.False(SaveManager.Has("basics-01.state"));
	}

	[Fact]
	public void Job10_OptionsToggleMusicAndSoundSavedAndPurchaseStaysUnpaid()
	{
		Start();
		string view = Do("tap Options");
		Assert.Contains("button Music: Music On", view);
		Assert.DoesNotContain("FullScreen", view);

		// Upgrade shows the purchase offer but leaves the game locked. With music off, no line
		// starting "music " appears in the view.
		view = Do("tap Music", "tap Sound", "tap Upgrade");
		Assert.Contains("button Music: Music Off", view);
		Assert.Contains("button Sound: Sounds Off", view);
		Assert.Contains("button Upgrade: Remove Ads", view);
		Assert.DoesNotContain("music ", view);
		Assert.False(Find<MetaManager>().IsGameUnlocked());

		// A fresh run must read both switches back from the save.
		Restart();
		view = Do("tap Options");
		Assert.Contains("button Music: Music Off", view);
		Assert.Contains("button Sound: Sounds Off", view);
	}

	[Fact]
	public void Job11_AchievementsUnlockOnWinAreReportedListedAndPoppedUp()
	{
		SystemInfo.deviceModel = "Amazon Fire";
		string view = OpenLevel();
		view = Do("click 0 0.6 0.5");

		Assert.True(AchievementManager.IsAchievementUnlocked(Achievement.UnderPar));
		// The assertion runs inside the callback, so the check only happens if LoadAchievements
		// calls it back.
		Social.LoadAchievements(list => Assert.Contains(list, a => a.id == "ACHIEVEMENT_ID_UNDER_PAR" && a.completed));
		Assert.Contains("label AchievementUnlocked: Under Par", view);
		// A second unlock made directly through AchievementManager shows its popup after a
		// one-second wait.
		AchievementManager.UnlockAchievement(Achievement.Use50Pins);
		Assert.Contains("label AchievementUnlocked: Pin Cushion", Do("wait 1"));

		view = Do("tap Map", "tap Back", "tap Achievements");
		// The topmost list item, the one with the highest local y, must be the Under Par
		// achievement that was just unlocked.
		AchievementItem first = GameObject.FindObjectsOfType<AchievementItem>().OrderByDescending(i => i.transform.localPosition.y).First();
		Assert.Equal(Achievement.UnderPar, first.achievement);
		Assert.Contains("label Name: Under Par", view);

		// With the achievement cache cleared and a fresh run, the unlock must come back from what
		// was stored, not from the cache.
		ClearAchievementCache();
		Restart();
		Assert.True(AchievementManager.IsAchievementUnlocked(Achievement.UnderPar));
	}

	[Fact]
	public void Job12_SaveIsAnEncryptedFileReadBackNextRunAndCopiedToTheCloud()
	{
		OpenLevel();
		Do("click 0 0.6 0.5", "tap Map");
		Stop();

		// After Stop, SaveData must hold data but not the readable text "Level Completion Status",
		// so its contents are not stored as plain text.
		string file = File.ReadAllText(Path.Combine(folder, "SaveData"));
		Assert.NotEmpty(file);
		Assert.DoesNotContain("Level Completion Status", file);
		byte[] cloud = null;
		// The cloud copy is read through an open-then-read callback chain. If either callback
		// never runs, cloud stays null and NotEmpty fails.
		GooglePlayGames.PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution("SaveData",
			GooglePlayGames.BasicApi.DataSource.ReadCacheOrNetwork, GooglePlayGames.BasicApi.SavedGame.ConflictResolutionStrategy.UseOriginal,
			(status, game) => GooglePlayGames.PlayGamesPlatform.Instance.SavedGame.ReadBinaryData(game, (s, data) => cloud = data));
		Assert.NotEmpty(cloud);

		// Read back from the local file alone.
		Clear(typeof(GooglePlayGames.PlayGamesPlatform), "savedGame", "games");
		// Clearing the platform's savedGame and games fields leaves the next run only the local
		// file. The under-par mark must still show in the stage list.
		Start();
		string view = Do("tap Play");
		Assert.Contains("label StageAtUnderPar: [at or under par]", view);
	}

	[Fact]
	public void Job13_StringsBySystemLanguageWithDefaultFallbackAndFontsByLanguage()
	{
		string russian = Path.Combine(System.AppContext.BaseDirectory, "Resources", "Strings", "Russian");
		// A Russian strings file with one entry is written into the resources, then deleted in
		// finally, where English is also restored.
		Directory.CreateDirectory(russian);
		File.WriteAllText(Path.Combine(russian, "strings.xml"), "<resources><string name=\"menu_button_play\">Играть</string></resources>");
		try
		{
			// Under Russian, the Play label comes from that file and the block font's replacement
			// is the Russian font. Under Japanese, with no strings folder, the default text and
			// the default font are used.
			Localization.Restart(SystemLanguage.Russian);
			string view = Start();
			Assert.Contains("button Play: Играть", view);
			MetaManager metaManager = Find<MetaManager>();
			Assert.Same(metaManager.russianBlockFont, metaManager.blockFont.replacement);
			Stop();

			Localization.Restart(SystemLanguage.Japanese);
			view = Start();
			Assert.Contains("button Play: Play", view);
			Assert.Same(Find<MetaManager>().defaultBlockFont, Find<MetaManager>().blockFont.replacement);
		}
		finally
		{
			Directory.Delete(russian, true);
			Localization.Restart(SystemLanguage.English);
		}
	}

	[Fact]
	public void Job14_MenuAndGameTracksPlayAndTheMenuTrackChangesAfterLoops()
	{
		string view = Start();
		Assert.Contains("music menu-track", view);
		string first = view.Split('\n').First(l => l.StartsWith("music"));
		bool changed = false;
		// The view is polled every 5 seconds for up to 32 rounds (160 s) until no music line
		// equals the first one, meaning the menu track has changed.
		for (int i = 0; i < 32 && !changed; i++)
		{
			Host.Wait(5f);
			changed = Host.View().Split('\n').Where(l => l.StartsWith("music")).All(l => l != first);
		}
		Assert.True(changed);

		// Entering a level swaps the menu track for the game track.
		view = Do("tap Play", "tap First Nudge");
		Assert.Contains("music game-track", view);
	}

	[Fact]
	public void Job15_AStageOpenedAlonePlaysAsAStageTestToItsWin()
	{
		// Start given a stage name opens that stage directly, marked as a stage test. It is then
		// won by a removal and one click.
		string view = Start("basics-02");
		Assert.True(Find<MetaManager>().isStageTest);
		Assert.Contains("block Goal Block", view);

		view = Do("click 2 -0.6 -0.3", "click 0 0.6 0.5");
		Assert.Contains("label Result: Complete under par!", view);
	}

	[Fact]
	public void Job16_TrailNotesCamerasAndLineToolsInPlay()
	{
		string view = OpenLevel();
		Assert.Contains("text Note Landscape", view);
		Assert.DoesNotContain("Note Portrait", view);
		Do("click 0 0.6 0.5");
		// After the win, the annotation path's Block Path child holds more than five children, one
		// set down along the block's trail.
		Assert.True(Find<GameAnnotationPath>().transform.FindChild("Block Path").childCount > 5);
		Assert.Equal(1.4f, Find<GameInterstitialCamera>().camera.orthographicSize, 3);
		Camera viewport = Find<UIViewport>().camera;
		// The viewport camera's orthographic size equals its rect height, which lies strictly
		// between 0 and 1.
		Assert.Equal(viewport.rect.height, viewport.orthographicSize, 3);
		Assert.True(viewport.rect.height > 0f && viewport.rect.height < 1f);

		Screen.SetResolution(720, 1280, true);
		view = Do("wait 0.1");
		Assert.Contains("text Note Portrait", view);
		Assert.DoesNotContain("Note Landscape", view);

		// Line tools added to a fresh object start disabled.
		GameObject tools = new GameObject("Line Tools");
		Assert.False(tools.AddComponent<LineMeshCreator>().enabled);
		Assert.False(tools.AddComponent<LineColliderCreator>().enabled);
	}
}

/// <summary>Starts localization over for another system language, as a new run would.</summary>
static class Localization
{
	/// <summary>
	/// Resets LocalizationManager's private static fields by reflection, then sets the system
	/// language and initializes again, so strings and fonts are chosen anew. The reset covers the
	/// initialized flag, cached strings, current system language and current language. The field
	/// names must match, or GetField gives null and the SetValue call throws.
	/// </summary>
	public static void Restart(SystemLanguage language)
	{
		System.Type type = typeof(LocalizationManager);
		System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic;
		type.GetField("initialized", flags).SetValue(null, false);
		((System.Collections.IDictionary)type.GetField("languageStrings", flags).GetValue(null)).Clear();
		// The current languages return to English and the default, so Initialize compares against
		// a known start before it reads Application.systemLanguage.
		type.GetField("currentSystemLanguage", flags).SetValue(null, SystemLanguage.English);
		type.GetField("currentLanguage", flags).SetValue(null, LocalizationManager.DEFAULT_LANGUAGE);
		Application.systemLanguage = language;
		LocalizationManager.Initialize();
	}
}
