/*
 * Game-side view manager that moves the world camera onto an entity and updates the cursor target
 * selection and the active cursor, through a set of SelectAndCenter overloads, one per entity
 * kind. BindServices has to run first. It makes sure a WorldView child exists, binds the base
 * services, stores the cursor and cursor target services in the two properties, and waits for the
 * mouse cursor service. Only then does it publish itself as IViewService and switch to the world
 * view. Every overload casts CurrentView's camera controller to IWorldViewCameraController. The
 * encounter, position and army overloads also query the world view technique's entity factory
 * service before doing anything.
 */
using System.Collections;
using UnityEngine;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using Cyrotor;

/// <summary>
/// The two explicit SelectAndCenter implementations can only be called through a reference typed as
/// the unqualified IViewService, not through the framework interface or this class.
/// </summary>
[Diagnostics.Tag("View")]
public class ViewManager : Cyrotor.Unity.View.ViewManager, Cyrotor.Unity.View.IViewService, IViewService
{
	#region Properties

	/// <summary>
	/// Stays null until BindServices binds it; the encounter, position, camp, city, village and
	/// fortress paths call it to switch the cursor.
	/// </summary>
	[Service]
	private Cyrotor.Unity.View.ICursorService CursorService { get; set; }

	/// <summary>
	/// Stays null until BindServices binds it. The encounter, position and army paths select a real
	/// target here, while the camp, city, point of interest, village and fortress paths pass null
	/// to clear the selection.
	/// </summary>
	[Service]
	private Cyrotor.Unity.View.ICursorTargetService CursorTargetService { get; set; }

	#endregion

	#region Methods

