namespace Cyrotor.Unity.Simulation
{
	using System;
	using System.Xml.Serialization;
	using UnityEngine;

	/// <summary>
	/// A modifier of a descriptor: it changes the property TargetPropertyName of every object its
	/// Path leads to from the object holding the descriptor. Its value (ComputeValue) is applied
	/// to the property's current value by Operation, after the modifiers of lower priority.
	/// </summary>
	public abstract class SimulationModifierDescriptor
	{
		protected SimulationModifierDescriptor()
		{
			this.TargetPropertyName = StaticString.Empty;
			this.Path = new SimulationPath(string.Empty);
			this.Operation = ModifierOperation.Addition;
		}

		public delegate bool ForEachPropertyOperandFunction(StaticString dependancy, SimulationObject context, SimulationModifierProvider provider);

		/// <summary>
		/// How a modifier's value changes the property's current value. Force replaces it, Percent
		/// adds the value times the value reached at the end of the previous priority group, the
		/// others combine the current value and the modifier's value.
		/// </summary>
		public enum ModifierOperation
		{
			None,
			Force,
			Addition,
			Subtraction,
			Multiplication,
			Division,
			Power,
			Percent,
			Maximum,
			Minimum,
			Add = Addition,
		}

		/// <summary>
		/// Reads the target's value from the object holding the descriptor rather than from the
		/// modified one; the modified object then depends on the holder.
		/// </summary>
		[XmlAttribute]
		public bool IsBindOnSource { get; set; }

		/// <summary>
		/// Counts in the property's base value, as GetPropertyBaseValue gives it.
		/// </summary>
		[XmlAttribute]
		public bool IsBase { get; set; }

		[XmlAttribute]
		public bool IsTooltipHidden { get; set; }

		[XmlAttribute]
		public ModifierOperation Operation { get; set; }

		[XmlIgnore]
		public SimulationPath Path { get; set; }

		[XmlAttribute]
		public float Priority { get; set; }

		[XmlIgnore]
		public StaticString TargetPropertyName { get; set; }

		[XmlAttribute("Path")]
		public string XmlSerializablePath
		{
			get
			{
				return this.Path == null ? string.Empty : this.Path.ToString();
			}

			set
			{
				this.Path = new SimulationPath(value ?? string.Empty);
			}
		}

		[XmlAttribute("TargetProperty")]
		public string XmlSerializableTargetPropertyName
		{
			get
			{
				return (string)this.TargetPropertyName;
			}

			set
			{
				this.TargetPropertyName = new StaticString(value);
			}
		}

		public abstract float ComputeValue(SimulationObject context, SimulationObject source, SimulationPropertyRefreshContext propertyRefreshContext);

		/// <summary>
		/// Computes the modifier's value for the property being refreshed in propertyRefreshContext
		/// and applies it to the context's current value; returns the value computed.
		/// </summary>
		public float Process(SimulationPropertyRefreshContext propertyRefreshContext, SimulationModifierProvider provider, SimulationObject context)
		{
			SimulationObject source = provider.InternalDescriptorHolder != null ? provider.InternalDescriptorHolder.Context : context;
			float value = this.ComputeValue(context, source ?? context, propertyRefreshContext);
			float current = propertyRefreshContext.InternalCurrentValue;
			switch (this.Operation)
			{
				case ModifierOperation.None:
					break;
				case ModifierOperation.Force:
					current = value;
					break;
				case ModifierOperation.Addition:
					current += value;
					break;
				case ModifierOperation.Subtraction:
					current -= value;
					break;
				case ModifierOperation.Multiplication:
					current *= value;
					break;
				case ModifierOperation.Division:
					if (value != 0f)
					{
						current /= value;
					}

					break;
				case ModifierOperation.Power:
					current = Mathf.Pow(current, value);
					break;
				case ModifierOperation.Percent:
					current += propertyRefreshContext.InternalPercentBaseValue * value;
					break;
				case ModifierOperation.Maximum:
					current = Math.Max(current, value);
					break;
				case ModifierOperation.Minimum:
					current = Math.Min(current, value);
					break;
				default:
					Diagnostics.LogError("Not supported operation {0}.", this.Operation);
					break;
			}

			propertyRefreshContext.InternalCurrentValue = current;
			return value;
		}

		public override string ToString()
		{
			return string.Format("{0} {1} ({2})", this.Operation, this.TargetPropertyName, this.Path);
		}

		/// <summary>
		/// Calls back for each property name the modifier reads, and stops at the first false.
		/// </summary>
		internal virtual bool ForEachPropertyOperand(ForEachPropertyOperandFunction callback, SimulationObject context, SimulationModifierProvider provider)
		{
			return true;
		}

		internal abstract void FillListWithOperand(FastList_OperandReference operands);

		internal abstract void ClearListWithOperand(FastList_OperandReference operands);

		/// <summary>
		/// Whether a change of the owner's tags may change the value; none by default.
		/// </summary>
		internal virtual bool NeedTagRefresh(SimulationObject owner, SimulationModifierProvider provider)
		{
			return false;
		}

		/// <summary>
		/// The value of an operand: a float as is, a property name as the current value of that
		/// property on the source (bound on source) or on the modified object, refreshed first
		/// under the same request. A missing property counts as 0.
		/// </summary>
		protected float GetValue(object precomputedValue, SimulationObject context, SimulationObject source, SimulationPropertyRefreshContext propertyRefreshContext)
		{
			if (precomputedValue is float)
			{
				return (float)precomputedValue;
			}

			StaticString propertyName = precomputedValue as StaticString;
			if (propertyName != null)
			{
				SimulationObject owner = this.IsBindOnSource ? source : context;
				if (owner == null)
				{
					return 0f;
				}

				int propertyIndex = owner.Unsafe_GetPropertyIndex(propertyName);
				if (propertyIndex < 0)
				{
					return 0f;
				}

				owner.Unsafe_PropertyRefresh(propertyIndex, propertyRefreshContext != null ? propertyRefreshContext.InternalRequestId : -1);
				return owner.Properties.Data[propertyIndex].Value;
			}

			if (precomputedValue is IConvertible)
			{
				return Convert.ToSingle(precomputedValue, System.Globalization.CultureInfo.InvariantCulture);
			}

			return 0f;
		}
	}
}
