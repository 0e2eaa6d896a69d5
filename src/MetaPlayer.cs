/*
 * Reads and writes the player's saved progress through SaveManager get and set calls: hint
 * credits, a lock state and a completion state per level, and several running totals. Per-level
 * keys are a fixed prefix string followed by the level name. An instance made by Create with
 * isStageTest true never writes, and its getters return fixed values, so test runs leave saved
 * progress untouched. The completion setters read the stored state before writing, so each level
 * adds to the completed totals at most once. FixSaveData is static and repairs the unlock state of
 * two named levels.
 */
using UnityEngine;

public class MetaPlayer
{
	private bool isStageTest;
	/// <summary>
	/// Count that GetHintCreditCount reports when no hint total has been saved yet.
	/// </summary>
	private int hintCreditsDefault = 2;
	
	/// <summary>
	/// Private, so instances come only from Create, which sets isStageTest.
	/// </summary>
	private MetaPlayer() {}
	
	public static string HINT_TOTAL = "Hint total";
	
	/// <summary>
	/// The level name is appended with no separator, e.g. "Level Unlock Status" + "hard-10".
	/// </summary>
	public static string LEVEL_UNLOCK_STATUS = "Level Unlock Status";
	public static int LEVEL_LOCKED = 0;
	public static int LEVEL_UNLOCKED = 1;
	
	public static string LEVEL_COMPLETION_STATUS = "Level Completion Status";
	/// <summary>
	/// Stored as ints under completion-status keys; IsComplete and IsBeaten treat only 2 and 3 as
	/// completed.
	/// </summary>
	public static int LEVEL_UNPLAYED = 0;
	public static int LEVEL_INCOMPLETE = 1;
	public static int LEVEL_COMPLETE_OVER_PAR = 2;
	public static int LEVEL_COMPLETE_AT_UNDER_PAR = 3;
	
	/// <summary>
	/// These totals are single global keys, not per level.
	/// </summary>
	public static string TOTAL_LEVELS_COMPLETED = "Total Levels Completed";
	public static string TOTAL_LEVELS_COMPLETED_AT_UNDER_PAR = "Total Levels Completed At Or Under Par";
	
	public static string TOTAL_PINS_USED = "Total Pins Used";
	public static string TOTAL_BLOCKS_NUDGED = "Total Blocks Nudged";
	public static string TOTAL_BLOCKS_REMOVED = "Total Blocks Removed";

	public static MetaPlayer Create( bool isStageTest )
	{
		return new MetaPlayer(){isStageTest = isStageTest};
	}
	
	// Hints
	public void AddHintCredit()
	{
		if ( isStageTest )
			return;
		
		// Read, increment and write back as separate steps. A missing key starts from
		// hintCreditsDefault, so the first call stores 3.
		int currentCredits = this.GetHintCreditCount();
		
		currentCredits ++;
		
		SaveManager.Set( MetaPlayer.HINT_TOTAL, currentCredits );
	}
	
	public void SubtractHintCredit()
	{
		if ( isStageTest )
			return;
		
		int currentCredits = this.GetHintCreditCount();
		
		// Clamped so the count never goes below zero: with 0 credits saved, 0 is written again.
		currentCredits = Mathf.Max( 0, currentCredits - 1 );
		
		SaveManager.Set( MetaPlayer.HINT_TOTAL, currentCredits );
	}
	
	public int GetHintCreditCount()
	{
		// In test mode Add and Subtract return early, so the count stays at 10.
		if ( isStageTest )
			return 10;
		
		return SaveManager.Get<int>( MetaPlayer.HINT_TOTAL, this.hintCreditsDefault );
	}
	
	// Unlocking Stages
	public int GetLevelUnlockStatus( string levelName )
	{
		if ( isStageTest )
			return MetaPlayer.LEVEL_UNLOCKED;
		
		string key = MetaPlayer.LEVEL_UNLOCK_STATUS + levelName;
		
		// A level with nothing saved reads as locked.
		return SaveManager.Get<int>( key, MetaPlayer.LEVEL_LOCKED );
	}
	
	public void SetLevelLocked( string levelName )
	{
		if ( isStageTest )
			return;
		
		string key = MetaPlayer.LEVEL_UNLOCK_STATUS + levelName;
		
		SaveManager.Set( key, MetaPlayer.LEVEL_LOCKED );
	}
	
