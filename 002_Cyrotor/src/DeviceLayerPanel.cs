/*
 * Draws screen-space labels over the terraform devices that the culling service reports as
 * visible. Each refresh collects the visible WorldTerraformDevice entities that carry a device and
 * sizes the label table to that count. The table then calls RefreshWorldEntityBinding for each
 * item to bind and place a DeviceLabel, and any surplus children are unbound and hidden. The
 * scratch list is created in OnLoad and dropped in OnUnload, so refreshes and unloads depend on
 * OnLoad having run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class DeviceLayerPanel : LabelLayerPanel<DeviceLabelLayer>
{
	/// <summary>
	/// Rebuilt on every refresh and kept between refreshes, so no new list is made each time; it is
	/// null before OnLoad and after OnUnload.
	/// </summary>
	private List<IWorldEntityWithCulling> filteredList = null;

	public DeviceLayerPanel()
	{
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();

		this.filteredList = new List<IWorldEntityWithCulling>();

		yield break;
	}

	protected override void OnUnload()
	{
		this.filteredList.Clear();
		this.filteredList = null;

		base.OnUnload();
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.filteredList.Clear();
		base.OnUnloadGame(game);
	}

	protected override void RefreshWorldEntityBinding(AgeTransform tableitem, IWorldEntityWithCulling worldEntity, int index)
	{
		WorldTerraformDevice worldTerraformDevice = worldEntity as WorldTerraformDevice;
		DeviceLabel label = tableitem.GetComponent<DeviceLabel>();

		// The player's own devices always show. A foreign device is hidden only when a visibility
		// service exists and reports its position as unseen, so with no service every device stays
		// visible.
		if (worldTerraformDevice.TerraformDevice.Empire != this.Empire && VisibilityService != null && VisibilityService.IsWorldPositionVisibleFor(worldTerraformDevice.WorldPosition, this.Empire) == false)
		{
			if (label.Device != null)
			{
				label.Unbind();
			}
			tableitem.Visible = false;
			return;
		}

		// Content is redrawn only when Counter is a multiple of ten or the label gets a new
		// device. Position is updated on every call.
		bool forceRefreshOfContent = (Counter % 10) == 0;
		if (label.Device != worldTerraformDevice.TerraformDevice)
		{
			label.Bind(worldTerraformDevice.TerraformDevice, GuiService);
			tableitem.Visible = true;
			forceRefreshOfContent = true;
		}

		Vector3 position = ((IWorldEntityWithInterfaceConstraintCulling)worldTerraformDevice).AnchorPosition;
		Vector3 screenPosition = cameraController.Camera.WorldToScreenPoint(position);
		// This turns Unity's bottom-up screen y into top-down GUI y, centring the label above its
		// anchor. With screen height 1080, a projected point (500, 300) and a 100x40 label, it
		// lands at (450, 740).
		Vector2 labelPosition = new Vector3((screenPosition.x - (label.Width * 0.5f)), ((Screen.height - screenPosition.y) - label.Height));

		labelPosition += label.PositionOffset;

		label.AgeTransform.X = labelPosition.x;
		label.AgeTransform.Y = labelPosition.y;

		if (forceRefreshOfContent)
		{
			label.RefreshContent();
		}
	}

	protected override void RefreshLayerLabel()
	{
		if (this.IsVisible == false)
		{
			return;
		}

		if (this.WorldEntityCullingService != null)
		{
			this.filteredList.Clear();
			ReadOnlyCollection<IWorldEntityWithCulling> visibleEntities;
			if (this.WorldEntityCullingService.TryGetVisibleEntities<WorldTerraformDevice>(out visibleEntities))
			{
				for (int i = 0; i < visibleEntities.Count; i++)
				{
					WorldTerraformDevice worldTerraformDevice = visibleEntities[i] as WorldTerraformDevice;
					if (worldTerraformDevice != null && worldTerraformDevice.TerraformDevice != null)
					{
						this.filteredList.Add(worldTerraformDevice);
					}
				}

				this.LabelsTable.ReserveChildren(this.filteredList.Count, this.LabelPrefab, "DeviceLabel");
				this.LabelsTable.RefreshChildrenIList(this.filteredList, this.refreshWorldEntityBinding, true, false);
				// Children past the filtered count are left over from earlier, larger refreshes.
				// Unbinding and hiding them keeps stale labels off screen.
				this.UnbindAndHideLabels(this.filteredList.Count);
			}
		}

		if (base.LabelLayer != null)
		{
			base.AgeTransform.Alpha = base.LabelLayer.Opacity;
		}
	}

	protected override void UnbindAndHideLabels(int startIndex = 0)
	{
		for (int i = startIndex; i < this.LabelsTable.GetChildren().Count; i++)
		{
			this.LabelsTable.GetChildren()[i].GetComponent<DeviceLabel>().Unbind();
			this.LabelsTable.GetChildren()[i].Visible = false;
		}
	}

	public override void Show(params object[] parameters)
	{
		// While the world screen's meta panel is a battle panel, base.Show is skipped entirely and
		// the layer stays hidden.
		if (GuiService.GetGuiPanel<GameWorldScreen>().CurrentMetaPanel is MetaPanelBattle)
			return;
		base.Show(parameters);
	}
}
