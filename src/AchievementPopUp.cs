using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Shows unlock pop-ups one at a time; queue[0] is the one on screen.
/// </summary>
public class AchievementPopUp : MonoBehaviour 
{
	public UITexture icon;
	public UILabel	 label;
	public UITweener tweenIn;
	public UITweener tweenOut;
	
	private List<Achievement> queue = new List<Achievement>();
	
	//When IN tween finished, play the OUT tween
	public void OnTweenInFinished()
    {
		tweenOut.ResetToBeginning();
		tweenOut.PlayForward();
	}
	
	//When Out tween finished
	public void OnTweenOutFinished()
    {
		// The finished item is removed only after its out tween, so the next one cannot start
		// while this one is still showing.
		queue.RemoveAt(0);
		
		//If queue is not empty, show the new queue
		if(queue.Count > 0)
		{
			//Show the next achievement we have unlocked in queue
			Show(queue[0]);
		}
    }
	
	void Start()
	{
		if(Utils.IsPlatformAndroidAmazon() || Utils.IsPlatformPC())
		{
			// The listener is added only on these platforms, so elsewhere no pop-up appears and
			// UnlockAchievement clears pending itself when no listener is left.
			AchievementManager.onUnlockAchievement += OnUnlocked;
		}
	}
	
	void OnDestroy()
	{
		AchievementManager.onUnlockAchievement -= OnUnlocked;
	}
	
	
	//Add the achievement to the queue
	private void OnUnlocked(Achievement achievement)
	{
		queue.Add(achievement);
		
		//If there is just one achievement in the queue
		if(queue.Count == 1)
		{
			Show(achievement);
		}
	}
	
	//Show icon texture and label.
	private void Show(Achievement achievement)
	{
		icon.mainTexture = AchievementUtil.GetIcon(achievement);
		
		label.text = AchievementUtil.GetLocalizedName(achievement);
		
		//Towards ending position from starting position
		tweenIn.ResetToBeginning();
		tweenIn.PlayForward();
	}
}
