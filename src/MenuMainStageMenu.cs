/*
 * Builds and drives one node of the stage map. Start reads a text resource named by stageFileName
 * into a StageList, creates one button per stage under scrollGrid, copies the inspector links to
 * neighbouring nodes into lists and registers the node with metaManager. CheckUnlockLevels enables
 * each stage button only if the stage is unlocked and the node has focus, clears nodeLocked when
 * any stage is unlocked and sets nodesNeedUpdate; Update then redraws the locked or progress view
 * once and asks menuMain to refresh camera paths. A stage click goes through StageListItem.Load to
 * LoadStage, which hands the stage list to metaManager and loads the chosen stage.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuMainStageMenu : MenuMainNode
{
    //
    //SERIALIZED FIELD DATA
    //

    public GameObject stageButtonPrefab;

    public UILabel messageLabel;

    public UIGrid scrollGrid;

    public string stageFileName;
    public MenuMainStageMenu[] nextNodes;
    public MenuMainStageMenu[] prevNodes;
    public bool isBasicIntroNode;
    public bool isMasterNode;
    public string nodeTitle;
    public NodeLocked nodeLockedObj;
    /// <summary>
    /// Starts at the inspector value; CheckUnlockLevels sets it to false as soon as any stage of
    /// the node is unlocked.
    /// </summary>
    public bool nodeLocked;
    public AudioClip[] buttonAudioClips;

    //
    //PRIVATE FIELD DATA
    //

    MetaManager.StageList stageList;
    MetaManager metaManager;

    /// <summary>
    /// Set by CheckUnlockLevels and consumed by Update, so the lock view and camera paths are
    /// redrawn at most once per frame rather than once per stage.
    /// </summary>
    bool nodesNeedUpdate = true;
    /// <summary>
    /// stageButtonsList, stageItemList and stageNamesList are filled in step in Start, so the same
    /// index refers to the same stage in all three.
    /// </summary>
    List<UIButton> stageButtonsList = new List<UIButton>();
    List<StageListItem> stageItemList = new List<StageListItem>();
    List<string> stageNamesList = new List<string>();
    bool nodeFocusNeedsUpdate = true;
    List<MenuMainStageMenu> nextNodeList = new List<MenuMainStageMenu>();
    List<MenuMainStageMenu> prevNodeList = new List<MenuMainStageMenu>();

    //
    //PUBLIC METHODS
    //

    public bool GetIsBasicsIntroNode()
    {
        return isBasicIntroNode;
    }

    public void SetIsBasicsIntroNode(bool isIntro)
    {
        isBasicIntroNode = isIntro;
    }

    public List<MenuMainStageMenu> GetNextNodeList()
    {
        return nextNodeList;
    }

    public void SetNextNode(MenuMainStageMenu node)
    {
        nextNodeList.Add(node);
    }

    public List<MenuMainStageMenu> GetPrevNodeList()
    {
        return prevNodeList;
    }

    public void SetPrevNode(MenuMainStageMenu node)
    {
        prevNodeList.Add(node);
    }

    public bool GetIsMasterNode()
    {
        return isMasterNode;
    }

    public void SetIsMasterNode(bool isMaster)
    {
        isMasterNode = isMaster;
    }

    public void SetNodeTitle(string title)
    {
        nodeTitle = title;
    }

    public string GetNodeTitle()
    {
        return nodeTitle;
    }

    public bool IsUnlockGoalBeaten()
    {
        MetaPlayer player = metaManager.GetPlayer();
        return (stageList.GetCompleteCount(player) >= GetUnlockGoalCount());
    }

    public int GetUnlockGoalCount()
    {
        // The intro node needs every stage; other nodes need half rounded up, e.g. 7 stages give
        // CeilToInt(3.5) = 4 and 8 stages give 4.
        int levelCount = stageList.GetLength();
        if (!isBasicIntroNode)
        {
            levelCount = Mathf.CeilToInt(levelCount / 2f);
        }
        return levelCount;
    }

    private AudioClip GetButtonSound()
    {
        // Random.Range with int arguments excludes the upper bound, so the index stays within the
        // array; buttonAudioClips must hold at least one clip.
        int index = Random.Range(0, buttonAudioClips.Length);
        return buttonAudioClips[index];
    }

    //
    //OVERRIDE PROPERTIES
    //

    protected override void Start()
    {
        base.Start();

        metaManager = GameObject.FindObjectOfType<MetaManager>();

        // Each line of the resource must be "name,title"; blank lines, a trailing one included, are
        // skipped.
        TextAsset stageListFile = Resources.Load(stageFileName) as TextAsset;
        string stageListText = stageListFile.text;
        // Trimming each entry also drops a trailing '\r' left by Windows line endings.
        string[] lines = stageListText.Split("\n"[0], System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries);

        string[] nameList = new string[lines.Length];
        string[] titleList = new string[lines.Length];

        for (int i = 0; i < lines.Length; i++)
        {
            // Each line needs a comma: the name is the text before it and the title key is the
            // text up to any next comma.
            string[] pair = lines[i].Split(","[0]);
            nameList[i] = pair[0];
            nameList[i] = nameList[i].Trim();

            titleList[i] = pair[1];
            // The title field holds a localization key, replaced here by the localized text shown
            // on the button.
            titleList[i] = LocalizationManager.GetString(titleList[i].Trim());
        }

        stageList = new MetaManager.StageList(nameList, titleList);
        SetIsBasicsIntroNode(isBasicIntroNode);
        SetIsMasterNode(isMasterNode);
        stageList.SetRootNode(this);

        for (int i = 0; i < nextNodes.Length; i++)
        {
            SetNextNode(nextNodes[i]);
        }
        for (int i = 0; i < prevNodes.Length; i++)
        {
            SetPrevNode(prevNodes[i]);
        }
        MetaPlayer player = metaManager.GetPlayer();
        
        for (int i = 0; i < nameList.Length; i++ )
        {
            //add the entry
            GameObject stageItemObj = NGUITools.AddChild(scrollGrid.gameObject, stageButtonPrefab);

            //setup the label
            UILabel stageItemLabel = stageItemObj.GetComponent<UILabel>();
            stageItemLabel.text = titleList[i];

            //configure the level button to load our specific level
            StageListItem stageItem = stageItemObj.AddComponent<StageListItem>();
            stageItem.Init(nameList[i], LoadStage);
            UIButton stageButton = stageItemObj.GetComponent<UIButton>();
            // stageItem is declared inside the loop, so each click handler captures its own item;
            // the sound manager is fetched when the button is clicked.
            EventDelegate.Set(stageButton.onClick, () => { stageItem.Load(metaManager.GetSoundManager(), GetButtonSound()); });

            if (isBasicIntroNode)
            {
                // load levels into achievement manager
                AchievementManager.SetBasicLevelArray(nameList);
            }

            if (isMasterNode)
            {
                // Load levels into achievement manager
                AchievementManager.SetMasterLevelArray(nameList);
            }

            // This runs before stageItem.Refresh so that the forced unlock of the intro node's
            // first stage is already recorded when the item chooses between its lock and checkbox
            // icons.
            CheckUnlockLevels(nameList[i], stageButton);

            //add button to list
            stageButtonsList.Add(stageButton);

            stageItem.Refresh(player);
            stageItemList.Add(stageItem);
            stageNamesList.Add(nameList[i]);
        }

        //setup grid
        scrollGrid.Reposition();
        
        // nodeTitle holds a localization key until this point and the localized text afterwards.
        SetNodeTitle(LocalizationManager.GetString(nodeTitle));

        //add self to metamanagers list of all map nodes
        metaManager.SetAllNodesList(this);

        if(isBasicIntroNode)
        {
            metaManager.menuGameWinNodes.SetBasicsMenu(this);
        }
    }

    public void UpdateNodeLockState()
    {
        // A locked node swaps the stage grid for nodeLockedObj, with one info label per previous
        // node it depends on; nodeInfoObjs must have at least as many entries as prevNodeList.
        if (nodeLocked)
        {              
            scrollGrid.gameObject.SetActive(false);

            nodeLockedObj.gameObject.SetActive(true);

            List<MenuMainStageMenu> prevNodesRequired = GetPrevNodeList();
            for (int i = 0; i < prevNodesRequired.Count; ++i )
            {
                NodeLockedLabels nodeLockedLabel = nodeLockedObj.nodeInfoObjs[i];
                nodeLockedLabel.gameObject.SetActive(true);
                nodeLockedLabel.Set(prevNodesRequired[i], metaManager.GetPlayer());
            }

            messageLabel.text = LocalizationManager.GetString("@node_status_locked");
        }
        else
        {
            scrollGrid.gameObject.SetActive(true);

            nodeLockedObj.gameObject.SetActive(false);
            
            int completeCount = stageList.GetCompleteCount(metaManager.GetPlayer());
            // An open node shows either the complete message or a progress string formatted with
            // the completed count and the total, e.g. 3 and 8.
            if (stageList.GetLength() == completeCount)
            {
                messageLabel.text = LocalizationManager.GetString("@node_status_complete");
            }
            else
            {
                messageLabel.text = string.Format(LocalizationManager.GetString("@node_status_progress"), completeCount, stageList.GetLength());
            }
        }
    }

    public void CheckUnlockLevels(string levelName, UIButton stageButton)
    {
        MetaPlayer player = metaManager.GetPlayer();

        if (player != null)
        {
            // The intro node's first stage is unlocked for the player here, so a new player has a
            // playable stage there.
            if (isBasicIntroNode && levelName == stageList.GetNameAtIndex(0))
            {
                player.SetLevelUnLocked(stageList.GetNameAtIndex(0));
            }

            int levelUnlockStatus = player.GetLevelUnlockStatus(levelName);
            if (levelUnlockStatus == MetaPlayer.LEVEL_UNLOCKED)
            {
                // An unlocked stage is clickable only while this node is focused; the node itself
                // counts as open once any one stage is unlocked.
                stageButton.isEnabled = isFocused;
                nodeLocked = false;
            }
            else
            {
                stageButton.isEnabled = false;
            }

            nodesNeedUpdate = true;
        }     
    }

    /// <summary>
    /// The isFocused parameter shadows the inherited member and comes from OnFocusChanged; a button
    /// is enabled only when its stage is unlocked and the node is being focused.
    /// </summary>
    private void CheckNodeFocusStatus(string levelName, UIButton stageButton, bool isFocused)
    {
        MetaPlayer player = metaManager.GetPlayer();

        int levelUnlockStatus = player.GetLevelUnlockStatus(levelName);
        if( levelUnlockStatus == MetaPlayer.LEVEL_UNLOCKED )
        {
            if(isFocused)
            {
                stageButton.isEnabled = true;
            }
            else
            {
                stageButton.isEnabled = false;
            }
        }
        else
        {
            stageButton.isEnabled = false;
        }
    }

    public void Refresh()
    {
        //update the lock states of each level in the stage list
        for (int i = 0; i < stageButtonsList.Count; ++i)
        {
            // Lock states are checked first because CheckUnlockLevels can unlock the intro node's
            // first stage, which the item refresh below must then show.
            CheckUnlockLevels(stageNamesList[i], stageButtonsList[i]);
        }

        //update the ui of each level
        if (null != metaManager)
        {
            MetaPlayer player = metaManager.GetPlayer();
            for (int i = 0; i < stageItemList.Count; ++i)
            {
                stageItemList[i].Refresh(player);
            }
        }
    }

    void OnEnable()
    {
        // On first activation this runs before Start, while the lists are still empty and
        // metaManager is unset, which Refresh tolerates.
        Refresh();
    }

    void Update()
    {
        if (nodesNeedUpdate)
        {
            // The flag is cleared after the redraw, so later frames skip this until another unlock
            // check sets it.
            UpdateNodeLockState();
            nodesNeedUpdate = false;
            menuMain.cameraPathsRefresh = true;
        }
    }
    
    protected override void OnFocusChanged(bool isFocused)
    {
        for (int i = 0; i < stageButtonsList.Count; ++i)
        {
            CheckNodeFocusStatus(stageNamesList[i], stageButtonsList[i], isFocused);
        }
    }

    /// <summary>
    /// Gets the stage list.
    /// </summary>
    /// <returns>Stage list.</returns>
    public MetaManager.StageList GetStageList()
    {
        return stageList;
    }

    //
    //PRIVATE METHODS
    //

    private void LoadStage(string stageName)
    {
        metaManager.HideAllMenus();

        metaManager.SetStageList(stageList);
        stageList.SetCurrentStage(stageName);
        stageList.LoadCurrentStage();
    }
}
