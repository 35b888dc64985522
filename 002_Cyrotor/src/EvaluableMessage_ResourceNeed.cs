/*
 * Records which resources are missing for a referenced item, plus optional expected buyout unit
 * prices. Serialization is versioned. WriteXml writes version 3: two reference attributes, then
 * the base state, then a MissingResources element and an ExpectedBuyoutUnitPrices element, each
 * with a Count attribute and one child per entry. ReadXml follows the same layout, reading as much
 * as the saved version contains. Data older than version 2 is cancelled after the base state is
 * read. UpdateResourceNeeds is the path for each turn: it renews interest, replaces the
 * missing-resource entries and resets the timeout to 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using static Cyrotor.Diagnostics;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class EvaluableMessage_ResourceNeed : EvaluableMessage
{
    /// <summary>
    /// Only set by ReadXml for version 3 or later, or by callers. The constructors leave it null,
    /// and WriteXml then writes a count of 0.
    /// </summary>
    public List<float> ExpectedBuyoutUnitPrices { get; set; }

    public List<MissingResource> MissingResources { get; set; }

    /// <summary>
    /// Saved and loaded as-is. No code in this class reads it otherwise.
    /// </summary>
    public ulong ReferenceEvaluableMessageID { get; set; }

    public StaticString ReferenceItem { get; set; }

    public override void ReadXml(XmlReader reader)
    {
        int version = reader.ReadVersionAttribute();
        if (version >= 2)
        {
            this.ReferenceEvaluableMessageID = reader.GetAttribute<ulong>("ReferenceEvaluableMessageID");
            this.ReferenceItem = (StaticString)reader.GetAttribute<string>("ReferenceItem");
        }
        base.ReadXml(reader);
        // At this point the reader is expected to sit on the MissingResources element, because
        // WriteXml writes that element immediately after the base state.
        if (version >= 2)
        {
            int missingResourceCount = reader.GetAttribute<int>("Count");
            // A count of 0 means the element has no children, so it is skipped whole instead of
            // being entered. For example, with Count = 2 the loop reads two ConstructionCost
            // children and then consumes the closing tag.
            if (missingResourceCount > 0)
            {
                reader.ReadStartElement("MissingResources");
                for (int i = 0; i < missingResourceCount; i++)
                {
                    float missingResourceValue = reader.GetAttribute<float>("Value");
                    // Data saved without this attribute gets -1, so a negative asked value marks
                    // an entry whose asked amount is unknown.
                    float askedResourceValue = reader.GetAttribute<float>("AskedResourceValue", -1f);
                    StaticString resourceName = (StaticString)reader.GetAttribute<string>("ResourceName");
                    // Entries are appended to the existing list, not to a cleared one, so any
                    // entries already present before ReadXml are kept.
                    this.MissingResources.Add(new MissingResource
                    {
                        ResourceName = resourceName,
                        AskedResourceValue = askedResourceValue,
                        MissingResourceValue = missingResourceValue
                    });
                    // All of the entry's data comes from attributes, so the child element is
                    // skipped to move on to the next sibling.
                    reader.Skip("ConstructionCost");
                }
                reader.ReadEndElement("MissingResources");
            }
            else
            {
                reader.Skip();
            }
            if (version >= 3)
            {
                int buyoutPriceCount = reader.GetAttribute<int>("Count");
                // A new list replaces any previous one, so for version 3 or later the saved prices
                // fully define this property.
                this.ExpectedBuyoutUnitPrices = new List<float>();
                if (buyoutPriceCount > 0)
                {
                    reader.ReadStartElement("ExpectedBuyoutUnitPrices");
                    for (int j = 0; j < buyoutPriceCount; j++)
                    {
                        float buyoutUnitPrice = reader.GetAttribute<float>("Value");
                        this.ExpectedBuyoutUnitPrices.Add(buyoutUnitPrice);
                        reader.Skip("ExpectedBuyoutUnitPrice");
                    }
                    reader.ReadEndElement("ExpectedBuyoutUnitPrices");
                    return;
                }
                reader.Skip();
                return;
            }
        }
        else
        {
            // Reached for version 0 or 1. The base state has already been read, but nothing
            // specific to this class is loaded.
            base.Cancel();
        }
    }

    public EvaluableMessage_ResourceNeed() : base(BlackboardLayerID.Empire)
    {
        // Created up front because ReadXml and UpdateResourceNeeds both add to this list and never
        // create it.
        this.MissingResources = new List<MissingResource>();
    }

    public override string Summary(Empire empire, Blackboard blackboard)
    {
        return string.Format("{0,20} | Item {1,-10} ", "ResourceNeed", this.ReferenceItem);
    }

    public void UpdateResourceNeeds(float globalMotivation, float localOpportunity, List<MissingResource> missingResources)
    {
        if (missingResources == null)
        {
            Diagnostics.LogWarning("[SCORING] Trying to update resource need for message {0} without filling missing ressources", new object[]
            {
                base.ID
            });
        }
        base.SetInterest(globalMotivation, localOpportunity);
        this.MissingResources.Clear();
        // The contents are swapped in place, so the list instance stays the same. Copying first
        // means that later adding or removing in the caller's list does not change this message.
        this.MissingResources.AddRange(new List<MissingResource>(missingResources));
        base.TimeOut = 1;
    }

    public override void WriteXml(XmlWriter writer)
    {
        // The attributes written below depend on the version returned here, and ReadXml mirrors
        // the same version checks.
        int version = writer.WriteVersionAttribute(3);
        if (version >= 2)
        {
            writer.WriteAttributeString<ulong>("ReferenceEvaluableMessageID", this.ReferenceEvaluableMessageID);
            writer.WriteAttributeString<string>("ReferenceItem", this.ReferenceItem);
        }
        base.WriteXml(writer);
        if (version >= 2)
        {
            writer.WriteStartElement("MissingResources");
            // A null list is written as an empty element with Count = 0, which ReadXml skips
            // without reading any children.
            if (this.MissingResources != null)
            {
                writer.WriteAttributeString<int>("Count", this.MissingResources.Count);
                for (int i = 0; i < this.MissingResources.Count; i++)
                {
                    writer.WriteStartElement("ConstructionCost");
                    writer.WriteAttributeString<float>("Value", this.MissingResources[i].MissingResourceValue);
                    writer.WriteAttributeString<float>("AskedResourceValue", this.MissingResources[i].AskedResourceValue);
                    writer.WriteAttributeString<string>("ResourceName", this.MissingResources[i].ResourceName);
                    writer.WriteEndElement();
                }
            }
            else
            {
                writer.WriteAttributeString<int>("Count", 0);
            }
            writer.WriteEndElement();
            if (version >= 3)
            {
                writer.WriteStartElement("ExpectedBuyoutUnitPrices");
                if (this.ExpectedBuyoutUnitPrices != null)
                {
                    writer.WriteAttributeString<int>("Count", this.ExpectedBuyoutUnitPrices.Count);
                    for (int j = 0; j < this.ExpectedBuyoutUnitPrices.Count; j++)
                    {
                        writer.WriteStartElement("ExpectedBuyoutUnitPrice");
                        writer.WriteAttributeString<float>("Value", this.ExpectedBuyoutUnitPrices[j]);
                        writer.WriteEndElement();
                    }
                }
                else
                {
                    writer.WriteAttributeString<int>("Count", 0);
                }
                writer.WriteEndElement();
            }
        }
    }

    public EvaluableMessage_ResourceNeed(float globalMotivation, float localOpportunity, List<MissingResource> missingResources, StaticString accountTag, StaticString referenceItem) : base(BlackboardLayerID.Empire, 1, accountTag)
    {
        // The list must exist before UpdateResourceNeeds runs, because that method clears it and
        // adds to it.
        this.MissingResources = new List<MissingResource>();
        this.ReferenceItem = referenceItem;
        this.UpdateResourceNeeds(globalMotivation, localOpportunity, missingResources);
    }
}
