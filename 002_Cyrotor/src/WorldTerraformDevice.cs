/*
 * Shows a terraform device in the world and keeps its visuals in step with the simulation. Ignite
 * runs the base setup, fetches the positioning and mapping services, requires the entity to be a
 * TerraformDevice, subscribes to its dismantle event, parents the object under the world patch at
 * its position, adds a circular protection and builds the visual type object. That object colours
 * its hexagon renderers with the empire colour over the in-range tiles that have a terraform
 * mapping, and sets the charging or dismantling icon and the tooltip. Release undoes these steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

public class WorldTerraformDevice : WorldEntity, IWorldEntityWithCulling, IWorldEntityWithInterfaceConstraintCulling
{
		public WorldPatch2DViewIcon Charging2DIcon;
		public WorldPatch2DViewIcon Dismantling2DIcon;
		private WorldEntityHelper.WorldEntityHelperContent worldEntityHelperContentBase;
		private TerraformDevice terraformDevice;
		private GameObject terraformDeviceTypeObject;
		public static string FactionColorShaderParamName = "_FactionColor";
		/// <summary>
		/// Cached property id shared by every instance; -1 means not yet looked up, and the first
		/// CreateTerrainDeviceType call resolves it once.
		/// </summary>
		private static int factionColorShaderParamId = -1;
		public WorldTerraformDevice()
		{
		}
		bool IWorldEntityWithCulling.Visible
		{
			get;
			set;
		}
		Vector3 IWorldEntityWithInterfaceConstraintCulling.AnchorPosition
		{
			get
			{
				// The culling anchor is one unit above the object's world position.
				return base.transform.position + Vector3.up;
			}
		}

		bool IWorldEntityWithCulling.PrepareForCulling()
		{
			return true;
		}

		private IGlobalPositionningService GlobalPositionningService
		{
			get;
			set;
		}
		private IWorldEntityMappingService WorldEntityMappingService
		{
			get;
			set;
		}
		public override IEnumerator Ignite(IGameEntity gameEntity, Cyrotor.Unity.Framework.IServiceProvider serviceProvider)
		{
			// Base Ignite runs to completion first, so GameEntity and Transform are set before
			// anything below reads them.
			yield return base.Ignite(gameEntity, serviceProvider);
			this.GlobalPositionningService = serviceProvider.GetService<IGlobalPositionningService>();
			this.WorldEntityMappingService = serviceProvider.GetService<IWorldEntityMappingService>();
			this.terraformDevice = (gameEntity as TerraformDevice);
			if (this.terraformDevice == null)
			{
				// Thrown inside the coroutine, so it reaches whoever iterates Ignite, after both
				// services have already been stored.
				throw new InvalidOperationException("The game entity is not a terraform device.");
			}
			this.terraformDevice.DismantleStatusChanged += new TerraformDevice.DismantleStatusChangedSignature(this.OnDismantlingStatusChanged);
			// Must be set before Attach and InvalidatePatch, which look up the patch from this
			// position.
			base.WorldPosition = this.terraformDevice.WorldPosition;
			this.Attach();
			this.worldEntityHelperContentBase = new WorldEntityHelper.WorldEntityHelperContent();
			WorldEntityHelper.AddCircularProtection(this, this.terraformDevice.WorldPosition, 0.35f, this.worldEntityHelperContentBase);
			this.CreateTerrainDeviceType();
		}
		public int GetDeviceRange()
		{
			return this.terraformDevice.Range;
		}
		public void InvalidatePatch()
		{
			WorldPatch worldPatch = this.GlobalPositionningService.GetWorldPatch(base.WorldPosition);
			if (worldPatch != null)
			{
				// Marks the patch at this position for refresh; nothing happens when no patch
				// covers it.
				worldPatch.Invalidate(24ul);
			}
		}
		public override void Release()
		{
			// Base clears Transform and GameEntity, but the terraformDevice field stays set until
			// further down, so the event unsubscribe still has its target.
			base.Release();
			this.terraformDevice.DismantleStatusChanged -= new TerraformDevice.DismantleStatusChangedSignature(this.OnDismantlingStatusChanged);
			WorldPatchDependantBehaviour.ClearContentASAP(base.gameObject);
			// Release does not clear base.WorldPosition, so this lookup still finds the device's
			// patch.
			this.InvalidatePatch();
			if (this.worldEntityHelperContentBase != null)
			{
				this.worldEntityHelperContentBase.Clear();
				this.worldEntityHelperContentBase = null;
			}
			this.terraformDevice = null;
			this.DestroyTerraformDeviceType();
			this.GlobalPositionningService = null;
		}
		public TerraformDevice TerraformDevice
		{
			get
			{
				return this.terraformDevice;
			}
		}
		private void Attach()
		{
			WorldPatch worldPatch = this.GlobalPositionningService.GetWorldPatch(base.WorldPosition);
			// Without a patch the error is logged and the transform keeps its current parent and
			// position.
			if (worldPatch == null)
			{
				global::Cyrotor.Diagnostics.LogError("Invalid null world patch for world position '{0}'.", new object[]
				{
					base.WorldPosition.ToString()
				});
				return;
			}
			// Parent first, then set the world position, so the object sits at the 3D point of its
			// tile under the patch root.
			base.transform.parent = worldPatch.RootedTransform;
			Vector3 position = this.GlobalPositionningService.Get3DPosition(base.WorldPosition);
			base.transform.position = position;
			this.InvalidatePatch();
		}
		private void CreateTerrainDeviceType()
		{
			// Any previous type object must already have been destroyed, as Release does, before
			// another is built.
			global::Cyrotor.Diagnostics.Assert(this.terraformDeviceTypeObject == null);
			global::Cyrotor.Unity.Simulation.Advanced.InterpreterContext interpreterContext = new global::Cyrotor.Unity.Simulation.Advanced.InterpreterContext(null);
			// The runtime class name and definition name registered here are passed, with the key
			// WorldTerraformDevice, to the mapping service's Instantiate.
			interpreterContext.Register("PlacementCursorClass", base.GetType().ToString());
			interpreterContext.Register("TerraformDeviceDefinitionName", this.terraformDevice.TerraformDeviceDefinition.Name.ToString());
			this.terraformDeviceTypeObject = this.WorldEntityMappingService.Instantiate(this.terraformDevice, "WorldTerraformDevice", new InterpreterContext[]
			{
				interpreterContext
			});
			// On failure the method returns before the icons and tooltip are set.
			if (this.terraformDeviceTypeObject == null)
			{
				global::Cyrotor.Diagnostics.LogError("Invalid null terraform device type game object.");
				return;
			}
			if (WorldTerraformDevice.factionColorShaderParamId == -1)
			{
				WorldTerraformDevice.factionColorShaderParamId = Shader.PropertyToID(WorldTerraformDevice.FactionColorShaderParamName);
			}
			this.terraformDeviceTypeObject.transform.parent = base.transform;
			this.terraformDeviceTypeObject.transform.localPosition = Vector3.zero;
			this.terraformDeviceTypeObject.transform.localRotation = this.terraformDeviceTypeObject.transform.rotation;
			global::Cyrotor.Diagnostics.Assert(!(this.terraformDevice.Empire == null));
			Color mainColor = this.terraformDevice.Empire.Color;
			WorldAreaHexagonRenderer[] componentsInChildren = this.terraformDeviceTypeObject.GetComponentsInChildren<WorldAreaHexagonRenderer>(true);
			if (componentsInChildren != null && componentsInChildren.Length > 0)
			{
				IGameService gameService = global::Cyrotor.Unity.Framework.Services.GetService<IGameService>();
				if (gameService == null)
				{
					global::Cyrotor.Diagnostics.LogError("Unable to retrieve gameService");
					// Like the other early returns here, this also skips the icon and tooltip
					// setup.
					return;
				}
				IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
				if (worldPositionningService == null)
				{
					global::Cyrotor.Diagnostics.LogError("Unable to retrieve worldPositionningService");
					return;
				}
				World world = ((Game)gameService.Game).World;
				// Copied into a list and walked backwards so RemoveAt never shifts an index not
				// yet visited; for tiles A, B, C where only B lacks a terraform mapping, the list
				// ends as A, C.
				List<WorldPosition> tilesInRange = new List<WorldPosition>(this.terraformDevice.GetTilesInRange());
				for (int i = tilesInRange.Count - 1; i >= 0; i--)
				{
					TerrainTypeMapping terrainTypeMapping = null;
					if (!world.TryGetTerraformMapping(tilesInRange[i], out terrainTypeMapping))
					{
						tilesInRange.RemoveAt(i);
					}
				}
				for (int j = 0; j < componentsInChildren.Length; j++)
				{
					WorldAreaHexagonRenderer worldAreaHexagonRenderer = componentsInChildren[j];
					// When no tile kept a mapping, every renderer is left unchanged.
					if (tilesInRange.Count > 0)
					{
						worldAreaHexagonRenderer.MainColor = mainColor;
						worldAreaHexagonRenderer.AddOrReplaceAdditionalMaterialColorProperty(WorldTerraformDevice.factionColorShaderParamId, mainColor);
						// Each renderer gets the same filtered tile array along with the device's
						// own position.
						worldAreaHexagonRenderer.SetWorldArea(tilesInRange.ToArray(), base.WorldPosition, this.GlobalPositionningService);
						worldAreaHexagonRenderer.SetMaterialSelectionStatus(true, true, true);
						worldAreaHexagonRenderer.SetOnDestroyLaunchAutokillAnimation(2f);
					}
				}
			}
			// The initial icon state comes from whether a dismantling army GUID is valid;
			// OnDismantlingStatusChanged keeps the two icons opposite afterwards.
			this.Charging2DIcon.enabled = !this.terraformDevice.DismantlingArmyGUID.IsValid;
			this.Dismantling2DIcon.enabled = this.terraformDevice.DismantlingArmyGUID.IsValid;
			CursorTarget component = base.GetComponent<CursorTarget>();
			if (component != null)
			{
				component.EditableTooltipClass = this.terraformDevice.TerraformDeviceDefinition.Category;
				component.EditableTooltipContent = this.terraformDevice.TerraformDeviceDefinition.Name;
				component.EditableTooltipContext = this.terraformDevice;
			}
		}
		private void DestroyTerraformDeviceType()
		{
			if (this.terraformDeviceTypeObject != null)
			{
				// Destroyed immediately rather than at the end of the frame, and the field is
				// nulled so the assert in CreateTerrainDeviceType passes on the next build.
				UnityEngine.Object.DestroyImmediate(this.terraformDeviceTypeObject);
				this.terraformDeviceTypeObject = null;
			}
		}
		private void OnDismantlingStatusChanged(bool isDismantling)
		{
			// Keeps exactly one of the two icons enabled.
			this.Charging2DIcon.enabled = !isDismantling;
			this.Dismantling2DIcon.enabled = isDismantling;
		}

    	Transform IWorldEntityWithCulling.Transform
	    {
		    // Returns the inherited Transform, which is null before Ignite and after Release.
		    get { return Transform; }
	    }
}
