/*
 * Fills one row for a completed technology with a title, a small icon, a tooltip built on the
 * title and copied onto the icon, and a select button that sends the constructible's name to the
 * client's OnTechnologyEndedClickCB method.
 */
using Cyrotor;
using UnityEngine;

public class TechnologyEndedLine : MonoBehaviour
{
    public AgeControlButton SelectButton;
    public AgePrimitiveImage CompletedIcon;
    public AgePrimitiveLabel CompletedTitle;

    public void RefreshContent(ConstructibleElement constructible, Empire empire, GameObject client, DepartmentOfScience departmentOfScience)
    {
        var technology = constructible as TechnologyDefinition;

        // A constructible that isn't a technology logs an error, shows its name with an invalid
        // marker and clears the icon, leaving the tooltip and button unchanged.
        if (technology == null)
        {
            Diagnostics.LogError("Constructible {0} is not a TechnologyDefinition", constructible.Name);
            this.CompletedTitle.Text = "Invalid Technology " + constructible.Name;
            this.CompletedIcon.Image = null;
            return;
        }

        this.CompletedTitle.Text = DepartmentOfScience.GetTechnologyTitle(technology);
        this.CompletedIcon.Image = DepartmentOfScience.GetTechnologyImage(technology, GuiPanel.IconSize.Small);

        var tooltip = CompletedTitle.AgeTransform.AgeTooltip;
        DepartmentOfScience.BuildTechnologyTooltip(technology, empire, tooltip, MultipleConstructibleTooltipData.TechnologyState.Normal);
        this.CompletedIcon.AgeTransform.AgeTooltip.Copy(tooltip);
        this.SelectButton.OnActivateMethod = "OnTechnologyEndedClickCB";
        this.SelectButton.OnActivateObject = client;
        this.SelectButton.OnActivateData = constructible.Name;
    }
}
