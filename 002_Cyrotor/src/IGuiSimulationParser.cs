/*
 * Declares a parser that turns descriptor providers, descriptors, property modifiers and world
 * effect definitions into EffectDescription entries. None of its parse methods returns a value;
 * each writes into the effectDescriptions list the caller passes in, and GetScope answers through
 * an out string.
 */
using Cyrotor;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;

public interface IGuiSimulationParser
{
	List<StaticString> LocalDescriptorTypeException { get; set; }

	void GetScope(SimulationPath path, out string to);

	void ParseSimulationDescriptor(IDescriptorEffectProvider descriptorEffectProvider, List<EffectDescription> effectDescriptions, SimulationObject source = null, bool forceOn = false, bool parseTitle = false);

	/// <summary>
	/// The three ParseSimulationDescriptor overloads differ by their first parameter: a provider, a
	/// descriptor object or a descriptor name. Only the descriptor and name overloads require a
	/// defaultClass.
	/// </summary>
	void ParseSimulationDescriptor(SimulationDescriptor descriptor, List<EffectDescription> effectDescriptions, StaticString defaultClass, bool displayEmptyDescriptors = false, SimulationObject context = null, bool contextIsTheSource = true, bool forceOn = false, bool parseTitle = false);

	/// <summary>
	/// This overload names its flags isContextTheSource and isForceOn, where the descriptor
	/// overload uses contextIsTheSource and forceOn. Callers that use named arguments must match
	/// each overload's spelling.
	/// </summary>
	void ParseSimulationDescriptor(StaticString descriptorName, List<EffectDescription> effectDescriptions, StaticString defaultClass, SimulationObject source = null, bool isContextTheSource = true, bool isForceOn = false, bool parseTitle = false);

	void ParseSimulationPropertyModifiers(SimulationObject propertySource, StaticString propertyName, List<EffectDescription> effectDescriptions, bool invertOperation = false);

	void ParseWorldEffectDefinition(WorldEffectDefinition worldEffectDefinition, List<EffectDescription> effectDescriptions, StaticString defaultClass);
}