	public void SetLevelUnLocked( string levelName )
	{
		if ( isStageTest )
			return;
		
		int levelStatus = this.GetLevelUnlockStatus( levelName );
		// Writes only when the level reads as locked; any other stored value is left unchanged.
		if (  levelStatus == MetaPlayer.LEVEL_LOCKED )
		{
			string key = MetaPlayer.LEVEL_UNLOCK_STATUS + levelName;
			
			SaveManager.Set( key, MetaPlayer.LEVEL_UNLOCKED );
		}
	}

	
	// Level completion status
	public int GetLevelCompletionStatus( string levelName )
	{
		if ( isStageTest )
			return MetaPlayer.LEVEL_UNPLAYED;
		
		string key = MetaPlayer.LEVEL_COMPLETION_STATUS + levelName;
		
		return SaveManager.Get<int>( key, MetaPlayer.LEVEL_UNPLAYED );
	}

	public void SetLevelIncomplete( string levelName )
	{
		if ( isStageTest )
			return;
		
		int levelStatus = this.GetLevelCompletionStatus( levelName );
		// Skips the write only when the level is already incomplete; any other stored state is
		// replaced, and no total changes.
		if (  levelStatus != MetaPlayer.LEVEL_INCOMPLETE )
		{
			string key = MetaPlayer.LEVEL_COMPLETION_STATUS + levelName;
			
			SaveManager.Set( key, MetaPlayer.LEVEL_INCOMPLETE );
		}
	}
	
	public void SetLevelCompletedOverPar( string levelName )
	{
		if ( isStageTest )
			return;
		
		int levelStatus = this.GetLevelCompletionStatus( levelName );
		// An at-or-under-par result is never downgraded, and a level counts once in the completed
		// total, on its first completion.
		if (  levelStatus != MetaPlayer.LEVEL_COMPLETE_AT_UNDER_PAR )
		{
			string key = MetaPlayer.LEVEL_COMPLETION_STATUS + levelName;
			
			SaveManager.Set( key, MetaPlayer.LEVEL_COMPLETE_OVER_PAR );
			
			// Unplayed or incomplete to over par adds 1 to the completed total; over par to over
			// par rewrites the same value and adds nothing.
			if ( levelStatus != MetaPlayer.LEVEL_COMPLETE_OVER_PAR )
				this.IncrementTotalLevelsCompleted();
		}
	}
	
	public void SetLevelCompletedAtUnderPar( string levelName )
	{	
		if ( isStageTest )
			return;

		int levelStatus = this.GetLevelCompletionStatus( levelName );
		// Upgrading from over par to under par adds to the under-par total only; the level is
		// already in the completed total.
		if (  levelStatus != MetaPlayer.LEVEL_COMPLETE_AT_UNDER_PAR )
		{
			string key = MetaPlayer.LEVEL_COMPLETION_STATUS + levelName;
			
			SaveManager.Set( key, MetaPlayer.LEVEL_COMPLETE_AT_UNDER_PAR );
			
			// Incomplete to under par adds 1 to both totals; over par to under par adds 1 to the
			// under-par total only.
			if ( levelStatus != MetaPlayer.LEVEL_COMPLETE_OVER_PAR )
				this.IncrementTotalLevelsCompleted();
			this.IncrementTotalLevelsCompletedAtUnderPar();
		}
	}
	
	public bool IsComplete( string stage )
	{
		// In test mode the status is always unplayed, so this returns false.
		int state = this.GetLevelCompletionStatus(stage);
		return (MetaPlayer.LEVEL_COMPLETE_OVER_PAR == state || MetaPlayer.LEVEL_COMPLETE_AT_UNDER_PAR == state);
	}
	
	// Total levels completed
	public int GetTotalLevelsCompleted()
	{
		if ( isStageTest )
			return 0;
		
		return SaveManager.Get<int>( MetaPlayer.TOTAL_LEVELS_COMPLETED, 0 );
	}
	
	public void IncrementTotalLevelsCompleted()
	{
		if ( isStageTest )
			return;
		
		// Reads the key directly rather than through GetTotalLevelsCompleted, with the same key
		// and default.
		int totalLevels = SaveManager.Get<int>( MetaPlayer.TOTAL_LEVELS_COMPLETED, 0 );
		
		totalLevels++;
		
		SaveManager.Set( MetaPlayer.TOTAL_LEVELS_COMPLETED, totalLevels );
	}
	
