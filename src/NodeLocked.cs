/*
 * Inspector holder for a locked-node panel's header and row labels.
 */
using UnityEngine;

public class NodeLocked : MonoBehaviour
{
	public NodeLockedLabels[] nodeInfoObjs;
	
	public UILabel nodeLockedHeader;
}
