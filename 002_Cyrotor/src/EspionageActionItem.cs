/*
 * Fills one espionage action row from a GuiInfiltrationActionGroup and an empire's treasury. A
 * group flagged Discard hides the row. Otherwise the row gets its title, description and icon, and
 * a cost line built from the shared InfiltrationAction context. The activate button is enabled by
 * the action's own affordability test, the level badge is tinted by group validity, and the button
 * is routed to the client's OnAction.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

public class EspionageActionItem : MonoBehaviour
{
    public void RefreshContent(Empire spyEmpire, GuiInfiltrationActionGroup group, InterpreterContext interpreterContext, GameObject client, DepartmentOfTheTreasury departmentOfTheTreasury, Unit spy)
    {
        IGuiService service = Services.GetService<IGuiService>();
        IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
        if (service != null)
        {
            AgeTransform.Visible = true;
            // The Discard flag wins over everything else: the row is made invisible and nothing
            // further is touched, including the badge and the button wiring.
            if (group.FailuresFlags.Count > 0 && group.FailuresFlags.Contains(ConstructionFlags.Discard))
            {
                AgeTransform.Visible = false;
                return;
            }
            if (group.GuiElement != null)
            {
                ActionTitle.Text = group.GuiElement.Title;
                ActionDescription.Text = GuiInfiltrationActionGroup.GenerateInfiltrationElementDescription(spyEmpire, group.CurrentAction, group.GuiElement);
                Texture2D texture;
                if (guiPanelHelper.TryGetTextureFromIcon(group.GuiElement, GuiPanel.IconSize.Large, out texture))
                {
                    this.SubcategoryImage.Image = texture;
                }
            }
            else
            {
                // Without a GuiElement the raw action name and a fixed placeholder description are
                // shown, and the icon keeps its previous image.
                ActionTitle.Text = group.CurrentAction.Name;
                ActionDescription.Text = "Missing GuiElement";
            }
            // Overall affordability comes from the action evaluated in the interpreter context; it
            // alone drives the button, while the per-resource checks below only mark single cost
            // entries.
            bool canAfford = group.CurrentAction.CanAfford(interpreterContext);
            if (departmentOfTheTreasury != null)
            {
                // Costs come from the static InfiltrationAction.Context, not from the group; with
                // no costs or no treasury the cost text is cleared and the button is enabled.
                if (InfiltrationAction.Context.ConstructionCosts != null && InfiltrationAction.Context.ConstructionCosts.Length > 0)
                {
                    System.Collections.Generic.List<string> costList = new System.Collections.Generic.List<string>();
                    for (int i = 0; i < InfiltrationAction.Context.ConstructionCosts.Length; i++)
                    {
                        ConstructionCost construction = InfiltrationAction.Context.ConstructionCosts[i];
                        // Each entry is the formatted amount followed by the resource symbol,
                        // prefixed with the tag when the treasury cannot cover that resource;
                        // entries are joined by single spaces.
                        string construction_text = (!departmentOfTheTreasury.CanAfford(construction.Value, construction.ResourceName) ? "#DF1010#" : string.Empty) + string.Format("{0}{1}", new object[]
                        {
                            GuiFormater.FormatGui(construction.Value, false, true, false, 1), service.FormatSymbol(construction.ResourceName)
                        });
                        costList.Add(construction_text);
                    }
                    this.ActionCost.Text = string.Join(" ", costList.ToArray());
                    this.ActivateButton.AgeTransform.Enable = canAfford;
                    // CannotAfford is added only when the group has no failure flags yet, so an
                    // existing reason is not joined by a second one and repeated refreshes add it
                    // once.
                    if (!canAfford && group.FailuresFlags.Count == 0)
                    {
                        group.FailuresFlags.Add("CannotAfford");
                    }
                }
                else
                {
                    this.ActionCost.Text = string.Empty;
                    this.ActivateButton.AgeTransform.Enable = true;
                }
            }
            else
            {
                this.ActionCost.Text = string.Empty;
                this.ActivateButton.AgeTransform.Enable = true;
            }
        }
        // Valid groups get the available color with black rank text, invalid ones the unavailable
        // color with white text.
        if (group.IsValid)
        {
            this.InfiltrationLevel.Background.TintColor = this.AvailableLevelColor;
            this.InfiltrationLevel.Rank.TintColor = Color.black;
        }
        else
        {
            this.InfiltrationLevel.Background.TintColor = this.UnavailableLevelColor;
            this.InfiltrationLevel.Rank.TintColor = Color.white;
        }
        this.InfiltrationLevel.Rank.Text = group.CurrentAction.Level.ToString();
        this.ActivateButton.OnActivateMethod = "OnAction";
        this.ActivateButton.OnActivateObject = client;
        this.ActivateButton.OnActivateDataObject = group.CurrentAction;
    }

    public AgeTransform AgeTransform;
    public AgePrimitiveImage SubcategoryImage;
    public InfiltrationLevel InfiltrationLevel;
    public AgePrimitiveLabel ActionTitle;
    public AgePrimitiveLabel ActionDescription;
    public AgeControlButton ActivateButton;
    public AgePrimitiveLabel ActionCost;
    public Color AvailableLevelColor;
    public Color UnavailableLevelColor;
}
