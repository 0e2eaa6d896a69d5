/*
 * Drives the in-game HUD through MenuGameBase's lifecycle hooks. Entering wires tool drags and the
 * player-action event to the game, and exiting unwires them. Reset, win and buying a hint refresh
 * the labels and button states. Each LateUpdate refits the game camera so the stage plus the HUD
 * tool strip fills the view, then moves this HUD's root to line up with the stage. The two
 * position converters let tool buttons act at the world point under their hotspot.
 */
using UnityEngine;

public class GamePlayUI : MenuGameBase
{
	public UILabel levelLabel;
	public UILabel movesCountLabel;
	public UILabel movesParLabel;
	public UILabel hintCreditsLabel;

	public GameUIToolButton pinTool;
	public UILabel pinCountLabel;

	public GameUIToolButton removeBlockTool;

	public GameObject buyHintButton;
	public GameObject undoButton;
	public AudioClip undoAudioClip;
	public GameObject resetButton;
	public GameObject exitButton;

	public Bounds bounds;
	public UIWidget screenBorder;

	private UIRoot uiRoot;

	/// <summary>
	/// Component caches filled on first use by EnableButtons through ref; null until then.
	/// </summary>
	private UIButton[] buyHintButtonArray;
	private UIButton[] undoButtonArray;
	private UIButton[] resetButtonArray;
	private UIButton[] backButtonArray;

	protected override void OnGameReset()
	{
		this.RefreshHintUI();
		this.RefreshMovesUI();
		this.EnableButtons(this.exitButton, ref this.backButtonArray, true);
	}

	/// <summary>
	/// Checks no credit count itself: it relies on RefreshHintUI having disabled the button when
	/// credits are zero or every hint is shown, and calls it again afterwards.
	/// </summary>
	public void OnBuyHint()
	{
		this.PlayButtonSound();
		this.game.SetHintVisible();
		this.player.SubtractHintCredit();
		this.RefreshHintUI();
	}

	protected override void OnGameWin()
	{
		this.EnableButtons(this.buyHintButton, ref this.buyHintButtonArray, false);
		this.EnableButtons(this.undoButton, ref this.undoButtonArray, false);
		this.EnableButtons(this.resetButton, ref this.resetButtonArray, false);
		this.EnableButtons(this.exitButton, ref this.backButtonArray, false);
	}

	protected override void OnGameEnter()
	{
		this.uiCameraXform.localPosition = Vector3.zero;
		this.levelLabel.text = this.stageList.GetCurrentDisplayName();

		this.pinTool.gameObject.SetActive(this.game.pinsCountMax > 0);

		this.removeBlockTool.gameObject.SetActive(this.game.hasRemovableBlocks);

		this.movesParLabel.text = this.game.movesPar.ToString();

		// Each subscription here must be matched by the removal in OnGameExit; method-group
		// delegates compare equal by target and method, so the -= there removes these.
		this.game.onPlayerAction += RefreshMovesUI;

		this.pinTool.onDragRelease += this.game.PinBlock;
		this.removeBlockTool.onDragRelease += this.game.RemoveBlock;
	}

	protected override void OnGameExit()
	{
		this.game.onPlayerAction -= RefreshMovesUI;

		this.pinTool.onDragRelease -= this.game.PinBlock;
		this.removeBlockTool.onDragRelease -= this.game.RemoveBlock;
    }

	protected override void OnStart()
	{
		this.uiRoot = FindObjectOfType<UIRoot>();
		this.screenBorder.SetAnchor(this.uiRoot.transform);
	}

	private void LateUpdate()
	{
		if (null == this.game)
		{
			// this happens when we try to go back to the main menu
			return;
		}

		if (Input.GetKeyDown(KeyCode.Escape))
		{
			this.GameExit();
		}

		// Resize camera and move NGUI UI to adjust to aspect change.
		{
			Camera cam = this.game.gameCamera;
			Transform xform = this.game.gameCameraXform;
			var b = GamePlayManager.stageBoundsWorld;

			var camPos = Vector3.zero;
			camPos.z = xform.localPosition.z;			
			// 'cam.aspect' is "landscape".
			if (cam.aspect > 1f)
			{
				cam.orthographicSize = b.extents.y + 0.1f;

				// Track the width of what we're looking at.
				float widthScene = b.max.x - b.min.x;
				// Converts the HUD bounds width from UI-camera units into game-world units, using
				// the ratio of the two cameras' orthographic sizes and the UIRoot scale.
				float widthToolStrip = this.bounds.size.x / this.uiCamera.orthographicSize * this.uiRoot.transform.localScale.x * cam.orthographicSize;
				float widthBounds = widthScene + widthToolStrip;

				// Determine if there's left-over space in the viewport.
				float widthVisOrth = cam.orthographicSize * cam.aspect * 2f;
				// Leftover view width, clamped to 0.1..0.2, becomes padding. Example: a stage from
				// x -4 to 4 with extents.y 3, aspect 16:9 and a 2-unit strip gives size 3.1,
				// visible width about 11.02, bounds 10 and extra clamp(0.82) = 0.2. So camPos.x =
				// 5.1 + (-4 - 2 - 0.2) = -1.1, which puts the strip left of the stage.
				float widthExtra = Mathf.Clamp(widthVisOrth - (widthBounds + 0.2f), 0.1f, 0.2f);
				widthBounds += widthExtra;
				camPos.x = ((widthBounds / 2f) + (b.min.x - widthToolStrip - widthExtra));
				camPos.y = b.center.y;
				xform.localPosition = camPos;

				// Ngui objects are in this camera's screen space.
				Vector3 screenPos = b.min;
				screenPos.x -= widthExtra;
				screenPos = NGUIPosFromWorldPos(screenPos);
				screenPos.y = 0f;
				this.xform.localPosition = screenPos;
			}
			else
			// 'cam.aspect' is "portrait".
			{
				// Fits the stage width plus 0.1 margin, converted into the vertical half-height
				// that orthographicSize measures.
				cam.orthographicSize = (b.extents.x + 0.1f) / cam.aspect;

				// Track the height of what we're looking at.
				float heightScene = b.max.y - b.min.y;
				float heightToolStrip = this.bounds.size.y / this.uiCamera.orthographicSize * this.uiRoot.transform.localScale.y * cam.orthographicSize;
				float heightBounds = heightScene + heightToolStrip;

				// Determine if there's left-over space in the viewport.
				float heightOrth = cam.orthographicSize * 2f;
				// Equal clamp bounds make heightExtra always 0.1, whatever space is left over.
				float heightExtra = Mathf.Clamp((heightOrth - (heightBounds + 0.2f)) / 3f, 0.1f, 0.1f); // Padding goes at the top only.
				heightBounds += heightExtra;
				camPos.x = b.center.x;
				camPos.y = (b.max.y - (heightBounds / 2f));
				xform.localPosition = camPos;

				// NGUI objects are in a screen space.
				Vector3 screenPos = b.min;
				screenPos.y -= heightExtra;
				// Offset from the camera centre divided by the game camera's half-height gives a
				// -1..1 fraction, which is divided by the UIRoot scale and multiplied by the UI
				// camera's half-height.
				screenPos.y = ((screenPos.y - xform.localPosition.y) / cam.orthographicSize / this.uiRoot.transform.localScale.y) * this.uiCamera.orthographicSize;
				screenPos.x = 0f;
				this.xform.localPosition = screenPos;
			}
		}
	}

