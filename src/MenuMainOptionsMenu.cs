/*
 * Runs the options screen. The music, sound and fullscreen toggles flip state through the managers
 * held by metaManager, music and sound choices are written with SaveManager under SAVE_MUSIC and
 * SAVE_SOUND, and each toggle rebuilds its label as a localized name plus a localized on or off
 * word. The upgrade button starts an unlock purchase: OnMakePurchase subscribes three store
 * handlers and disables the upgrade, music, sound and back buttons while the purchase is pending,
 * and whichever handler fires first unsubscribes all three and re-enables those controls. Start
 * sets metaManager, hides options that do not apply and writes the first labels, so it must run
 * before any toggle or purchase method.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuMainOptionsMenu : MenuMainNode
{
    /// <summary>
    /// Key for the saved music on/off flag; ToggleMusic writes it each time the setting flips.
    /// </summary>
    public static string SAVE_MUSIC = "Music Save";
    public const string SAVE_SOUND = "Sound Save";

    public const string SAVE_FULLSCREEN = "Fullscreen";
    public const string SAVE_WINDOWED_WIDTH = "WindowedWidth";
    public const string SAVE_WINDOWED_HEIGHT = "WindowedHeight";

    //Use in inspector to hide option
    public GameObject fullScreenOption;
    public GameObject debugClearPlayerPrefs;
    public GameObject debugUnlockAllLevels;
    public GameObject upgradeOption;
    public GameObject navUp;
    public UILabel musicOptionLabel;
    public UILabel soundOptionLabel;
    public UILabel fullscreenOptionLabel;

    MetaManager metaManager;

    public void ClearSaveData()
    {
        // Only keys ending in ".state" are removed; the music and sound flags and any other keys
        // are kept.
        System.Collections.Generic.List<string> keys = SaveManager.GetSaveKeys();
        foreach( string key in keys)
        {
            if(key.EndsWith(".state")) 
            {
                SaveManager.Remove( key );
            }
        }
    }

    public void ToggleFullScreen()
    {
        // The label below reads the state back from metaManager instead of using the requested
        // value, so it shows whatever fullscreen mode metaManager reports after the switch.
        metaManager.SetFullscreen( !metaManager.GetIsFullscreen() );

        fullscreenOptionLabel.text = LocalizationManager.GetString("@menu_button_full_screen") +
            " " +
            (metaManager.GetIsFullscreen() ? LocalizationManager.GetString("@menu_button_on") : LocalizationManager.GetString("@menu_button_off"));
    }

    public void ToggleMusic()
    {
        MusicManager mm = metaManager.GetMusicManager();
        // Turning music off stops playback at once, and turning it on starts the menu track, so
        // the change is heard immediately.
        if(mm.MusicEnabled) 
        {
            mm.MusicEnabled = false;
            SaveManager.Set( SAVE_MUSIC, false);
            mm.Stop();

        }
        else
        {
            mm.MusicEnabled = true;
            SaveManager.Set( SAVE_MUSIC, true);
            mm.PlayMenuTrack();
        }

        musicOptionLabel.text = LocalizationManager.GetString("@menu_button_music") +
            " " +
            (mm.MusicEnabled ? LocalizationManager.GetString("@menu_button_on") : LocalizationManager.GetString("@menu_button_off"));
    }

    public void ToggleSound()
    {
        SoundManager sm = metaManager.GetSoundManager();
        // Only the flag and the saved value change here; no sound is started or stopped.
        if(sm.SoundEnabled) 
        {
            sm.SoundEnabled = false;
            SaveManager.Set( SAVE_SOUND, false);

        }
        else
        {
            sm.SoundEnabled = true;
            SaveManager.Set( SAVE_SOUND, true);
        }

        soundOptionLabel.text = LocalizationManager.GetString("@menu_button_sounds") +
            " " +
            (sm.SoundEnabled ? LocalizationManager.GetString("@menu_button_on") : LocalizationManager.GetString("@menu_button_off"));
    }
    
    public void OnMakePurchase()
    {
        // Handlers are attached before UnlockGame is called so that a store event raised during
        // that call still reaches them.
        Soomla.Store.StoreEvents.OnMarketPurchase += OnMarketPurchaseComplete;
        Soomla.Store.StoreEvents.OnMarketPurchaseCancelled += OnMarketPurchaseCanceled;
        Soomla.Store.StoreEvents.OnUnexpectedErrorInStore += OnMarketPurchaseError;   

        // While the purchase is pending, the upgrade, music, sound and back buttons are disabled
        // so the menu cannot be changed or left until a store handler re-enables them.
        if(metaManager.UnlockGame()) 
        {
            UIButton button = upgradeOption.GetComponent<UIButton>();
            button.isEnabled = false;
            button = musicOptionLabel.gameObject.GetComponent<UIButton>();
            button.isEnabled = false;
            button = soundOptionLabel.gameObject.GetComponent<UIButton>();
            button.isEnabled = false;
            button = navUp.GetComponent<UIButton>();
            button.isEnabled = false;
        }
        else
        {

            // UnlockGame returned false, so no store event is awaited and the handlers are
            // detached again.
            Soomla.Store.StoreEvents.OnMarketPurchase -= OnMarketPurchaseComplete;
            Soomla.Store.StoreEvents.OnMarketPurchaseCancelled -= OnMarketPurchaseCanceled;
            Soomla.Store.StoreEvents.OnUnexpectedErrorInStore -= OnMarketPurchaseError;   
        }
    }
    
    void OnMarketPurchaseComplete(Soomla.Store.PurchasableVirtualItem item, string payload, Dictionary<string, string> extras)
    {
        // Each of the three handlers detaches all three, so only the first store event after a
        // purchase attempt is handled here.
        Soomla.Store.StoreEvents.OnMarketPurchase -= OnMarketPurchaseComplete;
        Soomla.Store.StoreEvents.OnMarketPurchaseCancelled -= OnMarketPurchaseCanceled;
        Soomla.Store.StoreEvents.OnUnexpectedErrorInStore -= OnMarketPurchaseError;   

        // The upgrade option is hidden only when the bought item is the unlock item and the player
        // now owns at least one; any other item leaves the button enabled for another try.
        if(item.ID == PlinkStore.PLINK_UNLOCK_ID && item.GetBalance() > 0) 
        {
            // remove purchase button
            upgradeOption.SetActive(false);
        }
        else
        {
            UIButton button = upgradeOption.GetComponent<UIButton>();
            button.isEnabled = true;
        }

        // The other three controls are restored whatever the outcome.
        UIButton button2 = musicOptionLabel.gameObject.GetComponent<UIButton>();
        button2.isEnabled = true;
        button2 = soundOptionLabel.gameObject.GetComponent<UIButton>();
        button2.isEnabled = true;
        button2 = navUp.GetComponent<UIButton>();
        button2.isEnabled = true;
    }
    
    void OnMarketPurchaseCanceled(Soomla.Store.PurchasableVirtualItem item)
    {
        Soomla.Store.StoreEvents.OnMarketPurchase -= OnMarketPurchaseComplete;
        Soomla.Store.StoreEvents.OnMarketPurchaseCancelled -= OnMarketPurchaseCanceled;
        Soomla.Store.StoreEvents.OnUnexpectedErrorInStore -= OnMarketPurchaseError;   

        // A cancelled purchase restores all four buttons so the player can try again.
        UIButton button = upgradeOption.GetComponent<UIButton>();
        button.isEnabled = true;
        button = musicOptionLabel.gameObject.GetComponent<UIButton>();
        button.isEnabled = true;
        button = soundOptionLabel.gameObject.GetComponent<UIButton>();
        button.isEnabled = true;
        button = navUp.GetComponent<UIButton>();
        button.isEnabled = true;
    }
    
    void OnMarketPurchaseError(string message)
    {
        Soomla.Store.StoreEvents.OnMarketPurchase -= OnMarketPurchaseComplete;
        Soomla.Store.StoreEvents.OnMarketPurchaseCancelled -= OnMarketPurchaseCanceled;
        Soomla.Store.StoreEvents.OnUnexpectedErrorInStore -= OnMarketPurchaseError;   

        // An unexpected store error is handled like a cancel; the message is not shown.
        UIButton button = upgradeOption.GetComponent<UIButton>();
        button.isEnabled = true;
        button = musicOptionLabel.gameObject.GetComponent<UIButton>();
        button.isEnabled = true;
        button = soundOptionLabel.gameObject.GetComponent<UIButton>();
        button.isEnabled = true;
        button = navUp.GetComponent<UIButton>();
        button.isEnabled = true;
    }
    
    protected override void Start ()
    {
        base.Start();

        metaManager = menuMain.metaManager;

        // Fullscreen applies only on non-Linux PC builds, and the upgrade entry is offered only
        // when a market exists and the game is still locked; both debug entries start hidden.
        fullScreenOption.SetActive(Utils.IsPlatformPC() && !Utils.IsPlatformLinux() );
        upgradeOption.SetActive( metaManager.IsMarketAvailable() && !metaManager.IsGameUnlocked());
        debugClearPlayerPrefs.SetActive(false);
        debugUnlockAllLevels.SetActive(false);

        //localize music option label
        var isMusicOn = metaManager.GetMusicManager().MusicEnabled;
        // Initial labels use the same name-plus-on/off format as the toggles, read from the
        // managers' current state.
        musicOptionLabel.text = LocalizationManager.GetString("@menu_button_music") +
                                                                " " +
                                                                (isMusicOn ? LocalizationManager.GetString("@menu_button_on") : LocalizationManager.GetString("@menu_button_off"));

        //localize sound option label
        var isSoundOn = metaManager.GetSoundManager().SoundEnabled;
        soundOptionLabel.text = LocalizationManager.GetString("@menu_button_sounds") +
                                                                 " " +
                                                                 (isSoundOn ? LocalizationManager.GetString("@menu_button_on") : LocalizationManager.GetString("@menu_button_off"));

        //localize screen option label
        var isFullscreen = metaManager.GetIsFullscreen();
        fullscreenOptionLabel.text = LocalizationManager.GetString("@menu_button_full_screen") +
                                                                 " " +
                                                                 (isFullscreen ? LocalizationManager.GetString("@menu_button_on") : LocalizationManager.GetString("@menu_button_off"));
    }
}
