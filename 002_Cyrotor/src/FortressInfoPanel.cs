/*
 * Shows one fortress. Bind takes the first Fortress among its parameters and assigns it through
 * the Fortress setter, which moves the occupant-change and Refreshed handlers from the old
 * fortress to the new one. Those events, Bind and OnShow only set NeedRefresh, with UseRefreshLoop
 * turned on at load. RefreshContent rebuilds the facility list, the names, the occupant's logo and
 * the table rows from the bound fortress. Unloading the game unbinds, dropping the handlers.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// What a fortress of the sea is: its name, the empire that occupies it (or the faction of the
/// sea that holds it), and its facilities, the unique ones first.
/// </summary>
public class FortressInfoPanel : GuiPanel
{
	public AgePrimitiveLabel FortressName;

	public AgePrimitiveLabel OccupantName;

	public AgePrimitiveImage OccupantImage;

	public AgeTransform FacilitiesTable;

	public Transform FacilityPrefab;

	private readonly List<PointOfInterest> facilities = new List<PointOfInterest>();

	private Fortress fortress;

	public Fortress Fortress
	{
		get
		{
			return this.fortress;
		}
		private set
		{
			// Unhooking the previous fortress first keeps a fortress no longer shown from marking
			// this panel for refresh.
			if (this.fortress != null)
			{
				this.fortress.OccupantChange -= this.Fortress_OccupantChange;
				this.fortress.Refreshed -= this.Fortress_Refreshed;
			}
			this.fortress = value;
			if (this.fortress != null)
			{
				this.fortress.OccupantChange += this.Fortress_OccupantChange;
				this.fortress.Refreshed += this.Fortress_Refreshed;
			}
		}
	}

	/// <summary>
	/// The facilities of the fortress, as listed: the unique ones first.
	/// </summary>
	public IList<PointOfInterest> Facilities
	{
		get
		{
			return this.facilities.AsReadOnly();
		}
	}

	public string OccupantLocalizedName { get; private set; }

	/// <summary>
	/// Binds the fortress given among the parameters.
	/// </summary>
	public void Bind(params object[] parameters)
	{
		// With null parameters or no Fortress among them, the panel ends up bound to null, and
		// RefreshContent then only empties the facility list.
		Fortress fortress = (parameters != null) ? parameters.OfType<Fortress>().FirstOrDefault() : null;
		if (this.Fortress != null)
		{
			this.Unbind();
		}
		this.Fortress = fortress;
		base.NeedRefresh = true;
	}

	public void Unbind()
	{
		this.Fortress = null;
		this.facilities.Clear();
		this.OccupantLocalizedName = null;
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		this.facilities.Clear();
		if (this.Fortress == null)
		{
			return;
		}
		if (this.Fortress.Facilities != null)
		{
			// Two passes over the same list keep each group in the fortress's own order, and null
			// entries are dropped: facilities A, U, B with only U unique are listed U, A, B.
			this.facilities.AddRange(this.Fortress.Facilities.Where((PointOfInterest facility) => facility != null && FortressInfoPanel.IsUnique(facility)));
			this.facilities.AddRange(this.Fortress.Facilities.Where((PointOfInterest facility) => facility != null && !FortressInfoPanel.IsUnique(facility)));
		}
		// An unoccupied fortress is shown with its garrison's empire, which the Fortress.Occupant
		// setter sets to the region's naval empire when the occupant is cleared.
		global::Empire occupant = this.Fortress.Occupant;
		if (occupant == null)
		{
			occupant = this.Fortress.Empire;
		}
		// Empty when neither occupant nor empire exists; Unbind resets it to null instead.
		this.OccupantLocalizedName = (occupant != null) ? occupant.LocalizedName : string.Empty;
		if (this.FortressName != null)
		{
			this.FortressName.Text = this.Fortress.LocalizedName;
		}
		if (this.OccupantName != null)
		{
			this.OccupantName.Text = this.OccupantLocalizedName;
			if (occupant != null)
			{
				this.OccupantName.TintColor = occupant.Color;
			}
		}
		// The faction's name is the key of its GUI element; if either lookup fails, the image is
		// left as it was.
		if (this.OccupantImage != null && occupant != null && base.GuiService != null && base.GuiService.GuiPanelHelper != null && occupant.Faction != null)
		{
			GuiElement guiElement;
			Texture2D image;
			if (base.GuiService.GuiPanelHelper.TryGetGuiElement(occupant.Faction.Name, out guiElement) && base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.LogoSmall, out image))
			{
				this.OccupantImage.Image = image;
			}
		}
		if (this.FacilitiesTable != null && this.FacilityPrefab != null)
		{
			this.FacilitiesTable.ReserveChildren(this.facilities.Count, this.FacilityPrefab, "Facility");
			this.FacilitiesTable.RefreshChildrenIList(this.facilities, this.RefreshFacility, true, false);
			this.FacilitiesTable.ArrangeChildren();
		}
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		base.UseRefreshLoop = true;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		base.NeedRefresh = true;
	}

	protected override void OnUnloadGame(IGame game)
	{
		// Unbinding before the base unload removes this panel's handlers from the fortress of the
		// game being unloaded.
		this.Unbind();
		base.OnUnloadGame(game);
	}

	private static bool IsUnique(PointOfInterest facility)
	{
		string unique;
		// Only the exact lowercase text "true" counts; a missing key or any other value makes the
		// facility non-unique.
		return facility.PointOfInterestDefinition != null && facility.PointOfInterestDefinition.TryGetValue("IsUniqueFacility", out unique) && unique == "true";
	}

	private void RefreshFacility(AgeTransform tableitem, PointOfInterest facility, int index)
	{
		FacilityLocationLine line = tableitem.GetComponent<FacilityLocationLine>();
		if (line != null && facility.PointOfInterestImprovement != null)
		{
			line.RefreshContent(facility, base.gameObject);
		}
	}

	private void Fortress_OccupantChange(object sender, System.EventArgs e)
	{
		base.NeedRefresh = true;
	}

	private void Fortress_Refreshed(object sender)
	{
		base.NeedRefresh = true;
	}
}
