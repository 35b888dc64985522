/*
 * Turns simulation data into EffectDescription rows that are appended to a caller's list.
 * Descriptors come from a provider, from a database name lookup or from a world effect definition,
 * and each is passed to the base parser. ParseSimulationPropertyModifiers explains one property's
 * value in three steps. It adds a row for a positive base value, then rows for child values summed
 * per class when the property composes, then rows for modifier providers summed per class key. The
 * override of ParseModifier post-processes each row the base parser builds: it drops rows the
 * downloadable-content service disallows and adjusts location, turn duration and upkeep wording.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Path;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.SimulationModifierDescriptors;

public class SimulationEffectParser : Cyrotor.Unity.Gui.SimulationEffect.SimulationEffectParser, IGuiSimulationParser
{
	/// <summary>
	/// Running total for one grouping key: Source is the label shown in From, Value the summed
	/// contribution and Timer the remaining turns shown as duration.
	/// </summary>
	private class TemporaryModifierData
	{
		public TemporaryModifierData(string source, float value, float timer)
		{
			this.Source = source;
			this.Value = value;
			this.Timer = timer;
		}

		public string Source { get; set; }

		public float Value { get; set; }

		public float Timer { get; set; }
	}

	/// <summary>
	/// Fetched on the first name lookup and reused afterwards.
	/// </summary>
	private IDatabase<SimulationDescriptor> descriptorDatabase;

	void IGuiSimulationParser.ParseSimulationDescriptor(SimulationDescriptor descriptor, List<EffectDescription> effectDescriptions, StaticString defaultClass, bool displayEmptyDescriptors, SimulationObject context, bool isContextTheSource, bool forceOn, bool parseTitle)
	{
		// The parseTitle argument is ignored here; titles are never parsed through this interface
		// entry.
		base.ParseSimulationDescriptor(descriptor, effectDescriptions, defaultClass, displayEmptyDescriptors, context, isContextTheSource, forceOn, false);
	}

	/// <summary>
	/// Every descriptor of the provider is parsed with the provider's default class, with the
	/// context treated as the source. An empty default class only logs a warning and parsing
	/// continues.
	/// </summary>
	public void ParseSimulationDescriptor(IDescriptorEffectProvider descriptorEffectProvider, List<EffectDescription> effectDescriptions, SimulationObject source = null, bool forceOn = false, bool parseTitle = false)
	{
		if (descriptorEffectProvider == null)
		{
			Diagnostics.LogWarning("Invalid null descriptor effect provider.");
			return;
		}
		if (StaticString.IsNullOrEmpty(descriptorEffectProvider.DefaultClass))
		{
			Diagnostics.LogWarning("Empty default class.... {0}", new object[]
			{
				descriptorEffectProvider.GetType().ToString()
			});
		}
		IEnumerable<SimulationDescriptor> descriptors = descriptorEffectProvider.GetDescriptors();
		if (descriptors != null)
		{
			foreach (SimulationDescriptor descriptor in descriptors)
			{
				base.ParseSimulationDescriptor(descriptor, effectDescriptions, descriptorEffectProvider.DefaultClass, false, source, true, forceOn, parseTitle);
			}
		}
	}

	/// <summary>
	/// An unknown name adds nothing and logs nothing; parseTitle is ignored and false is passed.
	/// </summary>
	public void ParseSimulationDescriptor(StaticString descriptorName, List<EffectDescription> effectDescriptions, StaticString defaultClass, SimulationObject source = null, bool isContextTheSource = true, bool isForceOn = false, bool parseTitle = false)
	{
		if (this.descriptorDatabase == null)
		{
			this.descriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
		}
		SimulationDescriptor descriptor;
		if (this.descriptorDatabase.TryGetValue(descriptorName, out descriptor))
		{
			base.ParseSimulationDescriptor(descriptor, effectDescriptions, defaultClass, false, source, isContextTheSource, isForceOn, false);
		}
	}

	public void ParseSimulationPropertyModifiers(SimulationObject propertySource, StaticString propertyName, List<EffectDescription> effectDescriptions, bool invertOperation = false)
	{
		if (propertySource == null)
		{
			return;
		}
		SimulationProperty property = propertySource.GetProperty(propertyName);
		if (property == null)
		{
			return;
		}
		// Key to accumulated value; filled once for the composition pass, cleared, then refilled
		// by the provider pass.
		Dictionary<string, SimulationEffectParser.TemporaryModifierData> valueByClasses = new Dictionary<string, SimulationEffectParser.TemporaryModifierData>();
		bool forcePercent = false;
		GuiElement guiElement;
		// A tooltip element marked Ignore suppresses every row for this property; its Percent flag
		// forces a percent format on all rows below.
		if (base.GuiService.GuiPanelHelper.TryGetGuiElement(propertyName, out guiElement) && guiElement is ExtendedGuiElement)
		{
			ExtendedGuiElement extendedGuiElement = guiElement as ExtendedGuiElement;
			if (extendedGuiElement.TooltipElement != null)
			{
				if (extendedGuiElement.TooltipElement.Ignore)
				{
					return;
				}
				forcePercent = extendedGuiElement.TooltipElement.Percent;
			}
		}
		// A row for the base value is added only when it is positive. With invertOperation, a base
		// of 5 becomes -5 and its operator text is cleared.
		if (property.BaseValue > 0f)
		{
			EffectDescription effectDescription = new EffectDescription();
			bool percent = false;
			string format = string.Empty;
			string operatorText = string.Empty;
			float operation = base.ComputeOperationTypeToken(SimulationModifierDescriptor.ModifierOperation.Add, ref operatorText, ref format, ref percent);
			if (forcePercent)
			{
				format = "#####0%";
			}
			float baseValue = property.BaseValue;
			if (invertOperation)
			{
				baseValue = -property.BaseValue;
			}
			effectDescription.Value = base.ComputeReadableFloat(baseValue, percent, format, operation);
			effectDescription.ValueFloat = baseValue;
			effectDescription.Operator = operatorText;
			if (baseValue < 0f)
			{
				effectDescription.Operator = string.Empty;
			}
			if (effectDescription != null && !string.IsNullOrEmpty(effectDescription.Value))
			{
				effectDescription.Symbol = base.ComputePropertySymbol(propertyName);
				effectDescription.From = base.ComputeReadableString(property.Name, true);
				effectDescriptions.Add(effectDescription);
			}
		}
		// Shared context whose CompositionProcess and Process drive the two callbacks below.
		SimulationPropertyRefreshContext context = SimulationPropertyRefreshContext.GetContext(-1);
		if (property.PropertyDescriptor.Composition != SimulationPropertyComposition.None)
		{
			// Called per child. Only Add composition contributes, summing children by their
			// "Class" descriptor name; two ClassCity children giving 3 and 4 make one row of 7.
			Action<SimulationObject, float> childCallback = delegate(SimulationObject child, float intermediateValue)
			{
				if (property.PropertyDescriptor.Composition == SimulationPropertyComposition.Add)
				{
					string childClass = child.GetDescriptorNameFromType("Class");
					if (valueByClasses.ContainsKey(childClass))
					{
						SimulationEffectParser.TemporaryModifierData temporaryModifierData = valueByClasses[childClass];
						temporaryModifierData.Value += intermediateValue;
					}
					else
					{
						valueByClasses.Add(childClass, new SimulationEffectParser.TemporaryModifierData(childClass, intermediateValue, 0f));
					}
				}
			};
			context.CompositionProcess(property, propertySource, childCallback);
			this.GenerateEffectDescriptionFromSummary(propertyName, effectDescriptions, valueByClasses, invertOperation, forcePercent);
			// Cleared after emitting so composed values are not repeated in the modifier rows.
			valueByClasses.Clear();
		}
		// Called per modifier provider. Providers with operation None are skipped. The key
		// defaults to the descriptor type and the label to the descriptor name.
		Action<SimulationModifierProvider, float> providerCallback = delegate(SimulationModifierProvider provider, float intermediateValue)
		{
			if (provider.ModifierDescriptor.Operation == SimulationModifierDescriptor.ModifierOperation.None)
			{
				return;
			}
			string classKey = provider.DescriptorHolder.Descriptor.Type;
			string sourceName = provider.DescriptorHolder.Descriptor.Name;
			float remainingTime = 0f;
			// Local or unbound modifiers are filtered by the exception type list and by path tags
			// at the provider's path index. A precomputed StaticString value replaces both key and
			// label. Modifiers bound on another source instead take that source's remaining time
			// when it is a ClassTimedBonus.
			if (provider.DescriptorHolder.Context == propertySource || !provider.ModifierDescriptor.IsBindOnSource)
			{
				if (this.LocalDescriptorTypeException != null && this.LocalDescriptorTypeException.Exists((StaticString match) => match == provider.DescriptorHolder.Descriptor.Type))
				{
					return;
				}
				if (provider.ModifierDescriptor.Path.Length > 0 && !provider.ModifierDescriptor.Path.ValidateTagsAt(propertySource.Tags, provider.PathIndex))
				{
					return;
				}
				if (provider.ModifierDescriptor is SingleSimulationModifierDescriptor)
				{
					SingleSimulationModifierDescriptor singleSimulationModifierDescriptor = provider.ModifierDescriptor as SingleSimulationModifierDescriptor;
					if (singleSimulationModifierDescriptor.PrecomputedValue is StaticString)
					{
						classKey = (singleSimulationModifierDescriptor.PrecomputedValue as StaticString);
						sourceName = classKey;
					}
				}
				else if (provider.ModifierDescriptor is BinarySimulationModifierDescriptor)
				{
					BinarySimulationModifierDescriptor binarySimulationModifierDescriptor = provider.ModifierDescriptor as BinarySimulationModifierDescriptor;
					if (binarySimulationModifierDescriptor.LeftPrecomputedValue is StaticString)
					{
						classKey = (binarySimulationModifierDescriptor.LeftPrecomputedValue as StaticString);
						sourceName = classKey;
					}
				}
			}
			else
			{
				StaticString descriptorNameFromType = provider.DescriptorHolder.Context.GetDescriptorNameFromType("ClassTimed");
				if (descriptorNameFromType == "ClassTimedBonus")
				{
					remainingTime = provider.DescriptorHolder.Context.GetPropertyValue(SimulationProperties.RemainingTime);
				}
			}
			// Faction traits are keyed per source name, e.g. trait "X" becomes "FactionTraitX", so
			// each trait gets its own row instead of one merged row.
			if (classKey == "FactionTrait")
			{
				classKey = "FactionTrait" + sourceName;
			}
			// Merging sums the values. When the labels differ, the row is relabeled with the key
			// itself, and the timer is overwritten by this provider's remaining time, which is 0
			// when it is not timed.
			if (valueByClasses.ContainsKey(classKey))
			{
				SimulationEffectParser.TemporaryModifierData temporaryModifierData = valueByClasses[classKey];
				temporaryModifierData.Value += intermediateValue;
				if (sourceName != valueByClasses[classKey].Source)
				{
					valueByClasses[classKey].Source = classKey;
				}
				valueByClasses[classKey].Timer = remainingTime;
			}
			else
			{
				valueByClasses.Add(classKey, new SimulationEffectParser.TemporaryModifierData(sourceName, intermediateValue, remainingTime));
			}
		};
		context.Process(property, propertySource, false, providerCallback);
		this.GenerateEffectDescriptionFromSummary(propertyName, effectDescriptions, valueByClasses, invertOperation, forcePercent);
	}

	/// <summary>
	/// FIDS definitions parse their descriptors directly. Movement cost definitions first add a
	/// percent row on unit movement and then parse their descriptors. An empty formatted value
	/// returns before that descriptor loop runs.
	/// </summary>
	public void ParseWorldEffectDefinition(WorldEffectDefinition worldEffectDefinition, List<EffectDescription> effectDescriptions, StaticString defaultClass)
	{
		WorldEffectDefinition_FIDSModifier fidsModifierDefinition = worldEffectDefinition as WorldEffectDefinition_FIDSModifier;
		if (fidsModifierDefinition != null)
		{
			for (int i = 0; i < fidsModifierDefinition.SimulationDescriptors.Length; i++)
			{
				SimulationDescriptor descriptor = fidsModifierDefinition.SimulationDescriptors[i];
				base.ParseSimulationDescriptor(descriptor, effectDescriptions, defaultClass, false, null, true, false, false);
			}
		}
		WorldEffectDefinition_MovementCostModifier movementCostModifierDefinition = worldEffectDefinition as WorldEffectDefinition_MovementCostModifier;
		if (movementCostModifierDefinition != null)
		{
			EffectDescription effectDescription = new EffectDescription();
			bool percent = false;
			string format = string.Empty;
			string operatorText = string.Empty;
			float operation = base.ComputeOperationTypeToken(SimulationModifierDescriptor.ModifierOperation.Percent, ref operatorText, ref format, ref percent);
			effectDescription.Operator = operatorText;
			float movementCostModifier = movementCostModifierDefinition.MovementCostModifier;
			effectDescription.Value = base.ComputeReadableFloat(movementCostModifier, percent, format, operation);
			if (string.IsNullOrEmpty(effectDescription.Value))
			{
				return;
			}
			// A negative modifier keeps no operator text, matching the other negative rows in this
			// class.
			if (movementCostModifier < 0f)
			{
				effectDescription.Operator = string.Empty;
			}
			effectDescription.Symbol = base.ComputePropertySymbol(SimulationProperties.Movement);
			effectDescription.On = base.ComputeReadableString("ClassUnit", true);
			effectDescriptions.Add(effectDescription);
			int j = 0;
			int descriptorCount = movementCostModifierDefinition.SimulationDescriptors.Length;
			while (j < descriptorCount)
			{
				SimulationDescriptor movementCostDescriptor = movementCostModifierDefinition.SimulationDescriptors[j];
				base.ParseSimulationDescriptor(movementCostDescriptor, effectDescriptions, defaultClass, false, null, true, false, false);
				j++;
			}
		}
	}

	/// <summary>
	/// Post-processes the base parser's row; any step may set it to null, and every later step
	/// checks for that.
	/// </summary>
	protected override void ParseModifier(SimulationDescriptor simulationDescriptor, SimulationModifierDescriptor modifierDescriptor, StaticString defaultClass, SimulationObject source, bool isContextSource, out EffectDescription effectMapperElementDescription, bool isForceOn)
	{
		base.ParseModifier(simulationDescriptor, modifierDescriptor, defaultClass, source, isContextSource, out effectMapperElementDescription, isForceOn);
		if (effectMapperElementDescription != null)
		{
			// The row is dropped when the check fails or the target property is not allowed; with
			// no service registered, rows are kept.
			IDownloadableContentService service = Services.GetService<IDownloadableContentService>();
			if (service != null)
			{
				bool flag = false;
				if (!service.TryCheckAgainstRestrictions(DownloadableContentRestrictionCategory.SimulationEffect, modifierDescriptor.TargetPropertyName, out flag) || !flag)
				{
					effectMapperElementDescription = null;
					return;
				}
			}
		}
		// Paths need at least two levels. A second-to-last level holding both ClassCity and
		// Garrison marks the row as in a city.
		if (effectMapperElementDescription != null && modifierDescriptor.Path != null && modifierDescriptor.Path.Length > 1)
		{
			if (modifierDescriptor.Path.ContainsAt("ClassCity", modifierDescriptor.Path.Length - 2) && modifierDescriptor.Path.ContainsAt("Garrison", modifierDescriptor.Path.Length - 2))
			{
				effectMapperElementDescription.In = base.ComputeReadableString("ClassCity", true);
			}
			// Hero targets get their location from the second-to-last level, city before army;
			// this runs after the garrison check and may overwrite it.
			if (modifierDescriptor.Path.ContainsAt("UnitHero", modifierDescriptor.Path.Length - 1))
			{
				if (modifierDescriptor.Path.ContainsAt("ClassCity", modifierDescriptor.Path.Length - 2))
				{
					effectMapperElementDescription.In = base.ComputeReadableString("ClassCity", true);
				}
				else if (modifierDescriptor.Path.ContainsAt("ClassArmy", modifierDescriptor.Path.Length - 2))
				{
					effectMapperElementDescription.In = base.ComputeReadableString("ClassArmy", true);
				}
			}
		}
		if (effectMapperElementDescription != null && source != null)
		{
			// Only timed-bonus sources with time left get a turn duration.
			StaticString descriptorNameFromType = source.GetDescriptorNameFromType("ClassTimed");
			if (descriptorNameFromType == "ClassTimedBonus")
			{
				float remainingTime = source.GetPropertyValue(SimulationProperties.RemainingTime);
				if (remainingTime > 0f)
				{
					effectMapperElementDescription.TurnDuration = base.ComputeReadableFloat(remainingTime, true, "#####0.#", 0f);
				}
			}
		}
		// Upkeep targets: a positive value is shown with a "-" operator, and any On text moves to
		// From, naming the upkeep property. A zero or negative value instead names that property
		// in On.
		if (effectMapperElementDescription != null && (modifierDescriptor.TargetPropertyName == SimulationProperties.CityMoneyUpkeep || modifierDescriptor.TargetPropertyName == SimulationProperties.MilitaryUpkeep || modifierDescriptor.TargetPropertyName == SimulationProperties.HeroUpkeep))
		{
			if (effectMapperElementDescription.ValueFloat > 0f)
			{
				if (!string.IsNullOrEmpty(effectMapperElementDescription.On))
				{
					effectMapperElementDescription.On = string.Empty;
					effectMapperElementDescription.From = base.ComputeReadableString(modifierDescriptor.TargetPropertyName, true);
				}
				effectMapperElementDescription.Operator = "-";
			}
			else
			{
				effectMapperElementDescription.On = base.ComputeReadableString(modifierDescriptor.TargetPropertyName, true);
			}
		}
	}

	/// <summary>
	/// Emits one Add-style row per accumulated key, negated when invertOperation is set and
	/// percent-formatted when forcePercent is set. Rows whose formatted value is empty are skipped,
	/// and a positive timer adds a turn duration.
	/// </summary>
	private void GenerateEffectDescriptionFromSummary(StaticString propertyName, List<EffectDescription> effectDescriptions, Dictionary<string, SimulationEffectParser.TemporaryModifierData> valueByClasses, bool invertOperation, bool forcePercent)
	{
		foreach (KeyValuePair<string, SimulationEffectParser.TemporaryModifierData> keyValuePair in valueByClasses)
		{
			EffectDescription effectDescription = new EffectDescription();
			bool percent = false;
			string format = string.Empty;
			string operatorText = string.Empty;
			float operation = base.ComputeOperationTypeToken(SimulationModifierDescriptor.ModifierOperation.Add, ref operatorText, ref format, ref percent);
			effectDescription.Operator = operatorText;
			float modifierValue = keyValuePair.Value.Value;
			if (invertOperation)
			{
				modifierValue = -keyValuePair.Value.Value;
			}
			if (forcePercent)
			{
				format = "#####0%";
			}
			effectDescription.Value = base.ComputeReadableFloat(modifierValue, percent, format, operation);
			effectDescription.ValueFloat = modifierValue;
			effectDescription.Operator = operatorText;
			if (modifierValue < 0f)
			{
				effectDescription.Operator = string.Empty;
			}
			if (effectDescription != null && !string.IsNullOrEmpty(effectDescription.Value))
			{
				effectDescription.Symbol = base.ComputePropertySymbol(propertyName);
				effectDescription.From = base.ComputeReadableString(keyValuePair.Value.Source, true);
				if (keyValuePair.Value.Timer > 0f)
				{
					effectDescription.TurnDuration = base.ComputeReadableFloat(keyValuePair.Value.Timer, true, "#####0.#", 0f);
				}
				effectDescriptions.Add(effectDescription);
			}
		}
	}

	/// <summary>
	/// Interface members pass straight through to the base implementation.
	/// </summary>
	void IGuiSimulationParser.GetScope(SimulationPath path, out string to)
	{
		base.GetScope(path, out to);
	}

	List<StaticString> IGuiSimulationParser.LocalDescriptorTypeException
	{
		get
		{
			return base.LocalDescriptorTypeException;
		}
		set
		{
			base.LocalDescriptorTypeException = value;
		}
	}
}
