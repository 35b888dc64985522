/*
 * Places a CampLabel over each visible district of type Camp. RefreshLayerLabel filters the
 * culling service's visible WorldDistrict entities into filteredList, reserves labels for them,
 * and calls RefreshWorldEntityBinding once per entry. Binding hides labels while the city meta
 * panel is open or when the tile is not visible. It rebinds when the camp changes, places the
 * label so its pin line points at the district, and refreshes content every tenth counter value.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor.Unity.Game;
using UnityEngine;

public class CampLabelLayerPanel : LabelLayerPanel<CampLabelLayer>
{
	public override void Bind(Empire empire)
	{
		base.Bind(empire);
	}

	public override void Unbind()
	{
		base.Unbind();
	}

	/// <summary>
	/// Unbinding every label before hiding means none keeps a camp while the layer is hidden.
	/// </summary>
	protected override IEnumerator OnHide(bool instant)
	{
		this.UnbindAndHideLabels(0);
		yield return base.OnHide(instant);
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		// The list exists only between load and unload. OnUnloadGame only clears it so it can be
		// reused for the next game.
		this.filteredList = new List<IWorldEntityWithCulling>();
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
		WorldDistrict worldDistrict = worldEntity as WorldDistrict;
		if (worldDistrict == null)
		{
			tableitem.Visible = false;
			return;
		}
		CampLabel campLabel = tableitem.GetComponent<CampLabel>();
		if (base.GuiService.GetGuiPanel<GameWorldScreen>().CurrentMetaPanel is MetaPanelCity)
		{
			if (campLabel.Camp != null)
			{
				campLabel.Unbind();
			}
			tableitem.Visible = false;
			return;
		}
		if (this.VisibilityService != null && !this.VisibilityService.IsWorldPositionVisibleFor(worldDistrict.District.WorldPosition, this.Empire))
		{
			if (campLabel.Camp != null)
			{
				campLabel.Unbind();
			}
			tableitem.Visible = false;
			return;
		}
		// As in the army layer, content refreshes when Counter is a multiple of 10 or the label
		// was just rebound.
		bool needsRefresh = this.Counter % 10 == 0;
		// Compares camp references, so both a different camp and a previously unbound label, whose
		// Camp is null, trigger Bind.
		if (campLabel.Camp != worldDistrict.District.City.Camp)
		{
			campLabel.Bind(worldDistrict.District.City.Camp, base.GuiService.GuiPanelHelper);
			tableitem.Visible = true;
			needsRefresh = true;
		}
		Vector3 anchorPosition = worldDistrict.AnchorPosition;
		Vector3 anchorScreenPosition = this.cameraController.Camera.WorldToScreenPoint(anchorPosition);
		Vector3 districtScreenPosition = this.cameraController.Camera.WorldToScreenPoint(worldDistrict.Transform.position);
		// Subtracting LeftOffset places the pin line, not the label's left edge, under the anchor.
		Vector2 labelPosition = new Vector3(anchorScreenPosition.x - campLabel.LeftOffset, Screen.height - anchorScreenPosition.y - campLabel.Height);
		campLabel.AgeTransform.X = labelPosition.x;
		campLabel.AgeTransform.Y = labelPosition.y;
		// The pin spans the screen height from anchor to district origin. An anchor at y 400 and a
		// district at y 350 give a 50-pixel line.
		campLabel.PinLine.AgeTransform.Height = anchorScreenPosition.y - districtScreenPosition.y;
		if (needsRefresh)
		{
			campLabel.RefreshContent();
		}
	}

	protected override void RefreshLayerLabel()
	{
		if (this.WorldEntityCullingService != null)
		{
			this.filteredList.Clear();
			ReadOnlyCollection<IWorldEntityWithCulling> entities;
			if (this.WorldEntityCullingService.TryGetVisibleEntities<WorldDistrict>(out entities))
			{
				for (int i = 0; i < entities.Count; i++)
				{
					District district = (entities[i] as WorldDistrict).District;
					if (district != null && district.Type == DistrictType.Camp)
					{
						this.filteredList.Add(entities[i]);
					}
				}
				LabelsTable.ReserveChildren(this.filteredList.Count, LabelPrefab, "CampLabel");
				LabelsTable.RefreshChildrenIList<IWorldEntityWithCulling>(this.filteredList, this.refreshWorldEntityBinding, true, false);
				// This runs only when the lookup succeeds. If it fails, labels keep their previous
				// state until a later refresh.
				this.UnbindAndHideLabels(this.filteredList.Count);
			}
		}
		if (this.LabelLayer != null)
		{
			base.AgeTransform.Alpha = this.LabelLayer.Opacity;
		}
	}

	protected override void UnbindAndHideLabels(int startIndex = 0)
	{
		for (int i = startIndex; i < this.LabelsTable.GetChildren().Count; i++)
		{
			this.LabelsTable.GetChildren()[i].GetComponent<CampLabel>().Unbind();
			this.LabelsTable.GetChildren()[i].Visible = false;
		}
	}

	public override void Show(params object[] parameters)
	{
		if (!(base.GuiService.GetGuiPanel<GameWorldScreen>().CurrentMetaPanel is MetaPanelBattle))
		{
			base.Show(parameters);
		}
	}

	private List<IWorldEntityWithCulling> filteredList;
}
