/*
 * Data-table entry for one minor-empire threat level. Gravity ranks the level, Conditions decide
 * when it applies, and it also carries a roaming army size and two cooldowns. The cooldowns are
 * ints in code but XML strings through proxy properties, where "Infinity" stands for int.MaxValue.
 */
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Linq;
using System.Xml.Serialization;

#region AIMinorEmpireDefConDefinition

[XmlRootAttribute("AIMinorEmpireDefCon")]
[XmlTypeAttribute("AIMinorEmpireDefCon")]
public class AIMinorEmpireDefConDefinition : DatatableElement
{
    #region Constructors and Finalizer

    public AIMinorEmpireDefConDefinition() : base()
    {
    }

    #endregion Constructors and Finalizer

    #region Properties

    /// <summary>
    /// Not serialized directly; it goes through XmlSerializableArmyProductionCooldown.
    /// </summary>
    [XmlIgnore]
    public int ArmyProductionCooldown { get; set; }

    /// <summary>
    /// The XML element name selects the concrete condition class.
    /// </summary>
    [XmlElement(Type = typeof(InterpretedCondition), ElementName = "InterpretedCondition")]
    [XmlElement(Type = typeof(SimpleCondition), ElementName = "SimpleCondition")]
    public ICondition[] Conditions { get; set; }

    [XmlIgnore]
    public int GarrisonGrowthCooldown { get; set; }

    /// <summary>
    /// A higher value means a graver level; AILayer_Defcon sorts by it and only ever raises to a
    /// higher value.
    /// </summary>
    [XmlAttribute]
    public int Gravity { get; set; }

    [XmlElement]
    public int RoamingArmySize { get; set; }

    /// <summary>
    /// int.MaxValue is written as "Infinity" and every other value with ToString. Reading parses
    /// with the invariant culture and NumberStyles.Any, so "1,000" becomes 1000. Text that is not a
    /// number throws.
    /// </summary>
    [XmlElement("ArmyProductionCooldown")]
    public string XmlSerializableArmyProductionCooldown
    {
        get
        {
            if (this.ArmyProductionCooldown == int.MaxValue)
            {
                return "Infinity";
            }

            return this.ArmyProductionCooldown.ToString();
        }

        set
        {
            if (value == "Infinity")
            {
                this.ArmyProductionCooldown = int.MaxValue;
            }
            else
            {
                this.ArmyProductionCooldown = int.Parse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }

    /// <summary>
    /// Follows the same "Infinity" and parsing rules as the army production cooldown.
    /// </summary>
    [XmlElement("GarrisonGrowthCooldown")]
    public string XmlSerializableGarrisonGrowthCooldown
    {
        get
        {
            if (this.GarrisonGrowthCooldown == int.MaxValue)
            {
                return "Infinity";
            }

            return this.GarrisonGrowthCooldown.ToString();
        }

        set
        {
            if (value == "Infinity")
            {
                this.GarrisonGrowthCooldown = int.MaxValue;
            }
            else
            {
                this.GarrisonGrowthCooldown = int.Parse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }

    #endregion Properties
}

#endregion AIMinorEmpireDefConDefinition
