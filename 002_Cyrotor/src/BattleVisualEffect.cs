using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Battle Visual Effect are executed during battle and are used to play special VFX on character animations and effects.
/// </summary>
public class BattleVisualEffect
{




	/// <summary>
	/// Gets the unit selector associated with this visual effect.
	/// </summary>
	[XmlAttribute("UnitSelectionMethod")]
	public UnitSelectionMethod UnitSelection { get; set; }

	/// <summary>
	/// Gets the string used as a filter of <see cref="Cyrotor.Unity.Gui.StaticLabel"/>.
	/// </summary>
	[XmlIgnore]
	public StaticString BattleVisualEffectName { get; set; }




	/// <summary>
	/// Gets the string describing the eventual <see cref="Alteration"/> on which this effect applies.
	/// </summary>
	[XmlAttribute("Target")]
	public string XmlSerializableTarget
	{
		get
		{
			// A null Target serialises as an empty string.
			return this.Target != null ? this.Target.ToString() : string.Empty;
		}

		set
		{
			// Any value read from XML, even an empty one, replaces Target with a new StaticString.
			this.Target = new StaticString(value);
		}
	}

	/// <summary>
	/// Gets the string describing the target of the <see cref="BattleVisualEffect"/>. See: <see cref="TargetType"/>
	/// </summary>
	[XmlIgnore]
	public StaticString Target { get; set; }

	/// <summary>
	/// Gets the string describing the alteration name that trigger this effect.
	/// </summary>
	[XmlAttribute("AlterationTrigger")]
	public string XmlSerializableAlterationTrigger
	{
		get
		{
			return this.AlterationTrigger != null ? this.AlterationTrigger.ToString() : string.Empty;
		}

		set
		{
			this.AlterationTrigger = new StaticString(value);
		}
	}

	/// <summary>
	/// Gets the string describing the alteration name that trigger this effect.
	/// </summary>
	[XmlIgnore]
	public StaticString AlterationTrigger { get; protected set; }

	/// <summary>
	/// Gets the serializable transotion data attached to this effect.
	/// </summary>
	[XmlElement(typeof(TransitionData), ElementName = "BattleVisualEffectTransition")]
	public TransitionData Transition { get; set; }

	/// <summary>
	/// Gets the list of alteration event associated with this visual effect.
	/// </summary>
	[XmlElement("AlterationEvent")]
	public AlterationEvent[] AlterationEvents { get; set; }

	/// <summary>
	/// Initializes a new instance of the <see cref="BattleVisualEffect"/> class.
	/// </summary>
	protected BattleVisualEffect()
	{
		// EffectTarget is the default when the XML omits UnitSelectionMethod.
		this.UnitSelection = UnitSelectionMethod.EffectTarget;
		// A null Transition means the effect has no transition element.
		this.Transition = null;
	}

	/// <summary>
	/// Struct used to define the type of entity the alteration visual effect apply to, either <see cref="Pawn"/> or <see cref="Unit"/>.
	/// </summary>
	public struct TargetType
	{
		/// <summary>The string representing the <see cref="WorldBattleUnit"/></summary>
		public static StaticString Pawn = new StaticString("Pawn");

		/// <summary>The string representing the <see cref="WorldBattleEncounter"/></summary>
		public static StaticString Unit = new StaticString("Unit");
	}

	/// <summary>
	/// Unit selection method in a battle.
	/// </summary>
	public enum UnitSelectionMethod
	{
		/// <summary>
		/// Selects the source unit of an effect (visual or cast).
		/// </summary>
		Instigator,

		/// <summary>
		/// Selects the current target of the source unit of an effect.
		/// </summary>
		InstigatorCurrentTarget,

		/// <summary>
		/// Selects the receiver unit of the effect.
		/// </summary>
		EffectTarget,
	}

	/// <summary>
	/// Structure describing the events to play on an alteration.
	/// </summary>
	public struct AlterationEvent
	{
		/// <summary>
		/// Gets or sets the serialization string of the alteration event, that is the name of the event.
		/// </summary>
		[XmlAttribute("EventName")]
		public string XmlSerializableEventName
		{
			get
			{
				return this.EventName != null ? this.EventName.ToString() : string.Empty;
			}

			set
			{
				this.EventName = new StaticString(value);
			}
		}

		/// <summary>
		/// Gets the name of the event.
		/// </summary>
		[XmlIgnore]
		public StaticString EventName { get; set; }

		/// <summary>
		/// Gets or sets an array of parameters to give to the event.
		/// </summary>
		[XmlElement(typeof(float), ElementName = "FloatParam")]
		[XmlElement(typeof(int), ElementName = "IntParam")]
		[XmlElement(typeof(bool), ElementName = "BoolParam")]
		[XmlElement(typeof(string), ElementName = "StringParam")]
		public object[] Params { get; set; }
	}

	/// <summary>
	/// Data struct describing the transition of visual effect fxs during a battle.
	/// </summary>
	public class TransitionData
	{
		/// <summary>
		/// Gets the selector that determine the source transition unit.
		/// </summary>
		[XmlAttribute("SourceUnitSelectionMethod")]
		public UnitSelectionMethod SourceUnitSelection { get; set; }

		/// <summary>
		/// Gets the selector that determine the target transition unit.
		/// </summary>
		[XmlAttribute("TargetUnitSelectionMethod")]
		public UnitSelectionMethod TargetUnitSelection { get; set; }

		/// <summary>
		/// Gets the serializable transition projectile used for this VFX.
		/// </summary>
		[XmlElement(typeof(BattleActionData_Projectile), ElementName = "Projectile")]
		public BattleActionData_Projectile ProjectileData { get; set; }

		/// <summary>
		/// Gets the list of alteration event associated at the end of the transition.
		/// </summary>
		[XmlElement("TransitionEndAlterationEvent")]
		public AlterationEvent[] TransitionEndAlterationEvents { get; set; }
	}
}
