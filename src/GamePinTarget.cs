/*
 * Puts a pin target on a block at one of its placeholder points. When the target is pinned, it
 * spawns a pin object and holds the block to that world point with a hinge joint. Init must run
 * before SetPin, because SetPin reads the parent and placeholder transforms that Init stores.
 * RemovePin destroys both the pin and the joint.
 */
using UnityEngine;

public class GamePinTarget : MonoBehaviour
{	
	private Transform parentTransform;
	private Transform placeholderTransform;
	
	private GameObject pin;
	private HingeJoint2D pinJoint;
	
	public void Init(Transform parentTransform, Transform placeholderTransform)
	{
		Transform transform = this.transform;
		this.parentTransform = parentTransform;
		transform.parent = parentTransform;
		this.placeholderTransform = placeholderTransform;
		transform.localPosition = placeholderTransform.localPosition;
		// Only the target's visual angle is random, turned about the z axis.
		transform.localRotation = Quaternion.AngleAxis(Random.Range(0f, 360f), Vector3.forward);
	}
	
	public bool IsPinned()
	{
		return null != pin;
	}
	
	public void SetPin(Transform stageRoot, GameObject pinPrefab)
	{
		pin = GameObject.Instantiate(pinPrefab, placeholderTransform.position + new Vector3(0f, 0f, -0.05f), Quaternion.identity) as GameObject;
		pin.transform.parent = stageRoot;
		
		// connectedBody is null, so the hinge holds the block to the fixed world point
		// connectedAnchor. GamePlayBlock.IsPinned detects this joint on the block.
		pinJoint = parentTransform.gameObject.AddComponent<HingeJoint2D>();
		pinJoint.anchor = placeholderTransform.localPosition;
		pinJoint.connectedAnchor = placeholderTransform.position;
		pinJoint.connectedBody = null;
	}
	
	public void RemovePin()
	{
		if(false == IsPinned())
			return;

		Destroy(pin);
		pin = null;

		Destroy(pinJoint);
		pinJoint = null;
	}
	
	public Vector3 GetPinPosition()
	{
		return placeholderTransform.position;
	}
}
