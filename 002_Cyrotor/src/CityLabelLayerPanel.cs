/*
 * Draws one screen label per visible city on the world view. On each refresh it asks the culling
 * service for visible districts and keeps only those that sit on their city's own position, so
 * each city yields one entry. It then binds, places and shows a table child for each entry and
 * hides the rest. It follows the bound empire's DepartmentOfTheInterior through its property
 * setter, so a change to the city collection triggers a refresh while the panel is shown. Unbind
 * clears that subscription, and hiding the panel releases every label.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.Linker;
using Cyrotor.Unity.Presentation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Gui.Widget;
using System.Linq.Expressions;
using UnityEngine;
using Cyrotor.Unity.Runtime;
using Cyrotor.Xml;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Audio.Emitter;
using Cyrotor.Unity.Gui.Tooltip;
using Cyrotor.Unity.Localization;
using Cyrotor.Xml.Serialization;
using Cyrotor.Unity.Event;
public class CityLabelLayerPanel : LabelLayerPanel<CityLabelLayer>
{
	public CityLabelLayerPanel()
	{
	}

	/// <summary>
	/// The setter moves the CitiesCollectionChanged handler from the old department to the new one.
	/// Assigning null detaches it, and assigning the same instance again leaves a single
	/// subscription.
	/// </summary>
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

	public override void Bind(global::Empire empire)
	{
		base.Bind(empire);
		// The agency is read from base.Empire only after base.Bind has run with the new empire.
		this.DepartmentOfTheInterior = base.Empire.GetAgency<global::DepartmentOfTheInterior>();
	}

	public override void Unbind()
	{
		// The handler is detached before the base class unbinds.
		this.DepartmentOfTheInterior = null;
		base.Unbind();
	}

	protected override IEnumerator OnHide(bool instant)
	{
		// Passing 0 unbinds and hides every label before the base hide runs.
		this.UnbindAndHideLabels(0);
		yield return base.OnHide(instant);
	}

	protected override void RefreshLayerLabel()
	{
		// With no culling service, the labels are left as they are and only the opacity is
		// updated.
		IWorldEntityCullingService service = (base.WorldViewTechnique != null) ? base.WorldViewTechnique.GetService<IWorldEntityCullingService>() : null;
		if (service != null)
		{
			int visibleLabelCount = 0;
			ReadOnlyCollection<IWorldEntityWithCulling> readOnlyCollection;
			if (service.TryGetVisibleEntities<global::WorldDistrict>(out readOnlyCollection))
			{
				// A city can have several districts. Keeping only the district whose WorldPosition
				// equals its city's WorldPosition gives one label per city: three visible
				// districts of one city give one label, or none if the district on the city's
				// position is not visible.
				List<IWorldEntityWithCulling> source = (from IWorldEntityWithCulling entity in readOnlyCollection
				where entity as global::WorldEntity != null && ((global::WorldEntity)entity).GameEntity != null && (entity as global::WorldDistrict).District.WorldPosition == (entity as global::WorldDistrict).District.City.WorldPosition
				select entity).ToList<IWorldEntityWithCulling>();
				base.LabelsTable.ReserveChildren(source.Count, this.LabelPrefab, "CityLabel");
				base.LabelsTable.RefreshChildrenIList<IWorldEntityWithCulling>(source, this.refreshWorldEntityBinding, true, false);
				visibleLabelCount = source.Count;
			}
			// Everything from visibleLabelCount onward is released. When no visible list is returned, visibleLabelCount stays
			// 0 and every label is hidden.
			this.UnbindAndHideLabels(visibleLabelCount);
		}
		if (this.LabelLayer != null)
		{
			// The layer's opacity is applied on every refresh, even when no culling service is
			// found.
			base.AgeTransform.Alpha = this.LabelLayer.Opacity;
		}
	}

	/// <summary>
	/// The item is hidden when the entity is not a district with a city, when a city meta panel is
	/// open, or when the position is not visible to this empire. Otherwise the city is bound, the
	/// label is positioned and its content is refreshed when due.
	/// </summary>
	protected override void RefreshWorldEntityBinding(AgeTransform tableitem, IWorldEntityWithCulling worldEntity, int index)
	{
		global::WorldDistrict worldDistrict = worldEntity as global::WorldDistrict;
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
		global::CityLabel labelBehaviour = tableitem.GetComponent<CityLabel>();
		if (base.GuiService.GetGuiPanel<global::GameWorldScreen>().CurrentMetaPanel is global::MetaPanelCity)
		{
			if (labelBehaviour.City != null)
			{
				labelBehaviour.Unbind();
			}
			tableitem.Visible = false;
			return;
		}
		if (this.WorldPositionningService != null && !this.VisibilityService.IsWorldPositionVisibleFor(worldDistrict.WorldPosition, base.Empire))
		{
			if (labelBehaviour.City != null)
			{
				labelBehaviour.Unbind();
			}
			tableitem.Visible = false;
			return;
		}
		// Content is refreshed when Counter is a multiple of 10 (0, 10, 20…) or when the label has
		// just been bound to a different city.
		bool needsRefresh = this.Counter % 10 == 0;
		if (labelBehaviour.City != worldDistrict.District.City)
		{
			labelBehaviour.Bind(worldDistrict.District.City, base.GuiService.GuiPanelHelper);
			tableitem.Visible = true;
			needsRefresh = true;
		}
		Vector3 position = ((IWorldEntityWithInterfaceConstraintCulling)worldDistrict).AnchorPosition;
		Vector3 anchorScreenPosition = this.cameraController.Camera.WorldToScreenPoint(position);
		Vector3 districtScreenPosition = this.cameraController.Camera.WorldToScreenPoint(worldDistrict.Transform.position);
		// Unity screen y runs upward from the bottom, so Screen.height minus y turns it into a
		// downward GUI coordinate. For example, height 1080, anchor y 300 and label height 40 give
		// Y = 740.
		Vector2 labelPosition = new Vector3(anchorScreenPosition.x - labelBehaviour.LeftOffset, Screen.height - anchorScreenPosition.y - labelBehaviour.Height);
		labelBehaviour.AgeTransform.X = labelPosition.x;
		labelBehaviour.AgeTransform.Y = labelPosition.y;
		// The pin line spans the screen distance between the anchor and the district's transform.
		labelBehaviour.PinLine.AgeTransform.Height = anchorScreenPosition.y - districtScreenPosition.y;
		if (needsRefresh)
		{
			labelBehaviour.RefreshContent();
		}
	}

	protected override void UnbindAndHideLabels(int startIndex = 0)
	{
		// If startIndex is at or past the child count, nothing happens.
		for (int i = startIndex; i < base.LabelsTable.GetChildren().Count; i++)
		{
			base.LabelsTable.GetChildren()[i].GetComponent<global::CityLabel>().Unbind();
			base.LabelsTable.GetChildren()[i].Visible = false;
		}
	}

	private void DepartmentOfTheInterior_CitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		// Collection changes only cause a refresh while the panel is visible.
		if (base.IsVisible)
		{
			this.RefreshLayerLabel();
		}
	}

	public override void Show(params object[] parameters)
	{
		// Show does nothing while the battle meta panel is current.
		if (!(base.GuiService.GetGuiPanel<global::GameWorldScreen>().CurrentMetaPanel is global::MetaPanelBattle))
		{
			base.Show(parameters);
		}
	}

	private global::DepartmentOfTheInterior departmentOfTheInterior;
}
