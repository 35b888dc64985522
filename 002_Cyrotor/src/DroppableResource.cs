/*
 * Resource reward droppable: a resource name plus a quantity, passed to the receiving empire's
 * treasury when allocated. The name is the key for the ResourceDefinition, the GuiElement title
 * and the GUI symbol. The title and symbol are cached in fields after their first non-empty
 * result, and the tooltip class is derived from the resource type. Name and quantity are the whole
 * state for XML, binary form and equality. ToGuiString and ComputeDroppableTooltipContent build
 * display data from them.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class DroppableResource : Droppable, IDroppableWithRewardAllocation
{
    private string localizedResourceName;
    private string symbol;
    private string tooltipClass;
    private ResourceDefinition resourceDefinition;
    #region Constructors
    public DroppableResource()
    {
        // The other constructor leaves these caches at their defaults. The getters treat null and
        // empty alike through IsNullOrEmpty.
        this.localizedResourceName = string.Empty;
        this.symbol = string.Empty;
        this.resourceDefinition = null;
    }

    public DroppableResource(StaticString resourceName, int quantity)
    {
        this.ResourceName = resourceName;
        this.Quantity = quantity;
    }
    #endregion

    #region IDroppableWithRewardAllocation Members
    void IDroppableWithRewardAllocation.AllocateRewardTo(Empire empire, params object[] parameters)
    {
        if (empire == null)
        {
            throw new ArgumentNullException("empire");
        }

        var departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
        if (departmentOfTheTreasury != null)
        {
            // Passes the empire, name and quantity to the treasury's TryTransferResources. An
            // empire with no treasury department gets no transfer.
            departmentOfTheTreasury.TryTransferResources(empire, this.ResourceName, this.Quantity);
        }
    }
    #endregion

    #region IXmlSerializable Members
    public override void ReadXml(XmlReader reader)
    {
        // Reads the two child elements in the same order WriteXml writes them.
        reader.ReadStartElement();
        this.ResourceName = reader.ReadElementString("ResourceName");
        this.Quantity = reader.ReadElementString<int>("Quantity");
    }

    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteElementString("ResourceName", this.ResourceName);
        writer.WriteElementString<int>("Quantity", this.Quantity);
    }
    #endregion

    #region Properties
    public override string TooltipClass
    {
        get
        {
            // A value set through the setter, or derived earlier, wins. Otherwise Strategic maps
            // to StrategicResource and Luxury to LuxuryResource. Any other type leaves the field
            // empty, and the derivation runs again on the next get.
            if (string.IsNullOrEmpty(this.tooltipClass) && this.ResourceDefinition != null)
            {
                if (this.ResourceDefinition.ResourceType == ResourceDefinition.Type.Strategic)
                {
                    this.tooltipClass = "StrategicResource";
                }
                else if (this.ResourceDefinition.ResourceType == ResourceDefinition.Type.Luxury)
                {
                    this.tooltipClass = "LuxuryResource";
                }
            }
            return this.tooltipClass;
        }
        set
        {
            this.tooltipClass = value;
        }
    }
    [XmlIgnore]
    public StaticString GuiLocalizedName
    {
        get
        {
            return this.LocalizedResourceName;
        }
    }
    [XmlIgnore]
    public override string GUISymbol
    {
        get
        {
            return this.Symbol;
        }
    }
    [XmlIgnore]
    public ResourceDefinition ResourceDefinition
    {
        get
        {
            // Looked up on every get, with the field keeping only the last result. A value
            // assigned through the setter is replaced whenever ResourceName is non-empty.
            if (!string.IsNullOrEmpty(this.ResourceName))
            {
                var dataBase = Databases.GetDatabase<ResourceDefinition>(false);
                dataBase.TryGetValue(this.ResourceName, out this.resourceDefinition);
            }

            return this.resourceDefinition;
        }
        set
        {
            this.resourceDefinition = value;
        }
    }
    [XmlIgnore]
    public string LocalizedResourceName
    {
        get
        {
            // Localized GuiElement title, cached once non-empty. A missing element or an empty
            // title logs a warning and falls back to the raw resource name.
            if (string.IsNullOrEmpty(this.localizedResourceName))
            {
                IDatabase<Cyrotor.Unity.Gui.GuiElement> dataBase = Cyrotor.Unity.Framework.Databases.GetDatabase<Cyrotor.Unity.Gui.GuiElement>(false);
                GuiElement guiElement;
                if (dataBase != null && dataBase.TryGetValue(this.ResourceName, out guiElement))
                {
                    this.localizedResourceName = guiElement.Title;
                    this.localizedResourceName = AgeLocalizer.Instance.LocalizeString(this.localizedResourceName);
                }
                if (string.IsNullOrEmpty(this.localizedResourceName))
                {
                    Diagnostics.LogWarning("DroppableResource: Wasn't able find a localized name for '{0}'", new object[] { this.ResourceName });
                    this.localizedResourceName = this.ResourceName;
                }
            }
            return this.localizedResourceName;
        }
    }

    [XmlIgnore]
    public string Symbol
    {
        get
        {
            // Formatted once and cached. On failure a warning is logged and the field stays empty,
            // so each later get retries and warns again.
            if (string.IsNullOrEmpty(this.symbol))
            {
                var gameService = Services.GetService<IGuiService>();
                if (!gameService.TryFormatSymbol(this.ResourceName, ref this.symbol, true))
                {
                    Diagnostics.LogWarning("DroppableResource: Wasn't able to format symbol '{0}'", new object[] { this.ResourceName });
                }
            }

            return this.symbol;
        }
    }

    [XmlAttribute]
    public int Quantity { get; set; }

    /// <summary>
    /// XML stores the resource name in the Name attribute, the same attribute name
    /// DroppableReference uses for its key.
    /// </summary>
    [XmlAttribute("Name")]
    public string ResourceName { get; set; }
    #endregion

    #region Methods
    public override void Deserialize(BinaryReader reader)
    {
        // Quantity comes first, then the name; Serialize writes in the same order and the two must
        // match.
        this.Quantity = reader.ReadInt32();
        this.ResourceName = reader.ReadString();
    }

    public override bool Equals(IDroppable other)
    {
        if (!(other is DroppableResource))
        {
            return false;
        }

        DroppableResource droppableResource = other as DroppableResource;
        // Name and quantity must both match, so 10 of a resource does not equal 5 of the same
        // resource.
        return this.ResourceName == droppableResource.ResourceName && this.Quantity == droppableResource.Quantity;
    }

    public override void Serialize(BinaryWriter writer)
    {
        writer.Write(this.Quantity);
        writer.Write(this.ResourceName);
    }

    public override void ComputeDroppableTooltipContent(Empire empire, out string tooltipClass, out string tooltipContent, out object clientData)
    {
        // Luxury resources get tooltip data carrying the booster definition named "Booster" plus
        // the resource name; for example, resource Foo looks up BoosterFoo. The tooltip class then
        // comes from that data rather than from TooltipClass.
        if (this.ResourceDefinition != null && this.ResourceDefinition.ResourceType == ResourceDefinition.Type.Luxury)
        {
            ResourceTooltipData resourceTooltipData = new ResourceTooltipData(this.ResourceDefinition, empire);

            var boosterDefDatabase = Databases.GetDatabase<BoosterDefinition>(false);
            if (boosterDefDatabase != null)
            {
                resourceTooltipData.Constructible = boosterDefDatabase.GetValue("Booster" + this.ResourceDefinition.Name);
            }

            tooltipClass = resourceTooltipData.TooltipClass;
            tooltipContent = this.ResourceName;
            clientData = resourceTooltipData;
        }
        else
        {
            tooltipClass = this.TooltipClass;
            // With no tooltip class (resource not found, or neither strategic nor luxury) the
            // content is empty. Client data still carries the definition whenever one was found.
            if (string.IsNullOrEmpty(tooltipClass))
            {
                tooltipContent = string.Empty;
            }
            else
            {
                tooltipContent = this.ResourceName;
            }

            if (this.ResourceDefinition != null)
            {
                clientData = new ResourceTooltipData(this.ResourceDefinition, empire);
            }
            else
            {
                clientData = null;
            }
        }
    }

    public string ToGuiString()
    {
        // Space-separated quantity, symbol and localized name. For example, quantity 5 gives "5 ",
        // then the symbol, a space and the title.
        return this.Quantity.ToString() + " " + this.Symbol + " " + this.LocalizedResourceName;
    }

    public override string ToString()
    {
        // Reading Symbol here can trigger the symbol lookup and its warning.
        return string.Format("Droppable Resource (Name: '{0}', Quantity: {1}, Symbol: {2})", this.ResourceName, this.Quantity, this.Symbol);
    }
    #endregion
}
