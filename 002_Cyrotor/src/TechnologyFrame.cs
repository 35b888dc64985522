using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// One technology on an era's disk (or on the orb unlocks' disk): its image and name, where its
/// GUI element places it, and the state it has for the empire (not available, available, in
/// research with the share of its cost already gathered, researched). Its button tells the screen
/// (the selection client) which technology the player picked.
/// </summary>
public class TechnologyFrame : MonoBehaviour
{
	public AgePrimitiveImage TechnologyImage;

	public AgePrimitiveLabel TechnologyTitle;

	public AgePrimitiveSector InProgressSector;

	public AgeTransform ResearchedGroup;

	public AgeTransform AvailableGroup;

	public AgeTransform Markup;

	public AgeControlButton Button;

	public Color ResearchedColor = Color.white;

	public Color AvailableColor = Color.white;

	public Color NotAvailableColor = new Color(0.5f, 0.5f, 0.5f, 1f);

	private AgeTransform ageTransform;

	public AgeTransform AgeTransform
	{
		get
		{
			if (this.ageTransform == null)
			{
				this.ageTransform = base.GetComponent<AgeTransform>();
			}
			return this.ageTransform;
		}
	}

	public TechnologyDefinition TechnologyDefinition { get; private set; }

	/// <summary>
	/// The technology's GUI element, which places it on the disk; null when it has none.
	/// </summary>
	public TechnologyGuiElement TechnologyGuiElement { get; private set; }

	public Empire Empire { get; private set; }

	public DepartmentOfScience.ConstructibleElement.State State { get; private set; }

	/// <summary>
	/// The share of the research cost already gathered (0 to 1) while the technology is researched.
	/// </summary>
	public float Progress { get; private set; }

	public bool SimpleMode { get; private set; }

	public void SetupTechnology(Empire empire, TechnologyDefinition technologyDefinition, GameObject client)
	{
		this.Empire = empire;
		this.TechnologyDefinition = technologyDefinition;
		this.TechnologyGuiElement = null;
		IGuiService guiService = Services.GetService<IGuiService>();
		GuiElement guiElement;
		if (guiService != null && guiService.GuiPanelHelper != null && guiService.GuiPanelHelper.TryGetGuiElement(technologyDefinition.Name, out guiElement))
		{
			this.TechnologyGuiElement = (guiElement as TechnologyGuiElement);
			if (this.TechnologyTitle != null)
			{
				this.TechnologyTitle.Text = guiElement.Title;
			}
		}
		if (this.TechnologyImage != null)
		{
			this.TechnologyImage.Image = DepartmentOfScience.GetTechnologyImage(technologyDefinition, GuiPanel.IconSize.Large);
		}
		if (this.AgeTransform != null && this.AgeTransform.AgeTooltip != null)
		{
			DepartmentOfScience.BuildTechnologyTooltip(technologyDefinition, empire, this.AgeTransform.AgeTooltip, MultipleConstructibleTooltipData.TechnologyState.Normal);
		}
		if (this.Button != null)
		{
			this.Button.OnActivateObject = client;
			this.Button.OnActivateMethod = "OnSelectTechnologyCB";
			this.Button.OnActivateDataObject = technologyDefinition;
		}
		this.ActivateMarkup(false);
	}

