/*
 * Abstract base for threat-level conditions. It stores a Name that is serialized as the XML "Name"
 * attribute through a string proxy. Subclasses decide how to test a DefConContext, with or without
 * an InterpreterContext.
 */
using Cyrotor;
using System.Xml.Serialization;

#region AIMinorEmpireDefConDefinition

public abstract class ICondition
{
    #region Constructors and Finalizer

    public ICondition()
    {
        this.XmlSerializableName = string.Empty;
    }

    #endregion Constructors and Finalizer

    #region Properties

    /// <summary>
    /// Held as a StaticString; only the string proxy reaches XML.
    /// </summary>
    [XmlIgnore]
    public StaticString Name { get; private set; }

    /// <summary>
    /// Converts between string and StaticString. SimpleCondition switches on this string value.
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

    #endregion Properties

    #region Methods

    public abstract bool Check(AILayer_Defcon.DefConContext context);

    public abstract bool Check(AILayer_Defcon.DefConContext context, Cyrotor.Unity.Simulation.Advanced.InterpreterContext interpreterContext);

    #endregion Methods
}

#endregion AIMinorEmpireDefConDefinition
