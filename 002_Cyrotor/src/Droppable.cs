/*
 * Base class for reward entries that a Droplist can yield. It supplies the Weight and
 * CanHaveDuplicate defaults and tooltip plumbing, and leaves XML and binary reading and writing to
 * each subclass. ToGuiString builds display text from a localized template keyed on the runtime
 * type name, filling in placeholders from the instance's own public properties.
 */
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

public abstract class Droppable : Cyrotor.Xml.Serialization.IXmlSerializable, IBinarySerializable, IDroppable
{
    /// <summary>
    /// Weight defaults to 1, so entries without a Weight attribute count equally in a Droplist's
    /// weighted roll.
    /// </summary>
    public Droppable()
    {
        this.CanHaveDuplicate = true;
        this.Weight = 1;
    }

    public virtual void ComputeDroppableTooltipContent(Empire empire, out string tooltipClass, out string tooltipContent, out object clientData)
    {
        tooltipClass = string.Empty;
        tooltipContent = string.Empty;
        clientData = null;
    }

    public void ComputeDroppableTooltipContent(AgeTooltip tooltip, Empire empire)
    {
        string tooltipClass;
        string tooltipContent;
        object clientData;
        this.ComputeDroppableTooltipContent(empire, out tooltipClass, out tooltipContent, out clientData);
        tooltip.Class = tooltipClass;
        tooltip.Content = tooltipContent;
        tooltip.ClientData = clientData;
    }

    public abstract void Deserialize(BinaryReader reader);

    /// <summary>
    /// Base droppables never compare equal, so a subclass has to override this to be matched
    /// against another droppable.
    /// </summary>
    public virtual bool Equals(IDroppable other)
    {
        return false;
    }

    public abstract void ReadXml(XmlReader reader);

    public abstract void Serialize(BinaryWriter writer);

    /// <summary>
    /// Looks up the localization key "%" plus the runtime class name and replaces each {Name} with
    /// the value of the public instance property of that name, matched case-insensitively. An
    /// unknown or null property becomes an empty string.
    /// </summary>
    public string ToGuiString()
    {
        Type type = base.GetType();
        string localizationKey = "%" + type.Name;
        string text = AgeLocalizer.Instance.LocalizeString(localizationKey);
        // After each replacement the search starts again from the beginning. Replace removes every
        // copy of the same placeholder at once, and an unclosed brace ends the loop with the
        // remaining text left as is.
        int openIndex = text.IndexOf('{');
        while (openIndex != -1)
        {
            int closeIndex = text.IndexOf('}', openIndex);
            if (closeIndex == -1)
            {
                break;
            }
            string placeholder = text.Substring(openIndex, closeIndex - openIndex + 1);
            string propertyName = text.Substring(openIndex + 1, closeIndex - openIndex - 1);
            string replacement = string.Empty;
            PropertyInfo property = type.GetProperty(propertyName, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public);
            if (property != null)
            {
                object value = property.GetValue(this, null);
                if (value != null)
                {
                    replacement = value.ToString();
                }
            }
            text = text.Replace(placeholder, replacement);
            openIndex = text.IndexOf('{');
        }
        // An empty localization result falls back to the raw key, so callers always get non-empty
        // text.
        if (string.IsNullOrEmpty(text))
        {
            Diagnostics.LogWarning("QuestReward: Wasn't able to find a localized string for droppable '{0}'.", new object[] { localizationKey });
            text += localizationKey;
        }
        return text;
    }

    public abstract void WriteXml(XmlWriter writer);

    public virtual string GUISymbol
    {
        get
        {
            return string.Empty;
        }
    }

    [XmlAttribute]
    public bool CanHaveDuplicate
    {
        get;
        set;
    }

    [XmlAttribute]
    public int Weight
    {
        get;
        set;
    }

    public virtual string TooltipClass
    {
        get;
        set;
    }
}
