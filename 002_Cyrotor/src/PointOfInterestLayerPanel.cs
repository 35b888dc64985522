/*
 * Places labels over the culled-visible points of interest that carry an improvement and are
 * resource deposits or watch towers. RefreshLayerLabel builds the filtered list, sizes the label
 * table to it and lets the table call RefreshWorldEntityBinding for each entry, then unbinds and
 * hides the surplus labels. The filtered list is reused between refreshes, created on load and
 * dropped on unload.
 */
using Cyrotor;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Cyrotor.Unity.Game;

public class PointOfInterestLayerPanel : LabelLayerPanel<PointOfInterestLabelLayer>
{
	private List<IWorldEntityWithCulling> filteredList;

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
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
		WorldPointOfInterest cachedItem = worldEntity as WorldPointOfInterest;
		PointOfInterestLabel pointOfInterestLabel = tableitem.GetComponent<PointOfInterestLabel>();

		// Points not visible to the panel's empire get their label unbound and hidden.
		if (this.VisibilityService != null && !this.VisibilityService.IsWorldPositionVisibleFor(cachedItem.WorldPosition, this.Empire))
		{
			if (pointOfInterestLabel.PointOfInterest != null)
			{
				pointOfInterestLabel.Unbind();
			}
			tableitem.Visible = false;
			return;
		}

		// Content is redrawn on every tenth counter value, or at once when the label is rebound
		// below; position is updated on every call.
		bool refresh = this.Counter % 10 == 0;

		if (pointOfInterestLabel.PointOfInterest != cachedItem.PointOfInterest)
		{
			pointOfInterestLabel.Bind(cachedItem.PointOfInterest, this.GuiService);
			tableitem.Visible = true;
			refresh = true;
		}

		Vector3 position = cachedItem.AnchorPosition;
		Vector3 vec = this.cameraController.Camera.WorldToScreenPoint(position);
		// Screen points have their origin at the bottom, so Y is flipped; subtracting Height puts
		// the label above the anchor and LeftOffset centres it. With a 1080-pixel screen, anchor y
		// 600 and height 40, Y is 440.
		Vector2 vector = new Vector3(vec.x - pointOfInterestLabel.LeftOffset, Screen.height - vec.y - pointOfInterestLabel.Height);
		pointOfInterestLabel.AgeTransform.X = vector.x;
		pointOfInterestLabel.AgeTransform.Y = vector.y;
		if (refresh)
		{
			pointOfInterestLabel.RefreshContent();
		}
	}

	protected override void RefreshLayerLabel()
	{
		if (!this.IsVisible)
		{
			return;
		}
		if (this.WorldEntityCullingService != null)
		{
			this.filteredList.Clear();
			ReadOnlyCollection<IWorldEntityWithCulling> col;
			if (this.WorldEntityCullingService.TryGetVisibleEntities<WorldPointOfInterest>(out col))
			{
				for (int i = 0; i < col.Count; i++)
				{
					WorldPointOfInterest worldPointOfInterest = col[i] as WorldPointOfInterest;
					if (worldPointOfInterest.PointOfInterest.PointOfInterestImprovement == null)
					{
						continue;
					}

					if (worldPointOfInterest.PointOfInterest.Type == "ResourceDeposit" || worldPointOfInterest.PointOfInterest.Type == "WatchTower")
					{
						this.filteredList.Add(col[i]);
					}
				}

				this.LabelsTable.ReserveChildren(this.filteredList.Count, this.LabelPrefab, "PointOfInterestLabel");
				this.LabelsTable.RefreshChildrenIList(this.filteredList, this.refreshWorldEntityBinding, true, false);
				// Labels from index filteredList.Count onward were not used this pass.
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
			PointOfInterestLabel component = this.LabelsTable.GetChildren()[i].GetComponent<PointOfInterestLabel>();

			component.Unbind();

			this.LabelsTable.GetChildren()[i].Visible = false;
		}
	}
}
