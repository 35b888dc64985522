/*
 * Holds the AI prerequisites and parameters read from XML. The serializer picks the concrete type
 * of each array entry from its element name, so prerequisite elements become path, interpreter or
 * technology prerequisites, and parameter elements become constant or expression-based
 * definitions.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.WorldGenerator;
using System;
using UnityEngine;
using System.Xml.Serialization;

public class AIInfo
{
    [XmlElement(ElementName = "PathPrerequisite", Type = typeof(Cyrotor.Unity.Simulation.Advanced.PathPrerequisite))]
    [XmlElement(ElementName = "InterpreterPrerequisite", Type = typeof(Cyrotor.Unity.Simulation.Advanced.InterpreterPrerequisite))]
    [XmlElement(ElementName = "TechnologyPrerequisite", Type = typeof(TechnologyPrerequisite))]
    public Cyrotor.Unity.Simulation.Advanced.Prerequisite[] AIPrerequisites { get; set; }

    /// <summary>
    /// Entries are AIParameterDefinition or AIParameterInterpreterDefinition, depending on the
    /// element name, so code that reads the array has to check each entry's runtime type.
    /// </summary>
    [XmlElement(ElementName = "AIParameter", Type = typeof(AIParameterDefinition))]
    [XmlElement(ElementName = "AIParameterInterpreter", Type = typeof(AIParameterInterpreterDefinition))]
    public object[] AIParameters { get; set; }
}
