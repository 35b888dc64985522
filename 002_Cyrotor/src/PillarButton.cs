/*
 * Represents a button for one pillar. SetContent stores the pillar, empire and client, enables the
 * button from the treasury's buyout-cost check, fills in the tooltip and loads the icon. Clicking
 * sends the pillar to the client, and UnsetContent clears all three references.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class PillarButton : MonoBehaviour
{
	public AgeControlButton InvokeButton;

	public AgePrimitiveImage IconImage;

	public PillarDefinition PillarDefinition { get; private set; }

	public Empire Empire { get; private set; }

	private GameObject client;

	public AgeTransform AgeTransform
	{
		get
		{
			// Looked up on every access; a missing component trips the assertion and null is
			// returned.
			AgeTransform component = base.GetComponent<AgeTransform>();
			if (component == null)
			{
				Diagnostics.Assert(component != null, "The PillarButton does not contain a AgeTransform component");
			}
			return component;
		}
	}

	public void SetContent(PillarDefinition pillarDefinition, Empire empire, GameObject client)
	{
		// A null empire leaves any previously set content in place.
		if (empire == null)
		{
			return;
		}
		this.PillarDefinition = pillarDefinition;
		this.Empire = empire;
		this.client = client;
		DepartmentOfTheTreasury departmentOfTheTreasury = this.Empire.GetAgency<DepartmentOfTheTreasury>();
		ConstructionResourceStock[] buyoutCost;
		// The button is enabled only when GetInstantConstructionResourceCostForBuyout returns true
		// for this pillar.
		bool enable = departmentOfTheTreasury.GetInstantConstructionResourceCostForBuyout(empire, this.PillarDefinition, out buyoutCost);
		this.AgeTransform.Enable = enable;
		this.AgeTransform.AgeTooltip.Content = this.PillarDefinition.Name;
		this.AgeTransform.AgeTooltip.Class = "PillarDefinition";
		this.AgeTransform.AgeTooltip.ClientData = new ConstructibleTooltipData(this.Empire, this.Empire, this.PillarDefinition);
		this.ShowIcon();
	}

	public void UnsetContent()
	{
		this.client = null;
		this.Empire = null;
		this.PillarDefinition = null;
	}

	public void OnInvokePillarCB(GameObject obj = null)
	{
		// After UnsetContent there is no client, so clicks do nothing.
		if (this.client != null)
		{
			this.client.SendMessage("OnInvokePillar", this.PillarDefinition);
		}
	}

	private void ShowIcon()
	{
		IGuiPanelHelper helper = Services.GetService<IGuiService>().GuiPanelHelper;
		Diagnostics.Assert(helper != null, "Unable to access GuiPanelHelper");
		GuiElement guiElement;
		// Without a GUI element, a warning is logged and the icon keeps its previous image; the
		// image also stays unchanged when no small icon texture is found.
		if (!helper.TryGetGuiElement(this.PillarDefinition.Name, out guiElement))
		{
			Diagnostics.LogWarning("Cannot find a GuiElement for the {0} GuiElement", new object[]
			{
				this.PillarDefinition.Name
			});
			return;
		}
		Texture2D image;
		if (helper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
		{
			this.IconImage.Image = image;
		}
	}
}
