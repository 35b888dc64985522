namespace Cyrotor.Unity.View
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using Cyrotor.Unity.Framework;
	using Cyrotor.Unity.Game;

	/// <summary>
	/// The view service: the views are the ones under its object. It loads them once, loads each
	/// game that is set into all of them and then shows the first (the default view), and unloads
	/// them when the game goes.
	/// </summary>
	public class ViewManager : Manager, IViewService
	{
		private readonly List<View> views = new List<View>();
		private IGameService gameService;

		public View CurrentView { get; private set; }

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			yield return this.BindService<IGameService>(delegate(IGameService service)
			{
				this.gameService = service;
			});

			this.views.Clear();
			this.views.AddRange(this.GetComponentsInChildren<View>(true));
			for (int index = 0; index < this.views.Count; index++)
			{
				yield return this.views[index].LoadView();
			}

			this.gameService.GameChange += this.GameService_GameChange;
			Services.AddService<IViewService>(this);
		}

		public View FindByType(Type type)
		{
			if (type == null)
			{
				return null;
			}

			for (int index = 0; index < this.views.Count; index++)
			{
				if (this.views[index] != null && type.IsAssignableFrom(this.views[index].GetType()))
				{
					return this.views[index];
				}
			}

			return null;
		}

		/// <summary>
		/// Activates and focuses the view of that type; the one shown before is deactivated.
		/// </summary>
		public void SetView(Type type, params object[] parameters)
		{
			View view = this.FindByType(type);
			if (view == null || view == this.CurrentView)
			{
				return;
			}

			View lastView = this.CurrentView;
			if (lastView != null)
			{
				lastView.Activate(false);
			}

			this.CurrentView = view;
			view.Activate(true, parameters);
			view.Focus(true);
		}

		public void PostViewChange(Type type, params object[] parameters)
		{
			this.StartCoroutine(this.ChangeViewNextFrame(type, parameters));
		}

		/// <summary>
		/// Selects the game entity and moves the camera onto it through the game's view service,
		/// by the entity's kind; an entity of another kind that has a position is centred on its
		/// position.
		/// </summary>
		public virtual void SelectAndCenter(global::IGameEntity gameEntity)
		{
			global::IViewService gameViewService = this as global::IViewService;
			if (gameViewService == null || gameEntity == null)
			{
				return;
			}

			if (gameEntity is global::Army)
			{
				gameViewService.SelectAndCenter((global::Army)gameEntity, true);
			}
			else if (gameEntity is global::City)
			{
				gameViewService.SelectAndCenter((global::City)gameEntity, true);
			}
			else if (gameEntity is global::Camp)
			{
				gameViewService.SelectAndCenter((global::Camp)gameEntity, true);
			}
			else if (gameEntity is global::Village)
			{
				gameViewService.SelectAndCenter((global::Village)gameEntity, true);
			}
			else if (gameEntity is global::Fortress)
			{
				gameViewService.SelectAndCenter((global::Fortress)gameEntity, true);
			}
			else if (gameEntity is global::PointOfInterest)
			{
				gameViewService.SelectAndCenter((global::PointOfInterest)gameEntity, true);
			}
			else if (gameEntity is global::Encounter)
			{
				gameViewService.SelectAndCenter((global::Encounter)gameEntity);
			}
			else if (gameEntity is global::IGameEntityWithWorldPosition)
			{
				gameViewService.SelectAndCenter(((global::IGameEntityWithWorldPosition)gameEntity).WorldPosition);
			}
		}

		protected override void Releasing()
		{
			if (this.gameService != null)
			{
				this.gameService.GameChange -= this.GameService_GameChange;
			}

			this.UnloadGame();
			base.Releasing();
		}

		private IEnumerator ChangeViewNextFrame(Type type, object[] parameters)
		{
			yield return null;
			this.SetView(type, parameters);
		}

		private IEnumerator LoadGame(IGame game)
		{
			for (int index = 0; index < this.views.Count; index++)
			{
				yield return this.views[index].LoadViewGame(game);
			}

			if (this.views.Count > 0)
			{
				this.SetView(this.views[0].GetType());
			}
		}

		private void UnloadGame()
		{
			this.CurrentView = null;
			for (int index = 0; index < this.views.Count; index++)
			{
				if (this.views[index] != null)
				{
					this.views[index].UnloadViewGame();
				}
			}
		}

		private void GameService_GameChange(object sender, GameChangeEventArgs eventArgs)
		{
			switch (eventArgs.Action)
			{
			case GameChangeAction.Set:
				this.StartCoroutine(this.LoadGame(eventArgs.Game));
				break;
			case GameChangeAction.Releasing:
				this.UnloadGame();
				break;
			}
		}
	}
}
