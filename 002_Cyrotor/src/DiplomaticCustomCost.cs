/*
 * Computes a diplomatic cost from a formula expression instead of a fixed number. The expression
 * text comes from XML or a binary stream and is tokenized once when assigned. Each evaluation
 * fills a per-instance interpreter context with the relation's scores and state flags, runs the
 * tokens, and coerces the result to a float. GetValueFor first binds the context to the reference
 * empire and registers the era and any resource amount. It then follows the same responsible-role,
 * reduction and zero-clamp rules as the fixed cost. Serialize and Deserialize must keep the same
 * field order.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

public class DiplomaticCustomCost : IBinarySerializable, IDiplomaticCost
{
    [XmlAttribute]
    public bool CanBeConvertedToPeacePoint { get; set; }

    /// <summary>
    /// Keeps the raw expression text, which is what gets serialized, cloned and quoted in the
    /// warning when evaluation fails.
    /// </summary>
    private string initialValue = string.Empty;

    /// <summary>
    /// Token form of initialValue, rebuilt whenever the expression is assigned; it stays null until
    /// the first assignment.
    /// </summary>
    private object[] interpreterTokens;

    /// <summary>
    /// Each instance, clones included, owns its own context, and every evaluation writes its
    /// variables into it before running the tokens.
    /// </summary>
    private InterpreterContext interpreterContext = new InterpreterContext(null);

    [XmlIgnore]
    public StaticString ResourceName { get; private set; }

    [XmlAttribute("Responsible")]
    public DiplomaticCostResponsible Responsible { get; set; }

    [XmlText]
    public string XmlSerializableInterperterValue
    {
        get
        {
            return this.initialValue;
        }
        set
        {
            this.initialValue = value;
            // Tokenizing here means evaluation never reparses the text. Every path that sets the
            // expression, including Deserialize and the cloning constructor, goes through this
            // setter.
            this.interpreterTokens = Interpreter.InfixTransform(value);
        }
    }

    [XmlAttribute("ResourceName")]
    public string XmlSerializableResourceName
    {
        get
        {
            return (string)this.ResourceName;
        }
        set
        {
            this.ResourceName = (StaticString)value;
        }
    }

    public DiplomaticCustomCost()
    {
        this.CanBeConvertedToPeacePoint = true;
    }

    private DiplomaticCustomCost(DiplomaticCostResponsible responsible, StaticString resourceName, string xmlSerializableInterperterValue)
    {
        this.Responsible = responsible;
        this.ResourceName = resourceName;
        this.XmlSerializableInterperterValue = xmlSerializableInterperterValue;
        this.CanBeConvertedToPeacePoint = true;
    }

    public IDiplomaticCost Clone()
    {
        // The private constructor sets the conversion flag to true, so the initializer copies the
        // source's flag afterward; the clone also gets a fresh context and its own tokens.
        return new DiplomaticCustomCost(this.Responsible, this.ResourceName, this.XmlSerializableInterperterValue) { CanBeConvertedToPeacePoint = this.CanBeConvertedToPeacePoint };
    }

    public void Deserialize(BinaryReader reader)
    {
        // Reads in the order Serialize writes: responsible byte, resource name, expression text,
        // conversion flag. The expression goes through its setter so the tokens are rebuilt.
        this.Responsible = (DiplomaticCostResponsible)reader.ReadByte();
        this.XmlSerializableResourceName = reader.ReadString();
        this.XmlSerializableInterperterValue = reader.ReadString();
        this.CanBeConvertedToPeacePoint = reader.ReadBoolean();
    }

    public virtual float GetValue(DiplomaticRelation diplomaticRelation)
    {
        Diagnostics.Assert(this.interpreterContext != null);
        // With a null relation every variable below is registered as 0, so the formula still runs.
        this.interpreterContext.Register("AffinityRelationScore", (diplomaticRelation != null) ? diplomaticRelation.AffinityScore : 0f);
        this.interpreterContext.Register("RelationStateChaosScore", (diplomaticRelation != null) ? diplomaticRelation.RelationStateChaosScore : 0f);
        this.interpreterContext.Register("DiscussionChaosScore", (diplomaticRelation != null) ? diplomaticRelation.DiscussionChaosScore : 0f);
        this.interpreterContext.Register("ForceRelationStateChaosScore", (diplomaticRelation != null) ? diplomaticRelation.ForceRelationStateChaosScore : 0f);
        this.interpreterContext.Register("VisionChaosScore", (diplomaticRelation != null) ? diplomaticRelation.VisionChaosScore : 0f);
        this.interpreterContext.Register("BordersChaosScore", (diplomaticRelation != null) ? diplomaticRelation.BordersChaosScore : 0f);
        this.interpreterContext.Register("CommercialChaosScore", (diplomaticRelation != null) ? diplomaticRelation.CommercialChaosScore : 0f);
        this.interpreterContext.Register("ResearchChaosScore", (diplomaticRelation != null) ? diplomaticRelation.ResearchChaosScore : 0f);
        this.interpreterContext.Register("MarketBanChaosScore", (diplomaticRelation != null) ? diplomaticRelation.MarketBanChaosScore : 0f);
        this.interpreterContext.Register("BlackSpotChaosScore", (diplomaticRelation != null) ? diplomaticRelation.BlackSpotChaosScore : 0f);
        this.interpreterContext.Register("RelationDuration", (diplomaticRelation != null) ? diplomaticRelation.RelationDuration : 0f);
        // Each state flag is 1 when the relation's state name equals that state's name and 0
        // otherwise, so formulas can branch or multiply on state.
        this.interpreterContext.Register("IsWar", (diplomaticRelation != null) ? ((!(diplomaticRelation.State.Name == DiplomaticRelationState.Names.War)) ? 0f : 1f) : 0f);
        this.interpreterContext.Register("IsTruce", (diplomaticRelation != null) ? ((!(diplomaticRelation.State.Name == DiplomaticRelationState.Names.Truce)) ? 0f : 1f) : 0f);
        this.interpreterContext.Register("IsColdWar", (diplomaticRelation != null) ? ((!(diplomaticRelation.State.Name == DiplomaticRelationState.Names.ColdWar)) ? 0f : 1f) : 0f);
        this.interpreterContext.Register("IsPeace", (diplomaticRelation != null) ? ((!(diplomaticRelation.State.Name == DiplomaticRelationState.Names.Peace)) ? 0f : 1f) : 0f);
        this.interpreterContext.Register("IsAlliance", (diplomaticRelation != null) ? ((!(diplomaticRelation.State.Name == DiplomaticRelationState.Names.Alliance)) ? 0f : 1f) : 0f);
        object result = Interpreter.Execute(this.interpreterTokens, this.interpreterContext);
        float parsedValue;
        // A string result such as "12.5" is parsed with the invariant culture into 12.5f; a string
        // that fails to parse is left as a string.
        if (result is string && float.TryParse((string)result, NumberStyles.Any, CultureInfo.InvariantCulture, out parsedValue))
        {
            result = parsedValue;
        }
        // Any result that is still not a float, null included, logs a warning with the expression
        // and the result, and yields a cost of 0.
        if (result == null || !(result is float))
        {
            Diagnostics.LogWarning("The interpreter has returned an invalid value ({1}), initial value was ({0}).", new object[]
            {
                this.initialValue,
                (result != null) ? result.ToString() : "null"
            });
            return 0f;
        }
        return (float)result;
    }

    public float GetValueFor(Empire referenceEmpire, DiplomaticTerm diplomaticTerm)
    {
        if (referenceEmpire == null)
        {
            throw new ArgumentNullException("referenceEmpire");
        }
        if (diplomaticTerm == null)
        {
            throw new ArgumentNullException("diplomaticTerm");
        }
        DepartmentOfScience departmentOfScience = referenceEmpire.GetAgency<DepartmentOfScience>();
        Diagnostics.Assert(departmentOfScience != null);
        Diagnostics.Assert(this.interpreterContext != null);
        // The context is bound to the reference empire's simulation object, and the era is
        // registered, before GetValue runs the formula.
        this.interpreterContext.SimulationObject = referenceEmpire.SimulationObject;
        this.interpreterContext.Register("TechnologyEraNumber", (float)departmentOfScience.CurrentTechnologyEraNumber);
        // ResourceAmount is registered only for resource exchange terms; for other term types this
        // call registers no value for it.
        DiplomaticTermResourceExchange diplomaticTermResourceExchange = diplomaticTerm as DiplomaticTermResourceExchange;
        if (diplomaticTermResourceExchange != null)
        {
            this.interpreterContext.Register("ResourceAmount", diplomaticTermResourceExchange.Amount);
        }
        Diagnostics.Assert(diplomaticTerm.EmpireWhichProposes != null && diplomaticTerm.EmpireWhichProvides != null && diplomaticTerm.EmpireWhichReceives != null);
        DepartmentOfForeignAffairs departmentOfForeignAffairs = referenceEmpire.GetAgency<DepartmentOfForeignAffairs>();
        Diagnostics.Assert(departmentOfForeignAffairs != null);
        // The counterpart is the receiver when the reference empire provides, and otherwise the
        // provider; its relation feeds the formula variables.
        Empire counterpartEmpire = (referenceEmpire.Index == diplomaticTerm.EmpireWhichProvides.Index) ? diplomaticTerm.EmpireWhichReceives : diplomaticTerm.EmpireWhichProvides;
        DiplomaticRelation diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(counterpartEmpire);
        float cost = 0f;
        // Only the empire in the Responsible role pays; any other empire gets 0 without the
        // formula running.
        if ((this.Responsible == DiplomaticCostResponsible.EmpireWhichProposes && referenceEmpire.Index == diplomaticTerm.EmpireWhichProposes.Index) || (this.Responsible == DiplomaticCostResponsible.EmpireWhichProvides && referenceEmpire.Index == diplomaticTerm.EmpireWhichProvides.Index) || (this.Responsible == DiplomaticCostResponsible.EmpireWhichReceives && referenceEmpire.Index == diplomaticTerm.EmpireWhichReceives.Index))
        {
            cost = this.GetValue(diplomaticRelation);
        }
        if (cost > 0f)
        {
            StaticString reductionPropertyName = DepartmentOfForeignAffairs.DiplomaticCostReductionFromEmpirePropertyNames[counterpartEmpire.Index];
            // The reduction property is a factor added on top of the cost. A formula result of 20
            // with factor 0.1 gives 22, while a factor below -1 makes the sum negative, which
            // Math.Max turns into 0.
            float reduction = cost * referenceEmpire.GetPropertyValue(reductionPropertyName);
            cost += reduction;
        }
        return Math.Max(0f, cost);
    }

    public void Serialize(BinaryWriter writer)
    {
        writer.Write((byte)this.Responsible);
        // Writes in the order Deserialize reads; the resource name is asserted to be non-empty
        // before writing.
        Diagnostics.Assert(!string.IsNullOrEmpty(this.XmlSerializableResourceName));
        writer.Write(this.XmlSerializableResourceName);
        writer.Write(this.XmlSerializableInterperterValue);
        writer.Write(this.CanBeConvertedToPeacePoint);
    }
}
