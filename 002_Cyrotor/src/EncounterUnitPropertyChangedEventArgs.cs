/*
 * Carries one property change of an encounter unit: the property name, the change from the earlier
 * value, the resulting value, and a critical flag passed through by the raiser.
 */
using System;
using Cyrotor;

public class EncounterUnitPropertyChangedEventArgs : EventArgs
{
	public EncounterUnit BattleUnit { get; private set; }

	public bool Critical { get; private set; }

	public float DiffValue { get; private set; }

	public StaticString PropertyName { get; private set; }

	public float NewValue { get; private set; }

	public EncounterUnitPropertyChangedEventArgs(EncounterUnit unit, StaticString propertyName, float diffValue, float newValue, bool critical)
	{
		BattleUnit = unit;
		PropertyName = propertyName;
		DiffValue = diffValue;
		NewValue = newValue;
		Critical = critical;
	}
}
