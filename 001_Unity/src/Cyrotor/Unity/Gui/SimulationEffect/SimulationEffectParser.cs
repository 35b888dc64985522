namespace Cyrotor.Unity.Gui.SimulationEffect
{
	using System.Collections.Generic;
	using System.Globalization;
	using Cyrotor.Unity.Simulation;
	using Cyrotor.Unity.Simulation.SimulationModifierDescriptors;

	/// <summary>
	/// Writes the effects of simulation descriptors as lines for the GUI (one EffectDescription a
	/// modifier): "+2 Food per Population on City". Properties and classes are named by the
	/// titles of their GUI elements (and their symbols), localized.
	/// </summary>
	public class SimulationEffectParser
	{
		/// <summary>
		/// The GUI service whose GUI elements name properties and classes.
		/// </summary>
		public IGuiService GuiService { get; set; }

		/// <summary>
		/// Descriptor types whose modifiers are left out of the lines of a property's sources.
		/// </summary>
		public List<StaticString> LocalDescriptorTypeException { get; set; }

		/// <summary>
		/// Adds a line for each modifier of the descriptor (the modifiers hidden from tooltips only
		/// when forced on); its title first, if asked for. A descriptor that gives no line gives
		/// a line of its name if empty descriptors are displayed. The context, when it is the
		/// source (the object holding the descriptor), gives the values of the properties the
		/// modifiers read.
		/// </summary>
		public void ParseSimulationDescriptor(SimulationDescriptor descriptor, List<EffectDescription> effectDescriptions, StaticString defaultClass, bool displayEmptyDescriptors = false, SimulationObject context = null, bool isContextTheSource = true, bool forceOn = false, bool parseTitle = false)
		{
			if (descriptor == null || effectDescriptions == null)
			{
				return;
			}

			int count = effectDescriptions.Count;
			if (parseTitle)
			{
				EffectDescription title = new EffectDescription();
				title.Title = this.ComputeReadableString(descriptor.Name, true);
				effectDescriptions.Add(title);
			}

			int firstLine = effectDescriptions.Count;
			SimulationModifierDescriptor[] modifierDescriptors = descriptor.SimulationModifierDescriptors;
			if (modifierDescriptors != null)
			{
				for (int index = 0; index < modifierDescriptors.Length; index++)
				{
					SimulationModifierDescriptor modifierDescriptor = modifierDescriptors[index];
					if (modifierDescriptor == null || modifierDescriptor.Operation == SimulationModifierDescriptor.ModifierOperation.None || (modifierDescriptor.IsTooltipHidden && !forceOn))
					{
						continue;
					}

					EffectDescription effectDescription;
					this.ParseModifier(descriptor, modifierDescriptor, defaultClass, isContextTheSource ? context : null, isContextTheSource, out effectDescription, forceOn);
					if (effectDescription != null && (!string.IsNullOrEmpty(effectDescription.Value) || !string.IsNullOrEmpty(effectDescription.Override)))
					{
						effectDescriptions.Add(effectDescription);
					}
				}
			}

			if (effectDescriptions.Count == firstLine)
			{
				if (displayEmptyDescriptors)
				{
					effectDescriptions.Add(new EffectDescription(this.ComputeReadableString(descriptor.Name, true)));
				}
				else
				{
					effectDescriptions.RemoveRange(count, effectDescriptions.Count - count);
				}
			}
		}

		/// <summary>
		/// The readable scope of a path: the class its last level names, or nothing.
		/// </summary>
		public void GetScope(SimulationPath path, out string to)
		{
			to = string.Empty;
			if (path == null || path.Length == 0)
			{
				return;
			}

			Cyrotor.Path.PathTokens level = path.Levels[path.Length - 1];
			if (level != null && level.Length > 0 && !StaticString.IsNullOrEmpty(level[0]))
			{
				to = this.ComputeReadableString(level[0], true);
			}
		}

		/// <summary>
		/// The line of one modifier: its operator and value, the property it changes (its symbol),
		/// what its value is counted by (Per), and what it applies to (On: the scope of its path,
		/// else the default class). Null when it changes nothing.
		/// </summary>
		protected virtual void ParseModifier(SimulationDescriptor simulationDescriptor, SimulationModifierDescriptor modifierDescriptor, StaticString defaultClass, SimulationObject source, bool isContextSource, out EffectDescription effectMapperElementDescription, bool isForceOn)
		{
			effectMapperElementDescription = null;
			if (modifierDescriptor == null)
			{
				return;
			}

			bool percent = false;
			string format = string.Empty;
			string operatorSymbol = string.Empty;
			float operation = this.ComputeOperationTypeToken(modifierDescriptor.Operation, ref operatorSymbol, ref format, ref percent);
			EffectDescription effectDescription = new EffectDescription();
			effectDescription.Operator = operatorSymbol;

			object valueOperand = null;
			object perOperand = null;
			if (modifierDescriptor is SingleSimulationModifierDescriptor)
			{
				valueOperand = (modifierDescriptor as SingleSimulationModifierDescriptor).PrecomputedValue;
			}
			else if (modifierDescriptor is BinarySimulationModifierDescriptor)
			{
				BinarySimulationModifierDescriptor binaryModifierDescriptor = modifierDescriptor as BinarySimulationModifierDescriptor;
				valueOperand = binaryModifierDescriptor.LeftPrecomputedValue;
				perOperand = binaryModifierDescriptor.RightPrecomputedValue;
				if (valueOperand is StaticString && !(perOperand is StaticString))
				{
					valueOperand = binaryModifierDescriptor.RightPrecomputedValue;
					perOperand = binaryModifierDescriptor.LeftPrecomputedValue;
				}
			}
			else if (modifierDescriptor is CountSimulationModifierDescriptor)
			{
				CountSimulationModifierDescriptor countModifierDescriptor = modifierDescriptor as CountSimulationModifierDescriptor;
				valueOperand = countModifierDescriptor.PrecomputedValue;
				string counted;
				this.GetScope(countModifierDescriptor.CountPath, out counted);
				effectDescription.Per = counted;
			}

			if (perOperand is StaticString)
			{
				effectDescription.Per = this.ComputeReadableString(perOperand as StaticString, true);
			}

			if (valueOperand is StaticString && (source == null || !isContextSource))
			{
				// A value read from a property that no source gives is named, not computed.
				effectDescription.ValueFloat = 1f;
				effectDescription.Value = this.ComputeReadableString(valueOperand as StaticString, true);
			}
			else
			{
				float value = (valueOperand is StaticString) ? source.GetPropertyValue(valueOperand as StaticString) : SimulationEffectParser.ToFloat(valueOperand);
				if (perOperand != null && !(perOperand is StaticString))
				{
					value *= SimulationEffectParser.ToFloat(perOperand);
				}

				effectDescription.ValueFloat = value;
				effectDescription.Value = this.ComputeReadableFloat(value, percent, format, operation);
			}

			if (string.IsNullOrEmpty(effectDescription.Value))
			{
				return;
			}

			effectDescription.Symbol = this.ComputePropertySymbol(modifierDescriptor.TargetPropertyName);
			string on;
			this.GetScope(modifierDescriptor.Path, out on);
			if (string.IsNullOrEmpty(on) && !StaticString.IsNullOrEmpty(defaultClass))
			{
				on = this.ComputeReadableString(defaultClass, true);
			}

			effectDescription.On = on;
			effectMapperElementDescription = effectDescription;
		}

		/// <summary>
		/// The operator shown for an operation, the format of its values (percent for Percent),
		/// and the value for which it changes nothing (NaN for those that always do).
		/// </summary>
		protected float ComputeOperationTypeToken(SimulationModifierDescriptor.ModifierOperation operation, ref string text, ref string format, ref bool percent)
		{
			percent = false;
			format = "#####0.#";
			switch (operation)
			{
			case SimulationModifierDescriptor.ModifierOperation.Addition:
				text = "+";
				return 0f;
			case SimulationModifierDescriptor.ModifierOperation.Subtraction:
				text = "-";
				return 0f;
			case SimulationModifierDescriptor.ModifierOperation.Percent:
				text = "+";
				format = "#####0%";
				percent = true;
				return 0f;
			case SimulationModifierDescriptor.ModifierOperation.Multiplication:
				text = "x";
				format = "#####0.##";
				return 1f;
			case SimulationModifierDescriptor.ModifierOperation.Division:
				text = "/";
				format = "#####0.##";
				return 1f;
			case SimulationModifierDescriptor.ModifierOperation.Power:
				text = "^";
				format = "#####0.##";
				return 1f;
			case SimulationModifierDescriptor.ModifierOperation.Force:
				text = "=";
				return float.NaN;
			case SimulationModifierDescriptor.ModifierOperation.Maximum:
				text = "max ";
				return float.NaN;
			case SimulationModifierDescriptor.ModifierOperation.Minimum:
				text = "min ";
				return float.NaN;
			default:
				text = string.Empty;
				return float.NaN;
			}
		}

		/// <summary>
		/// The value in the format (percent when no format is given), or an empty string when it
		/// is the value for which the operation changes nothing.
		/// </summary>
		protected string ComputeReadableFloat(float value, bool percent, string format, float operation)
		{
			if (!float.IsNaN(operation) && value == operation)
			{
				return string.Empty;
			}

			if (string.IsNullOrEmpty(format))
			{
				format = percent ? "#####0%" : "#####0.#";
			}

			return value.ToString(format, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The symbol of the property, or its readable name if it has none.
		/// </summary>
		protected string ComputePropertySymbol(StaticString propertyName)
		{
			string symbol = null;
			if (this.GuiService != null && this.GuiService.TryFormatSymbol(propertyName, ref symbol, true))
			{
				return symbol;
			}

			return this.ComputeReadableString(propertyName, true);
		}

		/// <summary>
		/// The readable name of a property, class or descriptor: the title of its GUI element,
		/// localized (when asked), or the name itself.
		/// </summary>
		protected string ComputeReadableString(StaticString name, bool localize)
		{
			if (StaticString.IsNullOrEmpty(name))
			{
				return string.Empty;
			}

			GuiElement guiElement;
			if (localize && this.GuiService != null && this.GuiService.GuiPanelHelper != null && this.GuiService.GuiPanelHelper.TryGetGuiElement(name, out guiElement) && !string.IsNullOrEmpty(guiElement.Title))
			{
				return AgeLocalizer.Instance.LocalizeString(guiElement.Title);
			}

			return name.ToString();
		}

		private static float ToFloat(object operand)
		{
			if (operand is float)
			{
				return (float)operand;
			}

			if (operand is int)
			{
				return (int)operand;
			}

			if (operand is double)
			{
				return (float)(double)operand;
			}

			if (operand is bool)
			{
				return ((bool)operand) ? 1f : 0f;
			}

			return 0f;
		}
	}
}
