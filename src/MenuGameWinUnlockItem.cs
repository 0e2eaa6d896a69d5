using UnityEngine;
using System;

//
// Represents an item that has been unlocked after the completion of a stage
//
public class MenuGameWinUnlockItem : MonoBehaviour
{
    public UILabel description;
    public UIButton button;
    public UILabel buttonLabel;

	//
	// Initializes the display item
	//
    public void Set(
        string text,
        MenuMainStageMenu stageMenu,
        System.Action<MenuMainStageMenu> onClick = null
    )
    {
        // The button shows only when both a node and a callback are given; plain items such as a
        // hint show text only.
        if ((stageMenu == null) || (onClick == null)) {
            button.gameObject.SetActive(false);
        } else {
            button.gameObject.SetActive(true);
            EventDelegate.Set(
                button.onClick,
                new EventDelegate.Callback(delegate () {
                    onClick(stageMenu);
                })
            );
            buttonLabel.text = LocalizationManager.GetString("@win_button_go");
        }
        description.text = text;
    }
}