	/// <summary>
	/// Maps a world point to the game-camera viewport, then to UI-camera pixels, centres it on the
	/// screen and scales it by manualHeight / Screen.height. Example: on a 1920x1080 screen with
	/// manualHeight 720, pixel (1920,1080) becomes (960,540), then (640,360).
	/// </summary>
	private Vector3 NGUIPosFromWorldPos(Vector3 posWorld)
	{
		if (this.game == null)
		{
			return posWorld;
		}

		Vector3 posScreenWs = this.game.gameCamera.WorldToViewportPoint(posWorld);
		posScreenWs = this.uiCamera.ViewportToScreenPoint(posScreenWs);

		// Relative to viewport center and scale.
		posScreenWs.x -= Screen.width / 2f;
		posScreenWs.y -= Screen.height / 2f;
		posScreenWs.z = 0f;
		posScreenWs *= (float)this.uiRoot.manualHeight / Screen.height;

		return posScreenWs;
	}
	
	/// <summary>
	/// Goes from UI-camera world to screen, then from game-camera screen to world; the screen
	/// point's z, its distance from the UI camera, serves as depth for the game camera.
	/// </summary>
	public Vector3 WorldPosFromNGUI(Transform xformNguiObj)
	{
		if (this.game == null)
		{
			// intro menu world position = Vector3.zero
			return xformNguiObj.position;
		}

		// Get NGUI's ui space.
		Vector3 posDrag = this.uiCamera.WorldToScreenPoint(xformNguiObj.position);

		// To world space.
		return this.game.gameCamera.ScreenToWorldPoint(posDrag);
	}

	public bool IsDraggingPin() { return this.pinTool.isDragging; }

	public void OnUndoButton()
	{
		this.game.Undo();
		this.game.PlaySound(this.undoAudioClip);
    }

	private void RefreshHintUI()
	{
		int hintCredits = Mathf.Max(0, this.player.GetHintCreditCount());
		this.hintCreditsLabel.text = hintCredits.ToString();

		bool fullyRevealed = (this.game.GetHintCountVisible() == this.game.levelHints.Length);
		bool hasCredits = hintCredits > 0;
		bool canBuyHint = hasCredits && !fullyRevealed;
		this.EnableButtons(this.buyHintButton, ref this.buyHintButtonArray, canBuyHint);
	}

	private void RefreshMovesUI()
	{
		// Disabling the tool runs GameUIToolButton.OnDisable, which ends any drag in progress and
		// shows the disabled sprite.
		this.pinTool.enabled = this.game.playerPinsRemaining > 0;
		this.pinCountLabel.text = this.game.playerPinsRemaining + "/" + this.game.pinsCountMax;

		int moves = this.game.playerMovesCount;
		this.movesCountLabel.text = moves.ToString();
		this.EnableButtons(this.undoButton, ref this.undoButtonArray, moves > 0);
		this.EnableButtons(this.resetButton, ref this.resetButtonArray, moves > 0);
    }

    /// <summary>
    /// Fills buttons from buttonObj only while it is null, so later calls reuse the cache and
    /// ignore buttonObj. Sets both isEnabled and the colour state at once so the look matches.
    /// </summary>
    private void EnableButtons(GameObject buttonObj, ref UIButton[] buttons, bool enabled)
	{
		if (buttons == null)
		{
			buttons = buttonObj.GetComponents<UIButton>();
		}

		UIButtonColor.State colorState = enabled ? UIButtonColor.State.Normal : UIButtonColor.State.Disabled;
		for (int i = 0; i < buttons.Length; i++)
		{
			UIButton button = buttons[i];
			button.isEnabled = enabled;
			button.SetState(colorState, true);
		}
	}
}
