using UnityEngine;
using System.Collections.Generic;

//
// Node menu to display incomplete when prompting user to select the next 
// node to go to.
//
public class MenuGameWinNodes : MenuGameBase
{
    public UIGrid listItemGrid;
    public MenuGameWinUnlockItem listItemPrefab;

    private MenuMainStageMenu stageMenuBasics;

    //
    // Sets the root node of the tree to search for incomplete nodes from
    //
    public void SetBasicsMenu(MenuMainStageMenu menu)
    {
        stageMenuBasics = menu;
    }

    //
    // Called when visibility changes
    //
    public override void OnVisibilityChanged()
    {
        // Hiding destroys the node buttons so each showing rebuilds the list from current
        // progress.
        if (!IsVisible()) {
            // Not visible, clean up
            List<Transform> childList = listItemGrid.GetChildList();
            for (int i = 0; i < childList.Count; i++) {
                Destroy(childList[i].gameObject);
            }
            return;
        }

        // Make sure there are nodes to evaluate
        if (null == stageMenuBasics) {
            return;
        }

        // Find all of the incomplete nodes, add as buttons
        List<MenuMainStageMenu> listIncomplete = new List<MenuMainStageMenu>();
        FindIncompleteNodes(stageMenuBasics, player, ref listIncomplete);
        for (int i = 0; i < listIncomplete.Count; i++) {
            GameObject instance = NGUITools.AddChild(listItemGrid.gameObject, listItemPrefab.gameObject);
            MenuGameWinUnlockItem unlockItem = instance.GetComponent<MenuGameWinUnlockItem>();
            MenuMainStageMenu stageMenu = listIncomplete[i];
            unlockItem.Set(stageMenu.GetNodeTitle(), stageMenu, OnNodeButtonClicked);
        }
        listItemGrid.Reposition();
    }

    //
    // Called when node button is clicked
    //
    private void OnNodeButtonClicked(MenuMainStageMenu stageMenu)
    {
        SetVisible(false);
        MetaManager.StageList stageList = stageMenu.GetStageList();
        // The first stage is selected before the next unbeaten one, so the current stage is not
        // left on another node.
        stageList.SetCurrentStage(stageList.GetNameAtIndex(0));
        stageList.SetCurrentStage(stageList.GetNameAtIndex(stageList.GetNextUnbeaten(player)));
        metaManager.menuGameWin.NextNode(stageMenu);
    }

    //
    // Given a menu, searches down the tree looking for all incomplete nodes
    //
    private void FindIncompleteNodes(
            MenuMainStageMenu menu,
            MetaPlayer player,
            ref List<MenuMainStageMenu> list
        )
    {
        List<MenuMainStageMenu> neighborList = menu.GetNextNodeList();

        // First check the next nodes for completion
        for (int i = 0; i < neighborList.Count; i++) {
            MenuMainStageMenu neighborMenu = neighborList[i];
            MetaManager.StageList stageList = neighborMenu.GetStageList();
            // A node is listed only if it is incomplete, not yet listed and its first stage is
            // unlocked.
            if (!stageList.IsComplete(player) && 
                !list.Contains(neighborMenu) &&
                (MetaPlayer.LEVEL_UNLOCKED == player.GetLevelUnlockStatus(stageList.GetNameAtIndex(0)))) {
                list.Add(neighborMenu);
            }
        }

        // Search deeper
        for (int i = 0; i < neighborList.Count; i++) {
            FindIncompleteNodes(neighborList[i], player, ref list);
        }
    }

}
