/*
 * Acts as the central game controller: it sets up shared services, fonts and menus in Awake, then
 * tracks stage progress, the paid unlock and ad timing. Outside stage test mode it connects a
 * LoadManager, a SocialManager, a newly created AdManager and Soomla store events; in stage test
 * mode it skips them and uses a one-entry stage list. Menus only change a visible flag, and
 * LateUpdate turns that flag into GameObject activation. Unlock state comes from the store
 * inventory or a saved flag through IsGameUnlocked, and the purchase callbacks clear the
 * in-progress flag that UnlockGame sets.
 */
using UnityEngine;
using System.Collections.Generic;


public class MetaManager : MonoBehaviour
{
    /// <summary>
    /// Both constants are fixed to false, so both platform checks return false.
    /// </summary>
    public const bool PLATFORM_PC = false;
    public const bool PLATFORM_LINUX = false;
	public static bool IsPlatformPC()
	{
	    return PLATFORM_PC;
	}
	
	public static bool IsPlatformLinux()
	{
	    return PLATFORM_LINUX;
	}
	
    /// <summary>
    /// Save key that mirrors the unlock state for use when the store is unavailable.
    /// </summary>
    const string SAVE_GAME_UNLOCKED = "game_unlocked";

    public UIRoot uiRoot;
    public GameObject camerasPrefab;
    public GameObject menuGamePlayLandscapePrefab;
    public GameObject menuGamePlayPortraitPrefab;
    public GameObject menuGameWinPrefab;
    public GameObject menuGameWinNodesPrefab;
    public SoundManager soundManager;
    public MusicManager musicManager;
    public UIFont blockFont, handwritingFont;
    
    /// <summary>
    /// Holds the default and per-language fonts that Awake assigns as replacements for blockFont
    /// and handwritingFont.
    /// </summary>
    [SerializeField][HideInInspector] public UIFont defaultBlockFont;
    [HideInInspector][SerializeField] public UIFont defaultHandwritingFont;
    [SerializeField][HideInInspector] public UIFont chineseBlockFont;
    [HideInInspector][SerializeField] public UIFont chineseHandwritingFont;
    [HideInInspector][SerializeField] public UIFont japaneseBlockFont;
    [HideInInspector][SerializeField] public UIFont japaneseHandwritingFont;
    [SerializeField][HideInInspector] public UIFont koreanBlockFont;
    [SerializeField][HideInInspector] public UIFont koreanHandwritingFont;
    [HideInInspector][SerializeField] public UIFont russianBlockFont;
    [HideInInspector][SerializeField] public UIFont russianHandwritingFont;

    /// <summary>
    /// Seconds of visible gameplay between interstitial ads.
    /// </summary>
    const float adIntervalS = 120.0f;
    bool gameUnlocked = false;
    /// <summary>
    /// Becomes true once the unlock state has been read from the store or set by a purchase, so the
    /// inventory is queried at most once.
    /// </summary>
    bool gameUnlockInitialized = false;
    /// <summary>
    /// Set by UnlockGame and cleared by the store callbacks, so a second purchase cannot start
    /// while one is pending.
    /// </summary>
    bool gameUnlockInProgress = false;
    MetaPlayer player = null;
    StageList stages = null;
    MetaMenu[] menus = null;
    MenuMain menuMain = null;
    LoadManager loadManagerInstance = null;
    SoundManager soundManagerInstance = null;
    MusicManager musicManagerInstance = null;
    SocialManager socialManagerInstance = null;
    AdManager adManagerInstance = null;
    /// <summary>
    /// Filled through SetAllNodesList; nothing is removed from it here.
    /// </summary>
    List<MenuMainStageMenu> allNodes = new List<MenuMainStageMenu>();
    /// <summary>
    /// Seconds of visible gameplay since the last ResetAdTime.
    /// </summary>
    float adTimerS;

    public GamePlayUI menuGamePlayLandscape {
        get;
        private set;
    }
    public GamePlayUI menuGamePlayPortrait {
        get;
        private set;
    }
    public MenuGameWin menuGameWin {
        get;
        private set;
    }
    public MenuGameWinNodes menuGameWinNodes {
        get;
        private set;
    }

    /// <summary>
    /// When true, Awake skips the store, social, ad and main-menu setup and installs a stage list
    /// with a single empty name.
    /// </summary>
    public bool isStageTest = true;

