/*
 * Keeps an in-memory status record for every Achievement value and runs the unlock handshake. Game
 * code calls the Check methods with player statistics, and these call UnlockAchievement for any
 * goal that is met and not yet unlocked. UnlockAchievement marks the record pending and raises
 * onUnlockAchievement. The record stays pending until AchievementUnlockComplete reports the
 * outcome, which sets completed on success and raises onAchievementUnlocked. LoadAchievements
 * copies completion state from platform IAchievement results. The level checks read basicLevels
 * and masterLevels, so SetBasicLevelArray and SetMasterLevelArray must run before
 * CheckEndLevelAchievements.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

public class AchievementManager
{
	//basic levels and master levels
	public static string[] basicLevels;
	/// <summary>
	/// Both arrays are set through SetBasicLevelArray and SetMasterLevelArray and are null until
	/// then.
	/// </summary>
	public static string[] masterLevels;
	
	/// <summary>
	/// Per-achievement status: completed and pending together form the unlock state that
	/// IsAchievementUnlocked reads.
	/// </summary>
	private class AchievementData
	{
		//data we need for our achievement manager
		public Achievement achievement;
		public bool completed = false;
		public bool pending = false;
		/// <summary>
		/// Keeps the DateTime default until LoadAchievements or a successful
		/// AchievementUnlockComplete writes it.
		/// </summary>
		public DateTime unlockTime;
		
		public AchievementData()
		{
		}
		
		public AchievementData (Achievement achievement)
		{
			this.achievement = achievement;
		}
	}
	
	/// <summary>
	/// Shared by all the static methods and also used as their lock object. It is filled once in
	/// the static constructor, so the indexer finds an entry for every defined Achievement value.
	/// </summary>
	private static Dictionary<Achievement, AchievementData> achievementData = new Dictionary< Achievement, AchievementData>();
	
	static AchievementManager()
	{
		//create all of our achievement data objects
		Array achievements = Enum.GetValues (typeof(Achievement));
			
		foreach (Achievement achievement in achievements) 
		{
			achievementData.Add (achievement, new AchievementData(achievement));
		}
	}

	//event raised when an achievement should be unlocked
	public static event Action<Achievement> onUnlockAchievement;

	//Loads the status of the given achievements into the cache
	public static void LoadAchievements(IAchievement[] achievements)
	{
		if (achievements != null)
		{
			// Locking keeps these writes from interleaving with the locked updates in
			// UnlockAchievement and AchievementUnlockComplete.
			lock (achievementData)
			{
				foreach (IAchievement achievement in achievements)
				{
					Achievement achievementEnum;
					// Platform ids that TryGet cannot map to an Achievement are skipped, and
					// pending flags are left as they were.
					if (AchievementUtil.TryGet(achievement.id, out achievementEnum))
					{
						AchievementData data = achievementData[achievementEnum];
						
						data.completed = achievement.completed;
						
						data.unlockTime = achievement.lastReportedDate;
					}
				}//foreach end
			}
		}
	}
	
	/// <summary>
	/// Raises at most one unlock request per achievement at a time. A call made while the
	/// achievement is pending, or after it is completed, does nothing.
	/// </summary>
	public static void UnlockAchievement(Achievement achievement)
	{
		bool attemptToUnlock = false;
		lock (achievementData)
		{
			AchievementData data = achievementData[achievement];
			if (!data.completed && !data.pending)
			{
				//You are about to attempt to unlock if the achieve is not completed and not pending unlocking..
				data.pending = true;
				attemptToUnlock = true;
			}
		}
		
		//once this event gets unlocked, the other scripts that are listening will be notified
		if (attemptToUnlock)
		{
			// The event is raised after the lock is released, so listeners run without holding the
			// dictionary lock.
			if (onUnlockAchievement != null)
			{
				onUnlockAchievement(achievement);
			} 
			else
			{
				//If no one is listening to the event, 
				//then we are stuck in a state where achievment is marked pending
				lock (achievementData)
				{
					AchievementData data = achievementData[achievement];
					// Clearing pending lets a later call try again once a listener has subscribed.
					data.pending = false;
				}
			}
		}
	}

	//event for when achievement gets completed successfully
	public delegate void OnAchievementUnlocked(Achievement achievement, bool needsPopupDisplay);
	public static event OnAchievementUnlocked onAchievementUnlocked;

	/// <summary>
	/// Clears pending whether or not the unlock succeeded, so a failed attempt can be retried by
	/// the next UnlockAchievement. Only a success sets completed and the unlock time and raises
	/// onAchievementUnlocked.
	/// </summary>
	public static void AchievementUnlockComplete(Achievement achievement, bool success, DateTime unlockTime, bool needsPopupDisplay)
	{
		lock (achievementData)
		{
			AchievementData data = achievementData[achievement];
			data.pending = false;
			if (success)
			{
				data.completed = true;
				data.unlockTime = unlockTime;
			}
		}
		
		if (success && onAchievementUnlocked != null)
		{
			onAchievementUnlocked(achievement, needsPopupDisplay);
		}
		
	}

	//returns if the achievement is currently unlocked or not..
	public static bool IsAchievementUnlocked(Achievement achievement)
	{
		DateTime unlockTime;
		return IsAchievementUnlocked (achievement, out unlockTime);
	}
	
	/// <summary>
	/// Pending counts as unlocked, so the Check methods never raise a second request while one is
	/// in flight. unlockTime is returned even for a pending or locked entry, where it holds
	/// whatever was last stored.
	/// </summary>
	public static bool IsAchievementUnlocked(Achievement achievement, out DateTime unlockTime)
	{
		AchievementData data = achievementData [achievement];
		unlockTime = data.unlockTime;
		
		if (data.completed)
		{
			return true;
		}
		if (data.pending)
		{
			return true;
		}
		
		return false;
	}

	public static void SetBasicLevelArray(string[] basics)
	{
		basicLevels = basics;
	}
	
	public static void SetMasterLevelArray(string[] master)
	{
		masterLevels = master;
	}
		
	//check for achievements when level is finished
	public static void CheckEndLevelAchievements(MetaPlayer player, int actualMovesCount, int movesCountPar)
	{		
		//BEAT BASICS INTRO UNLOCK ACHIEVEMENT
		if(IsAchievementUnlocked(Achievement.BasicsIntro) == false &&
			CheckBeatBasicsIntro(player) == true)
		{
			// Every check in this method follows the same pattern: it is skipped when the
			// achievement is already unlocked or pending, and otherwise UnlockAchievement is
			// called if its condition holds. Several achievements can be requested from one call.
			Debug.Log ("BEAT BASICS INTRO ACHIEVEMENT UNLOCKED");
			UnlockAchievement(Achievement.BasicsIntro);
		}
		
		//BEAT X LEVELS PROGRESS UNLOCK ACHIEVEMENTS
		if(!IsAchievementUnlocked(Achievement.Beat10Levels) &&
			CheckBeatLevelsProgress(player, 10) == true)
		{
			Debug.Log ("BEAT 10 LEVELS ACHIEVEMENT UNLOCKED");
			UnlockAchievement(Achievement.Beat10Levels);
		}
		if(!IsAchievementUnlocked(Achievement.Beat20Levels) &&
			CheckBeatLevelsProgress(player, 20) == true)
		{
			Debug.Log ("BEAT 20 LEVELS ACHIEVEMENT UNLOCKED");
			UnlockAchievement(Achievement.Beat20Levels);
		}
		if(!IsAchievementUnlocked(Achievement.Beat30Levels) &&
			CheckBeatLevelsProgress(player, 30) == true)
		{
			Debug.Log ("BEAT 30 LEVELS ACHIEVEMENT UNLOCKED");
			UnlockAchievement(Achievement.Beat30Levels);
		}
		if(!IsAchievementUnlocked(Achievement.Beat40Levels) &&
			CheckBeatLevelsProgress(player, 40) == true)
		{
			Debug.Log ("BEAT 40 LEVELS ACHIEVEMENT UNLOCKED");
			UnlockAchievement(Achievement.Beat40Levels);
		}
		if(!IsAchievementUnlocked(Achievement.Beat50Levels) &&
			CheckBeatLevelsProgress(player, 50) == true)
		{
			Debug.Log ("BEAT 50 LEVELS ACHIEVEMENT UNLOCKED");
			UnlockAchievement(Achievement.Beat50Levels);
		}
		if(!IsAchievementUnlocked(Achievement.Beat60Levels) &&
			CheckBeatLevelsProgress(player, 60) == true)
		{
			Debug.Log ("BEAT 60 LEVELS ACHIEVEMENT UNLOCKED");
			UnlockAchievement(Achievement.Beat60Levels);
		}
		if(!IsAchievementUnlocked(Achievement.Beat70Levels) &&
			CheckBeatLevelsProgress(player, 70) == true)
		{
			Debug.Log ("BEAT 70 LEVELS ACHIEVEMENT UNLOCKED");
			UnlockAchievement(Achievement.Beat70Levels);
		}
		
		//BEAT MASTERS AT/UNDER PAR UNLOCK ACHIEVEMENT
		if(!IsAchievementUnlocked(Achievement.MasterLevels) &&
			CheckBeatMasters(player) == true)
		{
			Debug.Log ("BEAT MASTERS AT/UNDER PAR ACHIEVEMENT UNLOCKED");
			UnlockAchievement(Achievement.MasterLevels);
		}
		
		//BEAT LEVELS UNDER PAR UNLOCK ACHIEVEMENT
		if(!IsAchievementUnlocked(Achievement.UnderPar) &&
			CheckLevelUnderPar(actualMovesCount, movesCountPar) == true)
		{
			Debug.Log ("BEAT LEVEL UNDER PAR ACHIEVEMENT UNLOCKED");
			UnlockAchievement(Achievement.UnderPar);
		}
		
		//BEAT LEVELS 3 UNDER PAR
		if(!IsAchievementUnlocked(Achievement.ThreeUnderPar) &&
			(movesCountPar - actualMovesCount) >= 3)
		{
			// ThreeUnderPar is tested inline. With a par of 10, 7 moves gives a difference of 3
			// and unlocks it, while 8 moves gives 2 and does not.
			Debug.Log ("BEAT LEVEL THREE UNDER PAR ACHIEVEMENT UNLOCKED");
			UnlockAchievement(Achievement.ThreeUnderPar);
		}
		
		//BEAT X LEVELS AT/UNDER PAR
		if(!IsAchievementUnlocked(Achievement.Beat5LevelsAtUnderPar) &&
			CheckBeatLevelsAtUnderPar(player, 5) == true)
		{
			Debug.Log ("BEAT 5 LEVELS AT/UNDER PAR ACHIEVEMENT UNLOCKED");
			UnlockAchievement(Achievement.Beat5LevelsAtUnderPar);
		}
		if(!IsAchievementUnlocked(Achievement.Beat15LevelsAtUnderPar) &&
			CheckBeatLevelsAtUnderPar(player, 15) == true)
		{
			Debug.Log ("BEAT 15 LEVELS AT/UNDER PAR ACHIEVEMENT UNLOCKED");
			UnlockAchievement(Achievement.Beat15LevelsAtUnderPar);
		}
		if(!IsAchievementUnlocked(Achievement.Beat25LevelsAtUnderPar) &&
			CheckBeatLevelsAtUnderPar(player, 25) == true)
		{
			Debug.Log ("BEAT 25 LEVELS AT/UNDER PAR ACHIEVEMENT UNLOCKED");
			UnlockAchievement(Achievement.Beat25LevelsAtUnderPar);
		}
		if(!IsAchievementUnlocked(Achievement.Beat35LevelsAtUnderPar) &&
			CheckBeatLevelsAtUnderPar(player, 35) == true)
		{
			Debug.Log ("BEAT 35 LEVELS AT/UNDER PAR ACHIEVEMENT UNLOCKED");
			UnlockAchievement(Achievement.Beat35LevelsAtUnderPar);
		}
	}
	
	/// <summary>
	/// Returns true only if every basic level has an at/under-par or over-par completion status,
	/// and the loop stops at the first level with neither. An empty array returns false, and a null
	/// array throws, so SetBasicLevelArray must be called first.
	/// </summary>
	private static bool CheckBeatBasicsIntro(MetaPlayer player)
	{
		//basic levels can be complete at/under par or over par
		bool beatBasics = false;
		for(int i=0; i<basicLevels.Length; i++)
		{
			if(player.GetLevelCompletionStatus(basicLevels[i]) == MetaPlayer.LEVEL_COMPLETE_AT_UNDER_PAR ||
				player.GetLevelCompletionStatus(basicLevels[i]) == MetaPlayer.LEVEL_COMPLETE_OVER_PAR)
			{
                beatBasics = true;
			}
			else
			{
				//We don't need to go through the rest
                beatBasics = false;
                break;
			}
		}
		
		return beatBasics;
	}
	
	/// <summary>
	/// Counts every completed level regardless of par. With 23 levels completed, the 10 and 20
	/// thresholds pass and the 30 threshold fails.
	/// </summary>
	private static bool CheckBeatLevelsProgress(MetaPlayer player, int numLevels)
	{
		//Any level finished, over par counted
		bool beatLevels = false;
		if(player.GetTotalLevelsCompleted() >= numLevels)
		{
			beatLevels = true;
		}
		
		return beatLevels;
	} 
	
	/// <summary>
	/// Only levels completed at or under par count toward the 5, 15, 25 and 35 thresholds.
	/// </summary>
	private static bool CheckBeatLevelsAtUnderPar(MetaPlayer player, int numLevels)
	{
		//Levels finished at/under par counted
		bool beatLevels = false;
		if(player.GetTotalLevelsCompletedAtUnderPar() >= numLevels)
		{
			beatLevels = true;
		}
		
		return beatLevels;
	}
	
	/// <summary>
	/// Applies the same every-level rule as CheckBeatBasicsIntro, but over masterLevels. Either
	/// completion status is accepted, and an empty array returns false.
	/// </summary>
	private static bool CheckBeatMasters(MetaPlayer player)
	{
		bool beatMasters = false;
		
		for(int i=0; i<masterLevels.Length; i++)
		{
			if(player.GetLevelCompletionStatus(masterLevels[i]) == MetaPlayer.LEVEL_COMPLETE_AT_UNDER_PAR ||
			   player.GetLevelCompletionStatus(masterLevels[i]) == MetaPlayer.LEVEL_COMPLETE_OVER_PAR)
			{
				beatMasters = true;
			}
			else
			{
				//We don't need to go through the rest
				beatMasters = false;
				break;
			}
		}
		
		return beatMasters;
	}
	
	/// <summary>
	/// The test is strictly under par: 9 moves on a par of 10 qualifies, but 10 moves does not.
	/// </summary>
	private static bool CheckLevelUnderPar(int actualMovesCount, int movesCountPar)
	{
		bool unlockAchievement = false;
		if(actualMovesCount < movesCountPar)
		{
			unlockAchievement = true;
		}
		return unlockAchievement;
	}

	//Check use pins achievement
	public static void CheckUsePinsAchievement(MetaPlayer player)
	{
		//USE X PINS UNLOCK ACHIEVEMENT
		if(!IsAchievementUnlocked(Achievement.Use50Pins) &&
			CheckUsePins(player, 50) == true)
		{
			Debug.Log ("USE 50 PINS ACHIEVEMENT UNLOCKED");
			UnlockAchievement(Achievement.Use50Pins);
		}
	}
	
	//USE PINS
	private static bool CheckUsePins(MetaPlayer player, int numPins)
	{
		bool usedPins = false;
		// The threshold is inclusive, so exactly 50 pins used unlocks Use50Pins.
		if(player.GetTotalPinsUsed() >= numPins)
		{
			usedPins = true;
		}
		
		return usedPins;
	}

	/// <summary>
	/// Unlocks Nudge75Blocks once the player's total nudged blocks reaches 75, inclusive.
	/// </summary>
	public static void CheckNudgeBlocksAchievement(MetaPlayer player)
	{
		if(!IsAchievementUnlocked(Achievement.Nudge75Blocks) &&
			CheckNudgeBlocksTotal(player, 75) == true)
		{
			Debug.Log ("NUDGED 75 BLOCKS ACHIEVEMENT UNLOCKED");
			UnlockAchievement(Achievement.Nudge75Blocks);
		}
	}
	
	//NUDGE BLOCKS
	private static bool CheckNudgeBlocksTotal(MetaPlayer player, int numBlocksNudged)
	{
		bool nudgedBlocks = false;
		if(player.GetTotalBlocksNudged() >= numBlocksNudged)
		{
			nudgedBlocks = true;
		}
		
		return nudgedBlocks;
	}

	/// <summary>
	/// Unlocks Remove25Blocks once the player's total removed blocks reaches 25, inclusive.
	/// </summary>
	public static void CheckRemoveBlocksAchievement(MetaPlayer player)
	{
		if(!IsAchievementUnlocked(Achievement.Remove25Blocks) &&
			CheckRemoveBlocksTotal(player, 25) == true)
		{
			Debug.Log ("REMOVED 25 BLOCKS ACHIEVEMENT UNLOCKED");
			UnlockAchievement(Achievement.Remove25Blocks);
		}
	}
	
	//REMOVE BLOCKS
	private static bool CheckRemoveBlocksTotal(MetaPlayer player, int numRemovedBlocks)
	{
		bool removedBlocks = false;
		if(player.GetTotalBlocksRemoved() >= numRemovedBlocks)
		{
			removedBlocks = true;
		}
		
		return removedBlocks;
	}
}
