/*
 * Shows one oceanic region as a sortable line with its name, its owner and, when the related
 * downloadable content is shared, a table of the region's fortresses. Bind stores the empire,
 * region and selection client and fetches the game services. RefreshContent fills the widgets, and
 * UpdateFortress fills each fortress row. Unbind, also run from OnDestroy, clears that state,
 * destroys the fortress rows and clears GuiSimulation.Instance. The three string properties give
 * sort keys read from the filled widgets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.Simulation;
using UnityEngine;

public class OceanicRegionLine : SortedLine
{
	public AgePrimitiveLabel RegionTitle;

	public AgePrimitiveImage RegionBackground;

	public AgePrimitiveLabel OwnerLabel;

	public AgePrimitiveImage OwnerBackground;

	public AgePrimitiveImage NoOwnerIcon;

	public AgeTransform FortressesTable;

	public Transform FortressPrefab;

	public AgeControlToggle SelectionToggle;

	public static Region CurrentOceanicRegion;

	/// <summary>
	/// Number of fortress rows as text. Like the two keys below, it returns the fixed text ZZZZZZZ
	/// when no region is bound, so unbound lines compare after ordinary names alphabetically.
	/// </summary>
	public string FortressQuantity
	{
		get
		{
			if (this.OceanicRegion != null)
			{
				// Counts the rows created by the last RefreshContent, so the value is only current
				// after a refresh.
				return this.FortressesTable.GetChildren().Count.ToString();
			}
			return "ZZZZZZZ";
		}
	}

	public string OceanicRegionName
	{
		get
		{
			if (this.OceanicRegion != null)
			{
				return this.RegionTitle.Text;
			}
			return "ZZZZZZZ";
		}
	}

	public string OwnerName
	{
		get
		{
			if (this.OceanicRegion != null)
			{
				return this.OwnerLabel.Text;
			}
			return "ZZZZZZZ";
		}
	}

	/// <summary>
	/// Asserts when the component is missing but returns null anyway.
	/// </summary>
	public override AgeTransform AgeTransform
	{
		get
		{
			AgeTransform component = base.GetComponent<AgeTransform>();
			{
				if (component == null)
				{
					Cyrotor.Diagnostics.Assert(component != null, "The OceanicRegionLine does not contain a AgeTransform component");
				}
			}
			return component;
		}
	}

	public Empire Empire
	{
		get;
		private set;
	}

	public Region OceanicRegion
	{
		get;
		private set;
	}

	public IComparable Comparable
	{
		get;
		set;
	}

	public PlayerController PlayerController
	{
		get;
		private set;
	}

	public IWorldPositionningService WorldPositionningService
	{
		get;
		set;
	}

	private GameObject selectionClient;

	private AgeTransform.RefreshTableItem<Fortress> updateFortressDelegate;

	/// <summary>
	/// Rebinding first unbinds the previous region so its fortress rows are destroyed. The row
	/// refresh delegate is created here, so RefreshContent must follow Bind.
	/// </summary>
	public void Bind(Empire empire, Region oceanicRegion, GameObject client)
	{
		if (this.OceanicRegion != null)
		{
			this.Unbind();
		}
		this.Empire = empire;
		this.OceanicRegion = oceanicRegion;
		this.selectionClient = client;
		IGameService service = Services.GetService<IGameService>();
		this.PlayerController = service.Game.Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
		this.WorldPositionningService = service.Game.Services.GetService<IWorldPositionningService>();
		this.updateFortressDelegate = new AgeTransform.RefreshTableItem<Fortress>(this.UpdateFortress);
	}

	public void Unbind()
	{
		this.updateFortressDelegate = null;
		this.PlayerController = null;
		this.WorldPositionningService = null;
		if (this.Empire != null)
		{
			this.Empire = null;
		}
		if (this.OceanicRegion != null)
		{
			this.OceanicRegion = null;
		}
		this.selectionClient = null;
		this.FortressesTable.DestroyAllChildren();
		// Clears the global GuiSimulation.Instance, not only data owned by this line.
		GuiSimulation.Instance.Clear();
	}

	public void RefreshContent()
	{
		if (this.OceanicRegion != null)
		{
			IGuiService guiService = Services.GetService<IGuiService>();
			Cyrotor.Unity.Gui.IGuiPanelHelper guiPanelHelper = guiService.GuiPanelHelper;
			Cyrotor.Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");
			this.RegionTitle.Text = this.OceanicRegion.LocalizedName;
			// Starts from the unowned look: owner label hidden, no-owner icon shown, and a black
			// tint at 75% opacity.
			this.OwnerLabel.AgeTransform.Visible = false;
			this.OwnerLabel.Text = string.Empty;
			this.NoOwnerIcon.AgeTransform.Visible = true;
			this.RegionBackground.TintColor = new Color(0f, 0f, 0f, 0.75f);
			if (this.OceanicRegion.Owner != null)
			{
				this.OwnerLabel.AgeTransform.Visible = true;
				this.OwnerLabel.Text = GuiEmpire.Colorize(this.OceanicRegion.Owner, GuiEmpire.GetFactionSymbolString(this.OceanicRegion.Owner, this.Empire));
				this.NoOwnerIcon.AgeTransform.Visible = false;
				// Only a region owned by the bound empire takes that empire's colour; regions held
				// by other owners keep the dark tint.
				if (this.OceanicRegion.Owner == this.Empire)
				{
					this.RegionBackground.TintColor = this.OceanicRegion.Owner.Color;
				}
			}
			this.OwnerBackground.TintColor = this.RegionBackground.TintColor;
			IDownloadableContentService downloadableContentService = Services.GetService<IDownloadableContentService>();
			// Fortresses are listed only when this content is shared and the region's naval empire
			// has a PirateCouncil; otherwise the table keeps its earlier rows.
			if (downloadableContentService.IsShared(DownloadableContent16.ReadOnlyName))
			{
				PirateCouncil agency = this.OceanicRegion.NavalEmpire.GetAgency<PirateCouncil>();
				if (agency != null)
				{
					List<Fortress> regionFortresses = agency.GetRegionFortresses(this.OceanicRegion);
					// Reserves one row per fortress from FortressPrefab, then fills each row
					// through updateFortressDelegate, which is UpdateFortress.
					this.FortressesTable.ReserveChildren(regionFortresses.Count, this.FortressPrefab, "Fortress");
					this.FortressesTable.RefreshChildrenIList<Fortress>(regionFortresses, this.updateFortressDelegate, false, false);
				}
			}
		}
	}

	protected virtual void OnDestroy()
	{
		this.Unbind();
	}

	private void UpdateFortress(AgeTransform tableitem, Fortress fortress, int index)
	{
		tableitem.StartNewMesh = true;
		FortressLine fortressLine = tableitem.GetComponent<FortressLine>();
		fortressLine.Bind(fortress, this.Empire, this.selectionClient, true);
		fortressLine.AgeTransform.Enable = true;
		// Row height is 32, scaled in high definition; a factor of 1.5 gives 48.
		fortressLine.AgeTransform.Height = ((!AgeUtils.HighDefinition) ? 32f : (32f * AgeUtils.HighDefinitionFactor));
		if (fortressLine.Backdrop != null)
		{
			fortressLine.Backdrop.AgeTransform.Visible = true;
			// The backdrop is only tinted when the fortress has an occupant; otherwise it keeps
			// its current tint.
			if (fortress.Occupant != null)
			{
				fortressLine.Backdrop.TintColor = fortress.Occupant.Color;
			}
		}
		if (fortressLine.GarrisonShortcutButton != null)
		{
			fortressLine.GarrisonShortcutButton.AgeTransform.Visible = true;
		}
		fortressLine.RefreshContent();
	}
}
