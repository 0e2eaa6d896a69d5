/*
 * Fills one row of a locked-node display from a MenuMainStageMenu: its title, a completed/goal
 * count and a status icon. The count is capped at the goal, so 7 completed against a goal of 5
 * shows "5/5".
 */
using UnityEngine;

public class NodeLockedLabels : MonoBehaviour
{
	public UILabel nodeNameLabel;
	public UILabel levelsLeftLabel;
	
	public GameObject iconLocked;
	public GameObject iconInProgress;
	public GameObject iconComplete;
	
	public void Set( MenuMainStageMenu node, MetaPlayer player )
	{
		this.nodeNameLabel.text = node.GetNodeTitle();
		
		MetaManager.StageList stageList = node.GetStageList();
		int goal = node.GetUnlockGoalCount();
		int current = Mathf.Min( stageList.GetCompleteCount( player ), goal );
		
		this.levelsLeftLabel.text = current + "/" + goal;
		
		// All icons are cleared first; the complete icon is shown in addition to in-progress.
		this.iconLocked.SetActive( false );
		this.iconInProgress.SetActive( false );
		this.iconComplete.SetActive( false );
		
		if ( node.nodeLocked ) {
			this.iconLocked.SetActive( true );
		} else {
			this.iconInProgress.SetActive( true );
			
			if ( current >= goal ) {
				this.iconComplete.SetActive( true );
			}
		}
	}
}
