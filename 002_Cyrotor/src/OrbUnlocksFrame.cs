/*
 * Shows an empire's orb unlock technologies as frames placed around the centre of a disk, with
 * background and foreground tiers that advance with the empire's number of winters. SetupFrame
 * must run first. It selects the technologies, creates and places one frame per technology,
 * records each frame by its definition and parses the season thresholds. Later, RefreshFrame
 * redraws every frame through the stored refresh delegate and picks the background tier.
 * RefreshProgression uses the same thresholds to reveal the foreground tiers.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class OrbUnlocksFrame : MonoBehaviour
{
	public Empire Empire { get; private set; }

	/// <summary>
	/// Only technologies whose GUI element names this era reference are shown.
	/// </summary>
	public static readonly string OrbUnlockEraDefinitionReference = "TechnologyEraDefinitionAutelOfAuriga";

	public AgeTransform AgeTransform;
	public AgeTransform TechnologiesContainer;
	public Transform TechnologyFramePrefab;
	public AgePrimitiveImage ProgressionBackground;
	public AgePrimitiveHistogramRadial ProgressionForeground;
	public AgeTransform ForegroundTier0;
	public AgeTransform ForegroundTier1;
	public AgeTransform ForegroundTier2;
	public float[] ProgressionStepsRadiuses;

	/// <summary>
	/// Set to half the frame's width and height at setup time; technology offsets are measured from
	/// this point.
	/// </summary>
	private Vector2 diskCenter;

	private AgeTransform.RefreshTableItem<TechnologyDefinition> refreshTechnologyDelegate;
	private Dictionary<TechnologyDefinition, TechnologyFrame> technologiesDictionnary;
	private GameObject selectionClient;

	public List<TechnologyDefinition> Technologies { get; private set; }

	/// <summary>
	/// Holds the winter counts at which each progression step starts, parsed from the registry in
	/// SetupFrame.
	/// </summary>
	private float[] progressionStepsSeasons;
	private int currentProgressionStep;

	public void RefreshFrame()
	{
		TechnologiesContainer.RefreshChildrenIList(this.Technologies, this.refreshTechnologyDelegate, true, false);
		var numberOfSeasons = this.Empire.GetPropertyBaseValue(SimulationProperties.NumberOfWinters);
		var newProgressionStep = this.currentProgressionStep;
		// Picks the last threshold reached but stops one short of the final entry. With thresholds
		// 0,5,10,15 and 20 winters, the background index is 2. If no threshold is reached, the
		// current step is kept.
		for (int i = 0; i < this.progressionStepsSeasons.Length - 1; i++)
		{
			if (numberOfSeasons >= this.progressionStepsSeasons[i])
			{
				newProgressionStep = i;
			}
		}
		this.ProgressionBackground.Image = AgeManager.Instance.FindDynamicTexture("Gui/DynamicBitmaps/Backdrop/OrbUnlocksTreeBackgroundTier" + newProgressionStep, false);
	}

	public AgeTransform GetTechnologyAgeTransform(TechnologyDefinition definition)
	{
		// Throws KeyNotFoundException for a definition that SetupFrame did not add.
		return this.technologiesDictionnary[definition].AgeTransform;
	}

	public void RefreshProgression()
	{
		var numberOfSeasons = this.Empire.GetPropertyBaseValue(SimulationProperties.NumberOfWinters);
		var newProgressionStep = this.currentProgressionStep;
		// Scans every threshold: with 0,5,10,15 and 7 winters the step is 1, and with 20 winters
		// it is 3.
		for (int i = 0; i < this.progressionStepsSeasons.Length; i++)
		{
			if (numberOfSeasons >= this.progressionStepsSeasons[i])
			{
				newProgressionStep = i;
			}
		}
		if (newProgressionStep != this.currentProgressionStep)
		{
			this.currentProgressionStep = newProgressionStep;
		}
		// Tiers are revealed cumulatively. Step 0 or a step above 3 changes nothing, and no tier
		// is hidden here.
		switch (this.currentProgressionStep)
		{
			case 1:
				this.ForegroundTier0.Visible = true;
				break;
			case 2:
				this.ForegroundTier0.Visible = true;
				this.ForegroundTier1.Visible = true;
				break;
			case 3:
				this.ForegroundTier0.Visible = true;
				this.ForegroundTier1.Visible = true;
				this.ForegroundTier2.Visible = true;
				break;
		}
	}

	public void SetupFrame(Empire empire, GameObject client)
	{
		this.selectionClient = client;
		this.Empire = empire;
		diskCenter.Set(0.5f * this.AgeTransform.Width, 0.5f * this.AgeTransform.Height);

		this.technologiesDictionnary = new Dictionary<TechnologyDefinition, TechnologyFrame>();

		IGuiPanelHelper helper = Services.GetService<IGuiService>().GuiPanelHelper;
		Diagnostics.Assert(helper != null, "Unable to access GuiPanelHelper");

		this.Technologies = new List<TechnologyDefinition>();
		IDatabase<DepartmentOfScience.ConstructibleElement> database = Databases.GetDatabase<DepartmentOfScience.ConstructibleElement>(false);
		// Keeps a constructible only if it is a visible TechnologyDefinition that passes the
		// prerequisite check with ConstructionFlags.Discard and has a TechnologyGuiElement in the
		// orb unlock era.
		foreach (DepartmentOfScience.ConstructibleElement current in database.GetValues())
		{
			TechnologyDefinition technologyDefinition = current as TechnologyDefinition;
			if (technologyDefinition == null)
			{
				continue;
			}
			if (technologyDefinition.Visibility == TechnologyDefinitionVisibility.Hidden)
			{
				continue;
			}
			if (!DepartmentOfTheTreasury.CheckConstructiblePrerequisites(this.Empire, current, ConstructionFlags.Discard))
			{
				continue;
			}
			GuiElement guiElement;
			if (!helper.TryGetGuiElement(technologyDefinition.Name, out guiElement))
			{
				continue;
			}
			TechnologyGuiElement technologyGuiElement = guiElement as TechnologyGuiElement;
			if (technologyGuiElement == null)
			{
				continue;
			}
			if (technologyGuiElement.TechnologyEraReference != OrbUnlockEraDefinitionReference)
			{
				continue;
			}
			this.Technologies.Add(technologyDefinition);
		}
		// Children are reserved first so each technology has an item. SetupTechnology runs once
		// per item, and only after that is the refresh delegate stored for RefreshFrame.
		this.TechnologiesContainer.ReserveChildren(this.Technologies.Count, this.TechnologyFramePrefab, "Item");
		this.TechnologiesContainer.RefreshChildrenIList(this.Technologies, new AgeTransform.RefreshTableItem<TechnologyDefinition>(this.SetupTechnology), true, false);
		this.refreshTechnologyDelegate = new AgeTransform.RefreshTableItem<TechnologyDefinition>(this.RefreshTechnology);

		// The registry value is a comma-separated list of winter counts, so "0,5,10" becomes three
		// thresholds; float.Parse throws on any entry that is not a number.
		string[] stepsSeasons =  Runtime.Registry.GetValue("Gameplay/Ancillaries/Orb/OrbUnlocksProgressionSteps").Split(',');
		this.currentProgressionStep = 0;
		this.progressionStepsSeasons = new float[stepsSeasons.Length];
		for (int i = 0; i < stepsSeasons.Length; i++)
		{
			this.progressionStepsSeasons[i] = float.Parse(stepsSeasons[i]);
		}
		this.RefreshProgression();


	}

	public void SetSimpleMode(bool simple)
	{
		List<TechnologyFrame> components = this.TechnologiesContainer.GetChildren<TechnologyFrame>(true);
		for (int i = 0; i < components.Count; i++)
		{
			components[i].SetSimpleMode(simple);
			// Tooltips are docked only in full mode.
			components[i].DockTooltip(!simple);
		}
	}

	private void RefreshTechnology(AgeTransform tableitem, TechnologyDefinition technologyDefinition, int index)
	{
		TechnologyFrame component = tableitem.GetComponent<TechnologyFrame>();
		DepartmentOfScience agency = this.Empire.GetAgency<DepartmentOfScience>();
		component.Refresh(this.Empire, agency.GetTechnologyState(technologyDefinition));
	}

	/// <summary>
	/// Registers the frame under its definition, so a duplicate definition makes Dictionary.Add
	/// throw.
	/// </summary>
	private void SetupTechnology(AgeTransform tableitem, TechnologyDefinition technologyDefinition, int index)
	{
		TechnologyFrame component = tableitem.GetComponent<TechnologyFrame>();

		this.technologiesDictionnary.Add(technologyDefinition, component);

		component.SetupTechnology(this.Empire, technologyDefinition, this.selectionClient);
		component.name = technologyDefinition.Name;
		if (component.TechnologyGuiElement != null)
		{
			// Adds the GUI element offset, scaled by HighDefinitionFactor in high definition, to
			// the disk centre, then subtracts half the frame size to centre the frame. For
			// example, a centre of 200, an offset of 50 and a width of 40 give X = 230.
			component.AgeTransform.X = diskCenter.x + (!AgeUtils.HighDefinition ? component.TechnologyGuiElement.X : (component.TechnologyGuiElement.X*AgeUtils.HighDefinitionFactor));
			component.AgeTransform.Y = diskCenter.y + (!AgeUtils.HighDefinition ? component.TechnologyGuiElement.Y : (component.TechnologyGuiElement.Y*AgeUtils.HighDefinitionFactor));
			component.AgeTransform.X -= 0.5f * component.AgeTransform.Width;
			component.AgeTransform.Y -= 0.5f * component.AgeTransform.Height;
		}
		else
		{
			// Without a GUI element, the frame is centred on the disk and an error is logged.
			Diagnostics.LogError("The Orb Unlock {0} doesn't have a TechnologyGuiElement", new object[]
			{
				technologyDefinition.Name
			});
			component.AgeTransform.X = diskCenter.x;
			component.AgeTransform.Y = diskCenter.y;
			component.AgeTransform.X -= 0.5f * component.AgeTransform.Width;
			component.AgeTransform.Y -= 0.5f * component.AgeTransform.Height;
		}
		// The in-progress sector starts fully transparent, and activating the button calls
		// OnSelectOrbUnlockCB.
		component.InProgressSector.AgeTransform.Alpha = 0f;
		component.Button.OnActivateMethod = "OnSelectOrbUnlockCB";
	}
}
