/*
 * Reward entry that names a constructible blueprint on top of the technology reference of its base
 * class. The blueprint name is appended after the base data in both XML and binary form. The item
 * definition, display name and GUI symbol are looked up lazily from the databases and GUI service
 * and cached for later calls.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

public class DroppableBlueprint : DroppableReferenceTechnology
{
    private string localizedBlueprintName;

    private ItemDefinition itemDefinition;

    public DroppableBlueprint()
    {
        // Blueprints default to the ItemDefinition tooltip class and, unlike the base default, do
        // not allow duplicates.
        this.TooltipClass = "ItemDefinition";
        this.itemDefinition = null;
        this.CanHaveDuplicate = false;
    }

    public override void ComputeDroppableTooltipContent(Empire empire, out string tooltipClass, out string tooltipContent, out object clientData)
    {
        tooltipClass = this.TooltipClass;
        tooltipContent = this.ConstructibleName;
        clientData = null;
        if (this.ItemDefinition != null)
        {
            clientData = new ConstructibleTooltipData(empire, null, this.ItemDefinition);
        }
    }

    /// <summary>
    /// The base technology data comes first and the name second, matching the order in Serialize.
    /// The two methods must keep the same order or the stream will be misread.
    /// </summary>
    public override void Deserialize(BinaryReader reader)
    {
        base.Deserialize(reader);
        this.ConstructibleName = reader.ReadString();
    }

    /// <summary>
    /// Only the blueprint names are compared, so two blueprints with the same name count as equal
    /// whatever their base data holds.
    /// </summary>
    public override bool Equals(IDroppable other)
    {
        if (!(other is DroppableBlueprint))
        {
            return false;
        }
        return this.XmlSerializableBlueprintName == (other as DroppableBlueprint).XmlSerializableBlueprintName;
    }

    public override string ToString()
    {
        return string.Format("Droppable Blueprint (Technology Name: {0}, Blueprint Name: {1})", this.Name, this.ConstructibleName);
    }

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
        this.XmlSerializableBlueprintName = reader.ReadElementString("XmlSerializableBlueprintName");
    }

    public override void Serialize(BinaryWriter writer)
    {
        base.Serialize(writer);
        writer.Write((string)this.ConstructibleName);
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
        writer.WriteElementString("XmlSerializableBlueprintName", this.XmlSerializableBlueprintName);
    }

    [XmlAttribute("ConstructibleName")]
    public string XmlSerializableBlueprintName
    {
        get;
        set;
    }

    [XmlIgnore]
    public StaticString ConstructibleName
    {
        get
        {
            return this.XmlSerializableBlueprintName;
        }
        private set
        {
            this.XmlSerializableBlueprintName = value;
        }
    }

    [XmlIgnore]
    public StaticString GuiLocalizedConstructibleName
    {
        get
        {
            // Resolves the name through the GuiElement title and the localizer, and falls back to
            // the raw constructible name when nothing is found. A non-empty result is cached and
            // never refreshed.
            if (string.IsNullOrEmpty(this.localizedBlueprintName))
            {
                IDatabase<GuiElement> database = Databases.GetDatabase<GuiElement>(false);
                GuiElement guiElement;
                if (database != null && database.TryGetValue(this.ConstructibleName, out guiElement))
                {
                    this.localizedBlueprintName = guiElement.Title;
                    this.localizedBlueprintName = AgeLocalizer.Instance.LocalizeString(this.localizedBlueprintName);
                }
                if (string.IsNullOrEmpty(this.localizedBlueprintName))
                {
                    this.localizedBlueprintName = this.ConstructibleName;
                }
            }
            return this.localizedBlueprintName;
        }
    }

    [XmlIgnore]
    public override string GUISymbol
    {
        get
        {
            // Formats the symbol from the Name of the first ItemCategory descriptor of the item
            // definition. Once the symbol is set it is reused, and a failed format leaves it empty
            // so it is tried again on the next read.
            if (string.IsNullOrEmpty(base.symbol) && this.ItemDefinition != null)
            {
                SimulationDescriptor itemCategoryDescriptor = this.ItemDefinition.Descriptors.FirstOrDefault(match => match.Type == (StaticString)"ItemCategory");
                if (itemCategoryDescriptor != null)
                {
                    IGuiService guiService = Services.GetService<IGuiService>();
                    if (!guiService.TryFormatSymbol(itemCategoryDescriptor.Name, ref base.symbol, true))
                    {
                        Diagnostics.LogWarning("DroppableBlueprint: Wasn't able to format symbol '{0}'", new object[] { itemCategoryDescriptor.Name });
                    }
                }
            }
            return base.symbol;
        }
    }

    [XmlIgnore]
    public ItemDefinition ItemDefinition
    {
        get
        {
            // A failed lookup leaves the field null, so the database is queried again on each read
            // until the name resolves.
            if (this.itemDefinition == null && !string.IsNullOrEmpty(this.ConstructibleName))
            {
                IDatabase<ItemDefinition> database = Databases.GetDatabase<ItemDefinition>(false);
                Diagnostics.Assert(database != null);
                database.TryGetValue(this.ConstructibleName, out this.itemDefinition);
            }
            return this.itemDefinition;
        }
        set
        {
            this.itemDefinition = value;
        }
    }
}
