namespace Cyrotor.Unity.Framework
{
	using System;
	using System.Globalization;
	using System.Reflection;

	/// <summary>
	/// The application's command line, read into the properties that carry a
	/// <see cref="CommandLineArgumentAttribute"/>: a flag sets its property to true, an argument that
	/// requires a value takes the next word. Names are matched without regard to case.
	/// </summary>
	public class CommandLineArguments
	{
		public CommandLineArguments()
		{
		}

		public void Parse(string[] args)
		{
			if (args == null)
			{
				return;
			}

			foreach (PropertyInfo propertyInfo in this.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				CommandLineArgumentAttribute attribute = (CommandLineArgumentAttribute)Attribute.GetCustomAttribute(propertyInfo, typeof(CommandLineArgumentAttribute), true);
				if (attribute == null || !propertyInfo.CanWrite)
				{
					continue;
				}

				for (int index = 0; index < args.Length; index++)
				{
					if (string.Compare(args[index], attribute.Name, StringComparison.OrdinalIgnoreCase) != 0)
					{
						continue;
					}

					try
					{
						if (attribute.Type == CommandLineArgumentType.NoValue)
						{
							propertyInfo.SetValue(this, true, null);
						}
						else if (index + 1 < args.Length)
						{
							Type type = Nullable.GetUnderlyingType(propertyInfo.PropertyType) ?? propertyInfo.PropertyType;
							object value = type.IsEnum ? Enum.Parse(type, args[index + 1], true) : Convert.ChangeType(args[index + 1], type, CultureInfo.InvariantCulture);
							propertyInfo.SetValue(this, value, null);
						}
						else
						{
							Diagnostics.LogWarning("Command line argument '{0}' requires a value.", attribute.Name);
						}
					}
					catch (Exception exception)
					{
						Diagnostics.LogWarning("Command line argument '{0}' has an invalid value: {1}", attribute.Name, exception.Message);
					}

					break;
				}
			}
		}
	}
}
