/*
 * Names one database entry of type T by its StaticString key and turns that key into display data.
 * The name is the only state that XML, binary serialization and equality use. GUISymbol and
 * LocalizedReferenceName look the name up in the GUI service and the GuiElement database, and
 * cache what they find in fields. FindReference fetches the T entry again on each call. Subclasses
 * pick T and add reward, tooltip or constraint behaviour on top.
 */
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.Xml.Serialization.Converters;

public abstract class DroppableReference<T> : Droppable where T : DatatableElement
{
    /// <summary>
    /// Cached formatted symbol. GUISymbol fills it and retries the lookup only while it is still
    /// null or empty.
    /// </summary>
    protected string symbol;
    private string localizedReferenceName;
    private T reference;

    public DroppableReference()
    {
    }

    public DroppableReference(string reference)
    {
        this.Name = (StaticString)reference;
    }

    #region IXmlSerializable Members
    /// <summary>
    /// Steps into the enclosing start element, then reads the single ReferenceName child. WriteXml
    /// writes only that child, so the element around it comes from the caller.
    /// </summary>
    public override void ReadXml(XmlReader reader)
    {
        reader.ReadStartElement();
        this.Name = (StaticString)reader.ReadElementString("ReferenceName");
    }

    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteElementString<StaticString>("ReferenceName", this.Name);
    }
    #endregion

    #region Properties
    [XmlIgnore]
    public StaticString GuiLocalizedName
    {
        get
        {
            return this.LocalizedReferenceName;
        }
    }

    [XmlIgnore]
    public override string GUISymbol
    {
        get
        {
            // A symbol is looked up once and then reused. A failed lookup leaves the field empty,
            // so the next get tries again.
            if (string.IsNullOrEmpty(this.symbol))
            {
                var gameService = Services.GetService<IGuiService>();
                // First tries to format the reference name itself as a symbol, with the result
                // going into this.symbol through the ref argument.
                if (!gameService.TryFormatSymbol(this.Name, ref this.symbol, true))
                {
                    // sometimes droppable are made from node id, and thus don't have symbols because they don't exist.
                    // we try to retrieve the symbol from the related database entry.
                    var element = this.FindReference();
                    // The fallback uses the category only for entries that implement
                    // ICategoryProvider. A missing entry, for which FindReference returns default,
                    // fails this type test and goes straight to the warning.
                    if (element is ICategoryProvider)
                    {
                        var provider = element as ICategoryProvider;
                        if (gameService.TryFormatSymbol(provider.Category, ref this.symbol, true))
                        {
                            return this.symbol;
                        }
                    }
                    // Reached when both lookups fail. The getter then returns whatever the failed
                    // calls left in the field.
                    Diagnostics.LogWarning("Cannot find the symbol for droppable: {0}", new object[] { this.Name });
                }
            }

            return this.symbol;
        }
    }

    [XmlIgnore]
    public virtual string LocalizedReferenceName
    {
        get
        {
            // Cached after the first non-empty result: the GuiElement stored under the same name
            // supplies a title, which is then localized.
            if (string.IsNullOrEmpty(localizedReferenceName))
            {
                var guiDataBase = Databases.GetDatabase<GuiElement>(false);
                GuiElement guiElement;
                if (guiDataBase != null && guiDataBase.TryGetValue(this.Name, out guiElement))
                {
                    this.localizedReferenceName = guiElement.Title;
                    this.localizedReferenceName = AgeLocalizer.Instance.LocalizeString(this.localizedReferenceName);
                }
                // With no GUI database, no matching element or an empty localized title, the raw
                // name is used instead. With an empty Name the cache stays empty and this runs on
                // every get.
                if (string.IsNullOrEmpty(this.localizedReferenceName))
                {
                    this.localizedReferenceName = this.Name;
                }
            }
            return this.localizedReferenceName;
        }
    }

    [XmlIgnore]
    public StaticString Name { get; private set; }

    /// <summary>
    /// XML attribute form of Name, converting between string and StaticString in both directions.
    /// </summary>
    [XmlAttribute("Name")]
    public string XmlSerializableName
    {
        get
        {
            return this.Name;
        }
        set
        {
            this.Name = (StaticString)value;
        }
    }
    #endregion

    #region Methods
    public override void Deserialize(BinaryReader reader)
    {
        this.Name = (StaticString)reader.ReadString();
    }

    public override bool Equals(IDroppable other)
    {
        // Two references are equal when both are DroppableReference of the same T and share a
        // name. The concrete subclass is not compared, and other droppable kinds are never equal.
        if (!(other is DroppableReference<T>))
        {
            return false;
        }

        DroppableReference<T> droppableReference = other as DroppableReference<T>;
        return this.Name == droppableReference.Name;
    }

    public override void Serialize(BinaryWriter writer)
    {
        // Writes only the name as a string, which Deserialize reads back with ReadString, so the
        // two must stay in step.
        writer.Write(this.Name);
    }

    /// <summary>
    /// Returns the referenced content.
    /// </summary>
    /// <returns></returns>
    public T FindReference()
    {
        // Returns default(T) in three cases: no name, no database of T loaded, or no entry under
        // the name. Callers must handle that result.
        if (StaticString.IsNullOrEmpty(this.Name))
        {
            return default(T);
        }

        IDatabase<T> dataBase = Databases.GetDatabase<T>(false);
        if (dataBase == null)
        {
            return default(T);
        }

        T result;
        if (dataBase.TryGetValue(this.Name, out result))
        {
            return result;
        }

        return default(T);
    }

    public override string ToString()
    {
        // An empty or null name prints as an empty string rather than failing.
        if (StaticString.IsNullOrEmpty(this.Name))
        {
            return string.Empty;
        }

        return this.Name.ToString();
    }
    #endregion

    #region Operators
    /// <summary>
    /// Gets the StaticString value of the <see cref="DroppableReference<DatatableElement>"/> instance.
    /// </summary>
    /// <param name="reference">Reference instance.</param>
    public static implicit operator StaticString(DroppableReference<T> reference)
    {
        // A null reference converts to null rather than throwing, so a missing reference can be
        // passed where a StaticString is expected.
        if (ReferenceEquals(reference, null) == true)
        {
            return null;
        }

        return reference.Name;
    }

    /// <summary>
    /// Gets the string value of the <see cref="DroppableReference<DatatableElement>"/> instance.
    /// </summary>
    /// <param name="reference">Reference instance.</param>
    public static implicit operator string(DroppableReference<T> reference)
    {
        if (ReferenceEquals(reference, null) == true)
        {
            return null;
        }

        // Unlike the StaticString conversion, an empty name becomes string.Empty here, while a
        // null reference still gives null.
        if (StaticString.IsNullOrEmpty(reference.Name))
        {
            return string.Empty;
        }

        return reference.Name.ToString();
    }
    #endregion
}
