/*
 * Shows title-screen buttons by platform in Start: achievements objects on PC or Amazon Android,
 * the Google games button on other Android builds, the iOS button on iOS.
 */
using UnityEngine;
public class MenuMainTitleMenu : MenuMainNode 
{
    public GameObject[] achievementsMenuObjects;
    public GameObject googleGamesButton;
    public GameObject iOSButton;

    protected override void Start()
    {
        base.Start();

        foreach (GameObject go in achievementsMenuObjects)
        {
            go.SetActive( Utils.IsPlatformPC() || Utils.IsPlatformAndroidAmazon() );
        }

        googleGamesButton.SetActive( Utils.IsPlatformAndroid() && !Utils.IsPlatformAndroidAmazon() );

        iOSButton.SetActive(Utils.IsPlatformIOS());
    }

    //triggered from inspector events
    public void ShowAchievementsOrLogIn()
    {
        // MetaManager is looked up on each click rather than cached.
        MetaManager metaManager = GameObject.FindObjectOfType<MetaManager>();

        SocialManager socialManager = metaManager.GetSocialManager();

        socialManager.ShowAchievementsUIOrLogIn();
    }
}