    /// <summary>
    /// Ordered stages of one menu node with a cursor; names and displayNames are parallel arrays
    /// read by the same index.
    /// </summary>
    public class StageList
    {
        public StageList(string[] stageNames, string[] stageDisplayNames)
        {
            displayNames = stageDisplayNames;
            names = stageNames;
            current = 0;
        }

        public void Next()
        {
            current = GetNextNumber();
        }

        public void Prev()
        {
            // Stepping back from index 0 wraps to the last stage; Next wraps forward through
            // GetNextNumber.
            current--;
            if (current < 0)
            {
                current = names.Length - 1;
            }
        }

        public void SetCurrentStage(string stageName)
        {
            // Matches names exactly; an unknown name is logged and leaves the cursor unchanged.
            int index = System.Array.FindIndex(names, (string name) => {return name.Equals(stageName);});
            if (index >= 0)
            {
                current = index;
            }
            else
            {
                Debug.Log(string.Format("Stage {0} not found in stage list!", stageName));
            }
        }

        public void SetRootNode(MenuMainStageMenu node)
        {
            rootNode = node;
        }

        public void LoadCurrentStage()
        {
            // Loads the scene named by the current stage on top of the scenes already open.
            Application.LoadLevelAdditive(GetCurrentName());
        }

        public string GetCurrentName()
        {
            return names[current];
        }
        public string GetNameAtIndex(int index)
        {
            return names[index];
        }

        public string GetCurrentDisplayName()
        {
            return displayNames[current];
        }

        public string GetDisplayName(int index)
        {
            return displayNames[index];
        }

        public int GetCurrentNumber()
        {
            return current;
        }

        public int GetNextNumber()
        {
            // Wraps to 0 after the last index; for example, current 4 of 5 stages gives 0.
            return (current + 1) % names.Length;
        }

        /// <summary>
        /// Checks the current stage first, then the others in wrap-around order. With 4 stages and
        /// current 2 it tries 2, 3, 0, 1, and returns -1 if none qualifies.
        /// </summary>
        public int GetNextUnbeaten(MetaPlayer player)
        {
            if (IsUnlockedAndUnbeaten(player, current))
            {
                return current;
            }

            int next = GetNextNumber();
            while (next != current)
            {
                if (IsUnlockedAndUnbeaten(player, next))
                {
                    return next;
                }
                next = (next + 1) % names.Length;
            }
            return -1;
        }

        public int GetLength()
        {
            return names.Length;
        }

        public bool IsComplete(MetaPlayer player)
        {
            return (GetLength() == GetCompleteCount(player));
        }

        public int GetCompleteCount(MetaPlayer player)
        {
            int completeCount = 0;
            for (int i = 0; i < names.Length; i++)
            {
                int complete = player.GetLevelCompletionStatus(names[i]);
                // Both completion results count as complete; every other status does not.
                if (MetaPlayer.LEVEL_COMPLETE_AT_UNDER_PAR == complete
                    || MetaPlayer.LEVEL_COMPLETE_OVER_PAR == complete)
                {
                    completeCount++;
                }
            }
            return completeCount;
        }

        public string[] GetNameArray()
        {
            return names;
        }

        public MenuMainStageMenu GetRootNode()
        {
            return rootNode;
        }

        public bool isStageLoaded()
        {
            // A stage counts as loaded when any GamePlayManager exists in the scene.
            return null != GameObject.FindObjectOfType<GamePlayManager>();
        }

        private bool IsUnlockedAndUnbeaten(MetaPlayer player, int stageIndex)
        {
            int unlock = player.GetLevelUnlockStatus(names[stageIndex]);
            int completion = player.GetLevelCompletionStatus(names[stageIndex]);
            // Unbeaten means a completion status numerically below LEVEL_COMPLETE_OVER_PAR, so the
            // result depends on how MetaPlayer orders its constants.
            return (MetaPlayer.LEVEL_UNLOCKED == unlock)
                && (completion < MetaPlayer.LEVEL_COMPLETE_OVER_PAR);
        }

        private string[] displayNames;
        private string[] names;
        private int current;
        private MenuMainStageMenu rootNode;
    }

    public MetaPlayer GetPlayer()
    {
        return player;
    }

    public void SetStageList(StageList list)
    {
        stages = list;
    }

    public StageList GetStageList()
    {
        return stages;
    }

    public void SetAllNodesList(MenuMainStageMenu node)
    {
        // Appends without checking for duplicates.
        allNodes.Add(node);
    }

    public List<MenuMainStageMenu> GetAllNodesList()
    {
        return allNodes;
    }

