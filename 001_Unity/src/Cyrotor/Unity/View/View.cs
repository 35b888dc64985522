namespace Cyrotor.Unity.View
{
	using System.Collections;
	using Cyrotor.Unity.Framework;
	using Cyrotor.Unity.Game;
	using UnityEngine;

	/// <summary>
	/// A way of seeing the game (the world, a battle, ...): the view service loads it once, loads
	/// and unloads each game in it, and activates and focuses one view at a time. A view sees
	/// through the camera of the camera service, which its camera controller drives while the view
	/// has the focus.
	/// </summary>
	public class View : Cyrotor.Unity.Framework.Behaviour
	{
		/// <summary>
		/// The controller of the camera while the view has the focus: the one on the view's object.
		/// </summary>
		public virtual ICameraController CameraController
		{
			get { return this.GetComponent(typeof(ICameraController)) as ICameraController; }
		}

		public bool IsActive { get; private set; }

		public bool IsFocused { get; private set; }

		public bool IsLoaded { get; private set; }

		protected ICameraService CameraService { get; private set; }

		/// <summary>
		/// The game loaded in the view, or null.
		/// </summary>
		protected IGame Game { get; private set; }

		/// <summary>
		/// Shows the view (with the parameters it is asked for) or hides it; a hidden view loses
		/// the focus.
		/// </summary>
		public virtual void Activate(bool active, params object[] parameters)
		{
			if (!active && this.IsFocused)
			{
				this.Focus(false);
			}

			this.IsActive = active;
		}

		/// <summary>
		/// Gives the view the focus (the player acts in it) or takes it away.
		/// </summary>
		public virtual void Focus(bool focused)
		{
			this.IsFocused = focused;
			if (!focused && this.CameraService != null && this.CameraController != null && this.CameraService.CameraController == this.CameraController)
			{
				this.CameraService.CameraController = null;
			}
		}

		internal IEnumerator LoadView()
		{
			if (this.IsLoaded)
			{
				yield break;
			}

			this.IsLoaded = true;
			this.CameraService = Services.GetService<ICameraService>();
			yield return this.Load();
		}

		internal IEnumerator LoadViewGame(IGame game)
		{
			if (this.Game != null)
			{
				this.UnloadViewGame();
			}

			this.Game = game;
			yield return this.LoadGame(game);
		}

		internal void UnloadViewGame()
		{
			if (this.Game == null)
			{
				return;
			}

			if (this.IsActive)
			{
				this.Activate(false);
			}

			IGame game = this.Game;
			this.UnloadGame(game);
			this.Game = null;
		}

		protected virtual IEnumerator Load()
		{
			yield break;
		}

		protected virtual IEnumerator LoadGame(IGame game)
		{
			yield break;
		}

		protected virtual void UnloadGame(IGame game)
		{
		}
	}
}
