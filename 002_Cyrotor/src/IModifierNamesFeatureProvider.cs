/*
 * Exposes a list of modifier names. The property has no setter, but the list it returns can still
 * be modified.
 */
using Cyrotor;
using System.Collections.Generic;

public interface IModifierNamesFeatureProvider
{
	List<StaticString> ModifierNames { get; }
}
