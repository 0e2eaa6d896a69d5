/*
 * Builds the game's scenes in code and registers a build callback for each with
 * Engine.RegisterScene. There is a start scene with a splash and a load manager, a main menu whose
 * menus sit on a map joined by camera paths, and one generic stage reused under every level name
 * read from the stage list files. BuildAssets makes the shared prefabs, fonts, clips and line
 * material once and keeps them in static fields. BuildMain and BuildStage therefore call it before
 * ConfigureMetaManager copies those fields. Every object comes from Obj, which places it at a
 * local x, y under its parent and copies the parent's layer at that moment.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Builds in code what the game's scene and prefab files would hold: the start scene, "Main" and
/// one small generic stage for any level name. Every field set here is one the scene file sets.
/// </summary>
public static class Scenes
{
	/// <summary>
	/// Both layers are read once, on the class's first use. The active layer goes to blocks, the
	/// floor and the goal; the pin-target layer goes only to the pin target prefab.
	/// </summary>
	static readonly int layerActive = LayerMask.NameToLayer("GamePlay Blocks Active");
	static readonly int layerPinTargets = LayerMask.NameToLayer("GamePlay Pin Targets");

	/// <summary>
	/// Filled once by BuildAssets and shared by every later scene build; camerasPrefab also serves
	/// as the flag that the set exists.
	/// </summary>
	static GameObject camerasPrefab, menuGamePlayLandscapePrefab, menuGamePlayPortraitPrefab, menuGameWinPrefab,
		menuGameWinNodesPrefab, unlockItemPrefab, stageButtonPrefab, achievementItemPrefab, pinPrefab, pinTargetPrefab,
		markerPrefab, musicSourcePrefab;
	static SoundManager soundManagerPrefab;
	static MusicManager musicManagerPrefab;
	/// <summary>
	/// Twelve fonts in the order of fontNames in BuildAssets; ConfigureMetaManager reads them by
	/// fixed index 0 to 11, so the two lists must stay in step.
	/// </summary>
	static UIFont[] fonts;
	static Material lineMaterial;

	/// <summary>Registers the start scene, "Main" and a stage under every level name of the stage lists.</summary>
	public static void Register()
	{
		Engine.RegisterScene("Start", BuildStart);
		Engine.RegisterScene("Main", BuildMain);
		// Every .txt file in Resources/Stages under the app's base directory is read as a stage
		// list, and Directory.GetFiles throws if that folder is missing.
		foreach (string file in Directory.GetFiles(System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", "Stages"), "*.txt"))
		{
			foreach (string line in File.ReadAllLines(file))
			{
				// The level name is the trimmed text before the first comma, or the whole trimmed
				// line if it has none; every name gets the same BuildStage.
				Engine.RegisterScene(line.Split(',')[0].Trim(), BuildStage);
			}
		}
	}

	/// <summary>
	/// Adds a level name that is not in any stage list, using the same generic stage builder.
	/// </summary>
	public static void RegisterStage(string stageName)
	{
		Engine.RegisterScene(stageName, BuildStage);
	}

	//---------------------------------------------------------------------------
	// Scenes
	//---------------------------------------------------------------------------

	static void BuildStart()
	{
		GameObject splash = Obj("Splash", null);
		splash.AddComponent<MenuSplash>();
		Label("Loading", splash.transform, "@splash_loading", 0f, 0f);

		// The splash is built first so that its GameObject can be handed to the load manager here.
		LoadManager loadManager = Obj("LoadManager", null).AddComponent<LoadManager>();
		loadManager.splashRoot = splash;
	}

	static void BuildMain()
	{
		// This must run first, because ConfigureMetaManager copies static prefab and font fields
		// that are null until then, and fonts[0] would throw on the still-null array.
		BuildAssets();
		MetaManager metaManager = Obj("MetaManager", null).AddComponent<MetaManager>();
		ConfigureMetaManager(metaManager, false);

		// Main gets a live set from a fresh BuildCameras call, not an instance of camerasPrefab.
		GameObject cameras = BuildCameras(null);
		UIRoot uiRoot = cameras.GetComponentInChildren<UIRoot>();
		// The search runs under uiRoot, so it finds the camera on UI Camera; the interstitial
		// camera is a sibling of UI Root and is never picked.
		Camera uiCamera = uiRoot.GetComponentInChildren<Camera>();
		metaManager.uiRoot = uiRoot;

		MenuMain menuMain = Obj("MenuMain", uiRoot.transform).AddComponent<MenuMain>();
		Transform mm = menuMain.transform;
		menuMain.buttonAudioClips = Clips("click");
		menuMain.uiCamera = uiCamera;

		// The menus sit on a map in menuMain's local space: options 1600 left and credits 1600
		// right of the title, achievements 1200 below it, and the stage groups rising in steps of
		// 1200 above it. Path reads these positions, so they must be set before the paths are
		// made.
		MenuMainTitleMenu title = Obj("Title", mm, 0f, 0f).AddComponent<MenuMainTitleMenu>();
		MenuMainOptionsMenu options = Obj("Options", mm, -1600f, 0f).AddComponent<MenuMainOptionsMenu>();
		MenuMainCreditsMenu credits = Obj("Credits", mm, 1600f, 0f).AddComponent<MenuMainCreditsMenu>();
		AchievementsMenu achievements = Obj("Achievements", mm, 0f, -1200f).AddComponent<AchievementsMenu>();
		// Only Basics is built unlocked. The last argument sets the number of requirement rows:
		// none for Basics, one each for Easy and Hard, and two for Master, matching its two
		// previous nodes.
		MenuMainStageMenu basics = StageNode("Basics", mm, 0f, 1200f, "basics", true, false, 0);
		MenuMainStageMenu easy = StageNode("Easy", mm, -1000f, 2400f, "easy", false, false, 1);
		MenuMainStageMenu hard = StageNode("Hard", mm, 1000f, 2400f, "hard", false, false, 1);
		MenuMainStageMenu master = StageNode("Master", mm, 0f, 3600f, "master", false, true, 2);
		// The links form a diamond, with basics leading to easy and hard and both leading to
		// master; StageNode left both arrays empty.
		basics.nextNodes = new[] { easy, hard };
		easy.prevNodes = hard.prevNodes = new[] { basics };
		easy.nextNodes = hard.nextNodes = new[] { master };
		master.prevNodes = new[] { easy, hard };

		// Each path runs from its first node to its second, and one path object serves both ends
		// of a link.
		MetaCameraPath toBasics = Path("Path Title-Basics", menuMain, title, basics);
		MetaCameraPath toOptions = Path("Path Title-Options", menuMain, title, options);
		MetaCameraPath toCredits = Path("Path Title-Credits", menuMain, title, credits);
		MetaCameraPath toAchievements = Path("Path Title-Achievements", menuMain, title, achievements);
		MetaCameraPath toEasy = Path("Path Basics-Easy", menuMain, basics, easy);
		MetaCameraPath toHard = Path("Path Basics-Hard", menuMain, basics, hard);
		MetaCameraPath easyToMaster = Path("Path Easy-Master", menuMain, easy, master);
		MetaCameraPath hardToMaster = Path("Path Hard-Master", menuMain, hard, master);
		// Each path is stored on the facing sides of its two menus. For example, basics sits above
		// the title, so toBasics is the title's top and basics' bottom.
		title.pathTop = basics.pathBottom = toBasics;
		title.pathLeft = options.pathRight = toOptions;
		title.pathRight = credits.pathLeft = toCredits;
		title.pathBottom = achievements.pathTop = toAchievements;
		basics.pathLeft = easy.pathRight = toEasy;
		basics.pathRight = hard.pathLeft = toHard;
		easy.pathTop = master.pathLeft = easyToMaster;
		hard.pathTop = master.pathRight = hardToMaster;

		// Title
		Label("Heading", title.transform, "@menu_title", 0f, 250f);
		// Buttons on a path's starting menu call PlayForwardOnMenu on it, and buttons on its
		// ending menu call PlayBackwardOnMenu, as BasicsBack does with toBasics.
		Button("Play", title.transform, "@menu_button_play", 0f, 100f, toBasics, "PlayForwardOnMenu");
		Button("OptionsButton", title.transform, "@menu_button_options", 0f, 20f, toOptions, "PlayForwardOnMenu");
		Button("CreditsButton", title.transform, "@menu_button_credits", 0f, -60f, toCredits, "PlayForwardOnMenu");
		// The achievements button and the two buttons after it all sit at (0, -140). All three
		// objects are handed to the title menu, and they overlap if more than one is active.
		UIButton achievementsButton = Button("AchievementsButton", title.transform, "@menu_button_achievements", 0f, -140f, toAchievements, "PlayForwardOnMenu");
		title.achievementsMenuObjects = new[] { achievementsButton.gameObject };
		title.googleGamesButton = Button("GoogleGames", title.transform, "@menu_button_google_games", 0f, -140f, title, "ShowAchievementsOrLogIn").gameObject;
		title.iOSButton = Button("GameCenter", title.transform, "@menu_button_game_center", 0f, -140f, menuMain, "OnShowAchievementsUI").gameObject;
		Button("Quit", title.transform, "@menu_button_quit", 0f, -220f, menuMain, "OnClickQuitApplication");

		// Options
		Label("OptionsHeading", options.transform, "@menu_button_options", 0f, 300f);
		options.musicOptionLabel = Button("Music", options.transform, "@menu_button_music", 0f, 200f, options, "ToggleMusic").GetComponent<UILabel>();
		options.soundOptionLabel = Button("Sound", options.transform, "@menu_button_sounds", 0f, 120f, options, "ToggleSound").GetComponent<UILabel>();
		UIButton fullScreen = Button("FullScreen", options.transform, "@menu_button_full_screen", 0f, 40f, options, "ToggleFullScreen");
		options.fullScreenOption = fullScreen.gameObject;
		options.fullscreenOptionLabel = fullScreen.GetComponent<UILabel>();
		options.upgradeOption = Button("Upgrade", options.transform, "@menu_button_upgrade", 0f, -40f, options, "OnMakePurchase").gameObject;
		Button("ClearData", options.transform, "@menu_button_clear_data", 0f, -120f, options, "ClearSaveData");
		// With a null target and method, Button adds no click handler, so the options menu only
		// receives these debug objects.
		options.debugClearPlayerPrefs = Button("DebugClearPlayerPrefs", options.transform, "Clear PlayerPrefs", 0f, -200f, null, null).gameObject;
		options.debugUnlockAllLevels = Button("DebugUnlockAllLevels", options.transform, "Unlock All Levels", 0f, -280f, null, null).gameObject;
		options.navUp = Button("OptionsBack", options.transform, "@menu_button_back", 0f, -360f, toOptions, "PlayBackwardOnMenu").gameObject;

		// Credits
		credits.credits = Obj("CreditsText", credits.transform);
		Label("CreditsHeading", credits.credits.transform, "@menu_button_credits", 0f, 200f);
		Label("CreditsBody", credits.credits.transform, "@credits_body", 0f, 100f);
		// The credits labels are built first and their holder is then set inactive, so the credits
		// menu starts with the text hidden.
		credits.credits.SetActive(false);
		Button("CreditsBack", credits.transform, "@menu_button_back", 0f, -300f, toCredits, "PlayBackwardOnMenu");

		// Achievements
		achievements.scrollViewTable = Obj("Table", achievements.transform, 0f, 380f).AddComponent<UITable>();
		// Table rows are 40 apart, filled from achievementItemPrefab, which BuildAssets has
		// already made.
		achievements.scrollViewTable.rowHeight = 40f;
		achievements.achievementItemPrefab = achievementItemPrefab;
		Button("AchievementsBack", achievements.transform, "@menu_button_back", 400f, 380f, toAchievements, "PlayBackwardOnMenu");

		// Stage groups
		Button("BasicsBack", basics.transform, "@menu_button_back", 0f, -380f, toBasics, "PlayBackwardOnMenu");
		Button("ToEasy", basics.transform, "@node_easy", -400f, 380f, toEasy, "PlayForwardOnMenu");
		Button("ToHard", basics.transform, "@node_hard", 400f, 380f, toHard, "PlayForwardOnMenu");
		// Easy sits left of basics, so its way back points right (x 400) and runs toEasy backward;
		// Hard mirrors this at x -400.
		Button("EasyBack", easy.transform, "@node_basics", 400f, -380f, toEasy, "PlayBackwardOnMenu");
		Button("EasyToMaster", easy.transform, "@node_master", 400f, 380f, easyToMaster, "PlayForwardOnMenu");
		Button("HardBack", hard.transform, "@node_basics", -400f, -380f, toHard, "PlayBackwardOnMenu");
		Button("HardToMaster", hard.transform, "@node_master", -400f, 380f, hardToMaster, "PlayForwardOnMenu");
		Button("MasterToEasy", master.transform, "@node_easy", -400f, -380f, easyToMaster, "PlayBackwardOnMenu");
		Button("MasterToHard", master.transform, "@node_hard", 400f, -380f, hardToMaster, "PlayBackwardOnMenu");

		// Widgets that stay on screen: anchored to the UI camera.
		GameObject home = Obj("Home", mm, -600f, 380f);
		menuMain.homeButton = home.AddComponent<MenuMainHomeButton>();
		home.AddComponent<UIWidget>().SetAnchor(uiCamera.transform);
		// Button puts UIButton and UILabel on one object, so the label read on the next line is
		// the button's own text.
		menuMain.homeButton.button = Button("HomeButton", home.transform, "@menu_button_home", 0f, 0f, menuMain, "OnHomeButtonClicked");
		menuMain.homeButton.label = menuMain.homeButton.button.GetComponent<UILabel>();
		menuMain.homeButton.arrow = Obj("Arrow", home.transform, 60f, 0f).transform;
		// Line shares lineMaterial with the camera paths.
		Obj("Line", home.transform).AddComponent<MeshRenderer>().sharedMaterial = lineMaterial;

		GameObject gestures = Obj("Gestures", mm);
		gestures.AddComponent<UIWidget>().SetAnchor(uiCamera.transform);
		menuMain.gestureDetector = gestures.AddComponent<MenuMainGestureDetector>();
		menuMain.gestureDetector.uiCamera = uiCamera;
		menuMain.menuTitle = title;

		// The pop-up hangs from the UI camera itself rather than from the menu, 300 below its
		// centre.
		GameObject popUpObj = Obj("AchievementPopUp", uiCamera.transform, 0f, -300f);
		AchievementPopUp popUp = popUpObj.AddComponent<AchievementPopUp>();
		popUp.icon = Obj("Icon", popUpObj.transform, -200f, 0f).AddComponent<UITexture>();
		popUp.label = Label("AchievementUnlocked", popUpObj.transform, string.Empty, 0f, 0f);
		// Both tweens sit on the pop-up object and last one second each, as Tween sets. Each one
		// reports its end to the pop-up through the named method.
		popUp.tweenIn = Tween(popUpObj, popUp, "OnTweenInFinished");
		popUp.tweenOut = Tween(popUpObj, popUp, "OnTweenOutFinished");
	}

	/// <summary>
	/// One fixed layout serves every level name: five blocks, one of each type, plus a floor, a
	/// goal area, two hints and two notes, with par 3 and at most 2 pins.
	/// </summary>
	static void BuildStage()
	{
		// This runs first because the manager is given pinPrefab, pinTargetPrefab and clips right
		// after, and the prefabs are null until BuildAssets has run.
		BuildAssets();
		GameObject stage = Obj("Stage", null);
		GamePlayManager game = stage.AddComponent<GamePlayManager>();
		game.pinPrefab = pinPrefab;
		game.pinTargetPrefab = pinTargetPrefab;
		game.movesPar = 3;
		game.pinsCountMax = 2;
		game.collisionAudioClips = Clips("knock", "thud");
		game.nudgeAudioClip = Clip("nudge");
		game.removeAudioClip = Clip("remove");
		game.pinAudioClip = Clip("pin");
		game.unpinAudioClip = Clip("unpin");
		game.winScreenAudioClip = Clip("win");

		GameObject gameCamera = Obj("Game Camera", stage.transform);
		// This Camera is later handed to the viewport as its source camera.
		gameCamera.tag = "MainCamera";
		gameCamera.AddComponent<Camera>();

		GameObject blocks = Obj("Blocks", stage.transform);
		GameAnnotationPath annotation = blocks.AddComponent<GameAnnotationPath>();
		annotation.markerPrefab = markerPrefab;
		annotation.markerLength = 0.05f;
		annotation.gapLength = 0.05f;
		// The arguments after the type are centre x, y, box width and height, then the x of each
		// pin placeholder. The goal and immovable blocks get none, the standard block gets two at
		// -0.1 and 0.1, and the heavy and fragile blocks get one each at their centre.
		Block("Goal Block", blocks.transform, GamePlayBlock.Type.Goal, 0.6f, 0.5f, 0.3f, 0.3f);
		Block("Standard Block", blocks.transform, GamePlayBlock.Type.Standard, -0.6f, 0.5f, 0.4f, 0.2f, -0.1f, 0.1f);
		Block("Heavy Block", blocks.transform, GamePlayBlock.Type.Heavy, -0.6f, -0.3f, 0.4f, 0.3f, 0f);
		Block("Fragile Block", blocks.transform, GamePlayBlock.Type.Fragile, 0f, 0f, 0.3f, 0.2f, 0f);
		Block("Immovable Block", blocks.transform, GamePlayBlock.Type.Immovable, -0.6f, -1.0f, 0.8f, 0.2f);

		// The floor is 2.6 wide at y -1.3, matching the viewport's span from x -1.3 to 1.3.
		GameObject floor = Obj("Floor", stage.transform, 0f, -1.3f);
		floor.layer = layerActive;
		floor.AddComponent<BoxCollider2D>().size = new Vector2(2.6f, 0.2f);
		GameObject goal = Obj("Goal", stage.transform, 0.6f, -1.0f);
		goal.layer = layerActive;
		goal.AddComponent<GameGoal>();
		// The goal area is a 0.5 by 0.5 trigger centred at (0.6, -1.0), straight below the goal
		// block, which also sits at x 0.6.
		BoxCollider2D goalArea = goal.AddComponent<BoxCollider2D>();
		goalArea.size = new Vector2(0.5f, 0.5f);
		goalArea.isTrigger = true;

		// Both hints sit at x 0.6, in the goal block's column, and the holder objects Hint returns
		// are what the manager stores.
		game.levelHints = new[] { Hint("Hint 1", stage.transform, 0.6f, 0.1f), Hint("Hint 2", stage.transform, 0.6f, -0.5f) };
		// There is one note per orientation, both at (0, 0.9); Note marks each for the Mobile
		// platform.
		Note("Note Landscape", stage.transform, GameNote.Orientation.Landscape, "@note_landscape", 0f, 0.9f);
		Note("Note Portrait", stage.transform, GameNote.Orientation.Portrait, "@note_portrait", 0f, 0.9f);

		GameObject viewport = Obj("Viewport Camera", stage.transform);
		viewport.AddComponent<Camera>();
		UIViewport uiViewport = viewport.AddComponent<UIViewport>();
		uiViewport.sourceCamera = gameCamera.GetComponent<Camera>();
		// The corners frame x -1.3 to 1.3 and y 1.1 to -1.5, a 2.6 by 2.6 square of stage space.
		uiViewport.topLeft = Obj("Viewport TopLeft", stage.transform, -1.3f, 1.1f).transform;
		uiViewport.bottomRight = Obj("Viewport BottomRight", stage.transform, 1.3f, -1.5f).transform;

		// This is built last with isStageTest true. Unlike in Main, this manager is a child of the
		// stage and is given no uiRoot.
		ConfigureMetaManager(Obj("MetaManager", stage.transform).AddComponent<MetaManager>(), true);
	}

	//---------------------------------------------------------------------------
	// Shared parts
	//---------------------------------------------------------------------------

	static void ConfigureMetaManager(MetaManager metaManager, bool isStageTest)
	{
		// Every manager gets references to the same shared assets built once by BuildAssets.
		metaManager.isStageTest = isStageTest;
		metaManager.camerasPrefab = camerasPrefab;
		metaManager.menuGamePlayLandscapePrefab = menuGamePlayLandscapePrefab;
		metaManager.menuGamePlayPortraitPrefab = menuGamePlayPortraitPrefab;
		metaManager.menuGameWinPrefab = menuGameWinPrefab;
		metaManager.menuGameWinNodesPrefab = menuGameWinNodesPrefab;
		metaManager.soundManager = soundManagerPrefab;
		metaManager.musicManager = musicManagerPrefab;
		// Indexes follow fontNames: Block and Handwriting, then the default, Chinese, Japanese,
		// Korean and Russian pairs, block font first in each.
		metaManager.blockFont = fonts[0];
		metaManager.handwritingFont = fonts[1];
		metaManager.defaultBlockFont = fonts[2];
		metaManager.defaultHandwritingFont = fonts[3];
		metaManager.chineseBlockFont = fonts[4];
		metaManager.chineseHandwritingFont = fonts[5];
		metaManager.japaneseBlockFont = fonts[6];
		metaManager.japaneseHandwritingFont = fonts[7];
		metaManager.koreanBlockFont = fonts[8];
		metaManager.koreanHandwritingFont = fonts[9];
		metaManager.russianBlockFont = fonts[10];
		metaManager.russianHandwritingFont = fonts[11];
	}

	/// <summary>The UI root with the UI camera, and the interstitial camera beside it.</summary>
	static GameObject BuildCameras(Transform parent)
	{
		// This runs at most twice per run: once inside the Cameras prefab built by BuildAssets,
		// with the prefab root as parent, and once for Main's live cameras with a null parent.
		GameObject cameras = Obj("Cameras", parent);
		UIRoot uiRoot = Obj("UI Root", cameras.transform).AddComponent<UIRoot>();
		uiRoot.manualHeight = 720;
		GameObject uiCameraObj = Obj("UI Camera", uiRoot.transform);
		Camera uiCamera = uiCameraObj.AddComponent<Camera>();
		uiCamera.orthographicSize = 1f;
		uiCameraObj.AddComponent<UICamera>();
		// MetaCameraManager sits on the UI camera's own object and is given that camera.
		uiCameraObj.AddComponent<MetaCameraManager>().uiCamera = uiCamera;

		GameObject interstitialObj = Obj("Interstitial Camera", cameras.transform);
		interstitialObj.AddComponent<Camera>();
		GameInterstitialCamera interstitial = interstitialObj.AddComponent<GameInterstitialCamera>();
		interstitial.uiCamera = uiCamera;
		interstitial.uiRoot = uiRoot;
		// Landscape bounds are 240 wide by 720 tall and portrait bounds are the transpose.
		// BuildGamePlayUI gives the HUD the same sizes for each orientation.
		interstitial.gameUIBoundsLandscape = new Bounds(Vector3.zero, new Vector3(240f, 720f, 0f));
		interstitial.gameUIBoundsPortrait = new Bounds(Vector3.zero, new Vector3(720f, 240f, 0f));
		return cameras;
	}

	static MenuMainStageMenu StageNode(string name, Transform parent, float x, float y, string stageFile, bool isBasic, bool isMaster, int previousCount)
	{
		MenuMainStageMenu node = Obj(name, parent, x, y).AddComponent<MenuMainStageMenu>();
		Transform t = node.transform;
		node.stageButtonPrefab = stageButtonPrefab;
		node.stageFileName = "Stages/" + stageFile;
		node.isBasicIntroNode = isBasic;
		node.isMasterNode = isMaster;
		node.nodeTitle = "@node_" + stageFile;
		node.nodeLocked = !isBasic;
		node.buttonAudioClips = Clips("click");
		// These start as empty arrays rather than null until BuildMain links the nodes; Basics
		// keeps an empty prevNodes and Master an empty nextNodes.
		node.nextNodes = new MenuMainStageMenu[0];
		node.prevNodes = new MenuMainStageMenu[0];
		Label("NodeTitle", t, "@node_" + stageFile, 0f, 330f);
		node.messageLabel = Label("Message", t, string.Empty, 0f, 280f);
		node.scrollGrid = Obj("Levels", t, -150f, 220f).AddComponent<UIGrid>();
		node.scrollGrid.cellHeight = 48f;

		GameObject locked = Obj("Locked", t, 0f, 200f);
		node.nodeLockedObj = locked.AddComponent<NodeLocked>();
		node.nodeLockedObj.nodeLockedHeader = Label("LockedHeader", locked.transform, "@node_locked_header", 0f, 0f);
		// There is one row per required group, stacked under the header: row i sits at y
		// -60*(i+1), so Master's two rows sit at -60 and -120.
		node.nodeLockedObj.nodeInfoObjs = new NodeLockedLabels[previousCount];
		for (int i = 0; i < previousCount; i++)
		{
			GameObject info = Obj("Requires " + (i + 1), locked.transform, 0f, -60f * (i + 1));
			NodeLockedLabels labels = info.AddComponent<NodeLockedLabels>();
			labels.nodeNameLabel = Label("RequiredGroup", info.transform, string.Empty, -100f, 0f);
			labels.levelsLeftLabel = Label("RequiredLevels", info.transform, string.Empty, 100f, 0f);
			// The locked and in-progress icons share x 200, and the complete icon sits at x 300.
			labels.iconLocked = Label("IconLocked", info.transform, "(locked)", 200f, 0f).gameObject;
			labels.iconInProgress = Label("IconInProgress", info.transform, "(in progress)", 200f, 0f).gameObject;
			labels.iconComplete = Label("IconComplete", info.transform, "(goal met)", 300f, 0f).gameObject;
			// Each row starts inactive, with empty group name and levels-left labels.
			info.SetActive(false);
			node.nodeLockedObj.nodeInfoObjs[i] = labels;
		}
		return node;
	}

	/// <summary>A path of four nodes, the two inner ones bent off the straight line.</summary>
	static MetaCameraPath Path(string name, MenuMain menuMain, MenuMainNode from, MenuMainNode to)
	{
		Transform mm = menuMain.transform;
		// from, to and the two waypoints must all be direct children of menuMain, so their local
		// positions share one space.
		Vector3 a = from.transform.localPosition, b = to.transform.localPosition;
		// The unit direction from a to b is turned 90 degrees about z and scaled to 150. For title
		// (0,0) to basics (0,1200), the direction is (0,1) and the bend is (-150,0).
		Vector3 bend = Quaternion.AngleAxis(90f, Vector3.forward) * (b - a).normalized * 150f;
		Transform w1 = Obj(name + " 1", mm).transform, w2 = Obj(name + " 2", mm).transform;
		// The inner nodes sit at the thirds of the line, pushed by the bend; in that example they
		// land at (-150,400) and (-150,800).
		w1.localPosition = a + (b - a) / 3f + bend;
		w2.localPosition = a + (b - a) * 2f / 3f + bend;

		GameObject pathObj = Obj(name, mm);
		pathObj.AddComponent<MeshFilter>();
		pathObj.AddComponent<MeshRenderer>().sharedMaterial = lineMaterial;
		MetaCameraPath path = pathObj.AddComponent<MetaCameraPath>();
		path.menuMain = menuMain;
		// Node order is start, two waypoints, end, and it sets which way counts as forward.
		path.nodes = new[] { from.transform, w1, w2, to.transform };
		return path;
	}

	static void Block(string name, Transform parent, GamePlayBlock.Type type, float x, float y, float width, float height, params float[] pinsX)
	{
		GameObject go = Obj(name, parent, x, y);
		go.layer = layerActive;
		GamePlayBlock block = go.AddComponent<GamePlayBlock>();
		// The type is set by reflection on a non-public instance field named "type". GetField
		// returns null if no such field exists, and SetValue then throws.
		typeof(GamePlayBlock).GetField("type", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(block, type);
		Rigidbody2D body = go.AddComponent<Rigidbody2D>();
		// No block falls under gravity, and only the Immovable type is kinematic.
		body.gravityScale = 0f;
		body.isKinematic = type == GamePlayBlock.Type.Immovable;
		go.AddComponent<BoxCollider2D>().size = new Vector2(width, height);
		// The block and its border each get a new Material of their own instead of a shared one.
		go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Transparent Colored"));
		Obj("Border", go.transform).AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Transparent Colored"));
		// The layer is set before these children are made, so Obj gives the border and
		// placeholders layerActive too. With no pin x passed, pinsX is empty and the loop adds
		// nothing.
		foreach (float pinX in pinsX)
		{
			Obj("Pin Placeholder", go.transform, pinX, 0f).AddComponent<GamePinTargetPlaceholder>();
		}
	}

	static GameObject Hint(string name, Transform parent, float x, float y)
	{
		// A hint is an empty holder with a child of the same name that shows "?".
		GameObject hint = Obj(name, parent, x, y);
		TextMesh text = Obj(name, hint.transform).AddComponent<TextMesh>();
		text.gameObject.AddComponent<MeshRenderer>();
		text.text = "?";
		return hint;
	}

	static void Note(string name, Transform parent, GameNote.Orientation orientation, string text, float x, float y)
	{
		GameObject go = Obj(name, parent, x, y);
		GameNote note = go.AddComponent<GameNote>();
		note.platform = GameNote.Platform.Mobile;
		note.orientation = orientation;
		// The TextMesh holds the text key as given, for example "@note_landscape".
		go.AddComponent<TextMesh>().text = text;
		go.AddComponent<MeshRenderer>();
	}

	//---------------------------------------------------------------------------
	// Prefabs and other assets, made once
	//---------------------------------------------------------------------------

	static void BuildAssets()
	{
		// Whichever scene is built first, Main or a stage, makes the assets; every later call
		// returns here.
		if (null != camerasPrefab)
		{
			return;
		}
		lineMaterial = new Material(Shader.Find("Line"));
		camerasPrefab = Prefab("Cameras", root => BuildCameras(root.transform));

		fonts = new UIFont[12];
		string[] fontNames = { "Block", "Handwriting", "Default Block", "Default Handwriting", "Chinese Block", "Chinese Handwriting",
			"Japanese Block", "Japanese Handwriting", "Korean Block", "Korean Handwriting", "Russian Block", "Russian Handwriting" };
		for (int i = 0; i < fonts.Length; i++)
		{
			// Each font is an empty prefab named after its fontNames entry plus " Font", for
			// example "Chinese Block Font", with a dynamic font named "Chinese Block".
			fonts[i] = Prefab(fontNames[i] + " Font", root => { }).AddComponent<UIFont>();
			fonts[i].dynamicFont = new Font { name = fontNames[i], material = new Material(Shader.Find("Font")) };
		}

		soundManagerPrefab = Prefab("SoundManager", root => root.AddComponent<AudioSource>()).AddComponent<SoundManager>();
		musicSourcePrefab = Prefab("Music Source", root => root.AddComponent<AudioSource>());
		musicManagerPrefab = Prefab("MusicManager", root => { }).AddComponent<MusicManager>();
		// The music manager takes its AudioSource from the separate Music Source prefab, not from
		// its own object.
		musicManagerPrefab.musicAudioSource = musicSourcePrefab.GetComponent<AudioSource>();
		// These tracks are made directly, each with its own length, unlike Clip, which gives every
		// clip 0.5.
		musicManagerPrefab.music = new[] { new AudioClip("game-track-1", 30f), new AudioClip("game-track-2", 40f), new AudioClip("game-track-3", 35f) };
		musicManagerPrefab.menuMusic = new[] { new AudioClip("menu-track-1", 25f), new AudioClip("menu-track-2", 30f) };

		// This prefab must exist before GameWin and GameWinNodes below read its
		// MenuGameWinUnlockItem.
		unlockItemPrefab = Prefab("UnlockItem", root => {
			MenuGameWinUnlockItem item = root.AddComponent<MenuGameWinUnlockItem>();
			item.description = Label("Unlocked", root.transform, string.Empty, 0f, 0f);
			// With a null target the Go button gets no click handler here.
			item.button = Button("Go", root.transform, "@win_button_go", 250f, 0f, null, null);
			item.buttonLabel = item.button.GetComponent<UILabel>();
		});
		// The root gets UILabel and UIButton but no click handler here. Lock and CheckBox share x
		// 300, and StageAtUnderPar and StageOverPar share x 360.
		stageButtonPrefab = Prefab("LevelButton", root => {
			root.AddComponent<UILabel>();
			root.AddComponent<UIButton>();
			Label("Lock", root.transform, "(locked)", 300f, 0f);
			Label("CheckBox", root.transform, "[ ]", 300f, 0f);
			Label("StageAtUnderPar", root.transform, "[at or under par]", 360f, 0f);
			Label("StageOverPar", root.transform, "[over par]", 360f, 0f);
		});
		achievementItemPrefab = Prefab("AchievementItem", root => {
			AchievementItem item = root.AddComponent<AchievementItem>();
			item.icon = Obj("Icon", root.transform, -300f, 0f).AddComponent<UITexture>();
			item.title = Label("Name", root.transform, string.Empty, -200f, 0f);
			item.description = Label("Description", root.transform, string.Empty, 100f, 0f);
		});
		pinPrefab = Prefab("Pin", root => {
			root.AddComponent<GamePin>();
			// Pin colliders have radius 0.03 and pin target colliders 0.04.
			root.AddComponent<CircleCollider2D>().radius = 0.03f;
			root.AddComponent<MeshRenderer>();
		});
		pinTargetPrefab = Prefab("Pin Target", root => {
			// The layer is set before anything else on the root, and only the pin target prefab is
			// put on this layer.
			root.layer = layerPinTargets;
			root.AddComponent<GamePinTarget>();
			root.AddComponent<CircleCollider2D>().radius = 0.04f;
			root.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Transparent Colored"));
		});
		markerPrefab = Prefab("Marker", root => root.AddComponent<MeshRenderer>());

		// The HUD is built twice, once per orientation, from the same builder.
		menuGamePlayLandscapePrefab = Prefab("GamePlay Landscape", root => BuildGamePlayUI(root, true));
		menuGamePlayPortraitPrefab = Prefab("GamePlay Portrait", root => BuildGamePlayUI(root, false));
		menuGameWinPrefab = Prefab("GameWin", BuildGameWin);
		menuGameWinNodesPrefab = Prefab("GameWinNodes", root => {
			MenuGameWinNodes menu = root.AddComponent<MenuGameWinNodes>();
			SetGameMenuClips(menu);
			Label("NodesHeading", root.transform, "@win_nodes_heading", 0f, 250f);
			menu.listItemGrid = Obj("Groups", root.transform, -100f, 150f).AddComponent<UIGrid>();
			menu.listItemPrefab = unlockItemPrefab.GetComponent<MenuGameWinUnlockItem>();
		});
	}

	/// <summary>The play HUD: a strip left of the stage in landscape, below it in portrait.</summary>
	static void BuildGamePlayUI(GameObject root, bool landscape)
	{
		GamePlayUI ui = root.AddComponent<GamePlayUI>();
		SetGameMenuClips(ui);
		ui.undoAudioClip = Clip("undo");
		ui.bounds = landscape ? new Bounds(Vector3.zero, new Vector3(240f, 720f, 0f)) : new Bounds(Vector3.zero, new Vector3(720f, 240f, 0f));
		ui.screenBorder = Obj("Border", root.transform).AddComponent<UIWidget>();
		Transform t = root.transform;
		// Each index holds one HUD element's position in the order read below. In landscape
		// everything is one column at x -120 falling from 300. In portrait the elements fill rows
		// of five at y -30 and -110, 150 apart; the pin tool, index 5, lands at (-120, 20) and
		// (-300, -110) respectively.
		float[] x = landscape ? new[] { -120f, -120f, -120f, -120f, -120f, -120f, -120f, -120f, -120f, -120f, -120f }
			: new[] { -300f, -150f, 0f, 150f, 300f, -300f, -150f, 0f, 150f, 300f, 0f };
		float[] y = landscape ? new[] { 300f, 240f, 190f, 140f, 90f, 20f, -50f, -120f, -190f, -250f, -310f }
			: new[] { -30f, -30f, -30f, -30f, -30f, -110f, -110f, -110f, -110f, -110f, -190f };
		ui.levelLabel = Label("Level", t, string.Empty, x[0], y[0]);
		ui.movesParLabel = Label("Par", t, string.Empty, x[1], y[1]);
		ui.movesCountLabel = Label("Moves", t, string.Empty, x[2], y[2]);
		ui.hintCreditsLabel = Label("Hints", t, string.Empty, x[3], y[3]);
		ui.buyHintButton = Button("BuyHint", t, "@game_button_hint", x[4], y[4], ui, "OnBuyHint").gameObject;
		ui.pinTool = Tool("PinTool", t, GameUIToolButton.ToolType.Pin, x[5], y[5]);
		// This label is a child of the pin tool, 30 below it, so it moves with the tool.
		ui.pinCountLabel = Label("Pins", ui.pinTool.transform, string.Empty, 0f, -30f);
		ui.removeBlockTool = Tool("EraserTool", t, GameUIToolButton.ToolType.Remove, x[6], y[6]);
		ui.undoButton = Button("Undo", t, "@game_button_undo", x[7], y[7], ui, "OnUndoButton").gameObject;
		ui.resetButton = Button("Reset", t, "@game_button_reset", x[8], y[8], ui, "GameReset").gameObject;
		ui.exitButton = Button("Exit", t, "@game_button_exit", x[9], y[9], ui, "GameExit").gameObject;
	}

	static GameUIToolButton Tool(string name, Transform parent, GameUIToolButton.ToolType type, float x, float y)
	{
		GameObject go = Obj(name, parent, x, y);
		GameUIToolButton tool = go.AddComponent<GameUIToolButton>();
		tool.toolType = type;
		// The hotspot sits 20 above the tool and carries a quarter-second tweener; the enabled and
		// disabled sprites sit at the tool's centre.
		tool.hotspot = Obj("Hotspot", go.transform, 0f, 20f).AddComponent<UISprite>();
		tool.hotspotIntro = tool.hotspot.gameObject.AddComponent<UITweener>();
		tool.hotspotIntro.duration = 0.25f;
		tool.spriteEnabled = Obj("Enabled", go.transform).AddComponent<UISprite>();
		tool.spriteDisabled = Obj("Disabled", go.transform).AddComponent<UISprite>();
		return tool;
	}

	static void BuildGameWin(GameObject root)
	{
		MenuGameWin win = root.AddComponent<MenuGameWin>();
		SetGameMenuClips(win);
		Transform t = root.transform;
		win.titleLabel = Label("Title", t, string.Empty, 0f, 280f);
		win.completeLabel = Label("Result", t, string.Empty, 0f, 230f);
		win.movesCountLabel = Label("Moves", t, string.Empty, -100f, 180f);
		win.movesParLabel = Label("Par", t, string.Empty, 100f, 180f);
		// Unlocks, NodeComplete and GameComplete all sit at (0, 120), one over another.
		win.layoutUnlocks = Obj("Unlocks", t, 0f, 120f);
		win.unlockLabel = Label("UnlocksHeading", win.layoutUnlocks.transform, "@win_unlocks_heading", 0f, 0f);
		win.unlockItemGrid = Obj("UnlockItems", win.layoutUnlocks.transform, -100f, -50f).AddComponent<UIGrid>();
		win.unlockItemGrid.cellHeight = 45f;
		win.unlockItemPrefab = unlockItemPrefab.GetComponent<MenuGameWinUnlockItem>();
		win.layoutNodeComplete = Obj("NodeComplete", t, 0f, 120f);
		win.nodeCompleteLabel = Label("NodeCompleteText", win.layoutNodeComplete.transform, string.Empty, 0f, 0f);
		win.layoutComplete = Obj("GameComplete", t, 0f, 120f);
		Label("GameCompleteText", win.layoutComplete.transform, "@win_game_complete", 0f, 0f);
		win.stageNextLabelPrefix = Label("NextPrefix", t, "@win_next_prefix", -150f, -150f);
		win.stageNextLabel = Label("NextStage", t, string.Empty, 50f, -150f);
		// The Next button gets no target, so no click handler is added here.
		win.stageNextButton = Button("Next", t, "@win_button_next", 0f, -210f, null, null);
		// Retry, map and upgrade form one row at y -270, at x -200, 0 and 200.
		win.retryObject = Button("Retry", t, "@win_button_retry", -200f, -270f, win, "GameReset").gameObject;
		win.exitObject = Button("Map", t, "@win_button_map", 0f, -270f, win, "GameExit").gameObject;
		win.upgradeObject = Button("Upgrade", t, "@menu_button_upgrade", 200f, -270f, win, "OnMakePurchase").gameObject;
	}

	static void SetGameMenuClips(MenuGameBase menu)
	{
		// Each menu gets new clip objects, because Clip makes a fresh one on every call.
		menu.resetAudioClip = Clip("reset");
		menu.buttonAudioClips = Clips("click");
	}

	//---------------------------------------------------------------------------
	// Helpers
	//---------------------------------------------------------------------------

	static GameObject Obj(string name, Transform parent, float x = 0f, float y = 0f)
	{
		GameObject go = new GameObject(name);
		if (null != parent)
		{
			go.transform.parent = parent;
			// The parent's layer is copied only here, at creation, so a layer set on a parent
			// later does not reach children made before it.
			go.layer = parent.gameObject.layer;
		}
		// The position is set after parenting, so x and y are in the parent's space; z is always
		// 0. With a null parent the object stays at the scene root.
		go.transform.localPosition = new Vector3(x, y, 0f);
		return go;
	}

	/// <summary>A prefab asset: built under an inactive root, so none of its scripts wake.</summary>
	static GameObject Prefab(string name, Action<GameObject> build)
	{
		GameObject root = new GameObject(name);
		root.SetActive(false);
		build(root);
		// Marking happens while the root is still inactive, and the root is active again when
		// returned.
		Engine.MarkAsset(root);
		root.SetActive(true);
		return root;
	}

	static UILabel Label(string name, Transform parent, string text, float x, float y)
	{
		UILabel label = Obj(name, parent, x, y).AddComponent<UILabel>();
		label.text = text;
		return label;
	}

	/// <summary>A button and its label on one object; a click calls the method on the target.</summary>
	static UIButton Button(string name, Transform parent, string text, float x, float y, MonoBehaviour target, string method)
	{
		// UIButton joins UILabel on one object, so callers can read a button's text with
		// GetComponent<UILabel>.
		UIButton button = Label(name, parent, text, x, y).gameObject.AddComponent<UIButton>();
		// With a null target no handler is added and method is ignored, leaving onClick empty.
		if (null != target)
		{
			button.onClick.Add(new EventDelegate(target, method));
		}
		return button;
	}

	static UITweener Tween(GameObject go, MonoBehaviour target, string onFinished)
	{
		UITweener tween = go.AddComponent<UITweener>();
		// Every tween made here lasts one second; Tool sets its tweener's duration separately.
		tween.duration = 1f;
		tween.onFinished.Add(new EventDelegate(target, onFinished));
		return tween;
	}

	static AudioClip Clip(string name)
	{
		// Nothing is cached, so equal names give separate clip objects, each with 0.5 as its
		// length argument.
		return new AudioClip(name, 0.5f);
	}

	static AudioClip[] Clips(params string[] names)
	{
		// Called with no names, this returns an empty array.
		return Array.ConvertAll(names, Clip);
	}
}
