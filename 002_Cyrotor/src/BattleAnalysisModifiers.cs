/*
 * BattleAnalysisModifiers is a named datatable entry read from XML that holds a list of AI
 * modifiers and the prerequisites that gate them. The Name attribute is exchanged as a plain
 * string and kept as a StaticString.
 */
using System;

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
using System.Xml.Serialization;
using UnityEngine;
using Cyrotor;

public class BattleAnalysisModifiers : IDatatableElement
{
    /// <summary>
    /// Converts between the XML string attribute and the StaticString Name in both directions.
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
            this.Name = value;
        }
    }

    [XmlIgnore]
    public StaticString Name { get; set; }

    [XmlElement(ElementName = "Modifier", Type = typeof(AIParameter.AIModifier))]
    public AIParameter.AIModifier[] Modifiers { get; set; }

    /// <summary>
    /// The Prerequisites array is built from child elements of either prerequisite type, each
    /// mapped to its own class.
    /// </summary>
    [XmlElement(typeof(InterpreterPrerequisite))]
    [XmlElement(typeof(PathPrerequisite))]
    public Prerequisite[] Prerequisites { get; set; }
}
