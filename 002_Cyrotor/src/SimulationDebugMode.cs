/*
 * Draws an in-game debug window with Unity's immediate-mode GUI that shows the active player's
 * empire simulation object and can refresh its properties. Start builds background textures from
 * the serialized rects and positions an input-grab transform under the window. It also subscribes
 * to cursor and game-change events and picks a mode: Debug when there is no cursor service,
 * Default otherwise. Creating a game hooks the player controller repository and enables drawing.
 * Releasing a game resets the mode to None. Keypad keys and two buttons toggle the window's size
 * and docking side, and each toggle recomputes the screen rect.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;

public class SimulationDebugMode : Cyrotor.Unity.Framework.Behaviour
{
	/// <summary>
	/// OnGUI draws the empire in Default, draws the root object in Debug, and shows a
	/// not-implemented label in None.
	/// </summary>
	private enum DebugMode
	{
		Default,
		Debug,
		None
	}

	/// <summary>
	/// Created once in Start with the name Root, and drawn while in Debug mode.
	/// </summary>
	private SimulationObject root;

	private SimulationObjectGUILayoutDebugger debugger;

	/// <summary>
	/// Solid-colour textures sized from the expanded and reduced rects in Start. OnGUI uses one as
	/// the area background, depending on the size mode.
	/// </summary>
	private Texture uiExpandedBackground;

	private Texture uiReducedBackground;

	[SerializeField]
	private Color uiBackgroundColor;

	[SerializeField]
	private GUIStyle uiBackgroundStyle;
	
	[SerializeField]
	private Rect uiExpandedScreenRect;

	[SerializeField]
	private Rect uiReducedScreenRect;

	[SerializeField]
	private GUIStyle uiTitleStyle;

	/// <summary>
	/// The rect OnGUI actually draws in, derived by UpdateUIScreenRect from the size mode and the
	/// docking side.
	/// </summary>
	private Rect uiScreenRect;

	private Vector2 scrollPosition;

	private Game game;

	/// <summary>
	/// OnGUI returns immediately while this is false. It is set by OnCreateGame, or in Start when
	/// no cursor service exists.
	/// </summary>
	private bool isEnabled;

	private bool isExpanded;

	private bool isDockedToLeft;

	/// <summary>
	/// Transform of the scene object found by name in Start, kept over the window's rect. It stays
	/// null when that object is missing.
	/// </summary>
	private AgeTransform inputGrabAgeTransform;

	private IGameService gameService;

	private ICursorService cursorService;

	private IPlayerControllerRepositoryService playerControllerRepository;

	private SimulationObjectGUILayoutDebugger simulationDebugger = new SimulationObjectGUILayoutDebugger(true);

	/// <summary>
	/// Starts at None, so the BackToDefaultMode call in Start has nothing to release.
	/// </summary>
	private DebugMode currentDebugMode = DebugMode.None;

	#region Decision Maker debugger code
	private void InitializeDecisionMakerDebugger()
	{
		this.root = new SimulationObject("Root");
	}

	
	private void DiplayDecisionMakerDebugger()
	{
		this.debugger.OnGUI(this.root, Color.white);
	}
	#endregion

	#region Default debugger code
	private void DiplayDefaultDebugger()
	{
		Diagnostics.Assert(playerControllerRepository != null && playerControllerRepository.ActivePlayerController != null);
		// A controller whose Empire is not an Empire draws nothing in the window.
		var empire = playerControllerRepository.ActivePlayerController.Empire as Empire;
		if (empire == null)
		{
			return;
		}

		Diagnostics.Assert(this.simulationDebugger != null);
		Diagnostics.Assert(empire.SimulationObject != null);
		this.simulationDebugger.OnGUI(empire.SimulationObject, empire.Color);
		// The refresh button is enabled only while the properties are dirty. GUI.enabled is
		// restored afterward so that later controls are not greyed out.
		GUI.enabled = empire.SimulationObject.IsPropertiesDirty;
		if (GUILayout.Button("Refresh properties", new GUILayoutOption[0]))
		{
			empire.Refresh(false);
		}

		GUI.enabled = true;
	}

	private void InitializeDefaultDebugger()
	{
		currentDebugMode = DebugMode.Default;
	}

	private void ReleaseDefaultDebugger()
	{
		currentDebugMode = DebugMode.None;
	}
	#endregion

	#region Public
	/// <summary>
	/// Both setters recompute the screen rect, so a toggle takes effect on the next OnGUI.
	/// </summary>
	private bool IsDockedToLeft
	{
		get
		{
			return isDockedToLeft;
		}
		set
		{
			isDockedToLeft = value;
			this.UpdateUIScreenRect();
		}
	}

	private bool IsExpanded
	{
		get
		{
			return isExpanded;
		}
		set
		{
			isExpanded = value;
			this.UpdateUIScreenRect();
		}
	}


	public void Release()
	{
		// The mode is released first, then the event handlers are removed, then the game is
		// dropped, and finally the input grab is hidden.
		this.ReleaseCurrentMode();
		if (cursorService != null)
		{
			this.cursorService.CursorChanged -= new EventHandler<CursorChangeEventArgs>(this.CursorService_CursorChanged);
		}
		if (this.gameService != null)
		{
			this.gameService.GameChange -= new EventHandler<GameChangeEventArgs>(this.GameService_GameChange);
		}
		if (this.playerControllerRepository != null)
		{
			this.playerControllerRepository.ActivePlayerControllerChange -= new EventHandler<ActivePlayerControllerChangeEventArgs>(this.PlayerControllerRepository_ActivePlayerControllerChange);
		}

		// OnReleaseGame removes the repository handler again. That handler was already removed
		// above, and removing a handler that is no longer attached has no effect.
		if (this.game != null)
		{
			this.OnReleaseGame();
		}

		if (this.inputGrabAgeTransform != null)
		{
			this.inputGrabAgeTransform.Visible = false;
			this.inputGrabAgeTransform = null;
		}

		this.playerControllerRepository = null;
		this.gameService = null;
		this.cursorService = null;
	}
	#endregion

	protected override IEnumerator Start()
	{
		// The base start coroutine completes before any setup here runs.
		yield return base.StartCoroutine(base.Start());

		var aiDebugInputGrabObject = GameObject.Find("06-AIDebugInputGrab");
		if (aiDebugInputGrabObject == null)
		{
			Diagnostics.LogWarning("Can't retrieve AIDebugInputGrab object.");
		}
		else
		{
			this.inputGrabAgeTransform = aiDebugInputGrabObject.GetComponent<AgeTransform>();
			Diagnostics.Assert(this.inputGrabAgeTransform != null);
			// Placed at the undocked rect for now. The UpdateUIScreenRect call below moves it to
			// the docked position.
			this.inputGrabAgeTransform.Position = !this.IsExpanded ? this.uiReducedScreenRect : this.uiExpandedScreenRect;
			this.inputGrabAgeTransform.Visible = true;
		}

		// Rect sizes are truncated to int for the texture, so a width of 300.7 gives a 300-pixel
		// texture.
		var texture = new Texture2D((int)this.uiExpandedScreenRect.width, (int)this.uiExpandedScreenRect.height);
		texture.SetColor(uiBackgroundColor);
		this.uiExpandedBackground = texture;

		texture = new Texture2D((int)this.uiReducedScreenRect.width, (int) this.uiReducedScreenRect.height);
		texture.SetColor(uiBackgroundColor);
		this.uiReducedBackground = texture;
		this.UpdateUIScreenRect();

		// Initialization of the Decision Maker debugger
		this.InitializeDecisionMakerDebugger();

		this.cursorService = Services.GetService<ICursorService>();
		if (this.cursorService != null)
		{
			this.cursorService.CursorChanged += new EventHandler<CursorChangeEventArgs>(this.CursorService_CursorChanged);
		}
		else
		{
			// Without a cursor service, the window is enabled at once in Debug mode, and the check
			// at the end of Start keeps that mode.
			this.isEnabled = true;
			this.currentDebugMode = DebugMode.Debug;
		}

		this.gameService = Services.GetService<IGameService>();
		if (this.gameService != null)
		{
			if (this.gameService.Game != null)
			{
				// A game that already exists is handled as if just created. The subscription comes
				// afterward, so later changes arrive through the event.
				this.GameService_GameChange(this, new GameChangeEventArgs(GameChangeAction.Create, this.gameService.Game as Game));
			}
			this.gameService.GameChange += new EventHandler<GameChangeEventArgs>(this.GameService_GameChange);
		}

		// In every other case the window starts in Default mode.
		if (this.currentDebugMode != DebugMode.Debug)
		{
			this.BackToDefaultMode();
		}
	}

	#region Services event handlers
	private void PlayerControllerRepository_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
	{
		// Switching the active player resets to Default, which releases the current mode first.
		this.BackToDefaultMode();
	}

	private void GameService_GameChange(object sender, GameChangeEventArgs eventArgs)
	{
		switch (eventArgs.Action)
		{
		case GameChangeAction.Create:
			this.OnCreateGame(eventArgs.Game as Game);
			break;
		// Release and Exception both drop the game; other actions are ignored.
		case GameChangeAction.Release:
		case GameChangeAction.Exception:
			this.OnReleaseGame();
			break;
		}
	}

	private void OnCreateGame(Game game)
	{
		Diagnostics.Log("[SimulationDebugMode] Create game.");

		this.game = game;
		// A null game leaves isEnabled and the repository unchanged.
		if (this.game == null)
		{
			Diagnostics.LogError("Created game is null.");
			return;
		}

		// The repository comes from the game's own services, so it is replaced with each new game.
		this.playerControllerRepository = this.game.Services.GetService<IPlayerControllerRepositoryService>();
		if (this.playerControllerRepository != null)
		{
			this.playerControllerRepository.ActivePlayerControllerChange += new EventHandler<ActivePlayerControllerChangeEventArgs>(this.PlayerControllerRepository_ActivePlayerControllerChange);
		}

		this.isEnabled = true;
	}

	private void OnReleaseGame()
	{
		Diagnostics.Log("[SimulationDebugMode] Release game.");

		this.ReleaseCurrentMode();
		// Set to None whichever mode was released.
		this.currentDebugMode = DebugMode.None;

		if (this.playerControllerRepository != null)
		{
			this.playerControllerRepository.ActivePlayerControllerChange -= new EventHandler<ActivePlayerControllerChangeEventArgs>(this.PlayerControllerRepository_ActivePlayerControllerChange);
		}
		this.playerControllerRepository = null;
		this.game = null;
	}

	private void CursorService_CursorChanged(object sender, CursorChangeEventArgs eventArgs)
	{
	}
	#endregion

	#region Modes code
	private void BackToDefaultMode()
	{
		this.ReleaseCurrentMode();
		this.InitializeDefaultDebugger();
	}

	private void ReleaseCurrentMode()
	{
		// Only Default has release work, and None needs none. Debug and unknown values are logged
		// as errors and keep their mode.
		switch (this.currentDebugMode)
		{
			case DebugMode.Default:
				this.ReleaseDefaultDebugger();
				break;
			case DebugMode.None:
				break;
			case DebugMode.Debug:
			default:
				Diagnostics.LogError("Not implemented mode: {0}.", new object[] {this.currentDebugMode});
				break;
		}
	}

	private void DiplayNotImplementedDebugger()
	{
		GUILayout.Label("Not implemented debugger", this.uiTitleStyle, new GUILayoutOption[0]);
	}
	#endregion

	private void Update()
	{
		// Keypad 5 toggles the size, 4 docks the window left and 6 docks it right.
		if (Input.GetKeyDown(KeyCode.Keypad5))
		{
			this.IsExpanded = !this.IsExpanded;
		}
		if (Input.GetKeyDown(KeyCode.Keypad4))
		{
			this.IsDockedToLeft = true;
		}
		if (Input.GetKeyDown(KeyCode.Keypad6))
		{
			this.IsDockedToLeft = false;
		}
	}

	private void OnGUI()
	{
		if (!this.isEnabled)
		{
			return;
		}

		GUILayout.BeginArea(this.uiScreenRect, (!this.IsExpanded) ? this.uiReducedBackground : this.uiExpandedBackground, this.uiBackgroundStyle);

		GUILayout.BeginHorizontal();
		if (GUILayout.Button((!this.IsExpanded) ? "+" : "-", new GUILayoutOption[]
		{
			GUILayout.Width(28f)
		}))
		{
			this.IsExpanded = !this.IsExpanded;
		}
		GUILayout.Label(string.Format("Simulation Debugger - {0}", this.currentDebugMode), this.uiTitleStyle, new GUILayoutOption[0]);
		if (GUILayout.Button((!this.IsDockedToLeft) ? "<" : ">", new GUILayoutOption[]
		{
			GUILayout.Width(28f)
		}))
		{
			this.IsDockedToLeft = !this.IsDockedToLeft;
		}
		GUILayout.EndHorizontal();
		
		// The scroll offset is kept in a field so that it persists from frame to frame.
		this.scrollPosition = GUILayout.BeginScrollView(this.scrollPosition, new GUILayoutOption[0]);

		switch (currentDebugMode)
		{
			case DebugMode.Default:
				this.DiplayDefaultDebugger();
				break;
			case DebugMode.Debug:
				this.DiplayDecisionMakerDebugger();
				break;
			default:
				this.DiplayNotImplementedDebugger();
				break;
		}
		
		GUILayout.EndScrollView();
		GUILayout.EndArea();


	}

	private void WeightLabel(float weight, params GUILayoutOption[] options)
	{
		// Red rises and green falls as the weight grows. Weight 0 gives (0.5, 1, 0.5), weight 1
		// gives (1, 0.5, 0.5), and weight -0.5 gives (0, 1, 0.5) after clamping.
		Color color = new Color(Mathf.Clamp01(0.5f + weight), Mathf.Clamp01(1.5f - weight), 0.5f);
		Cyrotor.Unity.UI.GUILayout.Label(weight.ToString("F"), color, options);
	}

	private void UpdateUIScreenRect()
	{
		Rect rect = (!this.IsExpanded) ? this.uiReducedScreenRect : this.uiExpandedScreenRect;
		// When docked right, x is mirrored from the screen's right edge. For example, a screen
		// width of 1920, x of 10 and width of 300 gives 1920 - 10 - 300 = 1610. When docked left,
		// x is used as is.
		this.uiScreenRect = new Rect((!this.IsDockedToLeft) ? (Screen.width - rect.x - rect.width) : rect.x, rect.y, rect.width, rect.height);
		if (this.inputGrabAgeTransform != null)
		{
			// Keeps the input-grab transform over the window wherever the window moves.
			this.inputGrabAgeTransform.Position = this.uiScreenRect;
		}
	}
}
