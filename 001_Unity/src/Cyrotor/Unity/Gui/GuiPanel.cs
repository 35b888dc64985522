namespace Cyrotor.Unity.Gui
{
	using System;
	using System.Collections;
	using Cyrotor.Unity.Framework;
	using Cyrotor.Unity.Game;
	using UnityEngine;

	/// <summary>
	/// A panel of the GUI, on the game object of its root element. The GUI service loads it once
	/// (OnInitialize, OnLoad, and OnLoadGame while a game is there) and shows and hides it: Show
	/// makes its element visible and runs OnShow, Hide runs OnHide and then hides the element.
	/// When a game goes, OnUnloadGame runs; on release, OnUnload.
	/// </summary>
	[RequireComponent(typeof(AgeTransform))]
	public class GuiPanel : MonoBehaviour, IGuiPanel
	{
		private AgeTransform ageTransform;
		private IGameService gameService;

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

		string IGuiPanel.Name
		{
			get { return this.name; }
		}

		protected IGuiService GuiService { get; private set; }

		protected IGameService GameService
		{
			get { return this.gameService; }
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
		/// Loads the panel for the GUI service (once): OnInitialize, OnLoad, then OnLoadGame if a
		/// game is already there; later games are loaded and unloaded as they come and go.
		/// </summary>
		public IEnumerator Load(IGuiService guiService)
		{
			if (this.IsLoaded)
			{
				yield break;
			}

			this.GuiService = guiService;
			this.IsLoaded = true;
			yield return this.OnInitialize();
			yield return this.OnLoad();
			this.gameService = Services.GetService<IGameService>();
			if (this.gameService != null)
			{
				this.gameService.GameChange += this.GameService_GameChange;
				if (this.gameService.Game != null)
				{
					yield return this.OnLoadGame();
				}
			}
		}

		/// <summary>
		/// Unloads the panel: its game first if one is there, then OnUnload.
		/// </summary>
		public void Unload()
		{
			if (!this.IsLoaded)
			{
				return;
			}

			if (this.gameService != null)
			{
				this.gameService.GameChange -= this.GameService_GameChange;
				if (this.gameService.Game != null)
				{
					this.OnUnloadGame(this.gameService.Game);
				}
			}

			this.OnUnload();
			this.IsLoaded = false;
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
			yield return this.OnShow(parameters);
			this.IsShowing = false;
		}

		private IEnumerator DoHide(bool instant)
		{
			yield return this.OnHide(instant);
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

		private void GameService_GameChange(object sender, GameChangeEventArgs eventArgs)
		{
			switch (eventArgs.Action)
			{
			case GameChangeAction.Set:
				this.StartCoroutine(this.OnLoadGame());
				break;
			case GameChangeAction.Releasing:
				this.OnUnloadGame(eventArgs.Game);
				break;
			}
		}
	}
}
