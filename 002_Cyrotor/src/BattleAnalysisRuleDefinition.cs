/*
 * BattleAnalysisRuleDefinition describes one battle analysis rule loaded from XML: its name, its
 * initial value, its named modifiers and how and when its values propagate. The AIParameterRule
 * classes read these settings through pass-through properties. The propagation modes are a list
 * but are exchanged as a single comma-separated attribute.
 */
using Cyrotor;
using Cyrotor.AI.OrderProvider;
using Cyrotor.AI.Tactical;
using Cyrotor.Path;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Xml.Serialize;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using UnityEngine;

public class BattleAnalysisRuleDefinition : IDatatableElement
{
    /// <summary>
    /// These defaults apply to any attribute the XML leaves out: propagation off and a single None
    /// mode, with range 1, coefficient 0.5, the Maximum operation and InitialValue 1.
    /// </summary>
    public BattleAnalysisRuleDefinition()
    {
        this.PropagationTime = BattleAnalysisRuleDefinition.PropagationTimeEnum.None;
        this.PropagationModes = new BattleAnalysisRuleDefinition.PropagationModeEnum[]
        {
            BattleAnalysisRuleDefinition.PropagationModeEnum.None
        };
        this.PropagationRange = 1;
        this.PropagationCoefficient = 0.5f;
        this.PropagationOperation = BattleAnalysisRuleDefinition.PropagationOperationEnum.Maximum;
        this.InitialValue = 1f;
        this.PropagationCost = BattleAnalysisRuleDefinition.PropagationModeEnum.None;
    }

    [XmlAttribute]
    public float InitialValue { get; set; }

    [XmlAttribute("Name")]
    public string XmlSerializableName
    {
        get
        {
            return (string)Name;
        }
        set
        {
            this.Name = value;
        }
    }

    /// <summary>
    /// Converts between the PropagationModes array and one comma-joined string; for example,
    /// Terrain and AvoidEnemy become "Terrain,AvoidEnemy".
    /// </summary>
    [XmlAttribute("PropagationMode")]
    public string XmlSerializablePropagationMode
    {
        get
        {
            // A null or empty array is written as an empty string.
            if (this.PropagationModes == null || this.PropagationModes.Length == 0)
            {
                return string.Empty;
            }

            if (this.PropagationModes.Length == 1)
            {
                return this.PropagationModes[0].ToString();
            }

            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < this.PropagationModes.Length; i++)
            {
                stringBuilder.Append(this.PropagationModes[i].ToString());
                if (i < this.PropagationModes.Length - 1)
                {
                    stringBuilder.Append(",");
                }
            }

            return stringBuilder.ToString();
        }

        set
        {
            // Each comma-separated name is parsed with Enum.Parse, which throws for any name that
            // is not a member of PropagationModeEnum.
            string[] modeNames = value.Split(new char[]
            {
                ','
            });
            this.PropagationModes = new BattleAnalysisRuleDefinition.PropagationModeEnum[modeNames.Length];
            for (int i = 0; i < modeNames.Length; i++)
            {
                this.PropagationModes[i] = (BattleAnalysisRuleDefinition.PropagationModeEnum)Enum.Parse(typeof(BattleAnalysisRuleDefinition.PropagationModeEnum), modeNames[i]);
            }
        }
    }

    [XmlIgnore]
    public StaticString Name { get; set; }

    [XmlElement(ElementName = "Modifier", Type = typeof(AIParameter.AIModifier))]
    public AIParameter.AIModifier[] Modifiers { get; set; }

    [XmlAttribute]
    public float PropagationCoefficient { get; set; }

    [XmlAttribute]
    public BattleAnalysisRuleDefinition.PropagationModeEnum PropagationCost { get; set; }

    /// <summary>
    /// Kept out of direct serialization because the string attribute above carries it.
    /// </summary>
    [XmlIgnore]
    public BattleAnalysisRuleDefinition.PropagationModeEnum[] PropagationModes { set; get; }

    [XmlAttribute]
    public BattleAnalysisRuleDefinition.PropagationOperationEnum PropagationOperation { get; set; }

    /// <summary>
    /// Defaults to 1 when the attribute is absent.
    /// </summary>
    [XmlAttribute]
    public int PropagationRange { get; set; }

    [XmlAttribute]
    public BattleAnalysisRuleDefinition.PropagationTimeEnum PropagationTime { get; set; }

    public string RuleAssemblyName { get; set; }

    /// <summary>
    /// These values serve both as propagation modes and as the propagation cost.
    /// </summary>
    public enum PropagationModeEnum
    {
        None,
        Terrain,
        AvoidEnemy,
        AvoidAllied,
        Absolute,

        /// <summary>
        /// As a propagation cost: the first Terrain or Absolute entry among the propagation modes
        /// decides the cost.
        /// </summary>
        dynamicsat
    }

    /// <summary>
    /// Maximum is the default set by the constructor.
    /// </summary>
    public enum PropagationOperationEnum
    {
        Maximum,
        Minimum,
        Sum
    }

    /// <summary>
    /// None is the default, and a grid rule set to None never reports that it needs propagation.
    /// </summary>
    public enum PropagationTimeEnum
    {
        Reset,
        BeforeUnit,
        AfterUnit,
        None
    }
}
