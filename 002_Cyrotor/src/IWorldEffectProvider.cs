using System.Collections.Generic;
using Cyrotor;

/// <summary>
/// Supplies world effect definitions together with a default class given as a StaticString.
/// </summary>
public interface IWorldEffectProvider
{
	StaticString DefaultClass { get; }

	IEnumerable<WorldEffectDefinition> GetWorldEffects();
}
