/*
 * Fills one notification row for a booster that has ended or was never used. Both public refresh
 * methods first run RefreshContent, which stores the definition, shows the first cost resource's
 * icon, a localized line and a tooltip, and sets the reactivate button. Each public method then
 * sets the button again for its own mode, giving it the client object and the row index as text.
 */
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;
public class BoosterEndedLine : MonoBehaviour
{
	public AgeTransform AgeTransform;
	public AgePrimitiveImage BoosterIcon;
	public AgePrimitiveLabel BoosterEffectLabel;
	public AgeControlButton ReactivateButton;
	public AgePrimitiveLabel ReactivateText;
	/// <summary>
	/// Set on each refresh and read by the reactivation checks in RefreshContentEnded.
	/// </summary>
	public BoosterDefinition BoosterDefinition
	{
		get;
		set;
	}
	/// <summary>
	/// Returns true for any definition whose serializable name lacks Strategic. For strategic ones
	/// with checkActive set, a null active list or an active booster of the same Name also passes.
	/// Otherwise it passes only while no strategic resource booster is active, so a different
	/// running one blocks it.
	/// </summary>
	public static bool StrategicBoosterConditionAreValid(Empire empire, BoosterDefinition boosterDefinition, bool checkActive = true)
	{
		if (!boosterDefinition.XmlSerializableName.Contains("Strategic"))
		{
			return true;
		}
		DepartmentOfPlanificationAndDevelopment departmentOfPlanificationAndDevelopment = empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
		if (checkActive)
		{
			Booster[] activeBoosters = departmentOfPlanificationAndDevelopment.GetActiveBoosters();
			if (activeBoosters == null)
			{
				return true;
			}
			if (Enumerable.Any(activeBoosters, (Booster match) => match.BoosterDefinition.Name == boosterDefinition.Name))
			{
				return true;
			}
		}
		return !departmentOfPlanificationAndDevelopment.IsThereSomeActiveStrategicResourceBooster();
	}
	/// <summary>
	/// Repeats the three checks after RefreshContent. Passing all of them enables the button with
	/// the reactivate text and wires up the client and index; failing any disables it with the
	/// cannot-reactivate text.
	/// </summary>
	public void RefreshContentEnded(Empire empire, BoosterDefinition boosterDefinition, GameObject client, int index)
	{
		this.RefreshContent(empire, boosterDefinition, client, index, true);
		if (DepartmentOfTheTreasury.CheckConstructiblePrerequisites(empire, this.BoosterDefinition, new string[]
		{
			ConstructionFlags.Prerequisite
		}) && empire.GetAgency<DepartmentOfTheTreasury>().CheckConstructibleInstantCosts(empire, this.BoosterDefinition) && BoosterEndedLine.StrategicBoosterConditionAreValid(empire, this.BoosterDefinition, true))
		{
			this.ReactivateButton.AgeTransform.Enable = true;
			this.ReactivateText.Text = "%NotificationBoosterEndedReactivate";
			this.ReactivateButton.OnActivateObject = client;
			this.ReactivateButton.OnActivateData = index.ToString();
			return;
		}
		this.ReactivateButton.AgeTransform.Enable = false;
		this.ReactivateText.Text = "%NotificationBoosterEndedCannotReactivate";
	}
	public void RefreshContentUnused(Empire empire, BoosterDefinition boosterDefinition, GameObject client, int index)
	{
		this.RefreshContent(empire, boosterDefinition, client, index, false);
		// Overrides what RefreshContent set, so an unused booster's button is always enabled with
		// the activate text, whatever the checks returned.
		this.ReactivateButton.AgeTransform.Enable = true;
		this.ReactivateText.Text = "%NotificationBoosterUnusedActivate";
		this.ReactivateButton.OnActivateObject = client;
		this.ReactivateButton.OnActivateData = index.ToString();
	}
	private void RefreshContent(Empire empire, BoosterDefinition boosterDefinition, GameObject client, int index, bool endedMode)
	{
		this.BoosterDefinition = boosterDefinition;
		// Only the first cost is read, so the definition needs at least one; its resource name
		// picks the icon, the label title and the tooltip.
		StaticString costResourceName = this.BoosterDefinition.Costs[0].ResourceName;
		IGuiService guiService = Services.GetService<IGuiService>();
		IGuiPanelHelper guiPanelHelper = guiService.GuiPanelHelper;
		GuiElement guiElement;
		if (guiPanelHelper.TryGetGuiElement(costResourceName, out guiElement))
		{
			Texture2D image;
			if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Large, out image))
			{
				this.BoosterIcon.Image = image;
			}
			if (endedMode)
			{
				this.BoosterEffectLabel.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%NotificationBoosterEndedLineFormat"), AgeLocalizer.Instance.LocalizeString(guiElement.Title));
			}
			else
			{
				this.BoosterEffectLabel.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%NotificationBoosterUnusedLineFormat"), AgeLocalizer.Instance.LocalizeString(guiElement.Title));
			}
			if (this.AgeTransform.AgeTooltip != null)
			{
				IDatabase<ResourceDefinition> database = Databases.GetDatabase<ResourceDefinition>(false);
				ResourceDefinition resourceDefinition;
				if (database.TryGetValue(costResourceName, out resourceDefinition))
				{
					ResourceTooltipData resourceTooltipData = new ResourceTooltipData(resourceDefinition, empire);
					IDatabase<BoosterDefinition> boosterDatabase = Databases.GetDatabase<BoosterDefinition>(false);
					// The key prefixes the resource name, e.g. a resource named X gives BoosterX;
					// only when it is found does the tooltip show booster state.
					DepartmentOfPlanificationAndDevelopment.ConstructibleElement booster = boosterDatabase.GetValue(new StaticString("Booster" + costResourceName));
					if (booster != null)
					{
						resourceTooltipData.Constructible = booster;
						resourceTooltipData.ShowBoosterState = true;
					}
					this.AgeTransform.AgeTooltip.Class = resourceTooltipData.TooltipClass;
					this.AgeTransform.AgeTooltip.Content = resourceDefinition.Name;
					this.AgeTransform.AgeTooltip.ClientData = resourceTooltipData;
				}
			}
		}
		// Enabled only if prerequisites, instant costs and the strategic rule all pass; the
		// caller's mode may then set the button again.
		if (DepartmentOfTheTreasury.CheckConstructiblePrerequisites(empire, this.BoosterDefinition, new string[]
		{
			ConstructionFlags.Prerequisite
		}) && empire.GetAgency<DepartmentOfTheTreasury>().CheckConstructibleInstantCosts(empire, this.BoosterDefinition) && BoosterEndedLine.StrategicBoosterConditionAreValid(empire, this.BoosterDefinition, true))
		{
			this.ReactivateButton.AgeTransform.Enable = true;
			this.ReactivateText.Text = "%NotificationBoosterEndedReactivate";
			this.ReactivateButton.OnActivateObject = client;
			this.ReactivateButton.OnActivateData = index.ToString();
			return;
		}
		this.ReactivateButton.AgeTransform.Enable = false;
		this.ReactivateText.Text = "%NotificationBoosterEndedCannotReactivate";
	}
}
