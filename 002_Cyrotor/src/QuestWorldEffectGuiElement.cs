/*
 * Extends GuiElement with titles, a description and an icon collection read from XML, split
 * between removed and added effects.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation.Advanced;

public class QuestWorldEffectGuiElement : GuiElement
{
    [XmlElement]
    public string RemovedTitle { get; set; }

    [XmlElement]
    public string RemovedDescription { get; set; }

    [XmlElement]
    public string RemovedEffectsTitle { get; set; }

    [XmlElement]
    public string AddedEffectsTitle { get; set; }

    [XmlElement("RemovedIcons")]
    public GuiElementIconCollection RemovedIcons { get; set; }
}
