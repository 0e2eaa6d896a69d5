/*
 * Builds the achievements list. Start creates one AchievementItem row per Achievement value under
 * a UITable and installs a custom sort. Each time the menu is enabled, Refresh restyles every row
 * and re-sorts the table. Pending entries count as unlocked for ordering.
 */
using UnityEngine;
using System.Collections;
using System; //Enum, Array
using System.Collections.Generic;

public class AchievementsMenu : MenuMainNode 
{
	public UITable scrollViewTable;
	public GameObject achievementItemPrefab;
	
	protected override void Start()
	{
		base.Start();
		
		//Unlocked achievements come first, ordered by unlock time
		scrollViewTable.onCustomSort = delegate (Transform t1, Transform t2)
		{
			AchievementItem item1 = t1.gameObject.GetComponent<AchievementItem>();
			AchievementItem item2 = t2.gameObject.GetComponent<AchievementItem>();
			bool isUnlocked1 = AchievementManager.IsAchievementUnlocked(item1.achievement);
			bool isUnlocked2 = AchievementManager.IsAchievementUnlocked(item2.achievement);
			
			if(isUnlocked1 && !isUnlocked2)
			{
				return -1;
			}
			else if(!isUnlocked1 && isUnlocked2)
			{
				return 1;
			}
			else if(isUnlocked1 && isUnlocked2)
			{
			   // Unlocked rows sort by ascending GetUnlockedTime, so the earliest unlock is listed
			   // first.
			   return AchievementUtil.GetUnlockedTime(item1.achievement).CompareTo(AchievementUtil.GetUnlockedTime(item2.achievement));
			}
			//if they are not unlocked, sort them by enum order
			else
			{
				// Locked rows keep enum order. For example, values 2 and 5 give -3, which places
				// the first row before the second.
				return ((int)item1.achievement - (int)item2.achievement);
				
			}
		};
		
		scrollViewTable.sorting = UITable.Sorting.Custom;
		
		Array achievements = Enum.GetValues(typeof(Achievement));
		//Populate achievement items one by one into achieve page..
		for(int i = 0; i < achievements.Length; i++)
		{
			Achievement achievement = (Achievement)achievements.GetValue(i);
			GameObject achievementItemObj = NGUITools.AddChild(scrollViewTable.gameObject, 
				achievementItemPrefab);
			AchievementItem item = achievementItemObj.GetComponent<AchievementItem>();
			item.achievement = achievement;
		}
		
		scrollViewTable.Reposition();
	}

	void OnEnable()
	{
		StartCoroutine(Refresh());
	}
	
	IEnumerator Refresh()							
	{
		// Waiting one frame lets Start create the rows on the first enable, because Unity calls
		// OnEnable before Start.
		yield return 0;
		
		Transform trans = scrollViewTable.transform;
		for(int i = 0; i < trans.childCount; i++)
		{
			AchievementItem item = trans.GetChild (i).GetComponent<AchievementItem>();
			item.RefreshAchievementData();
		}
		
		scrollViewTable.Reposition();
	}
}
