namespace Cyrotor.Unity.Gui
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using Cyrotor.Unity.Framework;
	using Cyrotor.Unity.Game;
	using UnityEngine;

	/// <summary>
	/// A panel of the GUI, on the game object of its root element. The GUI service loads it once
	/// (OnInitialize, OnLoad, and OnLoadGame while a game is there) and shows and hides it: Show
	/// makes its element visible and runs OnShow, Hide runs OnHide and then hides the element.
	/// When a game goes, OnUnloadGame runs (if its OnLoadGame ran to its end); on release, OnUnload.
	/// </summary>
	[RequireComponent(typeof(AgeTransform))]
	public class GuiPanel : MonoBehaviour, IGuiPanel
	{
		/// <summary>
		/// Whether Show plays the modifiers of the panel's element forward and Hide plays them back
		/// (and waits for them) before the element is hidden. Panels that drive their modifiers
		/// themselves turn it off.
		/// </summary>
		protected bool autoPlayModifiers = true;

		private AgeTransform ageTransform;
		/// <summary>
		/// The game that the panels are told is releasing: a panel created meanwhile doesn't take it up.
		/// </summary>
		private static object releasingGame;

		private IGameService gameService;
		private bool isGameLoaded;
		private bool stepFailed;

		public AgeTransform AgeTransform
		{
			get
			{
				if (this.ageTransform == null)
				{
					this.ageTransform = this.GetComponent<AgeTransform>();
				}

				return this.ageTransform;
			}
		}

		public bool IsVisible { get; private set; }

		/// <summary>
		/// Whether OnShow is running.
		/// </summary>
		public bool IsShowing { get; private set; }

		/// <summary>
		/// Whether OnHide is running.
		/// </summary>
		public bool IsHiding { get; private set; }

		public bool IsLoaded { get; private set; }

		/// <summary>
		/// True once the panel's OnInitialize has run (its controls are set up); false again once unloaded.
		/// </summary>
		public bool HasBeenInitialized { get; private set; }

		public string Name
		{
			get { return this.name; }
		}

		/// <summary>
		/// The game's GUI service (the one the game registers), which the game's panels hand on.
		/// </summary>
		protected global::IGuiService GuiService { get; private set; }

		protected IGameService GameService
		{
			get { return this.gameService; }
		}

		/// <summary>
		/// The game in progress, or null.
		/// </summary>
		protected IGame Game
		{
			get { return (this.gameService != null) ? this.gameService.Game : null; }
		}

		public virtual void Show(params object[] parameters)
		{
			if (this.IsVisible && !this.IsHiding)
			{
				return;
			}

			this.IsVisible = true;
			this.IsShowing = true;
			this.IsHiding = false;
			if (this.AgeTransform != null)
			{
				this.AgeTransform.Visible = true;
			}

			this.StartCoroutine(this.DoShow(parameters));
		}

		public virtual void Hide(bool instant = false)
		{
			if (!this.IsVisible || this.IsHiding)
			{
				return;
			}

			this.IsHiding = true;
			this.StartCoroutine(this.DoHide(instant));
		}

		/// <summary>
		/// Refreshes a shown panel in place with new parameters: OnShow runs again with them, while
		/// the element stays as it is. A panel that is not shown (or is hiding) is shown instead.
		/// </summary>
		public virtual void Refresh(params object[] parameters)
		{
			if (this.IsVisible && !this.IsHiding)
			{
				this.StartCoroutine(this.OnShow(parameters));
			}
			else
			{
				this.Show(parameters);
			}
		}

		/// <summary>
		/// Shows the panel once it has finished hiding (at once if it is not hiding).
		/// </summary>
		public void ShowWhenFinishedHiding(params object[] parameters)
		{
			if (this.IsHiding)
			{
				this.StartCoroutine(this.DoShowWhenFinishedHiding(parameters));
			}
			else
			{
				this.Show(parameters);
			}
		}

		/// <summary>
		/// Hides the panel once it has finished showing (at once if it is not showing).
		/// </summary>
		public void HideWhenFinishedShowing(bool instant = false)
		{
			if (this.IsShowing)
			{
				this.StartCoroutine(this.DoHideWhenFinishedShowing(instant));
			}
			else
			{
				this.Hide(instant);
			}
		}

		/// <summary>
		/// Asked when the player cancels (escape); true if the panel took the request.
		/// </summary>
		public virtual bool HandleCancelRequest()
		{
			return false;
		}

		public virtual bool HandleUpRequest()
		{
			return false;
		}

		public virtual bool HandleDownRequest()
		{
			return false;
		}

		/// <summary>
		/// Asked when the player asks for the next (or previous) page of the panel; true if the
		/// panel took the request.
		/// </summary>
		public virtual bool HandleNextRequest()
		{
			return false;
		}

		public virtual bool HandlePreviousRequest()
		{
			return false;
		}

		/// <summary>
		/// Takes the panel in: the GUI service calls it when it registers the panel. Panels that
		/// need other services override it, look them up and call the base, which loads the panel.
		/// </summary>
		public virtual void Initialize()
		{
			this.Load();
		}

		/// <summary>
		/// Loads the panel (once): OnInitialize, OnLoad, then OnLoadGame if a game is already
		/// there; later games are loaded and unloaded as they come and go.
		/// </summary>
		public virtual void Load()
		{
			if (!this.IsLoaded)
			{
				this.IsLoaded = true;
				this.StartCoroutine(this.DoLoad());
			}
		}

		/// <summary>
		/// Unloads the panel: its game first if one is there, then OnUnload.
		/// </summary>
		public virtual void Unload()
		{
			if (!this.IsLoaded)
			{
				return;
			}

			if (this.gameService != null)
			{
				this.gameService.GameChange -= this.GameService_GameChange;
				if (this.gameService.Game != null && this.isGameLoaded)
				{
					this.isGameLoaded = false;
					this.OnUnloadGame(this.gameService.Game);
				}
			}

			this.OnUnload();
			this.IsLoaded = false;
			this.HasBeenInitialized = false;
		}

		protected virtual void Awake()
		{
		}

		protected virtual IEnumerator Start()
		{
			yield break;
		}

		protected virtual IEnumerator OnInitialize()
		{
			yield break;
		}

		protected virtual IEnumerator OnLoad()
		{
			yield break;
		}

		protected virtual void OnUnload()
		{
		}

		protected virtual IEnumerator OnLoadGame()
		{
			yield break;
		}

		protected virtual void OnUnloadGame(IGame game)
		{
		}

		protected virtual IEnumerator OnShow(params object[] parameters)
		{
			yield break;
		}

		protected virtual IEnumerator OnHide(bool instant)
		{
			yield break;
		}

		private IEnumerator DoShow(object[] parameters)
		{
			if (this.autoPlayModifiers && this.AgeTransform != null && this.AgeTransform.HasModifiers)
			{
				this.AgeTransform.ResetAllModifiers(true, false);
				this.AgeTransform.StartAllModifiers(true, false);
			}

			yield return this.OnShow(parameters);
			this.IsShowing = false;
		}

		private IEnumerator DoHide(bool instant)
		{
			yield return this.OnHide(instant);
			if (!instant && this.IsHiding && this.autoPlayModifiers && this.AgeTransform != null && this.AgeTransform.HasModifiers)
			{
				this.AgeTransform.StartAllModifiers(false, false);
				while (this.IsHiding && this.AgeTransform.ModifiersRunning)
				{
					yield return null;
				}
			}

			if (this.IsHiding)
			{
				this.IsHiding = false;
				this.IsVisible = false;
				if (this.AgeTransform != null)
				{
					this.AgeTransform.Visible = false;
				}
			}
		}

		/// <summary>
		/// Gives the panel the GUI service that holds it (before it is loaded).
		/// </summary>
		internal void AttachGuiService(global::IGuiService guiService)
		{
			this.GuiService = guiService;
		}

		private IEnumerator DoLoad()
		{
			if (this.GuiService == null)
			{
				this.GuiService = Services.GetService<global::IGuiService>();
			}

			yield return this.LoadStep(this.OnInitialize(), false);
			if (this.stepFailed || !this.IsLoaded)
			{
				this.IsLoaded = false;
				yield break;
			}

			this.HasBeenInitialized = true;
			yield return this.LoadStep(this.OnLoad(), false);
			if (this.stepFailed || !this.IsLoaded)
			{
				this.IsLoaded = false;
				this.HasBeenInitialized = false;
				yield break;
			}

			this.gameService = Services.GetService<IGameService>();
			if (this.gameService != null)
			{
				this.gameService.GameChange += this.GameService_GameChange;
				if (this.gameService.Game != null && this.gameService.Game != GuiPanel.releasingGame)
				{
					yield return this.LoadGame();
				}
			}
		}

		/// <summary>
		/// Loads the game in the panel; a panel whose game failed to load is not asked to unload it.
		/// </summary>
		private IEnumerator LoadGame()
		{
			this.isGameLoaded = false;
			yield return this.LoadStep(this.OnLoadGame(), true);
			this.isGameLoaded = !this.stepFailed;
		}

		/// <summary>
		/// Runs a step of the loading with the routines it waits on. A step that throws (a panel
		/// lacking what its code reads) is reported with a warning; the panel is left unloaded,
		/// so that neither its game nor its unloading runs on it (a game's step: the game is left
		/// unloaded in the panel).
		/// </summary>
		private IEnumerator LoadStep(IEnumerator step, bool gameStep)
		{
			this.stepFailed = false;
			Stack<IEnumerator> routines = new Stack<IEnumerator>();
			routines.Push(step);
			while (routines.Count > 0)
			{
				IEnumerator routine = routines.Peek();
				bool moved;
				try
				{
					moved = routine.MoveNext();
				}
				catch (Exception exception)
				{
					string[] trace = (exception.StackTrace ?? string.Empty).Split('\n');
					Diagnostics.LogWarning(gameStep ? "The game is left unloaded in the panel '{0}': {1} {2}" : "The panel '{0}' is left unloaded: {1} {2}", this.name, exception.GetType().Name, trace[0].Trim());
					this.stepFailed = true;
					yield break;
				}

				if (!moved)
				{
					routines.Pop();
				}
				else if (routine.Current is IEnumerator)
				{
					routines.Push((IEnumerator)routine.Current);
				}
				else
				{
					yield return routine.Current;
				}
			}
		}

		private IEnumerator DoShowWhenFinishedHiding(object[] parameters)
		{
			while (this.IsHiding)
			{
				yield return null;
			}

			this.Show(parameters);
		}

		private IEnumerator DoHideWhenFinishedShowing(bool instant)
		{
			while (this.IsShowing)
			{
				yield return null;
			}

			this.Hide(instant);
		}

		private void GameService_GameChange(object sender, GameChangeEventArgs eventArgs)
		{
			switch (eventArgs.Action)
			{
			case GameChangeAction.Set:
				this.StartCoroutine(this.LoadGame());
				break;
			case GameChangeAction.Releasing:
				GuiPanel.releasingGame = eventArgs.Game;
				if (this.isGameLoaded)
				{
					this.isGameLoaded = false;
					this.OnUnloadGame(eventArgs.Game);
				}

				break;
			case GameChangeAction.Released:
				GuiPanel.releasingGame = null;
				break;
			}
		}
	}
}
