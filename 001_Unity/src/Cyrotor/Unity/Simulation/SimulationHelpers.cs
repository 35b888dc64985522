namespace Cyrotor.Unity.Simulation
{
	using System.Globalization;

	public static class SimulationHelpers
	{
		/// <summary>
		/// Creates the property a descriptor declares, for the object that will hold it.
		/// </summary>
		public static SimulationProperty CreateSimulationProperty(SimulationPropertyDescriptor propertyDescriptor, SimulationObject context)
		{
			SimulationPropertyDescriptor_Proportional proportionalDescriptor = propertyDescriptor as SimulationPropertyDescriptor_Proportional;
			if (proportionalDescriptor != null)
			{
				return new SimulationProperty_Proportional(proportionalDescriptor, context);
			}

			return new SimulationProperty_DefaultProperty(propertyDescriptor);
		}

		/// <summary>
		/// Reads an operand as written in data: "$(Name)" refers to the property Name and gives
		/// the StaticString Name; a number gives its float (invariant culture, so "1.5"); "true"
		/// and "false" give 1 and 0; anything else, and an empty text, gives 0.
		/// </summary>
		public static object Evaluate(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return 0f;
			}

			string trimmedValue = value.Trim();
			if (trimmedValue.StartsWith("$(") && trimmedValue.EndsWith(")"))
			{
				return new StaticString(trimmedValue.Substring(2, trimmedValue.Length - 3).Trim());
			}

			float number;
			if (float.TryParse(trimmedValue, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
			{
				return number;
			}

			bool booleanValue;
			if (bool.TryParse(trimmedValue, out booleanValue))
			{
				return booleanValue ? 1f : 0f;
			}

			Diagnostics.LogWarning("Cannot evaluate the simulation operand '{0}'; it counts as 0.", value);
			return 0f;
		}
	}
}
