/*
 * Describes a world effect loaded from XML: its Range, the prerequisites that gate it, and the
 * WorldEffect type to create for it. Subclasses overwrite EffectType in their constructors to
 * point at their own effect class.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Xml.Serialization;

public class WorldEffectDefinition : DatatableElement
{
    public WorldEffectDefinition()
    {
        // Default runtime type. Subclass constructors run after this one and overwrite it.
        this.EffectType = typeof(WorldEffect);
    }

    #region IXmlSerializable

    /// <summary>
    /// Gets or sets the range of the effect.
    /// </summary>
    [XmlAttribute("Range")]
    public int Range
    {
        get;
        set;
    }

    public System.Type EffectType
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the prerequisites.
    /// </summary>
    [XmlElement(ElementName = "InterpreterPrerequisite", Type = typeof(InterpreterPrerequisite))]
    [XmlElement(ElementName = "PathPrerequisite", Type = typeof(PathPrerequisite))]
    [XmlElement(ElementName = "TechnologyPrerequisite", Type = typeof(TechnologyPrerequisite))]
    public Prerequisite[] Prerequisites
    {
        get;
        set;
    }

    #endregion
    
    #region Methods

    /// <summary>
    /// Checks the <see cref="Prerequisites"/>.
    /// </summary>
    public bool CheckPrerequisites(Empire ownerEmpire)
    {
        // With no prerequisites the check passes unconditionally, even when the empire is null.
        if (this.Prerequisites == null || this.Prerequisites.Length == 0)
        {
            return true;
        }

        // When prerequisites are present, a missing empire or simulation object fails the check.
        if (ownerEmpire == null || ownerEmpire.SimulationObject == null)
        {
            return false;
        }

        // Every prerequisite must pass, and the loop stops at the first failure.
        for (int index = 0; index < this.Prerequisites.Length; index++)
        {
            if (this.Prerequisites[index].Check(ownerEmpire.SimulationObject) == false)
            {
                return false;
            }
        }
        return true;
    }

    #endregion
}