	/// <summary>
	/// Finds the scene object made for the encounter's GUID and acts only if a CursorTarget is
	/// found in that object's children. If the view service, the world view, the factory service or
	/// the entity is missing, the call silently does nothing.
	/// </summary>
	void IViewService.SelectAndCenter(Encounter encounter)
	{
		Cyrotor.Unity.View.IViewService viewService = Services.GetService<Cyrotor.Unity.View.IViewService>();
		if (viewService != null)
		{
			WorldView worldView = viewService.FindByType(typeof(WorldView)) as WorldView;
			if (worldView != null)
			{
				IWorldEntityFactoryService worldEntityFactoryService = worldView.CurrentWorldViewTechnique.Services.GetService<IWorldEntityFactoryService>();
				if (worldEntityFactoryService != null)
				{
					GameObject gameObject = null;
					if (worldEntityFactoryService.TryGetValue(encounter.GUID, out gameObject) == true)
					{
						CursorTarget cursorTarget = gameObject.GetComponentInChildren<CursorTarget>();
						if (cursorTarget != null)
						{
							Diagnostics.Assert(encounter.Contenders.Count > 0);

							// The focus position comes from the first contender's garrison, read
							// as an Army.
							Army army = encounter.Contenders[0].Garrison as Army;

							IWorldViewCameraController worldViewCameraController = this.CurrentView.CameraController as IWorldViewCameraController;
							worldViewCameraController.FocusCameraAt(army.WorldPosition, true);
							this.CursorTargetService.Select(cursorTarget);
							this.CursorService.ChangeCursor(typeof(EncounterWorldCursor), cursorTarget, encounter);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Focuses the camera on a bare position and restores the plain world cursor. The selected
	/// target is the first CursorTarget under this manager's own children, not one belonging to an
	/// entity.
	/// </summary>
	void IViewService.SelectAndCenter(WorldPosition position)
	{
		Cyrotor.Unity.View.IViewService viewService = Services.GetService<Cyrotor.Unity.View.IViewService>();
		if (viewService != null)
		{
			WorldView worldView = viewService.FindByType(typeof(WorldView)) as WorldView;
			if (worldView != null)
			{
				IWorldEntityFactoryService worldEntityFactoryService = worldView.CurrentWorldViewTechnique.Services.GetService<IWorldEntityFactoryService>();
				if (worldEntityFactoryService != null)
				{
					CursorTarget cursorTarget = this.gameObject.GetComponentInChildren<CursorTarget>();
					if (cursorTarget != null)
					{
						IWorldViewCameraController worldViewCameraController = this.CurrentView.CameraController as IWorldViewCameraController;
						worldViewCameraController.FocusCameraAt(position, true);
						this.CursorTargetService.Select(cursorTarget);
						this.CursorService.ChangeCursor(typeof(WorldCursor));
					}
				}
			}
		}
	}

	public void SelectAndCenter(Camp camp, bool preserveZoom = true)
	{
		if (camp != null && this.CurrentView != null)
		{
			IWorldViewCameraController worldViewCameraController = this.CurrentView.CameraController as IWorldViewCameraController;
			// The third argument is the negation of preserveZoom, so the default true passes
			// false.
			worldViewCameraController.FocusCameraAt(camp.WorldPosition, true, preserveZoom == false);
			this.CursorTargetService.Select(null);
			// The district cursor receives the camp's city and the camp itself, in that order.
			this.CursorService.ChangeCursor(typeof(DistrictWorldCursor), camp.City, camp);
		}
		else
		{
			Diagnostics.LogWarning("Invalid point of interest passed in ViewManager.SelectAndCenter");
		}
	}

	/// <summary>
	/// Same steps as the camp overload, but the district cursor receives only the city.
	/// </summary>
	public void SelectAndCenter(City city, bool preserveZoom = true)
	{
		if (city != null && this.CurrentView != null)
		{
			IWorldViewCameraController worldViewCameraController = this.CurrentView.CameraController as IWorldViewCameraController;
			worldViewCameraController.FocusCameraAt(city.WorldPosition, true, preserveZoom == false);
			this.CursorTargetService.Select(null);
			this.CursorService.ChangeCursor(typeof(DistrictWorldCursor), city);
		}
		else
		{
			Diagnostics.LogWarning("Invalid city passed in ViewManager.SelectAndCenter");
		}
	}

	/// <summary>
	/// Only moves the camera and clears the selection; the active cursor is left as it was.
	/// </summary>
	public void SelectAndCenter(PointOfInterest pointOfInterest, bool preserveZoom = true)
	{
		if (pointOfInterest != null && this.CurrentView != null)
		{
			IWorldViewCameraController worldViewCameraController = this.CurrentView.CameraController as IWorldViewCameraController;
			worldViewCameraController.FocusCameraAt(pointOfInterest.WorldPosition, true, preserveZoom == false);
			this.CursorTargetService.Select(null);
		}
		else
		{
			Diagnostics.LogWarning("Invalid point of interest passed in ViewManager.SelectAndCenter");
		}
	}

	/// <summary>
	/// The selection is cleared first. The cursor switches to the village cursor only when a game
	/// and an active player controller exist and VillageWorldCursor accepts that player's empire
	/// for this village; otherwise the previous cursor stays.
	/// </summary>
	public void SelectAndCenter(Village village, bool preserveZoom = true)
	{
		if (village != null && this.CurrentView != null)
		{
			IWorldViewCameraController worldViewCameraController = this.CurrentView.CameraController as IWorldViewCameraController;
			worldViewCameraController.FocusCameraAt(village.WorldPosition, true, preserveZoom == false);
			this.CursorTargetService.Select(null);

			Cyrotor.Unity.Game.IGameService gameService = Services.GetService<Cyrotor.Unity.Game.IGameService>();
			if (gameService != null && gameService.Game != null)
			{
				IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
				if (playerControllerRepositoryService != null && playerControllerRepositoryService.ActivePlayerController != null)
				{
					if (VillageWorldCursor.CheckWhetherCanSelectVillage((Empire)playerControllerRepositoryService.ActivePlayerController.Empire, village))
					{
						this.CursorService.ChangeCursor(typeof(VillageWorldCursor), village);
					}
				}
			}
		}
		else
		{
			Diagnostics.LogWarning("Invalid point of interest passed in ViewManager.SelectAndCenter");
		}
	}

	/// <summary>
	/// Follows the village overload, gated instead by FortressWorldCursor's occupied-fortress check
	/// for the active player's empire.
	/// </summary>
	public void SelectAndCenter(Fortress fortress, bool preserveZoom = true)
	{
		if (fortress != null && this.CurrentView != null)
		{
			IWorldViewCameraController worldViewCameraController = this.CurrentView.CameraController as IWorldViewCameraController;
			worldViewCameraController.FocusCameraAt(fortress.WorldPosition, true, preserveZoom == false);
			this.CursorTargetService.Select(null);
			
			Cyrotor.Unity.Game.IGameService gameService = Services.GetService<Cyrotor.Unity.Game.IGameService>();
			if (gameService != null && gameService.Game != null)
			{
				IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
				if (playerControllerRepositoryService != null && playerControllerRepositoryService.ActivePlayerController != null)
				{
					if (FortressWorldCursor.CheckWhetherCanSelectOccupiedFortress((Empire)playerControllerRepositoryService.ActivePlayerController.Empire, fortress))
					{
						this.CursorService.ChangeCursor(typeof(FortressWorldCursor), fortress);
					}
				}
			}
		}
		else
		{
			Diagnostics.LogWarning("Invalid point of interest passed in ViewManager.SelectAndCenter");
		}
	}

	/// <summary>
	/// Finds the world view on this manager directly rather than through the service. The
	/// CursorTarget must sit on the army's own object, not on a child. A missing target skips only
	/// the selection, but a missing scene object also skips the camera move.
	/// </summary>
	public void SelectAndCenter(Army army, bool preserveZoom = true)
	{
		if (army != null)
		{
			WorldView worldView = this.FindByType(typeof(WorldView)) as WorldView;
			if (worldView != null && worldView.CurrentWorldViewTechnique != null)
			{
				IWorldEntityFactoryService worldEntityFactoryService = worldView.CurrentWorldViewTechnique.Services.GetService<IWorldEntityFactoryService>();
				if (worldEntityFactoryService != null)
				{
					GameObject gameObject = null;
					if (worldEntityFactoryService.TryGetValue(army.GUID, out gameObject) == true)
					{
						CursorTarget cursorTarget = gameObject.GetComponent<CursorTarget>();
						if (cursorTarget != null)
						{
							this.CursorTargetService.Select(cursorTarget);
						}

						IWorldViewCameraController worldViewCameraController = this.CurrentView.CameraController as IWorldViewCameraController;
						worldViewCameraController.FocusCameraAt(army.WorldPosition, true, preserveZoom == false);
					}
				}
			}
		}
		else
		{
			Diagnostics.LogWarning("Invalid army passed in ViewManager.SelectAndCenter");
		}
	}

	/// <summary>
	/// Runs as a coroutine, and the order of its steps matters. The view service is published and
	/// the view set only after the world view exists and every binding has finished, so the default
	/// view finds the cursor services it needs.
	/// </summary>
	public override IEnumerator BindServices()
	{
		// The scene holds the game's view under the view manager: the world view, on a game object of
		// its own with the components it asks for (its camera controller, world controller and world
		// renderer), without a rendering technique (the techniques are the engine's assets).
		if (this.GetComponentInChildren<WorldView>(true) == null)
		{
			// Created only when no WorldView exists among the children; the true argument above
			// makes inactive children count too.
			GameObject worldViewObject = new GameObject("WorldView");
			worldViewObject.transform.SetParent(this.transform, false);
			worldViewObject.AddComponent<WorldViewCameraController>();
			worldViewObject.AddComponent<WorldController>();
			worldViewObject.AddComponent<WorldRenderer>();
			worldViewObject.AddComponent<WorldView>().WorldViewTechniques = new GameObject[0];
		}

		// The base services are bound before this class's own bindings.
		yield return base.BindServices();
		
		yield return this.BindService<Cyrotor.Unity.View.ICursorService>(delegate(Cyrotor.Unity.View.ICursorService service)
		{
			this.CursorService = service;
		});

		yield return this.BindService<Cyrotor.Unity.View.ICursorTargetService>(delegate(Cyrotor.Unity.View.ICursorTargetService service)
		{
			this.CursorTargetService = service;
		});
		
		// Its default view, shown once the service is published, sets a cursor that asks for the mouse cursor
		// service.
		yield return this.BindService<IMouseCursorService>(delegate(IMouseCursorService service)
		{
		});

		// Publishing this late means that anything resolving IViewService finds the cursor
		// properties already filled.
		Services.AddService<IViewService>(this);
		this.SetView(typeof(WorldView));
	}

	#endregion
}
