/*
 * Records an AI request for one unit of a given design on behalf of a parent army request. The
 * parent is identified by RequestUnitListMessageID, and the request also holds the unit pattern
 * category the requester wants. Load fills a missing category from the AI unit design repository,
 * using the first pattern affinity of the design's model. ReadXml and WriteXml keep a versioned
 * format in which the category exists from version 3; older data leaves it empty so that Load can
 * fill it. Summary looks up the parent request on the blackboard to build a one-line debug row.
 */
using Cyrotor;
using Cyrotor.Unity.AI;
using System;
using System.Linq;
using Cyrotor.Unity.Framework;

[Cyrotor.Diagnostics.Tag("AI")]
public class EvaluableMessage_UnitRequest : EvaluableMessageWithUnitDesign
{
    public EvaluableMessage_UnitRequest()
    { }

    public EvaluableMessage_UnitRequest(HeuristicValue globalMotivation, HeuristicValue localOpportunity, UnitDesign unitDesign, StaticString wantedUnitPatternCategory, ulong armyRequestMessageID, int wantedTurn, int timeout, StaticString accountTag)
        : base(globalMotivation, localOpportunity, unitDesign, wantedTurn, timeout, accountTag)
    {
        // The parent request is kept only by ID; Summary resolves it through the blackboard and
        // treats 0 as no request.
        this.RequestUnitListMessageID = armyRequestMessageID;
        this.WantedUnitPatternCategory = wantedUnitPatternCategory;
    }

    public ulong RequestUnitListMessageID { get; protected set; }

    public StaticString WantedUnitPatternCategory { get; protected set; }

    public override void Load(Empire empire, IUnitDesignDatabase unitDesignDatabase)
    {
        base.Load(empire, unitDesignDatabase);
        // A category is derived only when none is set, for example after ReadXml of version 1 or 2
        // data set it to Empty; an explicit category is never overwritten.
        if (this.UnitDesign != null && this.WantedUnitPatternCategory == StaticString.Empty)
        {
            IAIUnitDesignDataRepository service = AIScheduler.Services.GetService<IAIUnitDesignDataRepository>();
            AIUnitDesignData aiunitDesignData = null;
            // Each check short-circuits, so a missing service, an unknown design or an empty
            // affinity array leaves the category empty.
            if (service != null && service.TryGetUnitDesignData(empire.Index, this.UnitDesign.Model, out aiunitDesignData) && aiunitDesignData.UnitPatternAffinities != null && aiunitDesignData.UnitPatternAffinities.Length > 0)
            {
                // Uses the first affinity only when it is an AIUnitPatternDefinition.
                AIUnitPatternDefinition aiunitPatternDefinition = aiunitDesignData.UnitPatternAffinities[0].Element as AIUnitPatternDefinition;
                if (aiunitPatternDefinition != null)
                {
                    this.WantedUnitPatternCategory = aiunitPatternDefinition.Category;
                }
            }
        }
    }

    public override void ReadXml(Cyrotor.Xml.XmlReader reader)
    {
        int version = reader.ReadVersionAttribute();
        // Own attributes are read before base.ReadXml, in the same order WriteXml writes them
        // before base.WriteXml.
        this.RequestUnitListMessageID = reader.GetAttribute<ulong>("ArmyRequestMessageID");
        if (version >= 3)
        {
            this.WantedUnitPatternCategory = reader.GetAttribute<string>("WantedUnitPatternCategory");
        }

        base.ReadXml(reader);

        // Data below version 3 had no category. Version 1 data also carried a WantedWorldPosition
        // element after the base content, which is read here and discarded so the reader stays
        // aligned.
        if (version < 3)
        {
            if (version < 2)
            {
                reader.ReadElementSerializable<WorldPosition>("WantedWorldPosition");
            }
            this.WantedUnitPatternCategory = StaticString.Empty;
        }
    }

    public override string Summary(Empire empire, Blackboard blackboard)
    {
        RequestUnitListMessage armyRequestMessage = null;
        // ID 0 means there is no parent request, so the lookup is skipped and the row shows
        // !DELETED!. The row shows the same thing when the blackboard returns no message.
        if (this.RequestUnitListMessageID != 0UL)
        {
            armyRequestMessage = (RequestUnitListMessage)blackboard.GetMessage(this.RequestUnitListMessageID);
        }
        string format = string.Empty;
        if (armyRequestMessage == null)
        {
            // {0,-3} pads the ID on the right to three characters, so ID 7 gives "#7   !DELETED!".
            format = string.Format("#{0,-3} !DELETED!", this.RequestUnitListMessageID);
        }
        else
        {
            format = string.Format("#{0,-3} {1}", this.RequestUnitListMessageID, armyRequestMessage.CommanderCategory);
            // A hero is appended only for army requests that hold a valid HeroGUID.
            if (armyRequestMessage is RequestArmyMessage && (armyRequestMessage as RequestArmyMessage).HeroGUID.IsValid)
            {
                format = format + " Hero:" + (armyRequestMessage as RequestArmyMessage).HeroGUID;
            }
        }
        string text = "???";
        if (this.UnitDesign != null)
        {
            IAIUnitDesignDataRepository service = AIScheduler.Services.GetService<IAIUnitDesignDataRepository>();
            AIUnitDesignData aiunitDesignData = null;
            if (service != null && service.TryGetUnitDesignData(empire.Index, this.UnitDesign.Model, out aiunitDesignData) && aiunitDesignData.UnitPatternAffinities != null && aiunitDesignData.UnitPatternAffinities.Length > 0)
            {
                AIUnitPatternDefinition aiunitPatternDefinition = aiunitDesignData.UnitPatternAffinities[0].Element as AIUnitPatternDefinition;
                if (aiunitPatternDefinition != null)
                {
                    text = this.UnitDesign.Name + "=>" + aiunitPatternDefinition.Name;
                    // When the design's first pattern is not in the wanted category, the wanted
                    // one is appended, as in "Design=>Pattern~(Cat wanted)".
                    if (this.WantedUnitPatternCategory != StaticString.Empty && aiunitPatternDefinition.Category != this.WantedUnitPatternCategory)
                    {
                        text = text + "~(" + this.WantedUnitPatternCategory + " wanted)";
                    }
                }
            }
        }
        else
        {
            // A null UnitDesign is shown as a market unit, and the wanted category is always
            // appended.
            text = "Market Unit => Market Unit";
            text = text + "~(" + this.WantedUnitPatternCategory + " wanted)";
        }
        // The columns are the type right-aligned in 20, the request header left-aligned in 20, the
        // design text right-aligned in 40, then the wanted turn. Argument 3, the header, is placed
        // before argument 1.
        return string.Format("{0,20} | {3,-20} | {1,40} | WantedTurn {2,-10} ", new object[]
    {
        "UnitRequest",
        text,
        base.WantedTurn,
        format
    });
    }

    public override void WriteXml(Cyrotor.Xml.XmlWriter writer)
    {
        // The returned version gates the category attribute, matching the version >= 3 check in
        // ReadXml.
        int empireVersion = writer.WriteVersionAttribute(3);

        writer.WriteAttributeString<ulong>("ArmyRequestMessageID", this.RequestUnitListMessageID);
        if (empireVersion >= 3)
        {
            writer.WriteAttributeString<string>("WantedUnitPatternCategory", this.WantedUnitPatternCategory);
        }

        base.WriteXml(writer);
    }
}