	// Total levels completed at or under par
	public int GetTotalLevelsCompletedAtUnderPar()
	{
		if ( isStageTest )
			return 0;
		
		return SaveManager.Get<int>( MetaPlayer.TOTAL_LEVELS_COMPLETED_AT_UNDER_PAR, 0 );
	}
	
	public void IncrementTotalLevelsCompletedAtUnderPar()
	{
		if ( isStageTest )
			return;
		
		int totalLevelsAUP = SaveManager.Get<int>( MetaPlayer.TOTAL_LEVELS_COMPLETED_AT_UNDER_PAR, 0 );
		
		totalLevelsAUP++;
		
		SaveManager.Set( MetaPlayer.TOTAL_LEVELS_COMPLETED_AT_UNDER_PAR, totalLevelsAUP );
	}
	
	// Total pins used
	public int GetTotalPinsUsed()
	{
		if ( isStageTest )
			return 0;
		
		return SaveManager.Get<int>( MetaPlayer.TOTAL_PINS_USED, 0 );
	}
	
	public void IncrementTotalPinsUsed()
	{
		if ( isStageTest )
			return;
		
		int totalPins = this.GetTotalPinsUsed();
		
		totalPins++;
		
		SaveManager.Set( MetaPlayer.TOTAL_PINS_USED, totalPins );
	}
	
	
	// Total blocks nudged
	public int GetTotalBlocksNudged()
	{
		if ( isStageTest )
			return 0;
		
		return SaveManager.Get<int>( MetaPlayer.TOTAL_BLOCKS_NUDGED, 0 );
	}
	
	public void IncrementTotalBlocksNudged()
	{
		if ( isStageTest )
			return;
		
		int totalBlocks = this.GetTotalBlocksNudged();
		
		totalBlocks++;
		
		SaveManager.Set( MetaPlayer.TOTAL_BLOCKS_NUDGED, totalBlocks );
	}
	
	// Total blocks removed
	public int GetTotalBlocksRemoved()
	{
		if ( isStageTest )
			return 0;
		
		return SaveManager.Get<int>( MetaPlayer.TOTAL_BLOCKS_REMOVED, 0 );
	}
	
	public void IncrementTotalBlocksRemoved()
	{
		if ( isStageTest )
			return;
		
		int totalBlocks = this.GetTotalBlocksRemoved();
		
		totalBlocks++;
		
		SaveManager.Set( MetaPlayer.TOTAL_BLOCKS_REMOVED, totalBlocks );
	}
	
	/// <summary>
	/// Static, so it has no isStageTest check and always acts on saved data. For each pair, if the
	/// earlier level is beaten and the later one reads as locked (or is missing), the later one is
	/// set unlocked. Each check looks only at the completion state of the level before, so the
	/// order of the two checks does not change the result.
	/// </summary>
	public static void FixSaveData() {
		if (IsBeaten("hard-09") && LEVEL_LOCKED == SaveManager.Get<int>(LEVEL_UNLOCK_STATUS + "hard-10", LEVEL_LOCKED)) {
			SaveManager.Set(LEVEL_UNLOCK_STATUS + "hard-10", LEVEL_UNLOCKED);
		}
		
		if (IsBeaten("hard-08") && LEVEL_LOCKED == SaveManager.Get<int>(LEVEL_UNLOCK_STATUS + "hard-09", LEVEL_LOCKED)) {
			SaveManager.Set(LEVEL_UNLOCK_STATUS + "hard-09", LEVEL_UNLOCKED);
		}
	}
	
	/// <summary>
	/// Same test as IsComplete, but it reads SaveManager directly, so it needs no instance and has
	/// no test-mode branch.
	/// </summary>
	private static bool IsBeaten(string stageName) {
		int state = SaveManager.Get<int>(LEVEL_COMPLETION_STATUS + stageName, LEVEL_UNPLAYED);
		return (MetaPlayer.LEVEL_COMPLETE_OVER_PAR == state || MetaPlayer.LEVEL_COMPLETE_AT_UNDER_PAR == state);
	}
}
