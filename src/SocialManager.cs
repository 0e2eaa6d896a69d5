using UnityEngine;
using System;
using UnityEngine.SocialPlatforms;

/// <summary>
/// Signs the local user in, then serves SaveManager's cloud copy and reports achievements
/// through Social.
/// </summary>
public class SocialManager : MonoBehaviour
{
	public event Action<bool> onInitialized;

	/// <summary>
	/// Shows the achievements when signed in; otherwise signs in.
	/// </summary>
	public void ShowAchievementsUIOrLogIn()
	{
		if (Social.localUser.authenticated)
		{
			Social.ShowAchievementsUI();
		}
		else
		{
			Social.localUser.Authenticate(OnLoggedIn);
		}
	}

	private void Start()
	{
		// Started after LoadManager has subscribed to onInitialized.
		SaveManager.onRequestCloudSupport += IsCloudSupported;
		AchievementManager.onUnlockAchievement += OnUnlockAchievement;

		Social.localUser.Authenticate(OnAuthenticated);
	}

	private void OnDestroy()
	{
		SaveManager.onRequestCloudSupport -= IsCloudSupported;
		AchievementManager.onUnlockAchievement -= OnUnlockAchievement;
	}

	/// <summary>
	/// Asked from the save thread: the cloud copy needs a signed-in user on Android, not Amazon.
	/// </summary>
	private bool IsCloudSupported()
	{
		return Social.localUser.authenticated && Utils.IsPlatformAndroid() && !Utils.IsPlatformAndroidAmazon();
	}

	private void OnAuthenticated(bool success)
	{
		OnLoggedIn(success);

		if (null != onInitialized)
		{
			onInitialized(success);
		}
	}

	/// <summary>
	/// Every sign-in reads the cloud copy before the next save writes it. LoadManager waits for the
	/// start's load result, which fails at once without a cloud.
	/// </summary>
	private void OnLoggedIn(bool success)
	{
		SaveManager.LoadCloud();

		if (success)
		{
			Social.LoadAchievements(AchievementManager.LoadAchievements);
		}
	}

	private void OnUnlockAchievement(Achievement achievement)
	{
		bool needsPopupDisplay = Utils.IsPlatformPC() || Utils.IsPlatformAndroidAmazon();
		Social.ReportProgress(achievement.GetSocialID(), 100.0, (bool success) => {
			AchievementManager.AchievementUnlockComplete(achievement, success, DateTime.Now, needsPopupDisplay);
		});
	}
}
