using System;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Default visual effect description...
/// </summary>
public class DefaultFxDefinition : IDatatableElement
{
	/// <summary>
	/// Type of action that the FX will trigger. 
	/// </summary>
	public enum FxActionType
	{
		/// <summary> The FX is played once, corresponds to PlayOnce in DefaultFxSettings.cs </summary>
		Burst,
		/// <summary> The FX is played every time we play time, if the FX was not present, it is created, corresponds to PlayFx in DefaultFxSettings.cs  </summary>
		Play,
		/// <summary> The FX is stops if it was playing, corresponds to StopFx in DefaultFxSettings.cs </summary>
		Stop,
	}

	public DefaultFxDefinition ()
	{
		// Defaults used when the XML omits these elements: no bone binding and one emitter.
		this.StopSoundImmediate = false;
		this.IsSoundPersistent = false;
		this.BindToBone = false;
		this.StartWithBoneOrientation = false;
		this.EmiterCount = 1;
	}

	/// <summary>
	/// The name of the FX that uses the parameters of this struct. Must be unique
	/// </summary>
	[XmlIgnore]
	public StaticString Name { get; set; }

	/// <summary>
	/// Gets the string describing the <see cref="Alteration"/> on which this entry applies.
	/// </summary>
	[XmlAttribute("Name")]
	public string XmlSerializableName 
	{
		get 
		{
			return (this.Name != null) ? this.Name.ToString() : string.Empty;
		}
		set 
		{
			this.Name = new StaticString(value);
		}
	}

	/// <summary>
	/// The ActionType of FX, set on of the existing type for this DefaultFx
	/// </summary>
	[XmlIgnore]
	public FxActionType ActionType { get; set; }

	/// <summary>
	/// The ActionType of FX in string format, choose on of the enum value as string. Do not use numbers for this field
	/// </summary>
	[XmlElement("ActionType")]
	public string XmlSerializableActionType 
    {
		get 
        {
			return ActionType.ToString();
		}
		set 
        {
			// An unknown name gives IndexOf -1, which Max clamps to 0, so bad text quietly becomes
			// Burst. Matching is case-sensitive and by name only.
			ActionType = (FxActionType) Math.Max(0, Enum.GetNames(typeof(FxActionType)).ToList().IndexOf(value));
		}
	}

	/// <summary>
	/// The prefab path to the FX that uses the parameters of this struct, this path is used to train to fx loading to the Resource/ folder
	/// </summary>
	[XmlElement("FxPrefab")]
	public string XmlSerializableFxPrefabPath 
	{
		get 
		{
			return (FxPrefabPath != null) ? FxPrefabPath.ToString() : string.Empty;
		}
		set 
		{
			FxPrefabPath = new StaticString(value);
		}
	}

	/// <summary>
	/// The prefab path to the FX that uses the parameters of this struct, this path is used to train to fx loading to the Resource/ folder
	/// </summary>
	[XmlIgnore]
	public StaticString FxPrefabPath { get; set; }

    /// <summary>
    /// ReferenceUnitMainSlotName
    /// </summary>
    [XmlElement("ReferenceUnitMainSlotName")]
    public string XmlSerializableReferenceUnitMainSlotName
    {
        get
        {
            // Unlike the other getters there is no null check, so serialising with this slot unset
            // would throw.
            return this.ReferenceUnitMainSlotName.ToString();
        }

        set
        {
            // The explicit StaticString conversion is used here instead of the constructor.
            this.ReferenceUnitMainSlotName = (StaticString)value;
        }
    }

    /// <summary>
    /// ReferenceUnitMainSlotName
    /// </summary>
    [XmlIgnore]
    public StaticString ReferenceUnitMainSlotName { get; set; }
    

	/// <summary>
	/// True if the Fx will be binded to a bone, will use 'ReferenceBoneName' to know the bone to attach to
	/// </summary>
	[XmlElement("BindToBone")]
    public bool BindToBone { get; set; }

    /// <summary>
    /// Name of the bone the Fx will be binded to when 'BindToBone' is true
    /// </summary>
    [XmlElement("ReferenceBoneName")]
    public string ReferenceBoneName { get; set; }

	/// <summary>
	/// Emiter Count to start when playing the Fx, must be > 0. Usefull when loading fx with particle emitted
	/// </summary>
	[XmlElement("EmiterCount")]
    public int EmiterCount { get; set; }

	/// <summary>
	/// Name of the sound to starts with the Fx, if it is set
	/// </summary>
	[XmlElement("SoundEventName")]
	public string SoundEventName 
	{
		get 
		{
			return (this.SoundEventStaticName != null) ? this.SoundEventStaticName.ToString() : string.Empty;
		}
        // An empty value still becomes a non-null StaticString, so the getter later returns an
        // empty string.
        set 
		{
			this.SoundEventStaticName = new StaticString(value);
		}
	}

	/// <summary>
	/// Name of the sound to starts with the Fx, if it is set
	/// </summary>
	[XmlIgnore]
	public StaticString SoundEventStaticName { get; set; }

	/// <summary>
	/// True if the sound should continue even when the fx is destroyed
	/// </summary>
	[XmlElement("IsSoundPersistent")]
    public bool IsSoundPersistent { get; set; }
    
	[XmlElement("StartWithBoneOrientation")]
    public bool StartWithBoneOrientation { get; set; }

    [XmlElement("StopSoundImmediate")]
    public bool StopSoundImmediate { get; set; }
}
