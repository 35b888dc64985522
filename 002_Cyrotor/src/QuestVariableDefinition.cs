/*
 * Base for quest variable definitions read from XML, carrying a name, a value, flags and an
 * optional query. CreateSession builds the interpreter session that expressions run in,
 * registering the current quest variables as floats. Callers own the returned session and must
 * dispose it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Query;
using Cyrotor.Query.Xml;
using Cyrotor.Unity.Simulation;
using static Cyrotor.Unity.Simulation.Advanced.InterpreterContext;

public class QuestVariableDefinition
{
    [XmlAttribute]
    public string VarName { get; set; }

    [XmlAttribute]
    public int Value { get; set; }

    [XmlAttribute]
    public bool FromGlobal { get; set; }

    [XmlAttribute]
    public bool UsedInPrerequisites { get; set; }

    /// <summary>
    /// The XML element name picks the query subtype; for example, a "Count" element is read as
    /// XmlQueryCount.
    /// </summary>
    [XmlElement("Last", typeof(XmlQueryLast))]
    [XmlElement("Count", typeof(XmlQueryCount))]
    [XmlElement("First", typeof(XmlQueryFirst))]
    [XmlElement("Any", typeof(XmlQueryAny))]
    [XmlElement("From", typeof(XmlQuery))]
    [XmlElement("Limit", typeof(XmlQueryLimit))]
    public XmlQuery Query { get; set; }

    /// <summary>
    /// A variable is registered only when its object is a float or a one-item list holding a float.
    /// All other variables are not visible to the expression.
    /// </summary>
    public static InterpreterSession CreateSession(SimulationObjectWrapper simObject, IEnumerable<QuestVariable> variables)
    {
        InterpreterSession session = new InterpreterSession(simObject);
        // A null variables sequence yields a session with nothing registered.
        if (variables != null)
        {
            foreach (QuestVariable questVariable in variables)
            {
                if (questVariable.Object is float)
                {
                    session.Context.Register(questVariable.Name, (float)Convert.ChangeType(questVariable.Object, typeof(float)));
                }
                else if (questVariable.Object is IList)
                {
                    IList list = (IList)questVariable.Object;
                    // Lists with zero items or with several items are skipped. For example, a list
                    // holding just 4f registers 4f, while a list of two floats registers nothing.
                    if (list.Count == 1)
                    {
                        object firstElement = list[0];
                        if (firstElement is float)
                        {
                            session.Context.Register(questVariable.Name, (float)Convert.ChangeType(firstElement, typeof(float)));
                        }
                    }
                }
            }
        }
        return session;
    }
}
