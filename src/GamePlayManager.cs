/*
 * Runs one stage: it gathers the blocks, sets up pin targets, hints, fonts and menus, loads a
 * saved undo history, and steps a phase machine in FixedUpdate. Input read in LateUpdate is
 * latched into a single PlayerAction, which the next Playing fixed step applies as a nudge, a
 * removal or a pin toggle. Each of these moves first pushes an undo snapshot. Undo, Reset and
 * loading only queue a state; the restore is spread over three fixed steps, then a short settling
 * wait comes before play resumes. Exit writes the undo stack and hint progress to the save store
 * before the object destroys itself.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;

public class GamePlayManager : MonoBehaviour
{
	/// <summary>
	/// Holds the one pending input action. A newer Set in the same frame replaces an older one.
	/// </summary>
	private class PlayerAction
	{
		public enum Type
		{
			None,
			Wake,
			Remove,
			Pin,
		}
		
		public Type type { get; private set; }
		public Vector2 positionWorld { get; private set; }
		
		public PlayerAction()
		{
			Set(Type.None, Vector2.zero);
		}
		
		public void Set(Type type, Vector2 positionWorld)
		{
			this.type = type;
			this.positionWorld = positionWorld;
		}
	}

	/// <summary>
	/// Written into the save data; a saved file with a different value is ignored on load.
	/// </summary>
	private const int stateFileVersion = 2;

	/// <summary>
	/// Centered at (0, -0.2) with size 2.6, so it spans x from -1.3 to 1.3 and y from -1.5 to 1.1.
	/// </summary>
	public static readonly Bounds stageBoundsWorld = new Bounds(new Vector3(0f, -.2f, 0f), new Vector3(2.6f,2.6f,0f));

	public bool hasRemovableBlocks { get; private set; }
	public int playerMovesCount { get; private set; }
	public int playerPinsRemaining { get; private set; }
	public Camera gameCamera { get; private set; }
	public Transform gameCameraXform { get; private set; }
	public bool InGame { get { return GamePhase.Playing == phase; } }
	
	public GameObject pinPrefab;
	public GameObject pinTargetPrefab;
	public int movesPar;
	public int pinsCountMax;
	public AudioClip[] collisionAudioClips;
	public AudioClip nudgeAudioClip;
	public AudioClip removeAudioClip;
	public AudioClip pinAudioClip;
	public AudioClip unpinAudioClip;
	public AudioClip winScreenAudioClip;
	public GameObject[] levelHints;

	public System.Action onExit;
	public System.Action onReset;
	public System.Action onWin;
	public System.Action onPlayerAction;

	/// <summary>
	/// Phases advance in FixedUpdate. Exited has no case, so the machine idles there.
	/// </summary>
	private enum GamePhase
	{
		RestoreState1,
		RestoreState2,
		RestoreState3,
		Settling,
		Playing,
		PostGame,
		Exiting,
		Exited,
	}
	
	private GamePhase phase = GamePhase.Settling;
	private PlayerAction playerAction = new PlayerAction();
	private float phaseSettlingTimeElapsedS;
	private GamePlayBlock[] blocks;
	private Material pinTargetMaterial;
	/// <summary>
	/// Seconds that the pin target fade-in waits after a pin drag starts. It is 0.5 at first and
	/// 0.25 after each release.
	/// </summary>
	private float pinTargetMaterialColorDelay = 0.5f;
	private GameAnnotationPath pathAnnotation;
	private GameStageStateData stateDataInitial = new GameStageStateData();
	private GameStageStateData stateDataRestore;
	/// <summary>
	/// Each entry is a snapshot taken just before a move, with the most recent on top.
	/// </summary>
	private Stack<GameStageStateData> stateStack = new Stack<GameStageStateData>();
	private Transform objTransform;
	private string stateFilePath = string.Empty;

	/// <summary>
	/// Saved alongside the state, so saved data with a different stage file version is ignored.
	/// </summary>
	[SerializeField, HideInInspector] private int stageFileVersion;

	private MetaManager metaManager;
	private MetaPlayer player;
	private SoundManager soundManager;
	private MusicManager musicManager;

	public void Exit()
	{
		phase = GamePhase.Exiting;
		musicManager.StopIfPlayedLong();
	}
	
	/// <summary>
	/// The stack is cleared first, so the restored initial state cannot be undone.
	/// </summary>
	public void Reset()
	{
		stateStack.Clear();
		RestoreSaveState(stateDataInitial);
	}
	
	public void Undo()
	{
		if(0 == stateStack.Count)
			return;
		
		RestoreSaveState(stateStack.Pop());
	}
	
	/// <summary>
	/// Queues a Pin action, which the Playing step resolves as a toggle, so it removes a pin if one
	/// sits at the position.
	/// </summary>
	public void RemovePin(Vector2 posWorld)
	{
		playerAction.Set(PlayerAction.Type.Pin, posWorld);
	}
	
	public void RemoveBlock(Vector2 positionWorld)
	{
		playerAction.Set(PlayerAction.Type.Remove, positionWorld);
	}
	
	public void PinBlock(Vector2 positionWorld)
	{
		playerAction.Set(PlayerAction.Type.Pin, positionWorld);
	}

	private void Awake()
	{
		objTransform = transform;
	}
	
	private void Start()
	{
		gameCamera = GetComponentInChildren<Camera>();
		gameCameraXform = gameCamera.transform;

		blocks = GetComponentsInChildren<GamePlayBlock>(true);
		// Captured before the loop below deactivates the blocks, so the initial snapshot keeps the
		// scene's own active flags and positions.
		CaptureSaveState(stateDataInitial);
		
		hasRemovableBlocks = false;
		for(int i = 0;i < blocks.Length;++i)
		{
			GamePlayBlock block = blocks[i];
			block.SetGameManager(this);
			// Pin targets are created while the blocks are still active, because CreatePinTargets
			// skips inactive ones. Every block is then hidden until RestoreState3 enables the ones
			// that the restored state marks active.
			block.CreatePinTargets(pinTargetPrefab);
			block.gameObject.SetActive(false);
			hasRemovableBlocks = hasRemovableBlocks || block.IsRemovable;
		}
		
		// Inactive objects are included, since the blocks holding the targets were just
		// deactivated.
		GamePinTarget[] pinTargets = GetComponentsInChildren<GamePinTarget>(true);
		if(0 < pinTargets.Length)
		{
			// One shared material copy starts fully transparent, so LateUpdate can fade every
			// target at once.
			pinTargetMaterial = new Material(pinTargets[0].renderer.sharedMaterial);
			pinTargetMaterial.color = Vector4.zero;
			for(int i = 0;i < pinTargets.Length;++i)
				pinTargets[i].renderer.sharedMaterial = pinTargetMaterial;
		}
		
		GameGoal goal = GameObject.FindObjectOfType<GameGoal>();
		goal.OnGoal += OnGoal;
		
		for(int i = 0;i < levelHints.Length;++i)
			levelHints[i].SetActive(false);
		
		pathAnnotation = GameObject.FindObjectOfType<GameAnnotationPath>();

		metaManager = GameObject.FindObjectOfType<MetaManager>();
		metaManager.menuGamePlayLandscape.SetGameManager(this);
		metaManager.menuGamePlayPortrait.SetGameManager(this);
		metaManager.menuGameWin.SetGameManager(this);
		if(false == metaManager.isStageTest)
			metaManager.menuGameWinNodes.SetGameManager(this);
		
		player = metaManager.GetPlayer();
		soundManager = metaManager.GetSoundManager();
		musicManager = metaManager.GetMusicManager();

		TextMesh[] meshes = GetComponentsInChildren<TextMesh>();
		UIFont uiFont = null;
		string language = LocalizationManager.CurrentLanguage;
		// Languages without a matching handwriting font keep each mesh's own font.
		if (language == SystemLanguage.Chinese.ToString())
			uiFont = metaManager.chineseHandwritingFont;
		else if (language == SystemLanguage.Japanese.ToString())
			uiFont = metaManager.japaneseHandwritingFont;
		else if (language == SystemLanguage.Korean.ToString())
			uiFont = metaManager.koreanHandwritingFont;
		else if (language == SystemLanguage.Russian.ToString())
			uiFont = metaManager.russianHandwritingFont;

		for (int i = 0; i < meshes.Length; ++i)
		{
			TextMesh t = meshes[i];
			if(null != uiFont)
			{
				t.font = uiFont.dynamicFont;
				t.renderer.material = uiFont.dynamicFont.material;
			}

			if(LocalizationManager.NeedsLocalization(t.text))
				t.text = LocalizationManager.GetString(t.text);
		}
		
		string stageName = metaManager.GetStageList().GetCurrentName();
		// The stage name keys the saved state in SaveManager.
		stateFilePath = stageName + ".state";

		// Get previous game state
		byte[] bytes = SaveManager.Get<byte[]>(stateFilePath, null);
		if(false == metaManager.isStageTest && null != bytes && 0 < bytes.Length)
		{
			using(var memoryStream = new MemoryStream(bytes))
			{
				BinaryFormatter formatter = new BinaryFormatter();
				// Both version numbers must match, or the saved history is skipped. Reading stops
				// at the first mismatch.
				if(stageFileVersion == (int)formatter.Deserialize(memoryStream)
				   && stateFileVersion == (int)formatter.Deserialize(memoryStream))
				{
					// This is the index of the last visible hint, or -1 when none is shown. For
					// example, 1 shows hints 0 and 1, labeled 1 and 2.
					int levelHintsVisibleEndIndex = (int)formatter.Deserialize(memoryStream);
					for(int i = 0;i < levelHints.Length;++i)
					{
						levelHints[i].SetActive(i <= levelHintsVisibleEndIndex);
						TextMesh text = levelHints[i].GetComponentInChildren<TextMesh>();
						if(null != text)
						{
							text.text = (i + 1).ToString();
						}
					}
					stateStack = (Stack<GameStageStateData>)formatter.Deserialize(memoryStream);
				}
			}
		}
		
		// Undo pops the snapshot pushed at exit, so the player resumes where they left off. With
		// no history, the stage starts from the initial state.
		if(stateStack.Count > 0)
			Undo();
		else
			Reset();

		musicManager.PlayTrack();
	}
	
	private void FixedUpdate()
	{
		switch(phase)
		{
		// Step 1 drops pending input, makes every block kinematic with its joints off, and moves
		// it to the inactive layer so that Update deactivates it before the next step.
		case GamePhase.RestoreState1:
			playerAction.Set(PlayerAction.Type.None, Vector2.zero);
			pathAnnotation.StopTracking();
			for(int i = 0;i < blocks.Length;++i)
			{
				GamePlayBlock block = blocks[i];
				HingeJoint2D[] joints = block.GetComponentsInChildren<HingeJoint2D>(true);
				for(int j = 0;j < joints.Length;++j)
					joints[j].enabled = false;
				block.rigidbody2D.isKinematic = true;
				block.gameObject.layer = GameGlobal.layerBlocksInactive;
			}
			phase = GamePhase.RestoreState2;
			break;
		case GamePhase.RestoreState2:
			// Step 2 writes the saved transforms and velocities while the blocks are kinematic and
			// hidden.
			stateDataRestore.Restore(blocks);
			phase = GamePhase.RestoreState3;
			break;
		case GamePhase.RestoreState3:
			for(int i = 0;i < blocks.Length;++i)
			{
				GamePlayBlock block = blocks[i];
				GamePinTarget[] pinTargets = block.GetComponentsInChildren<GamePinTarget>(true);
				for(int j = 0;j < pinTargets.Length;++j)
					pinTargets[j].RemovePin();
				// Only immovable blocks stay kinematic.
				block.rigidbody2D.isKinematic = block.IsImmovableBlock;
				if(stateDataRestore.IsBlockActive(i))
				{
					block.gameObject.layer = GameGlobal.layerBlocksActive;
					block.gameObject.SetActive(true);
				}
			}
			for(int i = 0;i < stateDataRestore.pinsActive.Length;++i)
			{
				Vector3 pos = Utils.Vector3FromArray(stateDataRestore.pinsActive[i]);
				GamePinTarget pinTarget;
				// Each saved pin is found again by picking the pin target at the world position
				// that GetPinPosition recorded.
				Utils.Pick2DPrecise<GamePinTarget>(pos, GameGlobal.layerPinTargetsMask, out pinTarget);
				pinTarget.SetPin(objTransform, pinPrefab);
			}
			// For example, pinsCountMax 3 with one saved pin leaves 2.
			playerPinsRemaining = pinsCountMax - stateDataRestore.pinsActive.Length;
			playerMovesCount = stateDataRestore.movesCount;
			pathAnnotation.StartTracking();
			if(null != onReset)
				onReset();
			
			phase = GamePhase.Settling;
			phaseSettlingTimeElapsedS = 0f;
			break;
		case GamePhase.Settling:
			phaseSettlingTimeElapsedS += Time.deltaTime;
			// Time.deltaTime here is the fixed step, so play starts once more than 0.1 s of
			// settling has passed.
			if(phaseSettlingTimeElapsedS > .1f)
			{
				phase = GamePhase.Playing;
			}
			break;
		case GamePhase.Playing:
			if(PlayerAction.Type.Wake == playerAction.type)
			{				
				GamePlayBlock block;
				Utils.Pick2D<GamePlayBlock>(playerAction.positionWorld, GameGlobal.layerBlocksActiveMask, out block);
				
				// Pinned and immovable blocks cannot be nudged.
				if(null != block && false == block.IsPinned() && false == block.IsImmovableBlock)
				{
					CaptureUndoState();
					IncrementMoveCount();
					PlaySound(nudgeAudioClip);
					block.rigidbody2D.gravityScale = 1f;
					block.rigidbody2D.WakeUp();
					player.IncrementTotalBlocksNudged();
					AchievementManager.CheckNudgeBlocksAchievement(player);
				}
			}
			else if(PlayerAction.Type.Remove == playerAction.type)
			{
				GamePlayBlock block;
				Utils.Pick2DPrecise<GamePlayBlock>(playerAction.positionWorld, GameGlobal.layerBlocksActiveMask, out block);
				
				if(null != block && false == block.IsPinned() && block.IsRemovable)
				{
					CaptureUndoState();
					IncrementMoveCount();
					PlaySound(removeAudioClip);
					block.Remove();
					player.IncrementTotalBlocksRemoved();
					AchievementManager.CheckRemoveBlocksAchievement(player);
				}
			}
			else if(PlayerAction.Type.Pin == playerAction.type)
			{				
				GamePinTarget pinTarget;
				Utils.Pick2DPrecise<GamePinTarget>(playerAction.positionWorld, GameGlobal.layerPinTargetsMask, out pinTarget);
				
				// Goes ahead when the target can be unpinned or a pin is left to place. Removing a
				// pin refunds it.
				if(null != pinTarget && (pinTarget.IsPinned() || 0 < playerPinsRemaining))
				{
					CaptureUndoState();
					if(pinTarget.IsPinned())
					{
						PlaySound(unpinAudioClip);
						pinTarget.RemovePin();
						++playerPinsRemaining;
						IncrementMoveCount();
					}
					else if(0 < playerPinsRemaining)
					{
						PlaySound(pinAudioClip);
						pinTarget.SetPin(objTransform, pinPrefab);
						--playerPinsRemaining;
						IncrementMoveCount();
						player.IncrementTotalPinsUsed();
						AchievementManager.CheckUsePinsAchievement(player);
					}
				}
			}

			// Clearing the action makes each input act only once.
			playerAction.Set(PlayerAction.Type.None, Vector2.zero);
			break;
		case GamePhase.Exiting:
			// When any history exists, the current state is pushed on top so that the next Start's
			// Undo resumes it exactly. An empty stack, as after a win, makes the next Start call
			// Reset.
			if(0 != stateStack.Count)
				CaptureUndoState();
			using(var memoryStream = new MemoryStream())
			{
				BinaryFormatter formatter = new BinaryFormatter();
				// This write order must match the reads in Start: stage version, state version,
				// hint index, then the stack.
				formatter.Serialize(memoryStream, stageFileVersion);
				formatter.Serialize(memoryStream, stateFileVersion);
				// FindLastIndex gives -1 when no hint is shown.
				int levelHintsVisibleEndIndex = System.Array.FindLastIndex(levelHints, o=>o.activeSelf);
				formatter.Serialize(memoryStream, levelHintsVisibleEndIndex);
				formatter.Serialize(memoryStream, stateStack);
				byte[] bytes = memoryStream.ToArray();
				SaveManager.Set<byte[]>(stateFilePath, bytes);
			}
			if(null != onExit)
				onExit();
			gameObject.SetActive(false);
			GameObject.Destroy(gameObject);
			phase = GamePhase.Exited;
			break;
		}
	}
	
	private void Update()
	{
		// An aspect above 1 picks the landscape menu.
		bool isLandscape = gameCamera.aspect > 1f;
		metaManager.menuGamePlayLandscape.SetVisible(isLandscape);
		metaManager.menuGamePlayPortrait.SetVisible(!isLandscape);
	}
	
	private void LateUpdate()
	{
		if(GamePhase.Playing != phase)
			return;
		
		// Fade the pin target visibility
		if(null != pinTargetMaterial)
		{
			if(metaManager.menuGamePlayLandscape.IsDraggingPin()
			   || metaManager.menuGamePlayPortrait.IsDraggingPin()
			   || Input.GetMouseButton((int)GameGlobal.InputButton.Add))
			{
				// Targets appear only after the delay runs out, then fade in at 10 per second,
				// reaching full in 0.1 s. On release they fade out at 5 per second.
				pinTargetMaterialColorDelay -= Time.deltaTime;
				if(pinTargetMaterialColorDelay <= 0f)
					pinTargetMaterial.color = Vector4.MoveTowards(pinTargetMaterial.color, Vector4.one, Time.deltaTime * 10f);
			}
			else
			{
				pinTargetMaterial.color = Vector4.MoveTowards(pinTargetMaterial.color, Vector4.zero, Time.deltaTime * 5f);
				pinTargetMaterialColorDelay = .25f;
			}
		}

		// Update edit actions
		Vector2 mousePosWorld = gameCamera.ScreenToWorldPoint(Input.mousePosition);
		// Nudging a pinned target queues a Pin action, which unpins it; anywhere else the nudge
		// acts on a block.
		if(Input.GetMouseButtonDown((int)GameGlobal.InputButton.Nudge))
		{
			GamePinTarget pinTarget = null;
			Utils.Pick2D<GamePinTarget>(mousePosWorld, GameGlobal.layerPinTargetsMask, out pinTarget);
			if(null != pinTarget && pinTarget.IsPinned())
			{
				playerAction.Set(PlayerAction.Type.Pin, mousePosWorld);
			}
			else
			{
				playerAction.Set(PlayerAction.Type.Wake, mousePosWorld);
			}
		}
		if(Input.GetMouseButtonUp((int)GameGlobal.InputButton.Add))
		{
			PinBlock(mousePosWorld);
		}
		if(Input.GetMouseButtonDown((int)GameGlobal.InputButton.Remove))
		{
			RemoveBlock(mousePosWorld);
		}
	}
	
	private void OnGoal()
	{
		if(GamePhase.Playing != phase)
			return;

		// Clearing the history means the save written on exit holds no snapshot, so the stage
		// starts fresh next time.
		stateStack.Clear();
		// PostGame has no FixedUpdate case and LateUpdate skips input, so play stops here.
		phase = GamePhase.PostGame;

		// Play win screen jingle
		PlaySound(winScreenAudioClip);
		
		// Level completed!
		if(null != onWin)
			onWin();
	}

	public void PlaySound(AudioClip clip)
	{
		soundManager.PlaySound(clip);
	}
	
	/// <summary>
	/// Reveals the first hidden hint and labels it with its 1-based number. It does nothing once
	/// all hints are shown.
	/// </summary>
	public void SetHintVisible()
	{
		for(int i = 0;i < levelHints.Length;++i)
		{
			if(false == levelHints[i].activeSelf)
			{
				levelHints[i].SetActive(true);
				TextMesh text = levelHints[i].GetComponentInChildren<TextMesh>();
				text.text = (i + 1).ToString();
				return;
			}
		}
	}

	/// <summary>
	/// Counts hints as the index of the first hidden one, which assumes hints are revealed in
	/// order.
	/// </summary>
	public int GetHintCountVisible()
	{
		for(int i = 0;i < levelHints.Length;++i)
		{
			if(false == levelHints[i].activeSelf)
				return i;
		}
		return levelHints.Length;
	}

	private void IncrementMoveCount()
	{
		++playerMovesCount;
		if(null != onPlayerAction)
			onPlayerAction();
	}
	
	private void CaptureUndoState()
	{
		GameStageStateData stateData = new GameStageStateData();
		CaptureSaveState(stateData);
		stateStack.Push(stateData);
	}

	private void CaptureSaveState(GameStageStateData stateData)
	{
		stateData.movesCount = playerMovesCount;
		
		List<float[]> pinPositions = new List<float[]>();
		GamePinTarget[] pinTargets = GetComponentsInChildren<GamePinTarget>(true);
		for(int i = 0;i < pinTargets.Length;++i)
		{
			GamePinTarget t = pinTargets[i];
			if(t.IsPinned())
				pinPositions.Add(Utils.ArrayFromVector3(t.GetPinPosition()));
		}
		stateData.pinsActive = pinPositions.ToArray();
		
		stateData.Capture(blocks);
	}
	
	private void RestoreSaveState(GameStageStateData stateData)
	{
		// Only queues the restore; FixedUpdate applies it over the next fixed steps.
		stateDataRestore = stateData;
		phase = GamePhase.RestoreState1;
	}
}
