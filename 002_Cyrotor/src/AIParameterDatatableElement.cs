/*
 * Reads a named table of AI parameters from XML attributes and turns each row into a runtime
 * parameter. The Value text is stored as a float when it parses as a number and as a string
 * otherwise. Instantiate then uses that stored type to build either a constant definition or an
 * interpreter-expression definition.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.AI.Tactical;
using Cyrotor.Unity.AI.Tactical.Asset;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Linq;
using UnityEngine;
using Store = Cyrotor.Unity.Framework.Store;
using System.Xml.Serialization;

public class AIParameterDatatableElement : IDatatableElement
{
    [XmlElement(ElementName = "AIParameter", Type = typeof(AIParameterDatatableElement.AIParameter))]
    public AIParameterDatatableElement.AIParameter[] AIParameters { get; set; }

    [XmlIgnore]
    public StaticString Name { get; private set; }

    /// <summary>
    /// Bridges the XML string attribute and the StaticString property through their conversions, so
    /// the name is available under both types.
    /// </summary>
    [XmlAttribute(AttributeName = "Name")]
    public string XmlSerializableName
    {
        get
        {
            return Name;
        }
        set
        {
            Name = value;
        }
    }

    public class AIParameter
    {
        [XmlIgnore]
        public StaticString Name { get; private set; }

        [XmlIgnore]
        public object Value { get; private set; }

        [XmlAttribute(AttributeName = "Name")]
        public string XmlSerializableName
        {
            get
            {
                return Name;
            }
            set
            {
                Name = value;
            }
        }

        /// <summary>
        /// Floats are written with the invariant culture so they read back the same on any machine.
        /// A string is returned unchanged, and any other value, including null, is written as an
        /// empty string.
        /// </summary>
        [XmlAttribute(AttributeName = "Value")]
        public string XmlSerializableValue
        {
            get
            {
                if (Value is float)
                {
                    return ((float)Value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                if (Value is string)
                {
                    return Value as string;
                }
                return string.Empty;
            }
            // Any text that parses as a number under the invariant culture becomes a float. For
            // example, "2.5" stores 2.5f, and because NumberStyles.Any allows group separators,
            // "1,000" stores 1000f. Text such as "abc" fails to parse and is kept as a string.
            set
            {
                float floatValue = 0f;
                if (float.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out floatValue))
                {
                    Value = floatValue;
                }
                else
                {
                    Value = value;
                }
            }
        }

        /// <summary>
        /// A float Value gives a constant definition. Every other Value is passed as a string to an
        /// interpreter definition. Each call builds a new object.
        /// </summary>
        public IAIParameter<InterpreterContext> Instantiate()
        {
            IAIParameter<InterpreterContext> parameter = null;
            if (Value is float)
            {
                parameter = new AIParameterDefinition { Name = Name, Value = (float)Value };
            }
            else
            {
                parameter = new AIParameterInterpreterDefinition { Name = Name, InterpreterExpression = Value as string };
            }
            return parameter;
        }
    }
}
