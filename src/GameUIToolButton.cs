using UnityEngine;
using System;

public class GameUIToolButton : UIDragDropItem
{
	public enum ToolType
	{
		Pin,
		Remove
	};

	public UISprite hotspot;
	public UITweener hotspotIntro;
	public UISprite spriteEnabled;
	public UISprite spriteDisabled;
	public ToolType toolType;

	public Action<Vector2> onDragRelease;

	private Transform xform;
	private Transform hotspotXform;
	private GamePlayUI ui;
	private Vector3 dragOriginLocal = Vector3.zero;

	public bool isDragging { get; private set; }

	protected override void OnDragDropStart()
	{
		this.isDragging = true;
		#if UNITY_WEBPLAYER
		if (Application.platform == RuntimePlatform.WindowsWebPlayer)
		{
			Screen.lockCursor = true;
		}
		else
		{
			Screen.showCursor = false;
		}
		#else
		Screen.showCursor = false;
		#endif

		base.OnDragDropStart();
		this.dragOriginLocal = this.xform.localPosition;
		this.hotspotIntro.ResetToBeginning();
		this.hotspotIntro.PlayForward();
		this.xform.localScale = Vector3.one * 1.5f;
	}

	protected override void OnDragDropMove(Vector2 delta)
	{
		base.OnDragDropMove(delta * ui.uiCamera.orthographicSize);
	}

	protected override void OnDragDropRelease(GameObject surfaceObj)
	{
		this.isDragging = false;
		#if UNITY_WEBPLAYER
		if (Application.platform == RuntimePlatform.WindowsWebPlayer)
		{
			Screen.lockCursor = false;
		}
		else
		{
			Screen.showCursor = true;
		}
		#else
		Screen.showCursor = true;
		#endif
		base.OnDragDropRelease(surfaceObj);

		// Pick at release.
		if (this.onDragRelease != null)
		{
			this.onDragRelease(this.ui.WorldPosFromNGUI(hotspotXform));
		}

		this.xform.localPosition = this.dragOriginLocal;
		this.hotspotIntro.ResetToBeginning();
		this.xform.localScale = Vector3.one;
	}
	
	void OnEnable()
	{
		if (null != this.spriteEnabled)
		{
			this.spriteEnabled.enabled = true;
		}

		if (null != this.spriteDisabled)
		{
			this.spriteDisabled.enabled = false;
		}
	}

	void OnDisable()
	{
		if (this.mDragging)
		{
			StopDragging(UICamera.hoveredObject);
		}

		if (null != this.spriteEnabled)
		{
			this.spriteEnabled.enabled = false;
		}

		if (null != this.spriteDisabled)
		{
			this.spriteDisabled.enabled = true;
		}
	}

	void Awake()
	{
		// Cache transforms.
		this.xform = this.transform;
		this.hotspotXform = this.hotspot.transform;
		this.hotspotIntro.ResetToBeginning();

		this.isDragging = false;
	}

	void Start()
	{
		base.Start();

		this.ui = this.GetComponentInParent<GamePlayUI>();
    }

	void LateUpdate()
	{
		// Hightlight the block we're erasing.
		if (this.toolType == ToolType.Remove)
		{
			GamePlayBlock pickedBlock;
			Utils.Pick2DPrecise(this.ui.WorldPosFromNGUI(this.hotspotXform), GameGlobal.layerBlocksActiveMask, out pickedBlock);
			if (null != pickedBlock)
			{
				pickedBlock.SetEraserHovered(true);
			}
		}
	}
}