    public void HideAllMenus()
    {
        // Only clears the flags; the GameObjects are deactivated in the next LateUpdate.
        for (int i = 0; i < menus.Length; i++)
        {
            menus[i].SetVisible(false);
        }
    }

    public MenuMain GetMenuMain()
    {
        return menuMain;
    }

    public bool GetIsFullscreen()
    {
        if (null != loadManagerInstance)
        {
            return loadManagerInstance.Fullscreen;
        }

        // Without a LoadManager, as in stage test mode, fullscreen is reported as on.
        return true;
    }

    public void SetFullscreen(bool fullscreen)
    {
        if (null != loadManagerInstance)
        {
            loadManagerInstance.Fullscreen = fullscreen;
        }
    }

    /// <summary>
    /// Returns false without a LoadManager, which makes IsGameUnlocked read only the saved value
    /// and UnlockGame do nothing.
    /// </summary>
    public bool IsMarketAvailable()
    {
        if (null != loadManagerInstance)
        {
            return loadManagerInstance.StoreAvailable;
        }
        else
        {
            return false;
        }
    }

    public bool IsGameUnlocked()
    {
        // When the store is reachable, the inventory balance is read once and cached both in
        // gameUnlocked and in the save data. Otherwise the saved value is used, defaulting to
        // locked.
        if (IsMarketAvailable())
        {
            if (!gameUnlockInitialized)
            {
                try
                {
                    // Any exception from the store counts as locked.
                    gameUnlocked = Soomla.Store.StoreInventory.GetItemBalance(PlinkStore.PLINK_UNLOCK_ID) > 0;
                }
                catch (System.Exception)
                {
                    // not available
                    gameUnlocked = false;
                }
                gameUnlockInitialized = true;
                SaveManager.Set<bool>(SAVE_GAME_UNLOCKED, gameUnlocked, true);
            }
            return gameUnlocked;
        }
        else
        {
            return SaveManager.Get<bool>(SAVE_GAME_UNLOCKED, false);
        }
    }

