/*
 * Runs a world placement cursor for building a district improvement on a city's tiles.
 * CreateHighlights puts ghost models on each eligible exploitation district and on an adjacent
 * camp's main district. OnHighlightChanged then attaches a cursor model to the hovered target,
 * places up to six tinted cursors on its neighbour tiles, and sends a tile area to the resource
 * renderer. A left click turns the highlighted target into a world position and posts a
 * queue-construction order unless a terraform device stands there, then backs out. Services come
 * through GameChange and WorldViewTechniqueChange, and cursor objects are built on activation or
 * highlight and destroyed on deactivation or loss of the view technique.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;

public class DistrictImprovementWorldPlacementCursor : WorldPlacementCursor, IWorldPlacementCursorWithCaption
{
	/// <summary>
	/// Tiles handed to the resource renderer. Each highlight change removes the previous instance
	/// from the renderer before replacing it, so the field must keep pointing at the instance that
	/// was last added.
	/// </summary>
	private WorldArea worldArea;
	/// <summary>
	/// Queried for terraform devices on hover and on click; filled in GameChange and cleared when
	/// the game goes away.
	/// </summary>
	private ITerraformDeviceService terraformManager;

	/// <summary>
	/// Returns the same fixed caption key for every cursor instance, whatever element is being
	/// placed.
	/// </summary>
	string IWorldPlacementCursorWithCaption.CaptionText
	{
		get { return "%DistrictImprovementCursorCaption"; }
	}

	/// <summary>
	/// Resolved from the view technique; every use here checks it for null first.
	/// </summary>
	[Ancillary]
	protected IResourceRendererService ResourceRendererService { get; private set; }
	/// <summary>
	/// Target that passed the highlight checks. When it is null, a left click only backs out and
	/// the mouse cursor is marked invalid.
	/// </summary>
	protected Cyrotor.Unity.View.CursorTarget HighlightedCursorTarget { get; set; }
	/// <summary>
	/// Single cursor model that follows the hovered target; built lazily by CreateExtensionCursor,
	/// so it can be null between calls.
	/// </summary>
	private GameObject DistrictTypeCityExtensionCursor { get; set; }
	/// <summary>
	/// Six cursor models, one per WorldOrientation value 0 to 5, each placed on one neighbour of
	/// the hovered tile.
	/// </summary>
	private GameObject[] DistrictTypeExploitationCursors { get; set; }
	/// <summary>
	/// Taken from the game's services in GameChange and set to null when there is no game.
	/// </summary>
	[Ancillary]
	private IWorldPositionningService WorldPositionningService { get; set; }

	public DistrictImprovementWorldPlacementCursor()
		: base()
	{
		// Left clicks are handled in OnCursorClick, which calls Back itself in both of its
		// branches.
		this.IsAbleToBackOnLeftClick = false;
		this.worldArea = new WorldArea();
	}
	/// <summary>
	/// Adds a ghost for each exploitation district that has no pending construction on its tile,
	/// passes IsConstructible, and matches the improvement's placement tags when it has any. An
	/// adjacent camp's main district goes through the same checks. Each ghost is parented to its
	/// tile's world patch and collected in gameObjects.
	/// </summary>
	protected override void CreateHighlights()
	{
		base.CreateHighlights();
		Diagnostics.Assert(this.City != null);
		Diagnostics.Assert(this.ConstructibleElement != null);
		for (int iDistrict = 0; iDistrict < this.City.Districts.Count; iDistrict++)
		{
			DistrictType districtType = this.City.Districts[iDistrict].Type;
			if (districtType != DistrictType.Exploitation)
			{
				continue;
			}
			if (this.ConstructionQueue != null)
			{
				District district = this.City.Districts[iDistrict];
				IEnumerable<Construction> constructions = this.ConstructionQueue.PendingConstructions;
				// A construction already queued on the same tile rules the district out, so one
				// tile never gets two queued orders.
				bool pendingConstrution = constructions.Any(construction => construction.WorldPosition == district.WorldPosition);
				if (pendingConstrution)
				{
					continue;
				}
			}
			// When the positioning service is missing, this check is skipped and the district
			// stays eligible.
			if (this.WorldPositionningService != null && !this.WorldPositionningService.IsConstructible(this.City.Districts[iDistrict].WorldPosition, WorldPositionning.PreventsDistrictTypeExtensionConstruction, 0))
			{
				continue;
			}
			// A null or empty tag set imposes no restriction; only a non-empty set whose Check
			// fails excludes the district.
			if (this.ConstructibleElement is DistrictImprovementDefinition districtImprovementDefinition && districtImprovementDefinition.WorldPlacementTags != null && !districtImprovementDefinition.WorldPlacementTags.IsNullOrEmpty && !districtImprovementDefinition.WorldPlacementTags.Check(this.City.Districts[iDistrict].SimulationObject.Tags))
			{
				continue;
			}
			GameObject ghost = this.WorldEntityMappingService.Instantiate(this.City.Districts[iDistrict], "PlacementCursor.Ghost", this.InterpreterContext);
			// A null ghost or a missing world patch silently skips the district, so nothing is
			// added for it.
			if (ghost != null)
			{
				WorldPatch worldPatch = GlobalPositionningService.GetWorldPatch(this.City.Districts[iDistrict].WorldPosition);
				if (worldPatch != null)
				{
					ghost.transform.parent = worldPatch.RootedTransform;
					// The local transform is reset under the patch before the world position is
					// set, so no offset or rotation from the prefab remains;
					// StartWithTransformation then applies its position-based adjustment last.
					ghost.transform.localPosition = Vector3.zero;
					ghost.transform.localRotation = Quaternion.identity;
					Vector3 position = this.GlobalPositionningService.Get3DPosition(this.City.Districts[iDistrict].WorldPosition);
					ghost.transform.position = position;
					StartWithTransformation startWithTransformation = ghost.GetComponent<StartWithTransformation>();
					if (startWithTransformation != null)
					{
						startWithTransformation.ApplyTransformation(this.City.Districts[iDistrict].WorldPosition);
					}
					this.gameObjects.Add(ghost);
				}
			}
		}
		// The camp counts as one more candidate only when it is adjacent to the city, and its
		// MainDistrict supplies the tags and the entity to instantiate.
		if (this.City.Camp != null && this.City.Camp.IsAdjacentToCity)
		{
			// Runs once outside the loop, so failing checks clear a flag instead of using
			// continue.
			bool canBereplacedByDistrict = true;
			if (this.ConstructionQueue != null)
			{
				IEnumerable<Construction> constructions = this.ConstructionQueue.PendingConstructions;
				bool pendingConstrution = constructions.Any(construction => construction.WorldPosition == this.City.Camp.WorldPosition);
				if (pendingConstrution)
				{
					canBereplacedByDistrict = false;
				}
			}
			if (this.WorldPositionningService != null && !this.WorldPositionningService.IsConstructible(this.City.Camp.WorldPosition, WorldPositionning.PreventsDistrictTypeExtensionConstruction, 0))
			{
				canBereplacedByDistrict = false;
			}
			if (this.ConstructibleElement is DistrictImprovementDefinition districtImprovementDefinition && districtImprovementDefinition.WorldPlacementTags != null && !districtImprovementDefinition.WorldPlacementTags.IsNullOrEmpty && !districtImprovementDefinition.WorldPlacementTags.Check(this.City.Camp.MainDistrict.SimulationObject.Tags))
			{
				canBereplacedByDistrict = false;
			}
			if (canBereplacedByDistrict)
			{
				GameObject ghost = this.WorldEntityMappingService.Instantiate(this.City.Camp.MainDistrict, "PlacementCursor.Ghost", this.InterpreterContext);
				if (ghost != null)
				{
					WorldPatch worldPatch = GlobalPositionningService.GetWorldPatch(this.City.Camp.WorldPosition);
					if (worldPatch != null)
					{
						ghost.transform.parent = worldPatch.RootedTransform;
						ghost.transform.localPosition = Vector3.zero;
						ghost.transform.localRotation = Quaternion.identity;
						Vector3 position = this.GlobalPositionningService.Get3DPosition(this.City.Camp.WorldPosition);
						ghost.transform.position = position;
						StartWithTransformation startWithTransformation = ghost.GetComponent<StartWithTransformation>();
						if (startWithTransformation != null)
						{
							startWithTransformation.ApplyTransformation(this.City.Camp.WorldPosition);
						}
						this.gameObjects.Add(ghost);
					}
				}
			}
		}
	}
	protected override void GameChange(IGame game)
	{
		base.GameChange(game);
		// With a null game every cached service and the highlighted target are dropped, so later
		// calls must not rely on them.
		if (game != null)
		{
			this.WorldPositionningService = game.Services.GetService<IWorldPositionningService>();
			this.terraformManager = game.Services.GetService<ITerraformDeviceService>();
		}
		else
		{
			this.WorldPositionningService = null;
			this.HighlightedCursorTarget = null;
			this.terraformManager = null;
		}
	}
	/// <summary>
	/// Registers PlacementCursorClass with an _Exploitation suffix, so the mapping service resolves
	/// the exploitation prefab. The plain type name is registered again afterwards, so later
	/// Instantiate calls such as CreateExtensionCursor get the default prefab; changing this order
	/// swaps the two models.
	/// </summary>
	protected override void OnCursorActivate(params object[] parameters)
	{
		base.OnCursorActivate(parameters);
		if (this.ResourceRendererService != null)
		{
			this.ResourceRendererService.Clear();
			this.ResourceRendererService.SetHighlightRegion(-1);
		}
		if (this.DistrictTypeCityExtensionCursor == null)
		{
			this.CreateExtensionCursor();
		}
		if (this.DistrictTypeExploitationCursors == null)
		{
			this.InterpreterContext.Register("PlacementCursorClass", this.GetType().ToString() + "_Exploitation");
			GameObject source = this.WorldEntityMappingService.Instantiate(null, "PlacementCursor", this.InterpreterContext);
			if (source != null)
			{
				// Six clones are made from one source, which is destroyed afterwards; every clone
				// starts inactive until a highlight places it.
				this.DistrictTypeExploitationCursors = new GameObject[6];
				for (int indexOrientation = 0; indexOrientation < 6; indexOrientation++)
				{
					this.DistrictTypeExploitationCursors[indexOrientation] = GameObject.Instantiate(source);
					if (this.DistrictTypeExploitationCursors[indexOrientation] != null)
					{
						this.DistrictTypeExploitationCursors[indexOrientation].SetActive(false);
					}
				}
				GameObject.Destroy(source);
			}
			this.InterpreterContext.Register("PlacementCursorClass", this.GetType().ToString());
		}
		// The hex grid is shown only while this cursor is active; OnCursorDeactivate turns it off
		// again.
		GameManager.Preferences.GameplayGraphicOptions.DisplayHexaGridForPlacementCursor = true;
	}
	/// <summary>
	/// Gives callers the base click handling without the wonder check and the order posting done by
	/// the override.
	/// </summary>
	protected void WorldPlacementCursorOnCursorClick(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorClick(mouseButton, cursorTargets);
	}
	protected override void OnCursorClick(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		// For a wonder improvement, the click is dropped entirely, base handling included, when
		// IsShared reports false for DownloadableContent9.
		if (this.ConstructibleElement != null && this.ConstructibleElement.SubCategory == DistrictImprovementDefinition.WonderSubCategory)
		{
			IDownloadableContentService downloadableContentService = Services.GetService<IDownloadableContentService>();
			if (downloadableContentService != null && !downloadableContentService.IsShared(DownloadableContent9.ReadOnlyName))
			{
				return;
			}
		}
		base.OnCursorClick(mouseButton, cursorTargets);
		switch (mouseButton)
		{
			case MouseButton.Left:
				if (this.HighlightedCursorTarget != null)
				{
					IGameService gameService = Services.GetService<IGameService>();
					Diagnostics.Assert(gameService != null);
					IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
					if (playerControllerRepositoryService != null)
					{
						// The target's transform position is mapped back to a tile, the same
						// mapping OnHighlightChanged used.
						WorldPosition worldPosition = GlobalPositionningService.GetWorldPosition(this.HighlightedCursorTarget.transform.position);
						TerraformDevice terraformDevice = terraformManager.GetDeviceAtPosition(worldPosition);
						// A terraform device on the tile blocks the order, but the cursor still
						// backs out below.
						if (terraformDevice == null)
						{
							OrderQueueConstruction order = new OrderQueueConstruction(this.City.Empire.Index, this.City.GUID, this.ConstructibleElement, worldPosition, StaticString.Empty);
							playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
							IAudioEventService audioEventService = Services.GetService<IAudioEventService>();
							Diagnostics.Assert(audioEventService != null);
							audioEventService.Play2DEvent("Gui/Interface/InGame/DistrictImprovementConstruction");
						}
					}
					// Backs out whether or not an order was posted, so one click places at most
					// one improvement.
					this.Back();
				}
				else
				{
					this.Back();
				}
				break;
		}
	}
	/// <summary>
	/// Detaches, hides and destroys both kinds of cursor model and nulls the fields, so the next
	/// activation or highlight builds fresh ones.
	/// </summary>
	protected override void OnCursorDeactivate()
	{
		base.OnCursorDeactivate();
		GameManager.Preferences.GameplayGraphicOptions.DisplayHexaGridForPlacementCursor = false;
		if (this.ResourceRendererService != null)
		{
			this.ResourceRendererService.Clear();
			this.ResourceRendererService.SetHighlightRegion(-1);
		}
		this.HighlightedCursorTarget = null;
		if (this.DistrictTypeCityExtensionCursor != null)
		{
			this.DistrictTypeCityExtensionCursor.transform.parent = null;
			this.DistrictTypeCityExtensionCursor.SetActive(false);
			GameObject.Destroy(this.DistrictTypeCityExtensionCursor);
			this.DistrictTypeCityExtensionCursor = null;
		}
		if (this.DistrictTypeExploitationCursors != null)
		{
			for (int indexOrientation = 0; indexOrientation < 6; indexOrientation++)
			{
				if (this.DistrictTypeExploitationCursors[indexOrientation] != null)
				{
					this.DistrictTypeExploitationCursors[indexOrientation].transform.parent = null;
					this.DistrictTypeExploitationCursors[indexOrientation].SetActive(false);
					GameObject.Destroy(this.DistrictTypeExploitationCursors[indexOrientation]);
					this.DistrictTypeExploitationCursors[indexOrientation] = null;
				}
			}
			this.DistrictTypeExploitationCursors = null;
		}
	}
	/// <summary>
	/// First hides and detaches every cursor model. A terraform device on the hovered tile then
	/// clears the target and marks the mouse cursor invalid. Otherwise only the first highlighted
	/// target is used: the cursor model attaches to it, neighbour cursors are placed and tinted,
	/// and the area is rebuilt for the renderer.
	/// </summary>
	protected override void OnHighlightChanged(Cyrotor.Unity.View.CursorTarget[] cursorTargets, List<Cyrotor.Unity.View.CursorTarget> highlightedCursorTarget)
	{
		base.OnHighlightChanged(cursorTargets, highlightedCursorTarget);
		if (this.DistrictTypeCityExtensionCursor == null)
		{
			this.CreateExtensionCursor();
		}
		if (this.DistrictTypeCityExtensionCursor != null)
		{
			this.DistrictTypeCityExtensionCursor.transform.parent = null;
			this.DistrictTypeCityExtensionCursor.SetActive(false);
		}
		if (this.DistrictTypeExploitationCursors != null)
		{
			for (int indexOrientation = 0; indexOrientation < 6; indexOrientation++)
			{
				if (this.DistrictTypeExploitationCursors[indexOrientation] != null)
				{
					this.DistrictTypeExploitationCursors[indexOrientation].transform.parent = null;
					this.DistrictTypeExploitationCursors[indexOrientation].SetActive(false);
				}
			}
		}
		// Checks WorldCursor.HighlightedWorldPosition, the mouse tile, not the tile of a
		// highlighted target.
		TerraformDevice terraformDevice = terraformManager.GetDeviceAtPosition(WorldCursor.HighlightedWorldPosition);
		if (terraformDevice != null)
		{
			this.HighlightedCursorTarget = null;
			this.SetValidForMouseCursorKey(false);
			return;
		}
		this.HighlightedCursorTarget = null;
		for (int indexCursorTarget = 0; indexCursorTarget < cursorTargets.Length; indexCursorTarget++)
		{
			if (cursorTargets[indexCursorTarget].Highlighted)
			{
				if (this.DistrictTypeCityExtensionCursor != null)
				{
					this.DistrictTypeCityExtensionCursor.SetActive(true);
					this.DistrictTypeCityExtensionCursor.transform.parent = cursorTargets[indexCursorTarget].transform;
					this.DistrictTypeCityExtensionCursor.transform.localPosition = Vector3.zero;
				}
				
				this.HighlightedCursorTarget = cursorTargets[indexCursorTarget];
				WorldPosition worldPosition = GlobalPositionningService.GetWorldPosition(this.HighlightedCursorTarget.transform.position);
				if (this.ResourceRendererService != null)
				{
					this.ResourceRendererService.Remove(this.worldArea);
				}
				// The new area starts with the hovered tile alone; allowed neighbours and city
				// district tiles are added below.
				this.worldArea = new WorldArea(new WorldPosition[] { worldPosition, });
				if (this.DistrictTypeExploitationCursors != null)
				{
					for (int indexOrientation = 0; indexOrientation < 6; indexOrientation++)
					{
						if (this.DistrictTypeExploitationCursors[indexOrientation] == null)
						{
							continue;
						}
						bool visible = false;
						bool allowed = false;
						bool acceptIsExploitable = false;
						// The loop index is cast to WorldOrientation, so indices 0 to 5 pick the
						// six neighbour directions one tile away.
						WorldPosition neighbourTile = this.WorldPositionningService.GetNeighbourTile(worldPosition, (WorldOrientation)indexOrientation, 1);
						if (neighbourTile.IsValid)
						{
							// allowed receives the exploitable result and acceptIsExploitable
							// receives the explored result. A neighbour is therefore visible only
							// when it is in the same region, explored by the city's empire, not
							// already a district, and exploitable.
							visible = AcceptDistrictTypeExploitation(neighbourTile, worldPosition, out allowed, out acceptIsExploitable);
							visible &= acceptIsExploitable;
							visible &= allowed;
						}
						// When the hovered tile is not the camp's own tile but lies inside the
						// camp, every neighbour cursor is hidden.
						if (this.City.Camp != null && GlobalPositionningService.GetWorldPosition(this.HighlightedCursorTarget.transform.position) != this.City.Camp.WorldPosition)
						{
							if (this.City.Camp.ContainsPosition(worldPosition))
							{
								visible = false;
							}
						}
						WorldPatch worldPatch = GlobalPositionningService.GetWorldPatch(neighbourTile);
						// Position and tint are still applied to hidden cursors, as long as the
						// neighbour has a world patch.
						if (worldPatch != null)
						{
							this.DistrictTypeExploitationCursors[indexOrientation].SetActive(visible);
							this.DistrictTypeExploitationCursors[indexOrientation].transform.parent = worldPatch.RootedTransform;
							this.DistrictTypeExploitationCursors[indexOrientation].transform.position = this.GlobalPositionningService.Get3DPosition(neighbourTile);
							Renderer[] renderers = this.DistrictTypeExploitationCursors[indexOrientation].GetComponentsInChildren<Renderer>();
							for (int indexSubObject = 0; indexSubObject < renderers.Length; indexSubObject++)
							{
								// Allowed tiles copy _TintColor0 into _TintColor and the rest copy
								// _TintColor1; a material without the source property keeps its
								// current tint. Only allowed tiles are added to the area.
								if (allowed)
								{
									this.worldArea.WorldPositions.Add(neighbourTile);
									if (renderers[indexSubObject].material.HasProperty("_TintColor0"))
									{
										Color _TintColor = renderers[indexSubObject].material.GetColor("_TintColor0");
										renderers[indexSubObject].material.SetColor("_TintColor", _TintColor);
									}
								}
								else if (renderers[indexSubObject].material.HasProperty("_TintColor1"))
								{
									Color _TintColor = renderers[indexSubObject].material.GetColor("_TintColor1");
									renderers[indexSubObject].material.SetColor("_TintColor", _TintColor);
								}
							}
						}
					}
				}
				if (this.ResourceRendererService != null)
				{
					// Each city district tile is added once, because of the Contains check.
					for (int iDistrict = 0; iDistrict < this.City.Districts.Count; iDistrict++)
					{
						WorldPosition worldPositionIterator = this.City.Districts[iDistrict].WorldPosition;
						if (!this.worldArea.Contains(worldPositionIterator))
						{
							this.worldArea.WorldPositions.Add(worldPositionIterator);
						}
					}
					this.ResourceRendererService.SetHighlightRegion(this.City.Region.Index);
					// The area is filtered through Accept, so only tiles that pass it are drawn,
					// and the highlight is limited to the city's region.
					this.ResourceRendererService.Add(this.worldArea.Where<WorldPosition>(delegate (WorldPosition iterator)
					{
						return this.Accept(iterator);
					}));
				}
				// Stops at the first highlighted target, so later ones are ignored.
				break;
			}
		}
		// The mouse cursor is valid only when some target was highlighted and no terraform device
		// blocked it.
		this.SetValidForMouseCursorKey(this.HighlightedCursorTarget != null);
	}
	protected override void ShowTooltip(WorldPosition worldPosition)
	{
		// Snaps the tooltip to the highlighted target's tile rather than the mouse position;
		// without a target the base tooltip is shown.
		if (this.HighlightedCursorTarget != null)
		{
			worldPosition = GlobalPositionningService.GetWorldPosition(this.HighlightedCursorTarget.transform.position);
			this.guiTooltipService.ShowTooltip("DistrictImprovementCursor", string.Empty, worldPosition, 0.0f, false);
		}
		else
		{
			base.ShowTooltip(worldPosition);
		}
	}
	protected override void WorldViewTechniqueChange(WorldViewTechnique technique)
	{
		base.WorldViewTechniqueChange(technique);
		if (technique != null)
		{
			this.ResourceRendererService = technique.Services.GetService<IResourceRendererService>();
		}
		else
		{
			this.ResourceRendererService = null;
			if (this.DistrictTypeExploitationCursors != null)
			{
				for (int indexOrientation = 0; indexOrientation < this.DistrictTypeExploitationCursors.Length; indexOrientation++)
				{
					GameObject.DestroyImmediate(this.DistrictTypeExploitationCursors[indexOrientation]);
					this.DistrictTypeExploitationCursors[indexOrientation] = null;
				}
				this.DistrictTypeExploitationCursors = null;
			}
			if (this.DistrictTypeCityExtensionCursor != null)
			{
				GameObject.DestroyImmediate(this.DistrictTypeCityExtensionCursor);
				this.DistrictTypeCityExtensionCursor = null;
			}
		}
	}
	/// <summary>
	/// Keeps a tile for the resource renderer only if it is valid after constraining, in the same
	/// region as the mouse tile, explored by the city's empire, and exploitable. Example:
	/// exploration bits 0b0101 AND empire bits 0b0010 give 0, so the tile is rejected. With no
	/// positioning service, only validity is checked.
	/// </summary>
	private bool Accept(WorldPosition worldPosition)
	{
		worldPosition = this.GlobalPositionningService.FromRelativeToConstrainedWorldPosition(worldPosition);
		if (!worldPosition.IsValid)
		{
			return false;
		}
		if (this.WorldPositionningService != null)
		{
			int region = this.WorldPositionningService.GetRegionIndex(worldPosition);
			int regionCursorTarget = this.WorldPositionningService.GetRegionIndex(WorldCursor.HighlightedWorldPosition);
			if (region != regionCursorTarget)
			{
				return false;
			}
			int exploredByEmpires = this.WorldPositionningService.GetExplorationBits(worldPosition);
			if ((exploredByEmpires & this.City.Empire.Bits) == 0)
			{
				return false;
			}
		}
		if (this.WorldPositionningService != null)
		{
			bool acceptDistrictType = false;
			bool isExploitable = this.WorldPositionningService.IsExploitable(worldPosition, 0);
			if (!acceptDistrictType && !isExploitable)
			{
				return false;
			}
		}
		return true;
	}
	/// <summary>
	/// Returns false when either position is invalid after constraining, the regions differ, or the
	/// tile already holds a city district; otherwise it returns true. Both outs are set to false
	/// first, so an early return reports neither exploitable nor explored.
	/// </summary>
	private bool AcceptDistrictTypeExploitation(WorldPosition districtTypeExploitationPosition, WorldPosition districtTypeCenterPosition, out bool districtTypeExploitationPositionIsExploitable, out bool districtTypeExploitationPositionHasBeenExplored)
	{
		districtTypeExploitationPositionIsExploitable = false;
		districtTypeExploitationPositionHasBeenExplored = false;
		districtTypeCenterPosition = this.GlobalPositionningService.FromRelativeToConstrainedWorldPosition(districtTypeCenterPosition);
		if (!districtTypeCenterPosition.IsValid)
		{
			return false;
		}
		districtTypeExploitationPosition = this.GlobalPositionningService.FromRelativeToConstrainedWorldPosition(districtTypeExploitationPosition);
		if (!districtTypeExploitationPosition.IsValid)
		{
			return false;
		}
		if (this.WorldPositionningService != null)
		{
			int region = this.WorldPositionningService.GetRegionIndex(districtTypeExploitationPosition);
			int regionCursorTarget = this.WorldPositionningService.GetRegionIndex(districtTypeCenterPosition);
			if (region != regionCursorTarget)
			{
				return false;
			}
			int exploredByEmpires = this.WorldPositionningService.GetExplorationBits(districtTypeExploitationPosition);
			// A non-zero AND of the two bitmasks means the city's empire has explored the tile.
			if ((exploredByEmpires & this.City.Empire.Bits) != 0)
			{
				districtTypeExploitationPositionHasBeenExplored = true;
			}
		}
		// A tile that already holds a city district is rejected whatever its exploration state.
		if (this.City.Districts != null)
		{
			for (int indexDistrict = 0; indexDistrict < this.City.Districts.Count; indexDistrict++)
			{
				if (this.City.Districts[indexDistrict].WorldPosition == districtTypeExploitationPosition)
				{
					return false;
				}
			}
		}
		if (this.WorldPositionningService != null)
		{
			districtTypeExploitationPositionIsExploitable = this.WorldPositionningService.IsExploitable(districtTypeExploitationPosition, 0);
		}
		return true;
	}
	/// <summary>
	/// Clones the mapped prefab, destroys the source and leaves the clone inactive. When the
	/// mapping returns null the field stays null, so OnHighlightChanged tries again on the next
	/// highlight.
	/// </summary>
	private void CreateExtensionCursor()
	{
		GameObject source = this.WorldEntityMappingService.Instantiate(null, "PlacementCursor", this.InterpreterContext);
		if (source != null)
		{
			this.DistrictTypeCityExtensionCursor = GameObject.Instantiate(source);
			if (this.DistrictTypeCityExtensionCursor != null)
			{
				this.DistrictTypeCityExtensionCursor.SetActive(false);
			}
			GameObject.Destroy(source);
		}
	}
}
