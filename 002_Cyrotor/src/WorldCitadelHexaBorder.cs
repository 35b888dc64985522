/*
 * Draws a colored hexagon border around a citadel point of interest on the world map, tinted with
 * the fortress occupant's color. Start waits for the sibling WorldPointOfInterest to receive its
 * game entity, finds the fortress at that position through the region's naval empire, subscribes
 * to its occupant changes and builds the border once. Each occupant change runs the same
 * create-or-regenerate path, and Destroy tears down the mesh and the subscription.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gfx;
using UnityEngine;

public class WorldCitadelHexaBorder : MonoBehaviour
{
	[SerializeField]
	private GameObject fortressBoundaryPrefab;

	/// <summary>
	/// Citadel's own map position, cached in Start and placed first in the area handed to the
	/// renderer.
	/// </summary>
	private WorldPosition worldPosition;
	/// <summary>
	/// Instance of the prefab, created the first time the fortress has an occupant; Unity's
	/// overloaded bool test is used on it, so a destroyed object reads as absent.
	/// </summary>
	private GameObject fortressBoundaryObject;
	private Fortress fortress;

	private IGlobalPositionningService globalPositionningService;

	/// <summary>
	/// Runs as a coroutine so it can yield one frame at a time until the game entity is assigned;
	/// it throws if the entity is not a point of interest or if no fortress sits at its position.
	/// </summary>
	public IEnumerator Start()
	{
		IViewService viewService = Services.GetService<IViewService>();
		Diagnostics.Assert(viewService != null);
		WorldView worldView = (viewService.CurrentView as WorldView);
		Diagnostics.Assert(worldView != null);
		this.globalPositionningService = worldView.CurrentWorldViewTechnique.Services.GetService<IGlobalPositionningService>();
		Diagnostics.Assert(this.globalPositionningService != null);
		WorldPointOfInterest worldPointOfInterest = gameObject.GetComponent<WorldPointOfInterest>();
		Diagnostics.Assert(worldPointOfInterest != null);

		while (worldPointOfInterest.GameEntity == null)
			yield return null;

		PointOfInterest pointOfInterest = worldPointOfInterest.GameEntity as PointOfInterest;
		if (pointOfInterest == null)
			throw new System.InvalidOperationException(string.Format("The game entity is not a {0} but a {1}.", typeof(PointOfInterest), worldPointOfInterest.GameEntity.GetType()));

		this.worldPosition = pointOfInterest.WorldPosition;

		PirateCouncil council = pointOfInterest.Region.NavalEmpire.GetAgency<PirateCouncil>();

		this.fortress = council.GetFortressAt(pointOfInterest.WorldPosition);
		if (this.fortress == null)
		{
			throw new System.InvalidOperationException("Unable to find a suitable fortress for this component");
		}

		// Subscribing before the first build means every later occupant change re-runs the border
		// update.
		this.fortress.OccupantChange += new System.EventHandler (this.OnFortressOccupantChange);

		this.CreateOrRegenerateFortressBoundaryIFN();
	}

	public void Destroy()
	{
		if (this.fortressBoundaryObject)
		{
			MeshFilter mesh = this.fortressBoundaryObject.GetComponent<MeshFilter>();
			// The mesh is detached from the filter before it is destroyed, so the filter keeps no
			// reference to the freed asset.
			Mesh tempMesh = mesh.mesh;
			mesh.mesh = null;
			GameObject.DestroyImmediate(tempMesh, true);
			this.fortressBoundaryObject = null;
		}

		if (this.fortress != null)
		{
			// A new delegate on the same instance and method compares equal to the one added in
			// Start, so this removes that subscription.
			this.fortress.OccupantChange -= new System.EventHandler (this.OnFortressOccupantChange);
			this.fortress = null;
		}

		this.globalPositionningService = null;
	}

	private void OnFortressOccupantChange(object sender, object e)
	{
		this.CreateOrRegenerateFortressBoundaryIFN();
	}

	private void CreateOrRegenerateFortressBoundaryIFN()
	{
		// The object is created only when none exists and the fortress is occupied; an unoccupied
		// fortress with no border yet gets nothing.
		if (!this.fortressBoundaryObject && this.fortress.Occupant != null)
		{
			this.fortressBoundaryObject = Instantiate(this.fortressBoundaryPrefab);
			this.fortressBoundaryObject.transform.parent = transform;
			this.fortressBoundaryObject.transform.localPosition = new Vector3(0, 0.03f, 0);
		}

		// Once created, the object is kept, so when the occupant later becomes null the regenerate
		// step clears its content instead of destroying it.
		if (this.fortressBoundaryObject != null)
		{
			this.RegenerateCityBoundary();
		}
	}

	private void RegenerateCityBoundary()
	{
		Diagnostics.Assert(this.fortressBoundaryObject != null);
		WorldAreaHexagonRenderer areaRenderer = this.fortressBoundaryObject.GetComponent<WorldAreaHexagonRenderer>();
		Diagnostics.Assert(areaRenderer != null);
		if (areaRenderer == null)
		{
			return;
		}

		if (this.fortress.Occupant == null)
		{
			areaRenderer.ClearContentASAP();
		}
		else
		{
			Color color = this.fortress.Occupant.Color;
			// Area is the citadel tile followed by each facility tile; a fortress with two
			// facilities yields three positions.
			List<WorldPosition> worldPositions = new List<WorldPosition>();
			worldPositions.Add(this.worldPosition);
			foreach (PointOfInterest poi in this.fortress.Facilities)
			{
				worldPositions.Add(poi.WorldPosition);
			}
			areaRenderer.SetColor(color);
			areaRenderer.SetWorldArea(worldPositions, this.fortress.WorldPosition, this.globalPositionningService);
			areaRenderer.SetMaterialSelectionStatus(false, true, true);
			areaRenderer.SetOnDestroyLaunchAutokillAnimation(0.5f);
		}
	}
}
