/*
 * Defines a terraform device type loaded from XML. It is a constructible element whose constructor
 * sets the TerraformDevice category and the ClassEmpire default class. It carries dismantle
 * defense, charge rate, activation threshold and range as XML elements, and it exposes its GUI
 * element looked up by name.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System.Xml.Serialization;
using Cyrotor.Unity.Simulation;

public class TerraformDeviceDefinition : ConstructibleElement, IGuiEntity
{
    public static readonly string ReadOnlyCategory = "TerraformDevice";

    public static readonly string ReadOnlyDefaultClass = "ClassEmpire";

    public TerraformDeviceDefinition()
    {
        this.Category = ReadOnlyCategory;
        this.DefaultClass = ReadOnlyDefaultClass;
    }

    GuiElement IGuiEntity.Gui
    {
        get
        {
            IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
            Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");
            GuiElement guiElement;
            // The lookup uses this definition's Name. When no element matches, the getter logs a
            // warning and returns whatever TryGetGuiElement left in guiElement.
            if (!guiPanelHelper.TryGetGuiElement(this.Name, out guiElement))
            {
                Diagnostics.LogWarning("Cannot find a GuiElement for the terraform device {0}", new object[]
				{
					this.Name
				});
            }
            return guiElement;
        }
    }

    [XmlElement]
    public int DismantleDefense
    {
        get;
        set;
    }

    [XmlElement]
    public float ChargesPerTurn
    {
        get;
        set;
    }

    [XmlElement]
    public float ChargesToActivate
    {
        get;
        set;
    }

    [XmlElement]
    public int TerraformRange
    {
        get;
        set;
    }
}