	/// <summary>
	/// Shows the state the technology has for the empire.
	/// </summary>
	public void Refresh(Empire empire, DepartmentOfScience.ConstructibleElement.State state)
	{
		this.Empire = empire;
		this.State = state;
		this.Progress = (state == DepartmentOfScience.ConstructibleElement.State.Researched) ? 1f : 0f;
		if (state == DepartmentOfScience.ConstructibleElement.State.InProgress)
		{
			this.Progress = this.ComputeProgress();
		}
		if (this.TechnologyImage != null)
		{
			switch (state)
			{
			case DepartmentOfScience.ConstructibleElement.State.Researched:
				this.TechnologyImage.TintColor = this.ResearchedColor;
				break;
			case DepartmentOfScience.ConstructibleElement.State.NotAvailable:
				this.TechnologyImage.TintColor = this.NotAvailableColor;
				break;
			default:
				this.TechnologyImage.TintColor = this.AvailableColor;
				break;
			}
		}
		if (this.ResearchedGroup != null)
		{
			this.ResearchedGroup.Visible = (state == DepartmentOfScience.ConstructibleElement.State.Researched);
		}
		if (this.AvailableGroup != null)
		{
			this.AvailableGroup.Visible = (state == DepartmentOfScience.ConstructibleElement.State.Available);
		}
		if (this.InProgressSector != null)
		{
			this.InProgressSector.AgeTransform.Alpha = (state == DepartmentOfScience.ConstructibleElement.State.InProgress) ? 1f : 0f;
			this.InProgressSector.MaxAngle = 360f * this.Progress;
		}
		if (this.TechnologyDefinition != null && this.AgeTransform != null && this.AgeTransform.AgeTooltip != null)
		{
			MultipleConstructibleTooltipData.TechnologyState tooltipState = (state == DepartmentOfScience.ConstructibleElement.State.Researched) ? MultipleConstructibleTooltipData.TechnologyState.Unlocked : MultipleConstructibleTooltipData.TechnologyState.Normal;
			DepartmentOfScience.BuildTechnologyTooltip(this.TechnologyDefinition, empire, this.AgeTransform.AgeTooltip, tooltipState);
		}
	}

	/// <summary>
	/// The simple mode shows only the technology's image: no title, no state marks.
	/// </summary>
	public void SetSimpleMode(bool simple)
	{
		this.SimpleMode = simple;
		if (this.TechnologyTitle != null)
		{
			this.TechnologyTitle.AgeTransform.Visible = !simple;
		}
		if (this.ResearchedGroup != null && simple)
		{
			this.ResearchedGroup.Visible = false;
		}
		if (this.AvailableGroup != null && simple)
		{
			this.AvailableGroup.Visible = false;
		}
	}

	/// <summary>
	/// A docked tooltip is put beside the frame; an undocked one follows the mouse.
	/// </summary>
	public void DockTooltip(bool dock)
	{
		AgeTooltip ageTooltip = (this.AgeTransform != null) ? this.AgeTransform.AgeTooltip : null;
		if (ageTooltip == null)
		{
			return;
		}
		ageTooltip.Anchor = dock ? this.AgeTransform : null;
		ageTooltip.AnchorMode = dock ? AgeTooltipAnchorMode.Default : AgeTooltipAnchorMode.FreeFollowMouse;
	}

	/// <summary>
	/// Shows the mark of the frame while the layout of the disk is edited.
	/// </summary>
	public void ActivateMarkup(bool activate)
	{
		if (this.Markup != null)
		{
			this.Markup.Visible = activate;
		}
	}

	private float ComputeProgress()
	{
		if (this.Empire == null || this.TechnologyDefinition == null)
		{
			return 0f;
		}
		DepartmentOfScience departmentOfScience = this.Empire.GetAgency<DepartmentOfScience>();
		if (departmentOfScience == null)
		{
			return 0f;
		}
		Construction construction = departmentOfScience.ResearchQueue.Get(this.TechnologyDefinition);
		if (construction == null)
		{
			construction = departmentOfScience.OrbUnlockQueue.Get(this.TechnologyDefinition);
		}
		IConstructionCost[] costs = this.TechnologyDefinition.Costs;
		if (construction == null || costs == null || costs.Length == 0 || construction.CurrentConstructionStock == null || construction.CurrentConstructionStock.Length == 0 || construction.CurrentConstructionStock[0] == null)
		{
			return 0f;
		}
		float cost = DepartmentOfTheTreasury.GetProductionCostWithBonus(this.Empire.SimulationObject, this.TechnologyDefinition, costs[0], true);
		if (cost <= 0f)
		{
			return 1f;
		}
		return Mathf.Clamp01(construction.CurrentConstructionStock[0].Stock / cost);
	}
}
