using UnityEngine;

//
// Class for the credits menu
//
public class MenuMainCreditsMenu : MenuMainNode
{
    public GameObject credits;

    //
    // Called when focus changes, credits are lost when camera hasn't arrived at
    // the credits view, so try to trigger the credits when the focus 
    // matches the transition.
    //
    protected override void OnFocusChanged(bool isFocused)
    {
        credits.SetActive(isFocused);
    }
}
