/*
 * Shows the results screen after a stage is won and routes the player onward. The base class calls
 * OnGameWin when the game reports a win. It fills labels from the move count against par, records
 * completion and hint credit on the player, lists unlock items, and chooses whether the next
 * button loads the next unbeaten stage or opens the node list. Button handlers set exitDest and
 * call GameExit, and OnGameExit reads exitDest to either load a stage or return to the main menu.
 * A store purchase disables the buttons until one of three store events arrives.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Soomla.Store;

//
// Menu for the win game.
//
public class MenuGameWin : MenuGameBase
{
    public UILabel titleLabel;
    public UILabel completeLabel;
    public UILabel nodeCompleteLabel;
    public UILabel movesCountLabel;
    public UILabel movesParLabel;
    public UILabel unlockLabel;
    public UIGrid unlockItemGrid;
    public MenuGameWinUnlockItem unlockItemPrefab;
    public UILabel stageNextLabel;
    public UILabel stageNextLabelPrefix;
    public UIButton stageNextButton;
    public GameObject exitObject;
    public GameObject retryObject;
    public GameObject layoutUnlocks;
    public GameObject layoutComplete;
    public GameObject layoutNodeComplete;
    public GameObject upgradeObject;

    /// <summary>
    /// Decides where OnGameExit sends the player; OnGameReset sets it back to MainMenu, and only
    /// NextStage and NextNode change it.
    /// </summary>
    private enum ExitDest { MainMenu, NextStage, NodeList }
    private ExitDest exitDest;
    /// <summary>
    /// True once AddUnlockItem has added an entry since the last ClearUnlockItems; it decides
    /// whether the unlock heading is shown.
    /// </summary>
    private bool unlockItemShown;

    //
    // Called when next stage button is pressed
    //
    public void NextStage()
    {
        GameExit();
        exitDest = ExitDest.NextStage;
    }

    //
    // Called when request to move to a new node
    //
    public void NextNode(MenuMainStageMenu stageMenu)
    {
        // Set node and focused window (needs to happen prior to GameExit)
        metaManager.SetStageList(stageMenu.GetStageList());
        metaManager.GetMenuMain().SetFocused(stageMenu);

        GameExit();
        exitDest = ExitDest.NextStage;
    }

    //
    // Called when game has been won
    //
    protected override void OnGameWin()
    {
        // All three result layouts start hidden; the checks below switch on the one that applies,
        // and a later check can switch them off again.
        layoutUnlocks.SetActive(false);
        layoutNodeComplete.SetActive(false);
        layoutComplete.SetActive(false);

        // Check for IAP purchase.  Do not display purchase button if:
        //  1. Player has purchased game
        //  2. Game market is not available
		if (metaManager.IsGameUnlocked() || !metaManager.IsMarketAvailable()) {
			upgradeObject.SetActive(false);
		} else {
			upgradeObject.SetActive(true);
		} 

        // Set title
        titleLabel.text = stageList.GetDisplayName(stageList.GetCurrentNumber());

        // Win status message
        if (game.playerMovesCount > game.movesPar) {
            // Example: with par 10, 12 moves gives the over-par message, 10 the at-par one and 8
            // the under-par one.
            completeLabel.text = LocalizationManager.GetString("win_complete_over_par");
        } else if (game.playerMovesCount == game.movesPar) {
            completeLabel.text = LocalizationManager.GetString("win_complete_at_par");
        } else {
            completeLabel.text = LocalizationManager.GetString("win_complete_under_par");
        }

        // Moves
        movesCountLabel.text = game.playerMovesCount.ToString();
        movesParLabel.text = game.movesPar.ToString();
        
        // Check if level was completed at or under par.  If so, check if player
        // gets a hint point for at-par or under-par completion.
        int completionStatus = player.GetLevelCompletionStatus(stageList.GetCurrentName());
        // completionStatus was read before the status update below, so the hint credit is given
        // only the first time a stage is beaten at or under par. Replaying a stage already
        // recorded at or under par gives none, while a stage recorded only over par still earns
        // it.
        if ((game.playerMovesCount <= game.movesPar) &&
            (MetaPlayer.LEVEL_COMPLETE_AT_UNDER_PAR != completionStatus)) {
            player.AddHintCredit();
            AddUnlockItem(LocalizationManager.GetString("@win_unlocks_hint"), null);
        }

        // Update completion status
        if (!metaManager.isStageTest) { // Don't do for stage test
            // Stage tests leave player progress and achievements untouched.
            if (game.playerMovesCount <= game.movesPar) {
                player.SetLevelCompletedAtUnderPar(stageList.GetCurrentName());
            } else {
                player.SetLevelCompletedOverPar(stageList.GetCurrentName());
            }
            
            AchievementManager.CheckEndLevelAchievements(player, game.playerMovesCount, game.movesPar);
        }

        // If the level had not been completed before, show unlock items.
        if (!metaManager.isStageTest && // Don't do for stage test
            (MetaPlayer.LEVEL_COMPLETE_AT_UNDER_PAR != completionStatus) &&
            (MetaPlayer.LEVEL_COMPLETE_OVER_PAR != completionStatus)) {
            // Unlocks are listed only on a first completion, when the stage had neither completed
            // status before this win.
            layoutUnlocks.SetActive(true);

           // Display level and nodes unlocked
            bool levelUnlocked = metaManager.CheckUnlockLevel(stageList, player);
            if (levelUnlocked) {
                AddUnlockItem(LocalizationManager.GetString("@win_unlocks_stage"), null);
            }

            // Check if completed node unlocks any new nodes
            List<MenuMainStageMenu> list = null;
            MenuMainStageMenu stageMenu = stageList.GetRootNode();
            // The root node of the current list decides which unlock rule applies, because the
            // basics intro node has its own check.
            if (stageMenu.GetIsBasicsIntroNode()) {
                list = metaManager.CheckUnlockBasicNodes(stageList, player);
            } else {
                list = metaManager.CheckUnlockNodes(stageList, player);
            }
            // A null list means no nodes were unlocked; each returned node gets a button that
            // leads to NextNode.
            if (null != list) {
                for (int i = 0; i < list.Count; i++) {
                    MenuMainStageMenu unlockMenu = list[i];
                    AddUnlockItem(unlockMenu.nodeTitle, unlockMenu);
                }
            }
        }

        // Check to see if the node has been completed, prompt for next node if completed
        if (stageList.IsComplete(player)) {
            // When the node is finished, the next button is rebound to open the node list instead
            // of loading a stage, and the next-stage name is hidden.
            layoutNodeComplete.SetActive(true);
            nodeCompleteLabel.text = string.Format(
                                         LocalizationManager.GetString("@win_node_complete"),
                                         stageList.GetRootNode().GetNodeTitle().ToUpper());
            stageNextLabel.gameObject.SetActive(false);
            stageNextLabelPrefix.gameObject.SetActive(false);
            // EventDelegate.Set replaces earlier handlers, so the button never keeps the target
            // from a previous win.
            EventDelegate.Set(stageNextButton.onClick, new EventDelegate.Callback(ShowNodeList));
        } else {
            layoutUnlocks.SetActive(true);
            // Otherwise the label names the next unbeaten stage, which is the same index
            // OnGameExit loads if NextStage is pressed.
            int nextUnbeatenIndex = stageList.GetNextUnbeaten(player);
            stageNextLabel.text = stageList.GetDisplayName(nextUnbeatenIndex);
            stageNextLabel.gameObject.SetActive(true);
            stageNextLabelPrefix.gameObject.SetActive(true);
            EventDelegate.Set(stageNextButton.onClick, new EventDelegate.Callback(NextStage));
        }

        unlockLabel.gameObject.SetActive(unlockItemShown);
        unlockItemGrid.Reposition();

        // Check to see if the game has been completed for the first time
        if (!metaManager.isStageTest) { // Don't do for stage test
            List<MenuMainStageMenu> allNodes = metaManager.GetAllNodesList();
            // completed stays false when the node list is empty. The loop stops at the first
            // incomplete node, so completed is true only when every node passes CheckNodeComplete.
            bool completed = false;
            for (int i = 0; i < allNodes.Count; i++) {
                MenuMainStageMenu stageMenu = allNodes[i];
                // This local hides the stageList property only inside the loop body.
                MetaManager.StageList stageList = stageMenu.GetStageList();
                completed = metaManager.CheckNodeComplete(stageList, player);
                if (!completed) {
                    break;
                }
            }
            if (completed) {
                layoutUnlocks.SetActive(false);
                layoutNodeComplete.SetActive(false);
                // When the whole game is finished, the completion layout replaces the others and
                // the next button is hidden; exit and retry are left as they were.
                layoutComplete.SetActive(true);
                stageNextButton.gameObject.SetActive(false);
            }
        }

        // Become visible
        SetVisible(true);
    }

    //
    // Called when game has been reset
    //
    protected override void OnGameReset()
    {
        // Runs on each reset, including the first entry, so a retry starts with an empty unlock
        // list, a hidden menu and an exit to the main menu by default.
        ClearUnlockItems();
        SetVisible(false);
        exitDest = ExitDest.MainMenu;
    }

    /// <summary>
    /// Store listeners are attached before UnlockGame, so an outcome raised during that call is
    /// still handled. When UnlockGame returns true, the four buttons stay disabled until one of the
    /// three handlers runs; when it returns false, the listeners are removed at once and nothing is
    /// disabled.
    /// </summary>
    public void OnMakePurchase() {
		StoreEvents.OnMarketPurchase += OnMarketPurchaseComplete;
		StoreEvents.OnMarketPurchaseCancelled += OnMarketPurchaseCanceled;
		StoreEvents.OnUnexpectedErrorInStore += OnMarketPurchaseError;		

		if (metaManager.UnlockGame()) {
			UIButton button;
			
			button = upgradeObject.GetComponent<UIButton>();
			button.isEnabled = false;
			
            stageNextButton.isEnabled = false;
            button = exitObject.GetComponent<UIButton>();
            button.isEnabled = false;
            button = retryObject.GetComponent<UIButton>();
            button.isEnabled = false;
        } else {
            StoreEvents.OnMarketPurchase -= OnMarketPurchaseComplete;
            StoreEvents.OnMarketPurchaseCancelled -= OnMarketPurchaseCanceled;
            StoreEvents.OnUnexpectedErrorInStore -= OnMarketPurchaseError;
        }
	}

    private void OnMarketPurchaseComplete(PurchasableVirtualItem item, string payload, Dictionary<string, string> extras) {
        // Each handler detaches all three listeners, so only the first outcome of a purchase is
        // acted on and the next purchase attaches them afresh.
        StoreEvents.OnMarketPurchase -= OnMarketPurchaseComplete;
        StoreEvents.OnMarketPurchaseCancelled -= OnMarketPurchaseCanceled;
        StoreEvents.OnUnexpectedErrorInStore -= OnMarketPurchaseError;
        
        // The upgrade button is removed only when the unlock item is actually owned; any other
        // item makes the button usable again.
        if (item.ID == PlinkStore.PLINK_UNLOCK_ID && item.GetBalance() > 0) {
			upgradeObject.SetActive(false);
		} else {
			UIButton button;
			button = upgradeObject.GetComponent<UIButton>();
			button.isEnabled = true;
		}
        
		stageNextButton.isEnabled = true;
		
		UIButton otherButton = exitObject.GetComponent<UIButton>();
		otherButton.isEnabled = true;
		otherButton = retryObject.GetComponent<UIButton>();
		otherButton.isEnabled = true;
    }

    /// <summary>
    /// Cancel and error restore the button state that existed before the purchase began.
    /// </summary>
    private void OnMarketPurchaseCanceled(PurchasableVirtualItem item) {
        StoreEvents.OnMarketPurchase -= OnMarketPurchaseComplete;
        StoreEvents.OnMarketPurchaseCancelled -= OnMarketPurchaseCanceled;
        StoreEvents.OnUnexpectedErrorInStore -= OnMarketPurchaseError;
        
		UIButton button;
		
		button = upgradeObject.GetComponent<UIButton>();
		button.isEnabled = true;
		
		stageNextButton.isEnabled = true;
		
		button = exitObject.GetComponent<UIButton>();
		button.isEnabled = true;
		button = retryObject.GetComponent<UIButton>();
		button.isEnabled = true;
    }
    
    private void OnMarketPurchaseError(string message) {
        StoreEvents.OnMarketPurchase -= OnMarketPurchaseComplete;
        StoreEvents.OnMarketPurchaseCancelled -= OnMarketPurchaseCanceled;
        StoreEvents.OnUnexpectedErrorInStore -= OnMarketPurchaseError;
        
        UIButton button;
        
        button = upgradeObject.GetComponent<UIButton>();
        button.isEnabled = true;
        
        stageNextButton.isEnabled = true;
        
        button = exitObject.GetComponent<UIButton>();
        button.isEnabled = true;
        button = retryObject.GetComponent<UIButton>();
        button.isEnabled = true;
    }
    
    
    //
    // Called when exiting game play
    //
    protected override void OnGameExit()
    {
        ClearUnlockItems();
        // NextStage looks up the next unbeaten stage of the current list at exit time and loads
        // it; any other destination returns to the main menu.
        if (exitDest == ExitDest.NextStage) { // Next stage
            int nextUnbeatenIndex = stageList.GetNextUnbeaten(player);
            stageList.SetCurrentStage(stageList.GetNameAtIndex(nextUnbeatenIndex));
            stageList.LoadCurrentStage();
        } else { // Must be the main menu
            metaManager.HideAllMenus();
            metaManager.GetMenuMain().SetVisible(true);
        }
    }

    //
    // Called on object updates
    //
    private void Update()
    {
        if (null == game) {
            return;
        }
        
        // While the upgrade button is shown, the menu is moved up. In landscape (aspect above 1,
        // such as 1.78 for 16:9) it is also scaled to 0.9 at height 36; in portrait it keeps full
        // size at height 40.
        if (upgradeObject.activeSelf) {
            if (game.gameCamera.aspect > 1.0f) {
                xform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
                xform.localPosition = new Vector3(0.0f, 36.0f, 0.0f);
            } else {
                xform.localScale = Vector3.one;
                xform.localPosition = new Vector3(0.0f, 40.0f, 0.0f);
            }
        } else {
            xform.localScale = Vector3.one;
            xform.localPosition = Vector3.zero;
        }
    }

    //
    // Adds an item to the list of unlocks
    //
    private void AddUnlockItem(string text, MenuMainStageMenu stageMenu)
    {
        GameObject instance = NGUITools.AddChild(unlockItemGrid.gameObject, unlockItemPrefab.gameObject);
        MenuGameWinUnlockItem unlockItem = instance.GetComponent<MenuGameWinUnlockItem>();
        // Items without a stage menu, such as the hint and stage unlocks, get no button; node
        // unlocks get a button that calls NextNode.
        if (null == stageMenu) {
            unlockItem.Set(text, null);
        } else {
            unlockItem.Set(text, stageMenu, NextNode);
        }
        unlockItemShown = true;
    }

    //
    // Removes all unlock items from list
    //
    private void ClearUnlockItems()
    {
        // Each grid child is destroyed and the flag is cleared, so the next win starts with an
        // empty list.
        List<Transform> childList = unlockItemGrid.GetChildList();
        for (int i = 0; i < childList.Count; i++) {
            Destroy(childList[i].gameObject);
        }
        unlockItemShown = false;
    }

    //
    // Displays the node list.  This should be called when it is time to
    // prompt the user for the next node to choose.
    //
    private void ShowNodeList()
    {
        // The win menu hides and the node selection menu takes over choosing where to go next.
        SetVisible(false);
        metaManager.menuGameWinNodes.SetVisible(true);
    }
}
