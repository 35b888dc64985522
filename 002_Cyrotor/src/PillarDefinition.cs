using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

/// <summary>
/// A data-driven pillar type: world effects by reference, a duration in turns, and line-of-sight
/// values that raise the pillar's registry defaults.
/// </summary>
public class PillarDefinition : ConstructibleElement, IGuiEntity, IWorldEffectProvider
{
    public static readonly string ReadOnlyCategory = "Pillar";

    public static readonly string ReadOnlyDefaultClass = "ClassDistrict";

    protected string durationSimulationPropertyName;

    protected string pillarCountSimulationPropertyName;

    public PillarDefinition()
    {
        this.Category = ReadOnlyCategory;
        this.DefaultClass = ReadOnlyDefaultClass;
        // Empty names make the getters below derive default property names on first read.
        this.DurationSimulationPropertyName = StaticString.Empty;
        this.PillarCountSimulationPropertyName = StaticString.Empty;
    }

    #region IGuiEntity

    GuiElement IGuiEntity.Gui
    {
        get
        {
            IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
            Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");
            GuiElement guiElement;
            // A missing element is only a warning; the caller gets whatever the failed lookup left
            // in guiElement.
            if (!guiPanelHelper.TryGetGuiElement(this.Name, out guiElement))
                Diagnostics.LogWarning("Cannot find a GuiElement for the pillar {0}", this.Name);
            return guiElement;
        }
    }

    #endregion

    #region IWorldEffectProvider Members

    /// <summary>
    /// Unlike Pillar.WorldEffectDefinitions, this returns null when there are no references and
    /// builds a fresh array on every call. Names not found leave null slots.
    /// </summary>
    IEnumerable<WorldEffectDefinition> IWorldEffectProvider.GetWorldEffects()
    {
        if (WorldEffectDefinitionReferences == null)
            return null;

        WorldEffectDefinition[] worldEffectDefinitions = new WorldEffectDefinition[WorldEffectDefinitionReferences.Length];
        IDatabase<WorldEffectDefinition> database = Databases.GetDatabase<WorldEffectDefinition>(false);
        Diagnostics.Assert(database != null);

        for (int i = 0; i < WorldEffectDefinitionReferences.Length; i++)
        {
            if (!database.TryGetValue(WorldEffectDefinitionReferences[i].Name, out worldEffectDefinitions[i]))
            {
                Diagnostics.LogError("Wasn't able to find worldEffectDefinition '{0}'", WorldEffectDefinitionReferences[i].Name);
            }
        }

        return worldEffectDefinitions;
    }

    #endregion

    #region XML serialization and database export specific properties

    /// <summary>
    /// Gets or sets the world effect definition references.
    /// </summary>
    [XmlElement("WorldEffectDefinitionReference")]
    public XmlNamedReference[] WorldEffectDefinitionReferences
    {
        get;
        set;
    }

    /// <summary>
    /// Gets the number of turns before the effects ends.
    /// </summary>
    [XmlAttribute]
    public float Duration
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the name of the simulation property to get the duration from the empire simulation object.
    /// </summary>
    public string DurationSimulationPropertyName
    {
        get
        {
            // Derived from XmlSerializableName when unset; for example, a name "X" gives
            // "XDuration". Setting null or empty brings back the derived name on the next read.
            if (string.IsNullOrEmpty(this.durationSimulationPropertyName))
            {
                this.durationSimulationPropertyName = this.XmlSerializableName + "Duration";
            }
            return this.durationSimulationPropertyName;
        }
        set
        {
            this.durationSimulationPropertyName = value;
        }
    }

    /// <summary>
    /// Gets or sets the name of the simulation property to get the pillar count of this type from the empire simulation object.
    /// </summary>
    public string PillarCountSimulationPropertyName
    {
        get
        {
            if (string.IsNullOrEmpty(this.pillarCountSimulationPropertyName))
            {
                // Same rule as the duration name, with the suffix "Count".
                this.pillarCountSimulationPropertyName = this.XmlSerializableName + "Count";
            }
            return this.pillarCountSimulationPropertyName;
        }
        set
        {
            this.pillarCountSimulationPropertyName = value;
        }
    }

    /// <summary>
    /// Gets the detection range that the game entity uses to detect things that don't have a vision range
    /// on their LoS layer.
    /// </summary>
    [XmlAttribute]
    public int LineOfSightDetectionRange
    {
        get;
        set;
    }

    /// <summary>
    /// Gets the vision height that the game entity uses when updating its line of sight.
    /// </summary>
    /// <value>The height of the line of sight vision.</value>
    [XmlAttribute]
    public int LineOfSightVisionHeight
    {
        get;
        set;
    }

    /// <summary>
    /// Gets the vision range that the game entity uses when updating its line of sight.
    /// </summary>
    [XmlAttribute]
    public int LineOfSightVisionRange
    {
        get;
        set;
    }

    #endregion

    /// <summary>
    /// A positive Duration wins, and zero or negative defers to the empire's simulation property.
    /// Example: Duration 3 gives 3 turns, while Duration 0 reads the empire's value. A null empire
    /// then gives 0.
    /// </summary>
    public virtual float GetDuration(Empire empire)
    {
        if (this.Duration > float.Epsilon)
        {
            return this.Duration;
        }

        if (empire == null)
        {
            Diagnostics.LogError(string.Format("PillarDefinition.GetDuration: empire shouldn't be null."));
            return 0f;
        }

        return empire.GetPropertyValue(this.DurationSimulationPropertyName);
    }

    /// <summary>
    /// A null empire gives 0 after logging an error.
    /// </summary>
    public float GetPillarCount(Empire empire)
    {
        if (empire == null)
        {
            Diagnostics.LogError(string.Format("PillarDefinition.GetPillarCount: empire shouldn't be null."));
            return 0f;
        }

        return empire.GetPropertyValue(this.PillarCountSimulationPropertyName);
    }
}
