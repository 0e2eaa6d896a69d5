/*
 * Per-stage button helper: Init stores the stage name and load callback and finds four named
 * children, Refresh shows either the lock or the checkbox with an under-par or over-par mark, and
 * Load calls the callback and then plays the click sound.
 */
using UnityEngine;

class StageListItem : MonoBehaviour
{
    public delegate void LoadStage(string stageName);

    GameObject locked;
    GameObject checkBackground;
    GameObject checkCompleteParMet;
    GameObject checkCompleteParOver;
    LoadStage loadStage;
    string stageName = string.Empty;

    public void Init(string name, LoadStage loadFunc)
    {
        loadStage = loadFunc;
        stageName = name;

        Transform root = transform;
        // Children named Lock, CheckBox, StageAtUnderPar and StageOverPar must exist under this
        // object.
        locked = root.FindChild("Lock").gameObject;
        checkBackground = root.FindChild("CheckBox").gameObject;
        checkCompleteParMet = root.FindChild("StageAtUnderPar").gameObject;
        checkCompleteParOver = root.FindChild("StageOverPar").gameObject;
    }

    public void Refresh(MetaPlayer player)
    {
        // Everything is hidden first so a repeated Refresh leaves no mark from an earlier state.
        locked.SetActive(false);
        checkBackground.SetActive(false);
        checkCompleteParMet.SetActive(false);
        checkCompleteParOver.SetActive(false);

        if (MetaPlayer.LEVEL_LOCKED == player.GetLevelUnlockStatus(stageName))
        {
            locked.SetActive(true);
        }
        else
        {
            checkBackground.SetActive(true);

            int completionStatus = player.GetLevelCompletionStatus(stageName);
            // Any other completion status shows only the empty checkbox.
            if (MetaPlayer.LEVEL_COMPLETE_AT_UNDER_PAR == completionStatus)
            {
                checkCompleteParMet.SetActive(true);
            }
            else if (MetaPlayer.LEVEL_COMPLETE_OVER_PAR == completionStatus)
            {
                checkCompleteParOver.SetActive(true);
            }
        }
    }

    public void Load(SoundManager sm, AudioClip clip)
    {
        loadStage(stageName);
        sm.PlaySound(clip);
    }
}
