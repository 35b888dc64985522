/*
 * A constructible element loaded from XML, with activation and sale flags, effects, a target kind
 * and path, and a duration. The duration is kept as an untyped object holding whatever
 * SimulationHelpers.Evaluate returns, and GetDuration turns it into a number against a simulation
 * context.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

public class BoosterDefinition : DepartmentOfPlanificationAndDevelopment.ConstructibleElement
{
    /// <summary>
    /// XmlSerializer builds the object with this constructor before assigning attributes, so these
    /// values apply to any attribute the XML leaves out.
    /// </summary>
    public BoosterDefinition()
    {
        // The boxed int 10 is neither a float nor a StaticString, so until Duration is read from
        // XML, GetDuration reaches its 10f fallback.
        this.precomputedDuration = 10;
        this.Category = (StaticString)BoosterDefinition.ReadOnlyCategory;
        this.TooltipClass = (StaticString)BoosterDefinition.ReadOnlyCategory;
        this.BoosterType = BoosterDefinition.Type.DelayingTime;
        this.AutoActivation = true;
        this.AutoBuyOut = false;
        this.Unsalable = false;
        this.NotifyUnused = true;
    }

	public enum TargetType
	{
		Empire,
		City,
		Hero
	}

	public enum Type
	{
		Instant,
		DelayingTime,
		ResettingTime
	}

	public static readonly string ReadOnlyCategory = "Booster";

	private object precomputedDuration;

	[XmlAttribute]
	public bool AutoActivation { get; set; }

	[XmlAttribute]
	public bool AutoBuyOut { get; set; }

	[XmlAttribute]
	public bool Unsalable { get; set; }

	[XmlAttribute]
	public bool NotifyUnused { get; set; }

	[XmlElement(Type = typeof(ParentSimulationDescriptorReference), ElementName = "ParentSimulationDescriptorReference")]
	public ParentSimulationDescriptorReference[] DeportedSimulationDescriptors { get; set; }

	[XmlElement(Type = typeof(BoosterEffect), ElementName = "Effect")]
	public BoosterEffect[] Effects { get; set; }

	[XmlAttribute]
	public BoosterDefinition.Type BoosterType { get; set; }

	[XmlAttribute("TargetType")]
	public BoosterDefinition.TargetType Target { get; set; }

	[XmlIgnore]
	public SimulationPath TargetPath { get; set; }

	[XmlAttribute]
	public string RewardType { get; set; }

	[XmlAttribute("TargetPath")]
	public string XmlSerializableTargetPath
	{
		get
		{
			return this.TargetPath.ToString();
		}
		set
		{
			this.TargetPath = new SimulationPath(value);
		}
	}

	[XmlAttribute("Duration")]
	public string XmlSerializableDuration
	{
		get
		{
			return this.precomputedDuration.ToString();
		}
		set
		{
			this.precomputedDuration = SimulationHelpers.Evaluate(value);
		}
	}

	/// <summary>
	/// A float is returned as is; a StaticString is treated as a property name and read from
	/// context, so the result depends on that object; any other stored type gives 10.
	/// </summary>
	public float GetDuration(SimulationObject context)
	{
		if (this.precomputedDuration is float)
		{
			return (float)this.precomputedDuration;
		}
		if (this.precomputedDuration is StaticString)
		{
			return context.GetPropertyValue((StaticString)this.precomputedDuration);
		}
		return 10f;
	}
}