    public bool UnlockGame()
    {
        bool doIt = false;
        // The lock and the flag let only one caller start a purchase until a store callback clears
        // gameUnlockInProgress. A true result means BuyItem returned without throwing; the unlock
        // itself is recorded in OnMarketPurchaseComplete.
        if (IsMarketAvailable() && !IsGameUnlocked())
        {
            lock (this)
            {
                if (!gameUnlockInProgress)
                {
                    gameUnlockInProgress = true;
                    doIt = true;
                }
            }
            if (doIt)
            {
                try
                {
                    Soomla.Store.StoreInventory.BuyItem(PlinkStore.PLINK_UNLOCK_ID);
                    return true;
                }
                catch (System.Exception)
                {
                    // purchase not available
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Stays true from the start of a purchase until a purchase, cancel or error callback clears
    /// it.
    /// </summary>
    public bool UnlockInProgress()
    {
        return gameUnlockInProgress;
    }

    public SoundManager GetSoundManager()
    {
        return soundManagerInstance;
    }

    public MusicManager GetMusicManager()
    {
        return musicManagerInstance;
    }

    public SocialManager GetSocialManager()
    {
        return socialManagerInstance;
    }
    
    public AdManager GetAdManager() {
        return adManagerInstance;
    }

    public bool ShowAd()
    {
        // An unlocked game never shows ads.
        if (IsGameUnlocked())
            return false;

        // Example: after 120 seconds of visible gameplay this turns true and stays true until
        // ResetAdTime.
        return adTimerS >= adIntervalS;
    }
    
    public void ResetAdTime()
    {
        adTimerS = 0f;
    }

    /// <summary>
    /// Unlocks only the first locked stage in list order and reports whether it found one.
    /// </summary>
    public bool CheckUnlockLevel(StageList stageList, MetaPlayer player)
    {
        int maxLevels = stageList.GetLength();
        for (int levelNum = 0; levelNum < maxLevels; levelNum++)
        {
            string stage = stageList.GetNameAtIndex(levelNum);
            if (player.GetLevelUnlockStatus(stage) == MetaPlayer.LEVEL_LOCKED)
            {
                player.SetLevelUnLocked(stage);
                return true;
            }
        }
        return false;
    }

    public List<MenuMainStageMenu> CheckUnlockNodes(StageList stageList, MetaPlayer player)
    {
        List<MenuMainStageMenu> nodesToUnlock = new List<MenuMainStageMenu>();
        int totalLevels = stageList.GetLength();
        // This node qualifies once at least half its stages are complete; for example, 5 of 10
        // gives 0.5.
        float completePercentage = GetCompletionPercentage(stageList, totalLevels);
        if (completePercentage >= 0.5f)
        {
            MenuMainStageMenu node = stageList.GetRootNode();
            List<MenuMainStageMenu> nextNodeList = node.GetNextNodeList();
            for (int nextNodeCount = 0; nextNodeCount < nextNodeList.Count; nextNodeCount++)
            {
                List<MenuMainStageMenu> prevNodeList = nextNodeList[nextNodeCount].GetPrevNodeList();
                StageList nodeStageList = null;

                List<bool> completenessListShortCut = new List<bool>();
                bool allCompleted = true;
                // Skips any next node whose first stage is already unlocked.
                if (MetaPlayer.LEVEL_UNLOCKED == player.GetLevelUnlockStatus(nextNodeList[nextNodeCount].GetStageList().GetNameAtIndex(0)))
                    continue;
                // different from the original design, since we need to go to a node without go through another one
                for (int prevNodeCount = 0; prevNodeCount < prevNodeList.Count; prevNodeCount++)
                {
                    // A next node opens only when every one of its previous nodes, not just this
                    // one, has at least half its stages complete.
                    nodeStageList = prevNodeList[prevNodeCount].GetStageList();
                    if (GetCompletionPercentage(nodeStageList, nodeStageList.GetLength()) >= 0.5f)
                    {
                        completenessListShortCut.Add(true);
                    }
                    else
                    {
                        completenessListShortCut.Add(false);
                    }
                }

                for (int completenessIndex = 0; completenessIndex < completenessListShortCut.Count; completenessIndex++)
                {
                    if (!completenessListShortCut[completenessIndex])
                    {
                        allCompleted = false;
                    }
                }

                if (allCompleted)
                {
                    // Opens the first two stages of the node, so each next node is expected to
                    // hold at least two stages.
                    player.SetLevelUnLocked(nextNodeList[nextNodeCount].GetStageList().GetNameAtIndex(0));
                    player.SetLevelUnLocked(nextNodeList[nextNodeCount].GetStageList().GetNameAtIndex(1));
                    nodesToUnlock.Add(nextNodeList[nextNodeCount]);
                }
            }
        }
        return nodesToUnlock;
    }

    private float GetCompletionPercentage(StageList stageList, int totalLevels)
    {
        int numberComplete = 0;
        for (int levelNum = 0; levelNum < totalLevels; levelNum++)
        {
            string stage = stageList.GetNameAtIndex(levelNum);
            // Reads the player field set in Awake, not a parameter.
            int completionStatus = player.GetLevelCompletionStatus(stage);
            if (completionStatus == MetaPlayer.LEVEL_COMPLETE_AT_UNDER_PAR || completionStatus == MetaPlayer.LEVEL_COMPLETE_OVER_PAR)
                numberComplete++;
        }
        return (float) numberComplete / totalLevels;
    }

    /// <summary>
    /// A stricter variant: only when every stage of this node is complete does it unlock the first
    /// two stages of every next node, without checking their other previous nodes or their current
    /// state.
    /// </summary>
    public List<MenuMainStageMenu> CheckUnlockBasicNodes(StageList stageList, MetaPlayer player)
    {
        List<MenuMainStageMenu> nodesToUnlock = new List<MenuMainStageMenu>();
        if (stageList.GetLength() == stageList.GetCompleteCount(player))
        {
            MenuMainStageMenu node = stageList.GetRootNode();
            List<MenuMainStageMenu> nextNodeList = node.GetNextNodeList();
            for (int nextNodeCount = 0; nextNodeCount < nextNodeList.Count; nextNodeCount++)
            {
                StageList nodeStageList = nextNodeList[nextNodeCount].GetStageList();
                player.SetLevelUnLocked(nodeStageList.GetNameAtIndex(0));
                player.SetLevelUnLocked(nodeStageList.GetNameAtIndex(1));
                nodesToUnlock.Add(nextNodeList[nextNodeCount]);
            }
        }
        return nodesToUnlock;
    }

    // check if all levels of node is LEVEL_COMPLETE_AT_UNDER_PAR or LEVEL_COMPLETE_OVER_PAR
    public bool CheckNodeComplete(StageList stageList, MetaPlayer player)
    {
        bool node_complete = false;
        string[] nameArray = stageList.GetNameArray();
        // Any incomplete or unplayed stage stops the scan with false; an empty list also yields
        // false because the flag starts false.
        for (int i = 0; i < stageList.GetLength(); i++)
        {
            if (player.GetLevelCompletionStatus(nameArray[i]) == MetaPlayer.LEVEL_INCOMPLETE
                || player.GetLevelCompletionStatus(nameArray[i]) == MetaPlayer.LEVEL_UNPLAYED)
            {
                node_complete = false;
                break;
            }
            else
            {
                node_complete = true;
            }
        }
        return node_complete;
    }

    void Awake()
    {
        // A second MetaManager removes only its own component and leaves its GameObject in place.
        if (FindObjectsOfType<MetaManager>().Length > 1)
        {
            DestroyImmediate(this);
            return;
        }

        // The player is created in test or normal mode according to isStageTest.
        player = MetaPlayer.Create(isStageTest);

        // Sound and music managers are cloned from prefabs, parented under this object and given
        // their saved on/off settings, which default to on.
        soundManagerInstance = Instantiate(soundManager, Vector3.zero, Quaternion.identity) as SoundManager;
        soundManagerInstance.transform.parent = transform;
        soundManagerInstance.SoundEnabled = SaveManager.Get<bool>(MenuMainOptionsMenu.SAVE_SOUND, true);

        musicManagerInstance = Instantiate(musicManager, Vector3.zero, Quaternion.identity) as MusicManager;
        musicManagerInstance.transform.parent = transform;
        musicManagerInstance.MusicEnabled = SaveManager.Get<bool>(MenuMainOptionsMenu.SAVE_MUSIC, true);
        musicManagerInstance.MusicVolume = 0.5f;
        
        string language = LocalizationManager.CurrentLanguage;
		// Picks replacement fonts for the current language; any other language restores the
		// defaults, assigning each only when it differs.
		if (language == SystemLanguage.Chinese.ToString())
        {
            blockFont.replacement = chineseBlockFont;
            handwritingFont.replacement = chineseHandwritingFont;
        }
        else if (language == SystemLanguage.Japanese.ToString())
        {
            blockFont.replacement = japaneseBlockFont;
            handwritingFont.replacement = japaneseHandwritingFont;
        }
        else if (language == SystemLanguage.Korean.ToString())
        {
            blockFont.replacement = koreanBlockFont;
            handwritingFont.replacement = koreanHandwritingFont;
        }
		else if (language == SystemLanguage.Russian.ToString ()) {
			blockFont.replacement = russianBlockFont;
			handwritingFont.replacement = russianHandwritingFont;
        }
		else {
            if (blockFont.replacement != defaultBlockFont)
                blockFont.replacement = defaultBlockFont;
            if (handwritingFont.replacement != defaultHandwritingFont)
                handwritingFont.replacement = defaultHandwritingFont;
        }
        
       
        if(!isStageTest)
		{
            // The LoadManager is looked up, not created; when none exists, the fullscreen and
            // store queries fall back to their defaults.
            loadManagerInstance = FindObjectOfType<LoadManager>();

            socialManagerInstance = FindObjectOfType<SocialManager>();
            // A SocialManager, if one is found, is moved under this object.
            if (null != socialManagerInstance) socialManagerInstance.transform.parent = transform;

            // Creates a new GameObject that carries the AdManager and parents it here.
            adManagerInstance = new GameObject().AddComponent<AdManager>();
            adManagerInstance.name = "AdManager";
            adManagerInstance.transform.parent = transform;
            
            // A failed ad load winds the ad timer back; the store events drive the unlock flags.
            adManagerInstance.onAdLoadFailed += OnAdLoadFailed;

            // Soomla event handlers
            Soomla.Store.StoreEvents.OnMarketPurchase += OnMarketPurchaseComplete;
            Soomla.Store.StoreEvents.OnMarketPurchaseCancelled += OnMarketPurchaseCanceled;
            Soomla.Store.StoreEvents.OnUnexpectedErrorInStore += OnMarketPurchaseError;
        }
        
        // Uses an assigned or existing UIRoot; otherwise it instantiates the cameras prefab and
        // takes the UIRoot from it.
        if (null == uiRoot)
        {
            uiRoot = FindObjectOfType<UIRoot>();
        }
        if (null == uiRoot)
        {
            var cameras = Instantiate(camerasPrefab) as GameObject;
            uiRoot = cameras.GetComponentInChildren<UIRoot>();
        }
        // Menus are collected in creation order: landscape, portrait and win, then main and
        // win-nodes outside stage test mode.
        var lists = new List<MetaMenu>();
        menuGamePlayLandscape = CreateMenu<GamePlayUI>(uiRoot, menuGamePlayLandscapePrefab, ref lists);
        menuGamePlayPortrait = CreateMenu<GamePlayUI>(uiRoot, menuGamePlayPortraitPrefab, ref lists);
        menuGameWin = CreateMenu<MenuGameWin>(uiRoot, menuGameWinPrefab, ref lists);

        if(!isStageTest)
		{
            // The main menu is an existing scene object that is registered, not instantiated.
            menuMain = RegisterMenu<MenuMain>(FindObjectOfType<MenuMain>(), ref lists);
            menuGameWinNodes = CreateMenu<MenuGameWinNodes>(uiRoot, menuGameWinNodesPrefab, ref lists);
        }
        menus = lists.ToArray();
        ResetAdTime();
        if (isStageTest)
        {
            stages = new StageList(new string[] { string.Empty }, new string[] { string.Empty });
        }
    }

    void Update()
    {
        if (null != adManagerInstance && !IsGameUnlocked())
        {
            // From 15 seconds before the interval (105 s), the interstitial is requested every
            // frame while the game is locked.
            if (adTimerS >= (adIntervalS - 15.0f))
            {
                adManagerInstance.RequestInterstitial();
            }
        }
        // Ad time advances only while the portrait or landscape gameplay menu's flag is visible.
        if (menuGamePlayPortrait.IsVisible() || menuGamePlayLandscape.IsVisible())
        {
            adTimerS += Time.deltaTime;
        }
    }

    void LateUpdate()
    {
        for (int i = 0; i < menus.Length; i++)
        {
            var menu = menus[i];
            // Acts only on a change, so OnVisibilityChanged runs once per transition; the cursor
            // is shown again on each change.
            if (menu.IsVisible() != menu.gameObject.activeSelf)
            {
                menu.gameObject.SetActive(menu.IsVisible());
                menu.OnVisibilityChanged();
                Screen.showCursor = true;
            }
        }
    }

    void OnMarketPurchaseComplete(Soomla.Store.PurchasableVirtualItem item, string payload, Dictionary<string, string> extras)
    {
        // Only the unlock item with a positive balance marks the game unlocked; any completed
        // purchase clears the in-progress flag.
        if (item.ID == PlinkStore.PLINK_UNLOCK_ID && item.GetBalance() > 0)
        {
            gameUnlockInitialized = true;
            gameUnlocked = true;
            SaveManager.Set<bool>(SAVE_GAME_UNLOCKED, true, true);
        }
        lock (this)
        {
            gameUnlockInProgress = false;
        }
    }

    /// <summary>
    /// Cancellation and store errors only clear the in-progress flag and leave the unlock state
    /// unchanged.
    /// </summary>
    void OnMarketPurchaseCanceled(Soomla.Store.PurchasableVirtualItem item)
    {
        lock (this)
        {
            gameUnlockInProgress = false;
        }
    }

    void OnMarketPurchaseError(string message)
    {
        lock (this)
        {
            gameUnlockInProgress = false;
        }
    }

    void OnAdLoadFailed()
    {
        // Caps the timer at 90 seconds, so requests resume after 15 more seconds of gameplay; for
        // example, 110 becomes 90 while 40 stays 40.
        adTimerS = Mathf.Min(adTimerS, Mathf.Max(adIntervalS - 30.0f, 0.0f));
    }

    private static ObjectType CreateMenu<ObjectType>(UIRoot uiRoot, GameObject menuPrefab, ref List<MetaMenu> menuList)
        where ObjectType : MetaMenu
    {
        // Instantiates the prefab under the UIRoot through NGUITools and takes its menu component.
        var go = NGUITools.AddChild(uiRoot.gameObject, menuPrefab);
        var menu = go.GetComponent<ObjectType>();
        return RegisterMenu<ObjectType>(menu, ref menuList);
    }

    private static ObjectType RegisterMenu<ObjectType>(ObjectType menu, ref List<MetaMenu> menuList)
        where ObjectType : MetaMenu
    {
        // Activates the menu; its visible flag starts false, so the next LateUpdate deactivates it
        // and calls OnVisibilityChanged.
        menu.gameObject.SetActive(true);
        menuList.Add(menu);
        return menu;
    }
}
