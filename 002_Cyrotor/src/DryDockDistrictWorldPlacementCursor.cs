/*
 * Lets the player move a city's dry dock to one of the city's own districts that sits on open
 * water. Activation needs a City as the first parameter: it places a destination marker on every
 * district whose tile is water with a terrain name lacking "InlandWaters", and parks a hidden
 * cursor object at the city. Highlight changes show and orient that cursor, and record a target
 * only when the highlighted tile passes the same water test. A left click posts
 * OrderChangeDryDockWorldPosition for a recorded target, and every left click closes the cursor.
 * The mapping service comes from the view technique and the positioning service from the game, and
 * both must be present before activation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.View;
using Cyrotor.Utilities.Maps;
using UnityEngine;

public class DryDockDistrictWorldPlacementCursor : WorldCursor, IWorldPlacementCursorWithCaption
{
    public static StaticString LayerName = new StaticString("DryDockDistrictWorldPlacementCursor");

    protected List<UnityEngine.GameObject> gameObjects = new List<UnityEngine.GameObject>();

    public DryDockDistrictWorldPlacementCursor()
    {
        // Left clicks are handled in OnCursorClick, which calls Back itself, so the base class
        // must not also back out or select on them.
        base.IsStatic = true;
        base.IsAbleToBackOnLeftClick = false;
        base.AllowSelection = false;
    }

    string IWorldPlacementCursorWithCaption.CaptionText
    {
        get
        {
            return "%DryDockDistrictCursorCaption";
        }
    }

    [Ancillary]
    protected IWorldEntityMappingService WorldEntityMappingService { get; private set; }

    [Ancillary]
    protected IWorldPositionningService WorldPositionningService { get; private set; }

    protected City City { get; set; }

    private GameObject Cursor { get; set; }

    private Cyrotor.Unity.View.CursorTarget HighlightedCursorTarget { get; set; }

    /// <summary>
    /// WorldPositionningService is taken from the game's services here, while
    /// WorldEntityMappingService is filled in by WorldViewTechniqueChange.
    /// </summary>
    protected override void GameChange(IGame game)
    {
        base.GameChange(game);
        if (game != null)
        {
            this.WorldPositionningService = GameService.Game.Services.GetService<IWorldPositionningService>();
            return;
        }
        this.WorldEntityMappingService = null;
    }

    protected override void OnCursorActivate(bool activate, params object[] parameters)
    {
        // The base receives an empty array, so the activation parameters reach only the virtual
        // overload below.
        base.OnCursorActivate(activate, new object[0]);
        if (activate)
        {
            this.OnCursorActivate(parameters);
            return;
        }
        this.OnCursorDeactivate();
    }

    protected virtual void OnCursorActivate(params object[] parameters)
    {
        // Without a City as the first parameter there is nothing to place, so the cursor backs out
        // at once.
        if (parameters.Length <= 0)
        {
            Back();
            return;
        }
        if (!(parameters[0] is City))
        {
            Back();
            return;
        }
        this.City = (parameters[0] as City);

        // Markers are built before the cursor object because they depend only on City and not on
        // the cursor.
        this.GenerateTargets();
        // The cursor object is created once and reused, and each activation moves it to the
        // current city.
        if (Cursor == null)
        {
            GameObject gameObject = this.WorldEntityMappingService.Instantiate(null, "TransferUnitsPlacementCursor", null);
            if (gameObject != null)
            {
                Cursor = gameObject;
            }
        }
        if (Cursor != null)
        {
            WorldPatch worldPatch = this.GlobalPositionningService.GetWorldPatch(this.City.WorldPosition);
            // The object is parented to the city's world patch with a zero local pose, then moved
            // to the city's exact 3D position. It stays hidden until a target is highlighted.
            Cursor.transform.parent = worldPatch.RootedTransform;
            Cursor.transform.localPosition = UnityEngine.Vector3.zero;
            Cursor.transform.localRotation = UnityEngine.Quaternion.identity;
            UnityEngine.Vector3 position = this.GlobalPositionningService.Get3DPosition(this.City.WorldPosition);
            Cursor.transform.position = position;
            Cursor.SetActive(false);
        }
    }

    protected override void OnCursorClick(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
    {
        base.OnCursorClick(mouseButton, cursorTargets);
        switch (mouseButton)
        {
            case MouseButton.Left:
                // HighlightedCursorTarget is non-null only after OnHighlightChanged accepted an
                // open-water tile. Other highlights, or none, fall through to a plain Back with no
                // order.
                if (HighlightedCursorTarget != null)
                {
                    IPlayerControllerRepositoryService service = GameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
                    if (service != null)
                    {                       
                       // The target's 3D position is converted back to a world position, which
                       // becomes the new dry dock location.
                       WorldPosition position = GlobalPositionningService.GetWorldPosition(HighlightedCursorTarget.transform.position);
                       OrderChangeDryDockWorldPosition order = new OrderChangeDryDockWorldPosition(this.City.Empire.Index, this.City.GUID, position);
                       service.ActivePlayerController.PostOrder(order);
                    }
                    // Back runs even when no controller service is found, so the order is then
                    // silently dropped.
                    base.Back();
                    return;
                }
                base.Back();
                return;
        }
    }

    protected virtual void DestroyHighlights()
    {
        // The list is not emptied here. GenerateTargets clears it before adding new markers.
        for (int i = 0; i < gameObjects.Count; i++)
        {
			UnityEngine.GameObject.Destroy(gameObjects[i]);
        }
    }

    protected virtual void OnCursorDeactivate()
    {
        this.DestroyHighlights();
        if (Cursor != null)
        {
            Cursor.SetActive(false);
        }
    }

    protected override void OnHighlightChanged(Cyrotor.Unity.View.CursorTarget[] cursorTargets, List<Cyrotor.Unity.View.CursorTarget> highlightedCursorTarget)
    {
        base.OnHighlightChanged(cursorTargets, highlightedCursorTarget);
        // Each change starts from a hidden cursor, no mouse key and no target, so leaving every
        // target un-highlights everything.
        if (Cursor != null)
        {
            Cursor.SetActive(false);
        }
        this.RemoveMouseCursorKeyIFN("ArmyActionValid");
        HighlightedCursorTarget = null;
        for (int i = 0; i < cursorTargets.Length; i++)
        {
            // Only the first highlighted target is used, because the loop breaks after it whether
            // or not it qualifies.
            if (cursorTargets[i].Highlighted)
            {
                if (Cursor != null)
                {
                    // The cursor appears for any highlighted target, even one that later fails the
                    // water test.
                    Cursor.SetActive(true);
                    AddMouseCursorKey("ArmyActionValid");
                    // This is the unit vector from the cursor at the city to the target, which
                    // turns the cursor to face the target.
                    UnityEngine.Vector3 newForward = cursorTargets[i].transform.position - Cursor.transform.position;
                    newForward.Normalize();
                    Cursor.transform.forward = newForward;
                }
				WorldPosition position = GlobalPositionningService.GetWorldPosition(cursorTargets[i].transform.position);
                if (WorldPositionningService.IsWaterTile(position))
				{
					GridMap<byte> mapTerrain = (GameService.Game as Game).World.Atlas.GetMap(WorldAtlas.Maps.Terrain) as GridMap<byte>;
					Map<TerrainTypeName> mapTerrainType = (GameService.Game as Game).World.Atlas.GetMap(WorldAtlas.Tables.Terrains) as Map<TerrainTypeName>;
					
					byte terrainTypeValue = mapTerrain.GetValue(position);
					StaticString mapTerrainTypeName = StaticString.Empty;
					
					// The terrain byte indexes the terrain table. A tile is accepted only if its
					// name is found and does not contain "InlandWaters", which is the same test
					// GenerateTargets applies.
					if (mapTerrainType.Data.TryGetValue(terrainTypeValue, ref mapTerrainTypeName) && mapTerrainTypeName.ToString().IndexOf("InlandWaters") == -1)
					{
						HighlightedCursorTarget = cursorTargets[i];
					}
				}
                break;
            }
        }
    }

    protected override void WorldViewTechniqueChange(WorldViewTechnique technique)
    {
        base.WorldViewTechniqueChange(technique);
        if (technique != null)
        {
            this.WorldEntityMappingService = technique.GetService<IWorldEntityMappingService>();
            return;
        }
        this.WorldEntityMappingService = null;
    }

    protected virtual void ResetHightlights()
    {
        DestroyHighlights();
        GenerateTargets();        
    }

    /// <summary>
    /// With no city or no districts, the method returns and leaves the existing list untouched.
    /// </summary>
    private void GenerateTargets()
    {
        if (this.City == null || this.City.Districts == null)
        {
            return;
        }
        gameObjects.Clear();
		
		GridMap<byte> mapTerrain = (GameService.Game as Game).World.Atlas.GetMap(WorldAtlas.Maps.Terrain) as GridMap<byte>;
		Map<TerrainTypeName> mapTerrainType = (GameService.Game as Game).World.Atlas.GetMap(WorldAtlas.Tables.Terrains) as Map<TerrainTypeName>;
		
        // For example, a city with districts on ocean, land and an inland lake gets exactly one
        // marker, on the ocean tile.
        for (int i = 0; i < this.City.Districts.Count; i++)
        {
            if (WorldPositionningService.IsWaterTile(this.City.Districts[i].WorldPosition))
			{
				byte terrainTypeValue = mapTerrain.GetValue(this.City.Districts[i].WorldPosition);
				StaticString mapTerrainTypeName = StaticString.Empty;					
				if (mapTerrainType.Data.TryGetValue(terrainTypeValue, ref mapTerrainTypeName) && mapTerrainTypeName.ToString().IndexOf("InlandWaters") == -1)
				{
					this.GenerateTransferTarget(this.City.Districts[i].WorldPosition);
				}
			}
        }
    }

    private void GenerateTransferTarget(WorldPosition worldPosition)
    {
        // If instantiation returns null, that district simply gets no marker.
        GameObject gameObject = this.WorldEntityMappingService.Instantiate(null, "TransferUnitsPlacementCursor.Destination", null);
        if (gameObject != null)
        {
            gameObjects.Add(gameObject);
            WorldPatch worldPatch = this.GlobalPositionningService.GetWorldPatch(worldPosition);
            UnityEngine.Vector3 position = this.GlobalPositionningService.Get3DPosition(worldPosition);
            // The marker is placed the same way as the cursor, but it is activated immediately.
            gameObjects[gameObjects.Count - 1].transform.parent = worldPatch.RootedTransform;
            gameObjects[gameObjects.Count - 1].transform.localPosition = UnityEngine.Vector3.zero;
            gameObjects[gameObjects.Count - 1].transform.localRotation = UnityEngine.Quaternion.identity;
            gameObjects[gameObjects.Count - 1].transform.position = position;
            gameObjects[gameObjects.Count - 1].SetActive(true);
        }
    }
}
