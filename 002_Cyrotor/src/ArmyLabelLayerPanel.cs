/*
 * Places one ArmyLabel over each army the culling service reports as visible. RefreshLayerLabel
 * reserves enough label children, and RefreshChildrenIList calls RefreshWorldEntityBinding once
 * per entity. Labels beyond that count are unbound and hidden. A label is also hidden while the
 * city meta panel is open, when its tile is not visible to this empire, or when a camouflaged army
 * is undetected. Otherwise the label is bound if needed, positioned over the army's anchor, and
 * refreshed on new bindings or every tenth counter value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using UnityEngine;

public class ArmyLabelLayerPanel : LabelLayerPanel<ArmyLabelLayer>
{
	protected override void RefreshLayerLabel()
	{
		if (!base.IsVisible)
		{
			return;
		}
		if (this.WorldEntityCullingService != null)
		{
			// If the visibility lookup fails, startIndex stays 0 and every label is unbound and
			// hidden.
			int startIndex = 0;
			ReadOnlyCollection<IWorldEntityWithCulling> entities;
			if (this.WorldEntityCullingService.TryGetVisibleEntities<WorldArmy>(out entities))
			{
				LabelsTable.ReserveChildren(entities.Count, LabelPrefab, "ArmyLabel");
				LabelsTable.RefreshChildrenIList<IWorldEntityWithCulling>(entities, this.refreshWorldEntityBinding, true, false);
				startIndex = entities.Count;
			}
			this.UnbindAndHideLabels(startIndex);
		}
		if (this.LabelLayer != null)
		{
			base.AgeTransform.Alpha = this.LabelLayer.Opacity;
		}
	}

	protected override IEnumerator OnLoad()
	{
		return base.OnLoad();
	}

	/// <summary>
	/// The entity is cast to WorldArmy and used without a null check, so only WorldArmy entities
	/// should reach this method.
	/// </summary>
	protected override void RefreshWorldEntityBinding(AgeTransform tableitem, IWorldEntityWithCulling worldEntity, int index)
	{
		WorldArmy worldArmy = worldEntity as WorldArmy;
		ArmyLabel armyLabel = tableitem.GetComponent<ArmyLabel>();
		if (base.GuiService.GetGuiPanel<GameWorldScreen>().CurrentMetaPanel is MetaPanelCity)
		{
			if (armyLabel.GuiGarrison != null)
			{
				armyLabel.Unbind();
			}
			tableitem.Visible = false;
			return;
		}
		if (!this.VisibilityService.IsWorldPositionVisibleFor(worldEntity.WorldPosition, this.Empire))
		{
			if (armyLabel.GuiGarrison != null)
			{
				armyLabel.Unbind();
			}
			tableitem.Visible = false;
			return;
		}
		if (worldArmy.Army.IsCamouflaged && !this.VisibilityService.IsWorldPositionDetectedFor(worldArmy.WorldPosition, this.Empire))
		{
			if (armyLabel.GuiGarrison != null)
			{
				armyLabel.Unbind();
			}
			tableitem.Visible = false;
			return;
		}
		// Content refresh is throttled, while position is updated on every call. With Counter at
		// 0, 10 or 20 the label refreshes, and at 7 it does not unless it was just bound.
		bool needsRefresh = this.Counter % 10 == 0;
		// When the army's owning empire has changed, unbinding forces the Bind below to rebuild
		// the garrison with the new empire's colours.
		if (armyLabel.GuiGarrison != null && armyLabel.GuiGarrison.GuiEmpire != null && armyLabel.GuiGarrison.GuiEmpire.Index != worldArmy.Army.Empire.Index)
		{
			armyLabel.Unbind();
		}
		if (armyLabel.GuiGarrison == null || armyLabel.GuiGarrison.Army != worldArmy.Army)
		{
			armyLabel.Bind(worldArmy.Army, base.GuiService.GuiPanelHelper, base.GuiService);
			tableitem.Visible = true;
			needsRefresh = true;
		}
		Vector3 anchorPosition = worldArmy.AnchorPosition;
		Vector3 anchorScreenPosition = this.cameraController.Camera.WorldToScreenPoint(anchorPosition);
		// Centres the label horizontally on the anchor and puts its bottom edge there, converting
		// Unity's upward screen y to GUI y. For example, an anchor at (500, 300) on a 1080-pixel
		// screen with an 80×40 label gives (460, 740).
		Vector2 labelPosition = new Vector3(anchorScreenPosition.x - armyLabel.Width * 0.5f, Screen.height - anchorScreenPosition.y - armyLabel.Height);
		if (this.WorldPositionningService != null)
		{
			Region region = this.WorldPositionningService.GetRegion(worldArmy.WorldPosition);
			// On the tile holding a region's city, the label moves left by one label width.
			if (region != null && region.City != null && region.City.WorldPosition == worldArmy.WorldPosition)
			{
				labelPosition.x -= armyLabel.AgeTransform.Width;
			}
		}
		ITerraformDeviceService terraformDeviceService = base.Game.Services.GetService<ITerraformDeviceService>();
		ILayerService layerService = this.WorldViewTechnique.GetService<ILayerService>();
		if (terraformDeviceService != null && layerService != null)
		{
			TerraformDevice deviceAtPosition = terraformDeviceService.GetDeviceAtPosition(worldArmy.WorldPosition);
			Layer layer = layerService.GetLayer<DeviceLabelLayer>();
			if (deviceAtPosition != null && layer != null)
			{
				// A terraform device on the tile shifts the label further left, scaled by the
				// device label layer's opacity. An opacity of 0.5 with an 80-pixel label gives 40
				// more pixels.
				labelPosition.x -= armyLabel.AgeTransform.Width * layer.Opacity;
			}
		}
		armyLabel.AgeTransform.X = labelPosition.x;
		armyLabel.AgeTransform.Y = labelPosition.y;
		if (needsRefresh)
		{
			armyLabel.RefreshContent();
		}
	}

	/// <summary>
	/// Hides every label from startIndex to the end. RefreshLayerLabel passes the count of labels
	/// in use.
	/// </summary>
	protected override void UnbindAndHideLabels(int startIndex = 0)
	{
		for (int i = startIndex; i < this.LabelsTable.GetChildren().Count; i++)
		{
			this.LabelsTable.GetChildren()[i].GetComponent<ArmyLabel>().Unbind();
			this.LabelsTable.GetChildren()[i].Visible = false;
		}
	}

	/// <summary>
	/// The layer stays hidden while the battle meta panel is current.
	/// </summary>
	public override void Show(params object[] parameters)
	{
		if (!(base.GuiService.GetGuiPanel<GameWorldScreen>().CurrentMetaPanel is MetaPanelBattle))
		{
			base.Show(parameters);
		}
	}
}
