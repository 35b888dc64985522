using System.Collections.Generic;
using Cyrotor;
using UnityEngine;

/// <summary>
/// Feedback of a battle unit's stat changes: the change of a simulation property the unit's
/// encounter unit reports (Alteration_UnitStatChange event: property name, difference, new value,
/// critical), and the altitude bonus the higher of an attacker and its target gets
/// (EventAltitude: shown or not, then the altitude difference).
/// </summary>
public class Alteration_UnitStatChange : Alteration
{
	public static StaticString EventAltitude = "Alteration_UnitStatChange_Altitude";

	/// <summary>
	/// How long a stat change stays shown, in seconds.
	/// </summary>
	public static float StatChangeDisplayDuration = 2f;

	private readonly StaticString name = new StaticString("Alteration_UnitStatChange");
	private readonly List<Alteration_UnitStatChange.StatChange> statChanges = new List<Alteration_UnitStatChange.StatChange>();

	public float AltitudeDifference { get; private set; }

	public bool IsAltitudeBonusShown { get; private set; }

	public override StaticString Name
	{
		get
		{
			return this.name;
		}
	}

	/// <summary>
	/// The stat changes shown now, the oldest first.
	/// </summary>
	public IList<Alteration_UnitStatChange.StatChange> StatChanges
	{
		get
		{
			return this.statChanges.AsReadOnly();
		}
	}

	/// <summary>
	/// A missing or non-bool first altitude parameter hides the bonus; a change without a
	/// difference is not shown. Always passes so the event continues.
	/// </summary>
	public override Alteration.Response HandleEvent(StaticString eventName, params object[] parameters)
	{
		if (eventName == Alteration_UnitStatChange.EventAltitude)
		{
			this.IsAltitudeBonusShown = parameters != null && parameters.Length >= 1 && parameters[0] is bool && (bool)parameters[0];
			this.AltitudeDifference = (this.IsAltitudeBonusShown && parameters.Length >= 2 && parameters[1] is float) ? (float)parameters[1] : 0f;
		}
		else if (eventName == Alteration.Events.AlterationUnitStatChange && parameters != null && parameters.Length >= 3)
		{
			StaticString propertyName = parameters[0] as StaticString;
			float difference = (parameters[1] is float) ? (float)parameters[1] : 0f;
			float newValue = (parameters[2] is float) ? (float)parameters[2] : 0f;
			bool critical = parameters.Length >= 4 && parameters[3] is bool && (bool)parameters[3];
			if (!StaticString.IsNullOrEmpty(propertyName) && difference != 0f)
			{
				this.statChanges.Add(new Alteration_UnitStatChange.StatChange(propertyName, difference, newValue, critical, Time.time + Alteration_UnitStatChange.StatChangeDisplayDuration));
			}
		}

		return Alteration.Response.Pass;
	}

	protected virtual void Update()
	{
		float now = Time.time;
		this.statChanges.RemoveAll((Alteration_UnitStatChange.StatChange change) => change.HideTime <= now);
	}

	/// <summary>
	/// One stat change shown over the unit.
	/// </summary>
	public class StatChange
	{
		public StatChange(StaticString propertyName, float difference, float newValue, bool critical, float hideTime)
		{
			this.PropertyName = propertyName;
			this.Difference = difference;
			this.NewValue = newValue;
			this.Critical = critical;
			this.HideTime = hideTime;
		}

		public bool Critical { get; private set; }

		public float Difference { get; private set; }

		public float HideTime { get; private set; }

		public float NewValue { get; private set; }

		public StaticString PropertyName { get; private set; }
	}
}
