/*
 * A label's life runs as follows: setting City hides every label, then RefreshContent, while the
 * layer is visible, filters the culling service's visible points of interest through
 * GetBuildableImprovement. RefreshLayerLabel reserves one table child per match and binds each
 * through RefreshWorldEntityBinding, which checks the improvement again, rebinds when needed and
 * places the label on screen. Children past the matches are unbound and hidden.
 * OnGeoConstructibleCB reads the clicked button's data and posts the construction order for the
 * city.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using UnityEngine;

/// <summary>
/// Layer showing, over the points of interest of the region of the one City given through
/// SetContent, the improvement the city may build there: a point of interest that has none yet,
/// that the city's empire explored and where nothing is queued already, when one of the
/// improvements available to the empire fits its template. A click on a label queues the
/// improvement in the city (OrderQueueConstruction at the point of interest).
/// </summary>
public class GeoConstructibleLabelLayerPanel : LabelLayerPanel<GeoConstructibleLabelLayer>
{
	private City city;

	public City City
	{
		get
		{
			return this.city;
		}
		// Each city change hides all labels at once, so labels of a former city don't linger until
		// the next refresh.
		private set
		{
			this.city = value;
			this.UnbindAndHideLabels(0);
		}
	}

	public void SetContent(City city)
	{
		this.City = city;
	}

	public override void Unbind()
	{
		// City is cleared first, which unbinds and hides the labels before the base unbinding.
		this.City = null;
		base.Unbind();
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		// A hidden layer skips the label work.
		if (base.IsVisible)
		{
			this.RefreshLayerLabel();
		}
	}

	/// <summary>
	/// The improvement the city may build on the point of interest now; null when none.
	/// </summary>
	public PointOfInterestImprovementDefinition GetBuildableImprovement(PointOfInterest pointOfInterest)
	{
		if (this.City == null || this.City.Empire == null || pointOfInterest == null || pointOfInterest.PointOfInterestDefinition == null)
		{
			return null;
		}
		if (pointOfInterest.PointOfInterestImprovement != null || pointOfInterest.Region != this.City.Region)
		{
			return null;
		}
		// The exploration check runs only when a visibility service exists and the position is
		// valid; otherwise it is skipped.
		if (this.VisibilityService != null && pointOfInterest.WorldPosition.IsValid && !this.VisibilityService.IsWorldPositionExploredFor(pointOfInterest.WorldPosition, this.City.Empire))
		{
			return null;
		}
		DepartmentOfIndustry departmentOfIndustry = this.City.Empire.GetAgency<DepartmentOfIndustry>();
		if (departmentOfIndustry == null)
		{
			return null;
		}
		ConstructionQueue constructionQueue = departmentOfIndustry.GetConstructionQueue(this.City);
		// A construction already queued at the same world position removes the label, so the same
		// site isn't offered twice.
		if (constructionQueue != null && constructionQueue.PendingConstructions.Any((Construction construction) => construction.WorldPosition == pointOfInterest.WorldPosition))
		{
			return null;
		}
		ConstructibleElement[] elements = departmentOfIndustry.ConstructibleElementDatabase.GetAvailableConstructibleElements(PointOfInterestImprovementDefinition.ReadOnlyCategory);
		// The first fitting improvement in the database's order is the one returned.
		for (int index = 0; index < elements.Length; index++)
		{
			PointOfInterestImprovementDefinition improvement = elements[index] as PointOfInterestImprovementDefinition;
			if (improvement != null && improvement.PointOfInterestTemplateName == pointOfInterest.PointOfInterestDefinition.PointOfInterestTemplateName && DepartmentOfTheTreasury.CheckConstructiblePrerequisites(this.City.Empire, improvement, ConstructionFlags.Prerequisite))
			{
				return improvement;
			}
		}
		return null;
	}

	protected override void RefreshLayerLabel()
	{
		int count = 0;
		IWorldEntityCullingService worldEntityCullingService = (this.WorldViewTechnique != null) ? this.WorldViewTechnique.GetService<IWorldEntityCullingService>() : null;
		ReadOnlyCollection<IWorldEntityWithCulling> visibleEntities;
		if (this.City != null && worldEntityCullingService != null && worldEntityCullingService.TryGetVisibleEntities<WorldPointOfInterest>(out visibleEntities))
		{
			// GetBuildableImprovement runs here and again in RefreshWorldEntityBinding, so a label
			// shows only when both calls agree.
			List<IWorldEntityWithCulling> displayable = visibleEntities.Where((IWorldEntityWithCulling entity) => entity is WorldPointOfInterest && this.GetBuildableImprovement((entity as WorldPointOfInterest).PointOfInterest) != null).ToList<IWorldEntityWithCulling>();
			this.LabelsTable.ReserveChildren(displayable.Count, this.LabelPrefab, "GeoConstructibleLabel");
			this.LabelsTable.RefreshChildrenIList(displayable, this.refreshWorldEntityBinding, true, false);
			// Labels stay enabled when there is no player controller, and are disabled when it
			// can't send orders.
			this.LabelsTable.Enable = (base.PlayerController == null || base.PlayerController.CanSendOrders());
			count = displayable.Count;
		}
		// count stays 0 when there is no city or culling service, so every label is hidden.
		this.UnbindAndHideLabels(count);
		if (base.LabelLayer != null)
		{
			base.AgeTransform.Alpha = base.LabelLayer.Opacity;
		}
	}

	protected override void RefreshWorldEntityBinding(AgeTransform tableitem, IWorldEntityWithCulling worldEntity, int index)
	{
		WorldPointOfInterest worldPointOfInterest = worldEntity as WorldPointOfInterest;
		GeoConstructibleLabel label = tableitem.GetComponent<GeoConstructibleLabel>();
		PointOfInterestImprovementDefinition improvement = (worldPointOfInterest != null) ? this.GetBuildableImprovement(worldPointOfInterest.PointOfInterest) : null;
		if (label == null || improvement == null)
		{
			tableitem.Visible = false;
			return;
		}
		// The label is rebound only when its point of interest or improvement changed, which keeps
		// its binding across refreshes.
		if (label.PointOfInterestInfo.PointOfInterest != worldPointOfInterest.PointOfInterest || label.PointOfInterestInfo.PointOfInterestImprovementDefinition != improvement)
		{
			label.Bind(worldPointOfInterest.PointOfInterest, improvement, this.City, base.gameObject, base.GuiService.GuiPanelHelper);
			if (label.SelectionButton != null)
			{
				label.SelectionButton.OnActivateMethod = "OnGeoConstructibleCB";
			}
		}
		tableitem.Visible = true;
		if (this.cameraController != null && this.cameraController.Camera != null && this.WorldViewTechnique != null)
		{
			IGlobalPositionningService globalPositionningService = this.WorldViewTechnique.GetService<IGlobalPositionningService>();
			if (globalPositionningService != null)
			{
				Vector3 screenPoint = this.cameraController.Camera.WorldToScreenPoint(globalPositionningService.Get3DPosition(worldPointOfInterest.PointOfInterest.WorldPosition));
				// Centres the label horizontally on the point. For example, screen x 500 and a
				// label width 100 give X 450, clamped to the table width. The Max(0, ...) keeps
				// the upper bound from going negative when the label is wider than the table.
				label.AgeTransform.X = Mathf.Clamp(screenPoint.x - 0.5f * label.Width, 0f, Mathf.Max(0f, this.LabelsTable.Width - label.Width));
				// Screen y counts up from the bottom, so it is flipped. The table's Y and the
				// label's height are then subtracted, putting the label's bottom edge at the
				// point.
				label.AgeTransform.Y = Mathf.Clamp(Screen.height - screenPoint.y - this.LabelsTable.Y - label.Height, 0f, Mathf.Max(0f, this.LabelsTable.Height - label.Height));
			}
		}
		label.RefreshContent();
	}

	protected override void UnbindAndHideLabels(int startIndex = 0)
	{
		if (this.LabelsTable == null)
		{
			return;
		}
		// Hides every child from startIndex to the end; startIndex 0 hides them all.
		for (int i = startIndex; i < this.LabelsTable.GetChildren().Count; i++)
		{
			GeoConstructibleLabel label = this.LabelsTable.GetChildren()[i].GetComponent<GeoConstructibleLabel>();
			if (label != null)
			{
				label.Unbind();
			}
			this.LabelsTable.GetChildren()[i].Visible = false;
		}
	}

	private void OnGeoConstructibleCB(GameObject obj)
	{
		AgeControlButton button = (obj != null) ? obj.GetComponent<AgeControlButton>() : null;
		GeoConstructibleLabel.PointOfInterestPair pair = (button != null) ? (button.OnActivateDataObject as GeoConstructibleLabel.PointOfInterestPair) : null;
		// Nothing is posted unless the button carries a complete pair and a city and player
		// controller exist.
		if (pair == null || pair.PointOfInterest == null || pair.PointOfInterestImprovementDefinition == null || this.City == null || base.PlayerController == null)
		{
			return;
		}
		OrderQueueConstruction order = new OrderQueueConstruction(this.City.Empire.Index, this.City.GUID, pair.PointOfInterestImprovementDefinition, pair.PointOfInterest.WorldPosition, string.Empty);
		base.PlayerController.PostOrder(order);
		IAudioEventService audioEventService = Services.GetService<IAudioEventService>();
		if (audioEventService != null)
		{
			// The sound plays only after the order has been posted.
			audioEventService.Play2DEvent("Gui/Interface/InGame/DistrictImprovementConstruction");
		}
	}
}
