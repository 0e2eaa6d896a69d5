using UnityEngine;

//
// Base menu class for menu elements that are related to game play.
//
public class MenuGameBase : MetaMenu
{
    public AudioClip resetAudioClip;
    public AudioClip[] buttonAudioClips;

    protected GamePlayManager game { get; private set; }
    protected MetaPlayer player { get { return metaManager.GetPlayer(); } }
    protected MetaManager.StageList stageList { get { return metaManager.GetStageList(); } }

    private bool gameFirstReset; // true if this is the first entry into gameplay

    //
    // Sets the game play manager to use.  Generally you must set this before
    // displaying the menu.
    //
    public void SetGameManager(GamePlayManager gameManager)
    {
        // Returning early keeps gameFirstReset from being re-armed when the same manager is set
        // again, so OnGameEnter fires once per distinct manager.
        if (game == gameManager) {
            return;
        }

        // Handlers are removed from the old manager before switching, so a replaced manager cannot
        // keep calling into this menu.
        if (null != game) {
            game.onWin -= OnGameWin;
            game.onReset -= OnGameResetInternal;
            game.onExit -= OnGameExitInternal;
        }

        game = gameManager;
        // Re-armed on every new manager so the first reset of the new session is treated as
        // entering gameplay.
        gameFirstReset = true;

        if (null != game) {
            game.onWin += OnGameWin;
            game.onReset += OnGameResetInternal;
            game.onExit += OnGameExitInternal;
        }
    }

    //
    // Resets the current game session
    //
    public void GameReset()
    {
        game.Reset();
        game.PlaySound(resetAudioClip);
    }

    //
    // Exits the current game session and optionally display an interstitial
    // ad if available.
    //
    public void GameExit()
    {
        PlayButtonSound();
        AdManager adManager = metaManager.GetAdManager();

        // Optionally display ad
        if ((null != adManager) && metaManager.ShowAd()) {
            // The callback runs only after the ad closes, so the exit is deferred until then and
            // the ad timer restarts only for an ad actually seen.
            bool result = adManager.DisplayInterstitialIfAvailable(delegate() {
                metaManager.ResetAdTime(); // Ad has been seen
                game.Exit(); // Execute delayed exit
            });

            if (!result) {
                game.Exit(); // No ad displayed, do exit
            } else {
                // Delayed exit, stop music
                metaManager.GetMusicManager().Stop(true);
            }
        } else {
            game.Exit(); // No ad to be displayed
        }
    }

    //
    // Called when the game has been won
    //
    protected virtual void OnGameWin()
    {
    }

    //
    // Called on game reset
    //
    protected virtual void OnGameReset()
    {
    }

    //
    // Called on game enter
    //
    protected virtual void OnGameEnter()
    {
    }

    //
    // Called on game exit
    //
    protected virtual void OnGameExit()
    {
    }

    //
    // Plays a button sound effect.
    //
    protected void PlayButtonSound()
    {
        // Random.Range with int arguments excludes the upper bound, so every clip can be chosen;
        // an empty array makes the index access throw.
        int index = Random.Range(0, buttonAudioClips.Length);
        game.PlaySound(buttonAudioClips[index]);
    }

    //
    // Handles internal OnGameReset
    //
    private void OnGameResetInternal()
    {
        // When this class's OnGameReset is called the first time, also call
        // OnGameEnter
        if (gameFirstReset) {
            // Cleared before OnGameEnter so a reset raised from inside OnGameEnter does not enter
            // twice.
            gameFirstReset = false;
            OnGameEnter();
        }

        // Subclass's OnGameReset
        OnGameReset();
    }

    //
    // Handles internal OnGameExit
    //
    private void OnGameExitInternal()
    {
        // Subclass's OnGameExit and reset
        OnGameExit();
        // Unhooks this menu from the finished session; the next session needs SetGameManager again
        // before its events reach here.
        SetGameManager(null);
    }
}
