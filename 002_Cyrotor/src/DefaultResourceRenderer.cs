/*
 * Draws resource overlays on the world view: a list of highlighted hexes and, for a selected
 * region's city, its trade routes. Add and Remove keep the hex list in sync with the visibility
 * renderer, one call per hex. SetSelectedRegion first clears any drawn routes, then
 * DrawTradeRoutes rebuilds them. It collects the roads used by each route, draws city dots, income
 * icons and road segments into two instanced mesh blocks, then attaches those blocks and their
 * inverted copies to the start city's terrain patch renderer. Load must run before any other call,
 * because it creates the collections the other methods use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

/// <summary>
/// Gets its collaborators through BindServices and registers itself as IResourceRendererService
/// once they are bound. The trade-route blocks it holds stay attached to a patch renderer until
/// ClearInstanciedMeshBlockIFN detaches them.
/// </summary>
public class DefaultResourceRenderer : global::WorldViewTechniqueAncillary, IService, IResourceRendererService
{
	/// <summary>
	/// Add uses this property to constrain positions. The drawing code uses the private
	/// globalPositionningService field instead; BindServices sets both from
	/// IGlobalPositionningService bindings.
	/// </summary>
	public IGlobalPositionningService GlobalPositionningService { get; private set; }

	public override void Unload()
	{
		// Clear is skipped when Load never ran. Clear also needs visibilityRendererService, so it
		// must come before that field is nulled below.
		if (this.positions != null)
		{
			this.Clear();
		}
		this.positions = null;
		this.visibilityRendererService = null;
		this.regionRenderer = null;
		this.GlobalPositionningService = null;
		this.cadasterService = null;
		this.game = null;
		if (this.roadToUsage != null)
		{
			this.roadToUsage.Clear();
			this.roadToUsage = null;
		}
		if (this.roadPassage != null)
		{
			this.roadPassage.Clear();
			this.roadPassage = null;
		}
		base.Unload();
	}

	/// <summary>
	/// The position is first converted from relative to constrained coordinates, and the converted
	/// value is both stored and sent to the visibility renderer. Invalid results are silently
	/// dropped. There is no duplicate check, so adding the same hex twice stores it twice and
	/// enhances it twice.
	/// </summary>
	public void Add(global::WorldPosition worldPosition)
	{
		worldPosition = this.GlobalPositionningService.FromRelativeToConstrainedWorldPosition(worldPosition);
		if (!worldPosition.IsValid)
		{
			return;
		}
		this.positions.Add(worldPosition);
		this.visibilityRendererService.AddFidsEnhanceVisibilityHex(worldPosition);
	}

	public void Add(IEnumerable<WorldPosition> collection)
	{
		foreach (global::WorldPosition worldPosition in collection)
		{
			this.Add(worldPosition);
		}
	}

	/// <summary>
	/// Each binding is yielded in turn, so the fields are filled in this order. The cadaster
	/// service comes from the game's own service container rather than serviceContainer, so the
	/// game is read through the static Services lookup first. This renderer registers itself only
	/// after every binding, so consumers of IResourceRendererService find it fully bound.
	/// </summary>
	public override IEnumerator BindServices(global::Cyrotor.Unity.Framework.IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		yield return base.BindService<global::IGlobalPositionningService>(serviceContainer, delegate(global::IGlobalPositionningService service)
		{
			this.GlobalPositionningService = service;
		});
		yield return base.BindService<global::IVisibilityRendererService>(serviceContainer, delegate(global::IVisibilityRendererService service)
		{
			this.visibilityRendererService = service;
		});
		yield return base.BindService<global::RegionRenderer>(serviceContainer, delegate(global::RegionRenderer service)
		{
			this.regionRenderer = service;
		});
		yield return base.BindService<global::IGlobalPositionningService>(serviceContainer, delegate(global::IGlobalPositionningService service)
		{
			this.globalPositionningService = service;
		});
		global::Cyrotor.Unity.Game.IGameService gameService = global::Cyrotor.Unity.Framework.Services.GetService<global::Cyrotor.Unity.Game.IGameService>();
		this.game = (gameService.Game as global::Game);
		yield return base.BindService<global::ICadasterService>(this.game.Services, delegate(global::ICadasterService service)
		{
			this.cadasterService = service;
		});
		serviceContainer.AddService<global::IResourceRendererService>(this);
	}

	/// <summary>
	/// Removes the visibility enhancement for every stored hex before emptying the list, so the two
	/// stay consistent. If a hex was added twice, it gets two removal calls.
	/// </summary>
	public void Clear()
	{
		for (int i = 0; i < this.positions.Count; i++)
		{
			this.visibilityRendererService.RemoveFidsEnhanceVisibilityHex(this.positions[i]);
		}
		this.positions.Clear();
	}

	/// <summary>
	/// Builds a fresh WorldArea holding the stored positions in list order. Changes to the area
	/// later do not affect the stored list.
	/// </summary>
	public global::WorldArea FromPositionsToWorldArea()
	{
		global::WorldArea worldArea = new global::WorldArea();
		for (int i = 0; i < this.positions.Count; i++)
		{
			worldArea.WorldPositions.Add(this.positions[i]);
		}
		return worldArea;
	}

	/// <summary>
	/// Creates the hex list and the per-draw road caches. Until this runs, Add, Remove, Clear and
	/// DrawTradeRoutes would dereference null collections.
	/// </summary>
	public override IEnumerator Load()
	{
		yield return base.Load();
		this.positions = new List<global::WorldPosition>();
		this.roadToUsage = new List<global::DefaultResourceRenderer.RoadInfo>();
		this.roadPassage = new global::System.Collections.Generic.HashSet<KeyValuePair<WorldPosition, WorldPosition>>();
	}

	/// <summary>
	/// Removes a match by moving the last element into its slot and dropping the last entry, so
	/// list order is not preserved. For example, removing B from [A, B, C, D] gives [A, D, C].
	/// </summary>
	public void Remove(WorldPosition worldPosition)
	{
		for (int i = 0; i < this.positions.Count; i++)
		{
			if (this.positions[i] == worldPosition)
			{
				this.positions[i] = this.positions[this.positions.Count - 1];
				this.positions.RemoveAt(this.positions.Count - 1);
				this.visibilityRendererService.RemoveFidsEnhanceVisibilityHex(worldPosition);
			}
		}
	}

	public void Remove(IEnumerable<WorldPosition> collection)
	{
		foreach (global::WorldPosition worldPosition in collection)
		{
			this.Remove(worldPosition);
		}
	}

	/// <summary>
	/// Forwards directly to the region renderer; this class keeps no highlight state of its own.
	/// </summary>
	public void SetHighlightRegion(int regionIndex)
	{
		this.regionRenderer.SetFidsHighlightRegion(regionIndex);
	}

	/// <summary>
	/// Both branches clear the previous routes first, because DrawTradeRoutes asserts that no
	/// blocks are still held. A negative index only clears. A region without a city clears and
	/// draws nothing.
	/// </summary>
	public void SetSelectedRegion(int regionIndex)
	{
		if (regionIndex >= 0)
		{
			this.ClearInstanciedMeshBlockIFN();
			global::Region region = this.WorldViewTechnique.WorldController.World.Regions[regionIndex];
			global::City city = region.City;
			if (city != null)
			{
				this.DrawTradeRoutes(city);
			}
		}
		else
		{
			this.ClearInstanciedMeshBlockIFN();
		}
	}

	/// <summary>
	/// The caches hold the state of one draw only, so they are reset here. roadToUsage merges roads
	/// shared by several routes, and roadPassage keeps a road segment from being drawn twice in the
	/// same direction.
	/// </summary>
	private void DrawTradeRoutes(global::City city)
	{
		this.roadToUsage.Clear();
		this.roadPassage.Clear();
		global::Cyrotor.Diagnostics.Assert(this.instanciedMeshBlockPatchRenderer == null);
		global::Cyrotor.Diagnostics.Assert(this.tradeRouteIconInstanciedMeshBlock == null);
		global::Cyrotor.Diagnostics.Assert(this.tradeRouteIconInstanciedMeshBlockCyclic == null);
		global::Cyrotor.Diagnostics.Assert(this.tradeRouteMeshInstanciedMeshBlock == null);
		global::Cyrotor.Diagnostics.Assert(this.tradeRouteMeshInstanciedMeshBlockCyclic == null);
		global::System.Collections.Generic.List<global::TradeRoute> tradeRoutes = city.TradeRoutes;
		if (tradeRoutes == null || tradeRoutes.Count == 0)
		{
			return;
		}
		// All positions are made relative to the start city's patch, and the final blocks are
		// attached to that patch's terrain renderer.
		global::DefaultWorldViewTechnique defaultWorldViewTechnique = this.WorldViewTechnique as global::DefaultWorldViewTechnique;
		global::WorldPatch worldPatch = this.globalPositionningService.GetWorldPatch(city.WorldPosition);
		global::Cyrotor.Diagnostics.Assert(worldPatch != null);
		this.DrawOneCityDot(city.WorldPosition, true, ref this.tradeRouteMeshInstanciedMeshBlock, ref this.tradeRouteIconInstanciedMeshBlock, defaultWorldViewTechnique, worldPatch.AbsoluteWorldPosition2D);
		for (int i = 0; i < tradeRoutes.Count; i++)
		{
			global::TradeRoute tradeRoute = tradeRoutes[i];
			// A route is skipped when its simulation object has the broken tag, or when any
			// intermediate region is missing or has no city.
			bool isBroken = false;
			if (tradeRoute.SimulationObject != null && tradeRoute.SimulationObject.Tags.Contains(global::TradeRoute.TradeRouteStatusBroken))
			{
				isBroken = true;
			}
			else
			{
				for (int j = 0; j < tradeRoute.IntermediateRegions.Count; j++)
				{
					short intermediateRegionIndex = tradeRoute.IntermediateRegions[j];
					global::Region region = this.WorldViewTechnique.WorldController.World.Regions[(ushort)intermediateRegionIndex];
					if (region == null || region.City == null)
					{
						isBroken = true;
						break;
					}
				}
			}
			if (!isBroken)
			{
				// The walk starts at the selected city's region and links each consecutive pair of
				// regions by a road. The assert after the loop expects the last intermediate
				// region to be the destination. For example, a route through regions 4 and 9 to
				// region 9 records road 3→4 and road 4→9 when the city is in region 3.
				int previousRegionIndex = city.Region.Index;
				for (int k = 0; k < tradeRoute.IntermediateRegions.Count; k++)
				{
					short nextRegionIndex = tradeRoute.IntermediateRegions[k];
					global::Region nextRegion = this.WorldViewTechnique.WorldController.World.Regions[(ushort)nextRegionIndex];
					// This repeats the check done above, so for a route that reached this point
					// the break cannot trigger.
					if (nextRegion == null || nextRegion.City == null)
					{
						isBroken = true;
						break;
					}
					this.AddTradeRouteRoad(previousRegionIndex, nextRegionIndex);
					previousRegionIndex = nextRegionIndex;
				}
				global::Region destinationRegion = this.WorldViewTechnique.WorldController.World.Regions[tradeRoute.ToRegionIndex];
				global::Cyrotor.Diagnostics.Assert(destinationRegion != null);
				global::Cyrotor.Diagnostics.Assert(destinationRegion.City != null);
				// The destination gets an end-city dot plus the route's income icons, drawn at the
				// destination city's position.
				if (destinationRegion != null && destinationRegion.City != null)
				{
					this.DrawOneCityDot(destinationRegion.City.WorldPosition, false, ref this.tradeRouteMeshInstanciedMeshBlock, ref this.tradeRouteIconInstanciedMeshBlock, defaultWorldViewTechnique, worldPatch.AbsoluteWorldPosition2D);
					this.DrawOneTradeRouteIncome(destinationRegion.City.WorldPosition, tradeRoute, ref this.tradeRouteMeshInstanciedMeshBlock, ref this.tradeRouteIconInstanciedMeshBlock, defaultWorldViewTechnique, worldPatch.AbsoluteWorldPosition2D);
				}
				global::Cyrotor.Diagnostics.Assert((ushort)previousRegionIndex == tradeRoute.ToRegionIndex);
			}
		}
		// Roads are drawn only after every route has been walked, so a road shared by several
		// routes appears in roadToUsage once, with its usage count already summed.
		for (int l = 0; l < this.roadToUsage.Count; l++)
		{
			this.DrawOneRoad(this.roadToUsage[l].Road, this.roadToUsage[l].UsageCount, this.roadToUsage[l].Reverse, ref this.tradeRouteMeshInstanciedMeshBlock, ref this.tradeRouteIconInstanciedMeshBlock, defaultWorldViewTechnique, worldPatch.AbsoluteWorldPosition2D);
		}
		global::AbstractTerrainPatchRenderer abstractTerrainPatchRenderer = null;
		worldPatch.TryGetPatchRenderer<global::AbstractTerrainPatchRenderer>(out abstractTerrainPatchRenderer);
		global::Cyrotor.Diagnostics.Assert(abstractTerrainPatchRenderer != null);
		this.instanciedMeshBlockPatchRenderer = abstractTerrainPatchRenderer;
		// A block stays null when no prefab has mesh or icon infos. The copy is taken after
		// CloseAndSort, so it receives the closed, sorted instances. It is flagged
		// InvertMatrixIndex, and both blocks are attached to the patch renderer.
		if (this.tradeRouteMeshInstanciedMeshBlock != null)
		{
			this.tradeRouteMeshInstanciedMeshBlock.CloseAndSort();
			this.tradeRouteMeshInstanciedMeshBlockCyclic = defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.GetOrCreateInstanciedMeshBlock(this.tradeRouteMeshInstanciedMeshBlock.MatrixIndex, this.tradeRouteMeshInstanciedMeshBlock.LayerMask, this.tradeRouteMeshInstanciedMeshBlock.PixelsPerInstance);
			this.tradeRouteMeshInstanciedMeshBlockCyclic.CopyFrom(this.tradeRouteMeshInstanciedMeshBlock);
			this.tradeRouteMeshInstanciedMeshBlockCyclic.InvertMatrixIndex = true;
			this.instanciedMeshBlockPatchRenderer.AddInstanciedMeshBlock(this.tradeRouteMeshInstanciedMeshBlock, false);
			this.instanciedMeshBlockPatchRenderer.AddInstanciedMeshBlock(this.tradeRouteMeshInstanciedMeshBlockCyclic, false);
		}
		if (this.tradeRouteIconInstanciedMeshBlock != null)
		{
			this.tradeRouteIconInstanciedMeshBlock.CloseAndSort();
			this.tradeRouteIconInstanciedMeshBlockCyclic = defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.GetOrCreateInstanciedMeshBlock(this.tradeRouteIconInstanciedMeshBlock.MatrixIndex, this.tradeRouteIconInstanciedMeshBlock.LayerMask, this.tradeRouteIconInstanciedMeshBlock.PixelsPerInstance);
			this.tradeRouteIconInstanciedMeshBlockCyclic.CopyFrom(this.tradeRouteIconInstanciedMeshBlock);
			this.tradeRouteIconInstanciedMeshBlockCyclic.InvertMatrixIndex = true;
			// The icons scale in over FadeInDuration, starting at the current time, only when the
			// graphics setting is on and the duration is positive. Otherwise they appear at once.
			if (GameManager.Preferences.GameGraphicSettings.UseGOTEffect && this.FadeInDuration > 0f)
			{
				this.tradeRouteIconInstanciedMeshBlock.SetAnimator(new global::InstanciedMeshBlockAnimatorScale(this.FadeInDuration, this.UseNonLinearAnimation, false), Time.time, true);
				this.tradeRouteIconInstanciedMeshBlockCyclic.SetAnimator(new global::InstanciedMeshBlockAnimatorScale(this.FadeInDuration, this.UseNonLinearAnimation, false), Time.time, true);
			}
			this.instanciedMeshBlockPatchRenderer.AddInstanciedMeshBlock(this.tradeRouteIconInstanciedMeshBlock, false);
			this.instanciedMeshBlockPatchRenderer.AddInstanciedMeshBlock(this.tradeRouteIconInstanciedMeshBlockCyclic, false);
		}
	}

	/// <summary>
	/// Mesh blocks are always removed and released at once.
	/// </summary>
	private void ClearInstanciedMeshBlockIFN()
	{
		if (this.tradeRouteMeshInstanciedMeshBlock != null)
		{
			global::Cyrotor.Diagnostics.Assert(this.instanciedMeshBlockPatchRenderer != null);
			global::Cyrotor.Diagnostics.Assert(this.tradeRouteMeshInstanciedMeshBlockCyclic != null);
			this.instanciedMeshBlockPatchRenderer.RemoveInstanciedMeshBlock(this.tradeRouteMeshInstanciedMeshBlock, false);
			this.instanciedMeshBlockPatchRenderer.ReleaseInstanciedMeshBlock(this.tradeRouteMeshInstanciedMeshBlock, false);
			this.instanciedMeshBlockPatchRenderer.RemoveInstanciedMeshBlock(this.tradeRouteMeshInstanciedMeshBlockCyclic, false);
			this.instanciedMeshBlockPatchRenderer.ReleaseInstanciedMeshBlock(this.tradeRouteMeshInstanciedMeshBlockCyclic, false);
			this.tradeRouteMeshInstanciedMeshBlock = null;
			this.tradeRouteMeshInstanciedMeshBlockCyclic = null;
		}
		if (this.tradeRouteIconInstanciedMeshBlock != null)
		{
			global::Cyrotor.Diagnostics.Assert(this.instanciedMeshBlockPatchRenderer != null);
			global::Cyrotor.Diagnostics.Assert(this.tradeRouteIconInstanciedMeshBlockCyclic != null);
			// With the fade enabled, the icon blocks get a fade-out scale animator and are not
			// removed or released here. In both cases the references are dropped, so the next draw
			// starts with null blocks as its asserts require.
			if (GameManager.Preferences.GameGraphicSettings.UseGOTEffect && this.FadeOutDuration > 0f)
			{
				this.tradeRouteIconInstanciedMeshBlock.SetAnimator(new global::InstanciedMeshBlockAnimatorScale(this.FadeOutDuration, this.UseNonLinearAnimation, true), Time.time, true);
				this.tradeRouteIconInstanciedMeshBlockCyclic.SetAnimator(new global::InstanciedMeshBlockAnimatorScale(this.FadeOutDuration, this.UseNonLinearAnimation, true), Time.time, true);
			}
			else
			{
				this.instanciedMeshBlockPatchRenderer.RemoveInstanciedMeshBlock(this.tradeRouteIconInstanciedMeshBlock, false);
				this.instanciedMeshBlockPatchRenderer.ReleaseInstanciedMeshBlock(this.tradeRouteIconInstanciedMeshBlock, false);
				this.instanciedMeshBlockPatchRenderer.RemoveInstanciedMeshBlock(this.tradeRouteIconInstanciedMeshBlockCyclic, false);
				this.instanciedMeshBlockPatchRenderer.ReleaseInstanciedMeshBlock(this.tradeRouteIconInstanciedMeshBlockCyclic, false);
			}
			this.tradeRouteIconInstanciedMeshBlock = null;
			this.tradeRouteIconInstanciedMeshBlockCyclic = null;
		}
		this.instanciedMeshBlockPatchRenderer = null;
	}

	/// <summary>
	/// Puts one dot-line prefab at the midpoint of each consecutive pair of road positions. The
	/// road must have at least one position, since index 0 is read unconditionally. A road with a
	/// single position draws nothing.
	/// </summary>
	private void DrawOneRoad(global::Road road, int usageCount, bool reverse, ref global::InstanciedMeshBlock meshInstanciedMeshBlock, ref global::InstanciedMeshBlock iconsInstanciedMeshBlock, global::DefaultWorldViewTechnique defaultWorldViewTechnique, Vector3 worldPatchAbsoluteWorldPosition2D)
	{
		global::HxTechniqueGraphicData.TradeRouteGraphicData tradeRouteGraphicDatas = defaultWorldViewTechnique.HxTechniqueGraphicData.TradeRouteGraphicDatas;
		global::DecorationPrefabData decorationPrefabData = tradeRouteGraphicDatas.DotLine00;
		if (!decorationPrefabData.NotEmpty)
		{
			return;
		}
		// The blocks are created lazily with the same arguments DrawOnePrefab uses, and they are
		// passed by ref so the caller's fields receive them.
		if (iconsInstanciedMeshBlock == null && decorationPrefabData.InstancingIconInfos != null && decorationPrefabData.InstancingIconInfos.Length > 0)
		{
			iconsInstanciedMeshBlock = defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.GetOrCreateInstanciedMeshBlock(0, 4294967296uL, global::InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance);
		}
		if (meshInstanciedMeshBlock == null && decorationPrefabData.InstancingMeshInfos != null && decorationPrefabData.InstancingMeshInfos.Length > 0)
		{
			meshInstanciedMeshBlock = defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.GetOrCreateInstanciedMeshBlock(0, 4294967296uL, global::InstanciedMeshHelpers.PositionForwardScaleZPixelsPerInstance);
		}
		global::WorldPosition previousWorldPosition = road.WorldPositions[0];
		Vector3 previousPosition3D = this.globalPositionningService.GetAbsoluteWorldPosition3D(previousWorldPosition);
		for (int i = 0; i + 1 < road.WorldPositions.Length; i++)
		{
			global::WorldPosition nextWorldPosition = road.WorldPositions[i + 1];
			Vector3 nextPosition3D = this.globalPositionningService.GetAbsoluteWorldPosition3D(nextWorldPosition);
			// The midpoint takes the higher of the two heights, so the dot is not sunk into the
			// lower end. For example, endpoints (0, 1, 0) and (2, 3, 4) give the position (1, 3,
			// 2).
			Vector3 position = new Vector3(0.5f * (previousPosition3D.x + nextPosition3D.x), Math.Max(previousPosition3D.y, nextPosition3D.y), 0.5f * (previousPosition3D.z + nextPosition3D.z));
			// When the road is stored opposite to the route's travel direction, the segment key is
			// flipped, so the key always reads in travel order.
			global::WorldPosition segmentStart = (!reverse) ? previousWorldPosition : nextWorldPosition;
			global::WorldPosition segmentEnd = (!reverse) ? nextWorldPosition : previousWorldPosition;
			KeyValuePair<global::WorldPosition, global::WorldPosition> segment = new KeyValuePair<global::WorldPosition, global::WorldPosition>(segmentStart, segmentEnd);
			previousPosition3D = nextPosition3D;
			previousWorldPosition = nextWorldPosition;
			// A segment already drawn by another route in the same direction is skipped. The same
			// segment travelled the other way has a different key and is drawn again.
			if (!this.roadPassage.Contains(segment))
			{
				this.roadPassage.Add(segment);
				Vector2 direction;
				// The direction points from the midpoint toward the next stored position. It is
				// negated for reversed roads so it follows the route.
				Vector2 delta = new Vector2(nextPosition3D.x - position.x, nextPosition3D.z - position.z);
				direction = delta.normalized;
				if (reverse)
				{
					direction = -direction;
				}
				this.DrawOnePrefab(position, decorationPrefabData, direction, direction, ref meshInstanciedMeshBlock, ref iconsInstanciedMeshBlock, defaultWorldViewTechnique, worldPatchAbsoluteWorldPosition2D, 0, 0);
			}
		}
	}

	/// <summary>
	/// The start city and the end cities use different prefabs but the same fixed (1, 0) direction
	/// for both meshes and icons.
	/// </summary>
	private void DrawOneCityDot(global::WorldPosition worldPosition, bool startCity, ref global::InstanciedMeshBlock meshInstanciedMeshBlock, ref global::InstanciedMeshBlock iconsInstanciedMeshBlock, global::DefaultWorldViewTechnique defaultWorldViewTechnique, Vector3 worldPatchAbsoluteWorldPosition2D)
	{
		global::HxTechniqueGraphicData.TradeRouteGraphicData tradeRouteGraphicDatas = defaultWorldViewTechnique.HxTechniqueGraphicData.TradeRouteGraphicDatas;
		global::DecorationPrefabData decorationPrefabData = (!startCity) ? tradeRouteGraphicDatas.EndCityCenter00 : tradeRouteGraphicDatas.StartCityCenter00;
		if (!decorationPrefabData.NotEmpty)
		{
			return;
		}
		Vector3 absoluteWorldPosition3D = this.globalPositionningService.GetAbsoluteWorldPosition3D(worldPosition);
		this.DrawOnePrefab(absoluteWorldPosition3D, decorationPrefabData, new Vector2(1f, 0f), new Vector2(1f, 0f), ref meshInstanciedMeshBlock, ref iconsInstanciedMeshBlock, defaultWorldViewTechnique, worldPatchAbsoluteWorldPosition2D, 0, 0);
	}

	/// <summary>
	/// Draws one icon set for each income property whose value truncates to a non-zero integer.
	/// FidsIncomePrefabData and NegativeFidsIncomePrefabData are indexed in parallel with
	/// TradeRouteIncomePropertyNames.
	/// </summary>
	private void DrawOneTradeRouteIncome(global::WorldPosition worldPosition, global::TradeRoute tradeRoute, ref global::InstanciedMeshBlock meshInstanciedMeshBlock, ref global::InstanciedMeshBlock iconsInstanciedMeshBlock, global::DefaultWorldViewTechnique defaultWorldViewTechnique, Vector3 worldPatchAbsoluteWorldPosition2D)
	{
		global::Cyrotor.Diagnostics.Assert(tradeRoute.SimulationObject != null);
		if (tradeRoute.SimulationObject == null)
		{
			return;
		}
		global::HxTechniqueGraphicData.TradeRouteGraphicData tradeRouteGraphicDatas = defaultWorldViewTechnique.HxTechniqueGraphicData.TradeRouteGraphicDatas;
		Vector3 absoluteWorldPosition3D = this.globalPositionningService.GetAbsoluteWorldPosition3D(worldPosition);
		for (int i = 0; i < tradeRouteGraphicDatas.TradeRouteIncomePropertyNames.Length; i++)
		{
			float incomePropertyValue = tradeRoute.SimulationObject.GetPropertyValue(tradeRouteGraphicDatas.TradeRouteIncomePropertyNames[i]);
			int income = (int)incomePropertyValue;
			if (income != 0)
			{
				// The income is offset by 99, clamped at zero, and split into a low byte and a
				// high byte for the icon's custom data. For example, an income of 5 gives 104,
				// which becomes low byte 104 and high byte 0. An income of -150 clamps to 0.
				int encodedIncome = Math.Max(0, income + 99);
				byte incomeLowByte = (byte)(encodedIncome & 255);
				byte incomeHighByte = (byte)((encodedIncome & 65280) >> 8);
				// The prefab is chosen by the sign of the income. The mesh direction is (-1, 0)
				// while the icon direction is (1, 0).
				this.DrawOnePrefab(absoluteWorldPosition3D, (income > 0) ? tradeRouteGraphicDatas.FidsIncomePrefabData[i] : tradeRouteGraphicDatas.NegativeFidsIncomePrefabData[i], new Vector2(-1f, 0f), new Vector2(1f, 0f), ref meshInstanciedMeshBlock, ref iconsInstanciedMeshBlock, defaultWorldViewTechnique, worldPatchAbsoluteWorldPosition2D, incomeLowByte, incomeHighByte);
			}
		}
	}

	/// <summary>
	/// Adds one instance per mesh info and one per icon info, each offset from position3D by its
	/// own Position. The target blocks are created on first need and handed back through ref.
	/// </summary>
	private void DrawOnePrefab(Vector3 position3D, global::DecorationPrefabData prefabData, Vector2 meshDirection, Vector2 iconDirection, ref global::InstanciedMeshBlock meshInstanciedMeshBlock, ref global::InstanciedMeshBlock iconsInstanciedMeshBlock, global::DefaultWorldViewTechnique defaultWorldViewTechnique, Vector3 worldPatchAbsoluteWorldPosition2D, byte customData0 = 0, byte customData1 = 0)
	{
		if (iconsInstanciedMeshBlock == null && prefabData.InstancingIconInfos != null && prefabData.InstancingIconInfos.Length > 0)
		{
			iconsInstanciedMeshBlock = defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.GetOrCreateInstanciedMeshBlock(0, 4294967296uL, global::InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance);
		}
		if (meshInstanciedMeshBlock == null && prefabData.InstancingMeshInfos != null && prefabData.InstancingMeshInfos.Length > 0)
		{
			meshInstanciedMeshBlock = defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.GetOrCreateInstanciedMeshBlock(0, 4294967296uL, global::InstanciedMeshHelpers.PositionForwardScaleZPixelsPerInstance);
		}
		if (prefabData.InstancingMeshInfos != null)
		{
			for (int i = 0; i < prefabData.InstancingMeshInfos.Length; i++)
			{
				global::DecorationPrefabData.InstancingMeshInfo instancingMeshInfo = prefabData.InstancingMeshInfos[i];
				Vector3 position = position3D;
				position += instancingMeshInfo.Position;
				// meshInstanciedMeshBlock is non-null here whenever the array is non-empty,
				// because the lazy creation above ran for the same array.
				global::InstanciedMeshHelpers.AddInstance(defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders, meshInstanciedMeshBlock, position, meshDirection, 1f, instancingMeshInfo.MeshIndex);
			}
		}
		if (prefabData.InstancingIconInfos != null)
		{
			for (int j = 0; j < prefabData.InstancingIconInfos.Length; j++)
			{
				global::DecorationPrefabData.InstancingIconInfo instancingIconInfo = prefabData.InstancingIconInfos[j];
				Vector3 position = position3D;
				position += instancingIconInfo.Position;
				global::InstanciedMeshHelpers.AddIconInstance(defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders, iconsInstanciedMeshBlock, position, iconDirection, instancingIconInfo.TexCoord, instancingIconInfo.WorldScale, instancingIconInfo.TextureScale, instancingIconInfo.MeshIndex, customData0, customData1);
			}
		}
	}

	/// <summary>
	/// Records one use of the road linking two regions, matching it in either direction. A match
	/// already in roadToUsage only has its count raised. A match found in the start city's
	/// cadastral map is added with count 1.
	/// </summary>
	private void AddTradeRouteRoad(int regionStartIndex, int regionEndIndex)
	{
		for (int i = 0; i < this.roadToUsage.Count; i++)
		{
			global::DefaultResourceRenderer.RoadInfo roadInfo = this.roadToUsage[i];
			global::Road road = roadInfo.Road;
			if ((road.FromRegion == (short)regionStartIndex && road.ToRegion == (short)regionEndIndex) || (road.ToRegion == (short)regionStartIndex && road.FromRegion == (short)regionEndIndex))
			{
				// RoadInfo is a struct, so the list element is replaced with a new value rather
				// than changed in place. The entry keeps the Reverse flag it was first stored
				// with.
				this.roadToUsage[i] = new global::DefaultResourceRenderer.RoadInfo(road, this.roadToUsage[i].UsageCount + 1, this.roadToUsage[i].Reverse);
				return;
			}
		}
		// The start region must have a city. DrawTradeRoutes ensures this, since it starts from
		// the selected city's region and checks every intermediate region for a city.
		global::Region region = this.game.World.Regions[regionStartIndex];
		global::City city = region.City;
		for (int j = 0; j < city.CadastralMap.Roads.Count; j++)
		{
			ushort roadIndex = city.CadastralMap.Roads[j];
			global::Road roadByIndex = this.cadasterService.GetRoadByIndex(roadIndex);
			if (roadByIndex.FromRegion == (short)regionStartIndex && roadByIndex.ToRegion == (short)regionEndIndex)
			{
				this.roadToUsage.Add(new global::DefaultResourceRenderer.RoadInfo(roadByIndex, 1, false));
				return;
			}
			// The road is stored from the end region to the start region, so it is marked Reverse
			// for drawing. If no road links the pair, nothing is recorded and that leg is not
			// drawn.
			if (roadByIndex.ToRegion == (short)regionStartIndex && roadByIndex.FromRegion == (short)regionEndIndex)
			{
				this.roadToUsage.Add(new global::DefaultResourceRenderer.RoadInfo(roadByIndex, 1, true));
				return;
			}
		}
	}

	/// <summary>
	/// Duration of the icon scale-in animation; a value of 0 or less disables the animation.
	/// </summary>
	public float FadeInDuration = 0.3f;

	/// <summary>
	/// Duration of the icon scale-out animation on clear; a value of 0 or less removes the icons
	/// immediately.
	/// </summary>
	public float FadeOutDuration = 0.3f;

	public bool UseNonLinearAnimation = true;

	/// <summary>
	/// Hexes passed to the visibility renderer's enhancement; it stays in step with those calls
	/// through Add, Remove and Clear.
	/// </summary>
	private List<global::WorldPosition> positions;

	private global::IVisibilityRendererService visibilityRendererService;

	private global::ICadasterService cadasterService;

	private global::IGlobalPositionningService globalPositionningService;

	private global::RegionRenderer regionRenderer;

	/// <summary>
	/// Roads used by the current trade-route draw, one entry per road, with how many route legs
	/// used it.
	/// </summary>
	private List<global::DefaultResourceRenderer.RoadInfo> roadToUsage;

	/// <summary>
	/// Directed segment keys (start, end) already drawn during the current trade-route draw.
	/// </summary>
	private global::System.Collections.Generic.HashSet<KeyValuePair<global::WorldPosition, global::WorldPosition>> roadPassage;

	private global::Game game;

	/// <summary>
	/// The four blocks below and the patch renderer are non-null only between a DrawTradeRoutes
	/// that produced them and the next ClearInstanciedMeshBlockIFN.
	/// </summary>
	private global::InstanciedMeshBlock tradeRouteIconInstanciedMeshBlock;

	private global::InstanciedMeshBlock tradeRouteIconInstanciedMeshBlockCyclic;

	private global::InstanciedMeshBlock tradeRouteMeshInstanciedMeshBlock;

	private global::InstanciedMeshBlock tradeRouteMeshInstanciedMeshBlockCyclic;

	private global::PatchRenderer instanciedMeshBlockPatchRenderer;

	/// <summary>
	/// Reverse is true when the road's stored from/to regions run opposite to the route's travel
	/// direction.
	/// </summary>
	private struct RoadInfo
	{
		public RoadInfo(global::Road road, int usageCount, bool reverse)
		{
			this.UsageCount = usageCount;
			this.Road = road;
			this.Reverse = reverse;
		}

		public int UsageCount;

		public global::Road Road;

		public bool Reverse;
	}
}
