/*
 * Shows a dry-dock label for one chosen city at a time, over the visible district standing on that
 * city's dry-dock position. SetContent picks the city and clears the current labels. Each refresh
 * filters the culling service's visible districts, sizes the label table, binds and positions
 * labels through RefreshWorldEntityBinding, and hides the rest. Labels are clamped inside the
 * table, and the foreground tilt records which edge they hit. Table interactivity follows whether
 * the player can send orders, read on show and updated on client state changes; a change in the
 * empire's cities triggers a refresh while the panel is visible.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class DryDockLabelLayerPanel : LabelLayerPanel<DryDockLabelLayer>
{
	private City city;
	private DepartmentOfTheInterior departmentOfTheInterior;
	private IEndTurnService endTurnService;
	/// <summary>
	/// Cached CanSendOrders result that drives LabelsTable.Enable. It starts true until OnShow
	/// reads the real value.
	/// </summary>
	private bool interactionsAllowed = true;

	[AncillaryAttribute]
	private IGlobalPositionningService GlobalPositionningService { get; set; }

	private IEndTurnService EndTurnService
	{
		get
		{
			return this.endTurnService;
		}
		// The handler is moved from the old service to the new one, so at most one subscription is
		// active through this property.
		set
		{
			if (this.endTurnService != null)
			{
				this.endTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
			}

			this.endTurnService = value;

			if (this.endTurnService != null)
			{
				this.endTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
			}
		}
	}

	public City City
	{
		get
		{
			return this.city;
		}
		// Every city change, including the null set by Unbind, hides all current labels. Labels
		// return on the next refresh.
		private set
		{
			this.city = value;
			this.UnbindAndHideLabels();
		}
	}

	private DepartmentOfTheInterior DepartmentOfTheInterior
	{
		get
		{
			return this.departmentOfTheInterior;
		}
		set
		{
			if (this.departmentOfTheInterior != null)
			{
				this.departmentOfTheInterior.CitiesCollectionChanged -= this.DepartmentOfTheInterior_CitiesCollectionChanged;
			}

			this.departmentOfTheInterior = value;

			if (this.departmentOfTheInterior != null)
			{
				this.departmentOfTheInterior.CitiesCollectionChanged += this.DepartmentOfTheInterior_CitiesCollectionChanged;
			}
		}
	}

	public void SetContent(City city)
	{
		this.City = city;
	}

	public override void Bind(Empire empire)
	{
		base.Bind(empire);
		// Relies on base.Bind having set Empire. The setter then subscribes to changes in the
		// empire's city collection.
		this.DepartmentOfTheInterior = this.Empire.GetAgency<DepartmentOfTheInterior>();
	}

	public override void Unbind()
	{
		// Clearing City hides the labels, and nulling the department detaches its event before the
		// base binding is released.
		this.City = null;
		this.DepartmentOfTheInterior = null;
		base.Unbind();
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		// Fetched at game load and released in OnUnloadGame, so the state-change handler stays
		// attached for the whole game.
		this.EndTurnService = Services.GetService<IEndTurnService>();
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// Interactivity is re-read on every show, because client state changes are ignored while
		// the panel is hidden.
		this.interactionsAllowed = this.PlayerController.CanSendOrders();

		yield break;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		this.UnbindAndHideLabels();

		yield return base.OnHide(instant);

		yield break;
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.EndTurnService = null;
		base.OnUnloadGame(game);
	}

	protected override void RefreshLayerLabel()
	{
		IWorldEntityCullingService worldEntityCullingService = this.WorldViewTechnique.GetService<IWorldEntityCullingService>();
		if (worldEntityCullingService != null)
		{
			int count = 0;
			ReadOnlyCollection<IWorldEntityWithCulling> visibleEntities;
			if (worldEntityCullingService.TryGetVisibleEntities<WorldDistrict>(out visibleEntities))
			{
				// Keeps only districts that have a game entity, belong to the chosen city and sit
				// exactly on that city's dry-dock position.
				var displayable = visibleEntities.Where(entity => entity as WorldEntity != null && ((WorldEntity)entity).GameEntity != null && (entity as WorldDistrict).District.City == this.City && (entity as WorldDistrict).District.WorldPosition == (entity as WorldDistrict).District.City.DryDockPosition).ToList();
				this.LabelsTable.ReserveChildren(displayable.Count, this.LabelPrefab, "DryDockLabel");
				this.LabelsTable.RefreshChildrenIList(displayable, this.refreshWorldEntityBinding, true, false);
				this.LabelsTable.Enable = this.interactionsAllowed;
				count = displayable.Count;
			}
			// This also runs when TryGetVisibleEntities fails; count stays 0, so every label is
			// unbound and hidden.
			this.UnbindAndHideLabels(count);
		}

		if (base.LabelLayer != null)
		{
			base.AgeTransform.Alpha = base.LabelLayer.Opacity;
		}
	}

	protected override void RefreshWorldEntityBinding(AgeTransform tableitem, IWorldEntityWithCulling worldEntity, int index)
	{
		WorldDistrict worldDistrict = worldEntity as WorldDistrict;

		if (worldDistrict == null)
		{
			tableitem.Visible = false;
			return;
		}

		if (worldDistrict.District == null || worldDistrict.District.City == null)
		{
			tableitem.Visible = false;
			return;
		}

		DryDockLabel label = tableitem.GetComponent<DryDockLabel>();

		//if dry dock is in fog
		if (this.WorldPositionningService != null && VisibilityService.IsWorldPositionVisibleFor(worldDistrict.WorldPosition, this.Empire) == false)
		{
			if (label.City != null)
			{
				label.Unbind();
			}
			tableitem.Visible = false;
			return;
		}

		bool forceRefreshOfContent = false;
		// Content is redrawn when Counter is a multiple of ten, or when the label gets a new city
		// below.
		forceRefreshOfContent = ((this.Counter % 10) == 0);
		if (label.City != worldDistrict.District.City)
		{
			label.Bind(worldDistrict.District.City, this.GuiService.GuiPanelHelper);
			tableitem.Visible = true;
			forceRefreshOfContent = true;
		}

		Transform transformCameraController = this.cameraController.Camera.transform;
		Vector3 districtAnchorPosition = GlobalPositionningService.Get3DPosition(worldDistrict.WorldPosition);

		//Dirty hack to push tile behind us, closer to the camera
		Vector3 deltaA = districtAnchorPosition - transformCameraController.position;
		Vector3 forwardA = transformCameraController.forward;
		// The dot product is the anchor's depth along the camera's forward axis. Below 0.01 the
		// anchor is pushed forward until its depth is exactly 0.01; for example, a depth of -2
		// moves it 2.01 units along forward.
		float dotKamara = Vector3.Dot(deltaA, forwardA);
		float dotThreshold = 0.01f;
		if (dotKamara < dotThreshold)
		{
			districtAnchorPosition += forwardA * (dotThreshold - dotKamara);
		}

		Vector3 districtScreenPosition = cameraController.Camera.WorldToScreenPoint(districtAnchorPosition);
		// Subtracting LabelsTable.Y makes the position relative to the table. With screen height
		// 1080, projected y 300, table Y 60 and label height 40, y is 1080-300-60-40 = 680.
		Vector2 labelPosition = new Vector3(districtScreenPosition.x + -0.5f * label.Width, ((Screen.height - districtScreenPosition.y) - LabelsTable.Y - label.Height));

		// Later checks override the earlier tilt: 180 when inside, 270 at the left edge, 90 at the
		// right, 0 at the top and 180 at the bottom. A label clamped at both left and top ends up
		// with tilt 0.
		label.Foreground.TiltAngle = 180f;
		if (labelPosition.x < 0)
		{
			labelPosition.x = 0;
			label.Foreground.TiltAngle = 270f;
		}
		if (labelPosition.x > LabelsTable.Width - label.Width)
		{
			labelPosition.x = LabelsTable.Width - label.Width;
			label.Foreground.TiltAngle = 90f;
		}
		if (labelPosition.y < 0)
		{
			labelPosition.y = 0;
			label.Foreground.TiltAngle = 0;
		}
		if (labelPosition.y > LabelsTable.Height - label.Height)
		{
			labelPosition.y = LabelsTable.Height - label.Height;
			label.Foreground.TiltAngle = 180f;
		}

		label.AgeTransform.X = labelPosition.x;
		label.AgeTransform.Y = labelPosition.y;

		if (forceRefreshOfContent)
		{
			label.RefreshContent();
		}
	}

	protected override void UnbindAndHideLabels(int startIndex = 0)
	{
		for (int i = startIndex; i < this.LabelsTable.GetChildren().Count; i++)
		{
			this.LabelsTable.GetChildren()[i].GetComponent<DryDockLabel>().Unbind();
			this.LabelsTable.GetChildren()[i].Visible = false;
		}
	}

	protected override void WorldView_WorldViewTechniqueChanged(object sender, WorldViewTechniqueChangeEventArgs e)
	{
		base.WorldView_WorldViewTechniqueChanged(sender, e);

		if (this.GlobalPositionningService != null)
		{
			// The old technique's service is dropped first. It stays null when the new technique
			// is null or is being released.
			this.GlobalPositionningService = null;
		}

		this.WorldViewTechnique = e.WorldViewTechnique;

		if (e.WorldViewTechnique == null || e.Action == WorldViewTechniqueChangeAction.Releasing)
		{
			return;
		}

		this.GlobalPositionningService = this.WorldViewTechnique.GetService<IGlobalPositionningService>();
	}

	private void DepartmentOfTheInterior_CitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		// Refreshes only while visible. A hidden panel picks up the new city list on its next
		// refresh.
		if (this.IsVisible)
		{
			this.RefreshLayerLabel();
		}
	}

	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		// Acts only while visible, and only when CanSendOrders actually changes. Losing the right
		// to send orders disables the table and closes an open message panel.
		if (this.IsVisible && this.PlayerController != null)
		{
			bool canSendOrders = this.PlayerController.CanSendOrders();
			if (this.interactionsAllowed != canSendOrders)
			{
				this.interactionsAllowed = canSendOrders;
				this.LabelsTable.Enable = this.interactionsAllowed;
				if (!this.interactionsAllowed && MessagePanel.Instance.IsVisible)
				{
					MessagePanel.Instance.Hide(false);
				}
			}
		}
	}
}
