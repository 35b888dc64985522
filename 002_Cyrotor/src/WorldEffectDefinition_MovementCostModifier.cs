/*
 * Defines an effect whose runtime type is WorldEffect_MovementCostModifier. Its
 * MovementCostModifier value, read from XML, is what that effect adds to the movement cost list of
 * each affected position and later removes by value. It also carries simulation descriptor
 * references, which are resolved from the database on first access and cached in a field that XML
 * serialization ignores.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System.Xml.Serialization;

/// <summary>
/// Class that define the effect of the MovementCostModifier
/// </summary>
public class WorldEffectDefinition_MovementCostModifier : WorldEffectDefinition
{
    public WorldEffectDefinition_MovementCostModifier()
    {
        // Replaces the base default so this definition creates WorldEffect_MovementCostModifier
        // instances.
        this.EffectType = typeof(WorldEffect_MovementCostModifier);
    }

    #region IXmlSerializable

    /// <summary>
    /// Gets or sets the modifier of the <see cref="SimulationDescriptor"/>.
    /// </summary>
    [XmlAttribute("MovementCostModifier")]
    public float MovementCostModifier
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the references of the <see cref="SimulationDescriptor"/>. 
    /// </summary>
    [XmlElement(ElementName = "SimulationDescriptorReference", Type = typeof(SimulationDescriptorReference))]
    public SimulationDescriptorReference[] SimulationDescriptorReferences
    {
        get;
        set;
    }
    #endregion

    #region Private backing members
    [XmlIgnore]
    private SimulationDescriptor[] simulationDescriptors;
    #endregion

    #region Properties

    /// <summary>
    /// Gets the simulation descriptors this <see cref="WorldEffectDefinition_MovementCostModifier"/> modifies.
    /// </summary>
    [XmlIgnore]
    public SimulationDescriptor[] SimulationDescriptors
    {
        get
        {
            // Lookup happens only once references are present and no array is cached; null
            // references make the property return null.
            if (this.SimulationDescriptorReferences != null && this.simulationDescriptors == null)
            {
                IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
                // The early return leaves the cache unset, so the next read tries the database
                // again.
                if (database == null)
                {
                    Diagnostics.LogError("Can't retrieve SimulationDescriptor database.");
                    return null;
                }

                // Cached from here on in reference order, so later edits to
                // SimulationDescriptorReferences are not reflected.
                this.simulationDescriptors = new SimulationDescriptor[this.SimulationDescriptorReferences.Length];
                for (int index = 0; index < this.SimulationDescriptorReferences.Length; index++)
                {
                    if (!database.TryGetValue(this.SimulationDescriptorReferences[index], out simulationDescriptors[index]))
                    {
                        // An unresolved reference becomes a null entry with a warning, not an
                        // error.
                        this.simulationDescriptors[index] = null;
                        Diagnostics.LogWarning("Can't find the element '{0}' in database of simulation object.", this.SimulationDescriptorReferences[index]);
                    }
                }
            }

            return this.simulationDescriptors;
        }
    }
    #endregion
}
