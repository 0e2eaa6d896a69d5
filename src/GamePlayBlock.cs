/*
 * Drives one physics block of a stage. It captures and restores its transform and rigidbody state
 * for undo, spawns pin targets at its placeholder children, and fades its own material copies
 * while an eraser hovers. It plays collision sounds through the GamePlayManager, so SetGameManager
 * must be called before any collision in play. Removal takes two steps: Remove moves the block to
 * the inactive layer, and the next Update deactivates it, which the manager's restore steps also
 * rely on.
 */
using UnityEngine;

public class GamePlayBlock : MonoBehaviour
{
	public enum Type
	{
		Standard,
		Heavy,
		Fragile,
		Immovable,
		Goal,
	}
	
	[SerializeField] private Type type = Type.Standard;
	
	public bool IsImmovableBlock { get { return Type.Immovable == type; } }
	public bool IsGoalBlock { get { return Type.Goal == type; } }
	/// <summary>
	/// Only Standard, Heavy and Fragile blocks can be removed.
	/// </summary>
	public bool IsRemovable { get { return false == IsImmovableBlock && false == IsGoalBlock; } }
	public Type BlockType { get { return type; } }
	
	private Transform objTransform;
	private GamePlayManager gameManager;
	private Rigidbody2D rbody2D;
	private bool isEraserHovered = false;
	private Material materialFill;
	private Material materialOutline;
	private Vector4 materialColor = Vector4.one;

	public void SetGameManager(GamePlayManager gameManager)
	{
		this.gameManager = gameManager;
	}	
	
	public void Remove()
	{
		// Changing the layer takes the block out of active-layer picking at once, and Update
		// deactivates it afterwards.
		gameObject.layer = GameGlobal.layerBlocksInactive;
	}

	public void RestoreState(GameStageStateData.BlockState blockState)
	{
		rbody2D.velocity = Utils.Vector2FromArray(blockState.velocity);
		rbody2D.angularVelocity = blockState.angularVelocity;
		rbody2D.gravityScale = blockState.gravityScale;
		objTransform.localPosition = Utils.Vector3FromArray(blockState.localPosition);
		objTransform.localRotation = Utils.QuaternionFromArray(blockState.localRotation);
		isEraserHovered = false;
	}

	public void CaptureState(GameStageStateData.BlockState blockState)
	{
		blockState.localPosition = Utils.ArrayFromVector3(objTransform.localPosition);
		blockState.localRotation = Utils.ArrayFromQuaternion(objTransform.localRotation);
		blockState.velocity = Utils.ArrayFromVector2(rbody2D.velocity);
		blockState.angularVelocity = rbody2D.angularVelocity;
		blockState.gravityScale = rbody2D.gravityScale;
		// activeSelf is stored so that removed blocks stay removed after a restore.
		blockState.active = gameObject.activeSelf;
	}

	public void CreatePinTargets(GameObject targetPrefab)
	{
		// These blocks get no pin targets, so they can never be pinned.
		if(IsImmovableBlock || IsGoalBlock || false == gameObject.activeSelf)
			return;

		GamePinTargetPlaceholder[] placeholders = GetComponentsInChildren<GamePinTargetPlaceholder>();
		for(int i = 0;i < placeholders.Length;++i)
		{
			GameObject targetObj = GameObject.Instantiate(targetPrefab) as GameObject;
			GamePinTarget target = targetObj.GetComponent<GamePinTarget>();
			// Each target is parented to this block at the placeholder's local position, so it
			// moves with the block.
			target.Init(objTransform, placeholders[i].transform);
		}
	}
	
	public bool IsPinned()
	{
		return null != GetComponent<HingeJoint2D>();
	}
	
	public bool IsRigidbodyAwake()
	{
		return rbody2D.IsAwake();
	}
	
	public void SetEraserHovered(bool isHovered)
	{
		isEraserHovered = isHovered;
	}
	
	private void Awake()
	{
		if(null == collider2D || null == rigidbody2D)
			Debug.LogError("GamePlayBlock needs a collider2D and rigidbody2D: " + name);
		
		objTransform = transform;
		rbody2D = rigidbody2D;
	}
	
	private void Start()
	{
		// Each block gets its own material copies, so it can fade its alpha without changing other
		// blocks that share the material.
		renderer.material = new Material(renderer.sharedMaterial);
		materialFill = renderer.material;
		
		// The block needs a child named Border with a renderer.
		Renderer outlineRenderer = transform.FindChild("Border").renderer;
		outlineRenderer.material = new Material(outlineRenderer.sharedMaterial);
		materialOutline = outlineRenderer.material;
	}
	
	private void Update()
	{
		if(GameGlobal.layerBlocksInactive == gameObject.layer && gameObject.activeSelf)
		{
			gameObject.SetActive(false);
		}
	}
	
	private void LateUpdate()
	{
		float alphaTarget = 1f;
		
		if(isEraserHovered && IsRemovable)
			alphaTarget = 0.33f;
		
		// Alpha moves at 5 units per second, so a fade from 1 to 0.33 takes about 0.13 s. Only
		// alpha changes, and RGB stays at 1 from materialColor's starting value.
		materialColor.w = Mathf.MoveTowards(materialColor.w, alphaTarget, Time.deltaTime * 5f);
		materialFill.color = materialColor;
		materialOutline.color = materialColor;
		
		// The hover flag lasts one frame, so SetEraserHovered must be called every frame to keep
		// the block faded.
		isEraserHovered = false;
	}
	
	void OnCollisionEnter2D(Collision2D collision)
	{
		if (!gameManager.InGame)
			return;

		// Any contact during play restores normal gravity, so a block restored with a different
		// gravityScale falls once it is touched.
		rbody2D.gravityScale = 1f;
		int randomAudioClipIndex = Random.Range(0, gameManager.collisionAudioClips.Length);
		gameManager.PlaySound(gameManager.collisionAudioClips[randomAudioClipIndex]);
	}
	
	void OnCollisionExit2D(Collision2D collision)
	{
		if (!gameManager.InGame)
			return;

		rbody2D.gravityScale = 1f;
	}
}
