/*
 * Fills an effects tooltip panel from one of three context kinds: a simulation property tooltip, a
 * resource tooltip or a diplomatic term. Each branch sets the title and value labels. It then asks
 * the shared effect parser to append modifier descriptions to one local list, which goes to the
 * effect mapper before the base show runs. An optional "DisplayValue" entry in the feature
 * description, read during deserialization, decides whether the property branch prints the numeric
 * value.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Runtime;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using SimulationEffect = Cyrotor.Unity.Gui.SimulationEffect;

public class PanelFeatureEffects_SimulationProperties : PanelFeatureEffects
{
    public AgePrimitiveLabel Value;
    /// <summary>
    /// Defaults to true, so the value line shows unless the feature description turns it off.
    /// </summary>
    private bool displayValue = true;
    protected override void DeserializeFeatureDescription(System.Xml.XmlElement featureDescription)
    {
        base.DeserializeFeatureDescription(featureDescription);
        // Only an element named "DisplayValue" is read; an empty or unparsable Value attribute
        // keeps the current setting.
        if (featureDescription.Name == "DisplayValue")
        {
            string attributeValue = featureDescription.GetAttribute("Value");
            bool parsedValue = false;
            if (!string.IsNullOrEmpty(attributeValue) && bool.TryParse(attributeValue, out parsedValue))
            {
                displayValue = parsedValue;
            }
        }
    }
    protected override IEnumerator OnShow(params object[] parameters)
    {
        List<SimulationEffect.EffectDescription> effectDescriptions = new List<SimulationEffect.EffectDescription>();
        if (context is SimulationPropertyTooltipData)
        {
            SimulationPropertyTooltipData data = context as SimulationPropertyTooltipData;
            Title.Text = data.Title;
            Value.Text = string.Empty;
            if (data.Context != null)
            {
                SimulationObject simulationObject = data.Context.GetSimulationObject();
                // Custom numeric format: 12.34 becomes "12.3" and 12 becomes "12"; the percent
                // form below multiplies by 100, so 0.25 becomes "25%".
                string format = "#####0.#";
                string unit = null;
                // The unit stays null if no symbol is found, which leaves only a trailing space
                // after the number.
                GuiService.TryFormatSymbol(data.Title, ref unit, true);
                // The title and value come from the simulation object only when the title names an
                // existing static string that the object holds as a property; otherwise the title
                // remains the raw data.Title.
                if (StaticString.Exists(data.Title) && simulationObject.ContainsProperty((StaticString)data.Title))
                {
                    GuiElement guiElement = null;
                    if (GuiService.GuiPanelHelper.TryGetGuiElement((StaticString)data.Title, out guiElement))
                    {
                        Title.Text = AgeLocalizer.Instance.LocalizeString(guiElement.Title);
                        if (guiElement is ExtendedGuiElement)
                        {
                            ExtendedGuiElement element = guiElement as ExtendedGuiElement;
                            if ((element.TooltipElement != null) && element.TooltipElement.Percent)
                            {
                                format = "#####0%";
                            }
                        }
                    }
                    else
                    {
                        // Without a GUI element, the localization key is built from the name, so
                        // "Food" looks up "%FoodTitle".
                        Title.Text = AgeLocalizer.Instance.LocalizeString("%" + data.Title + "Title");
                    }
                    if (displayValue)
                    {
                        Value.Text = simulationObject.GetPropertyValue((StaticString)data.Title).ToString(format) + ' ' + unit;
                        float stockBonus = data.StockBonus;
                        if (stockBonus != 0f)
                        {
                            AgePrimitiveLabel label = Value;
                            string labelText = label.Text;
                            // A positive bonus of 2.5 appends "(+2.5)" wrapped in the label's
                            // color and revert markup.
                            label.Text = labelText + "#12CA00#(" + ((stockBonus <= 0f) ? "-" : "+") + stockBonus.ToString() + ")#REVERT#";
                        }
                    }
                }
                // Each listed property adds its modifiers to the same list, with the inversion
                // flag looked up by the same index; this runs even when the title itself is not a
                // property.
                for (int i = 0; i < data.Properties.Length; i++)
                {
                    this.simulationEffectParser.ParseSimulationPropertyModifiers(simulationObject, data.Properties[i], effectDescriptions, data.IsPropertyInverted(i));
                }
            }
        }
        else if (context is ResourceTooltipData)
        {
            ResourceTooltipData resourceTooltipData = context as ResourceTooltipData;
            Title.Text = AgeLocalizer.Instance.LocalizeString((string)this.defaultEffects);
            Value.Text = string.Empty;
            StaticString name = StaticString.Empty;
            DepartmentOfTheTreasury departmentOfTheTreasury = resourceTooltipData.Empire.GetAgency<DepartmentOfTheTreasury>();
            // If no net resource name is found, the value stays empty and no effects are added.
            if (departmentOfTheTreasury.TryGetNetResourceName(resourceTooltipData.Empire, resourceTooltipData.ResourceName, out name, false))
            {
                string propertyName = null;
                GuiService.TryFormatSymbol(name, ref propertyName, true);
                Value.Text = resourceTooltipData.Empire.GetPropertyValue(name).ToString("#####0.#") + ' ' + propertyName;
                this.simulationEffectParser.ParseSimulationPropertyModifiers(resourceTooltipData.Empire, name, effectDescriptions, false);
            }
        }
        else if (context is GuiDiplomaticTerm)
        {
            GuiDiplomaticTerm guiDiplomaticTerm = context as GuiDiplomaticTerm;
            Title.Text = AgeLocalizer.Instance.LocalizeString((string)this.defaultEffects);
            Value.Text = string.Empty;
            Empire payingEmpire = guiDiplomaticTerm.GetPayingEmpire();
            Diagnostics.Assert(payingEmpire != null);
            // The other party is the provider unless the payer is the provider, in which case it
            // is the receiver.
            Empire otherEmpire = (payingEmpire != guiDiplomaticTerm.Term.EmpireWhichProvides) ? guiDiplomaticTerm.Term.EmpireWhichProvides : guiDiplomaticTerm.Term.EmpireWhichReceives;
            Diagnostics.Assert(otherEmpire != null);
            // The cost-reduction property is chosen per counterpart by its empire index and read
            // from the paying empire.
            PropertyStaticString diplomaticCostReductionFromEmpirePropertyName = DepartmentOfForeignAffairs.DiplomaticCostReductionFromEmpirePropertyNames[otherEmpire.Index];
            this.simulationEffectParser.ParseSimulationPropertyModifiers(payingEmpire, diplomaticCostReductionFromEmpirePropertyName, effectDescriptions, false);
        }
        // Runs for every context; a context matching no branch loads an empty list.
        this.EffectMapper.LoadEffects(effectDescriptions, true);
        yield return base.OnShow(parameters);
    }
}
