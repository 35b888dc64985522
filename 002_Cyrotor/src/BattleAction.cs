/*
 * Defines a battle action as loaded from XML: its effect groups, typed data, timed periods,
 * prerequisites and priority. The nested State enum is the lifecycle that BattleActionContext
 * steps a running action through. Name and SubCategory are stored as StaticString and mapped to
 * string attributes through wrapper properties.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Xml.Serialization;

public abstract class BattleAction : IDatatableElement, ICategoryProvider
{
    /// <summary>
    /// Lifecycle stages used by BattleActionContext. Of these, it sets Selected, Incantation,
    /// InProgress, Cooldown and Finished.
    /// </summary>
    public enum State
    {
        Available,
        Selected,
        Incantation,
        InProgress,
        Cooldown,
        Finished,
        None
    }

    public static readonly string ReadOnlyCategory = "BattleAction";

    public BattleAction()
    {
        // Dead units cannot apply an action unless the XML attribute sets this to true.
        this.CanBeAppliedByDeadUnit = false;
    }

    [XmlIgnore]
    StaticString ICategoryProvider.Category { get { return ReadOnlyCategory; } }

    [XmlIgnore]
    public StaticString SubCategory { get; private set; }

    /// <summary>
    /// The element name picks the subtype: a BattleEffectsArea element deserializes as that
    /// subclass into the same array.
    /// </summary>
    [XmlElement(Type = typeof(BattleEffectsArea), ElementName = "BattleEffectsArea")]
    [XmlElement(Type = typeof(BattleEffects), ElementName = "BattleEffects")]
    public BattleEffects[] BattleEffects { get; set; }

    [XmlArray("BattleActionData")]
    [XmlArrayItem(Type = typeof(BattleActionData_Projectile), ElementName = "Projectile")]
    public BattleActionData[] Data { get; set; }

    [XmlElement(Type = typeof(BattlePeriod), ElementName = "Period")]
    public BattlePeriod[] Periods { get; set; }

    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    [XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
    public Prerequisite[] Prerequisites { get; set; }

    [XmlAttribute]
    public int Priority { get; set; }

    [XmlIgnore]
    public StaticString Name { get; set; }

    [XmlAttribute("Name")]
    public string XmlSerializableName
    {
        get
        {
            // A missing name serializes as an empty attribute instead of failing.
            if (this.Name != null)
            {
                return this.Name.ToString();
            }
            return string.Empty;
        }
        set
        {
            this.Name = new StaticString(value);
        }
    }

    [XmlAttribute("SubCategory")]
    public string XmlSerializableSubCategory
    {
        get
        {
            if (this.SubCategory != null)
            {
                return this.SubCategory.ToString();
            }
            return string.Empty;
        }
        set
        {
            this.SubCategory = new StaticString(value);
        }
    }

    [XmlAttribute("CanBeAppliedByDeadUnit")]
    public bool CanBeAppliedByDeadUnit { get; set; }

    /// <summary>
    /// Returns the Data entries whose runtime type is exactly T, in their original order. Entries
    /// of a subclass of T are not included, because the check compares types for equality rather
    /// than using "is". A null Data array gives an empty array, not null.
    /// </summary>
    public T[] GetData<T>() where T : BattleActionData
    {
        if (Data == null)
        {
            return new T[0];
        }
        System.Collections.Generic.List<T> list = new System.Collections.Generic.List<T>();
        for (int i = 0; i < Data.Length; i++)
        {
            if (Data[i].GetType() == typeof(T))
            {
                list.Add(Data[i] as T);
            }
        }
        return list.ToArray();
    }
}
