namespace Cyrotor.Unity.Framework
{
	using System;

	/// <summary>
	/// Binds a property of a <see cref="CommandLineArguments"/> class to a word of the command line.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public class CommandLineArgumentAttribute : Attribute
	{
		public CommandLineArgumentAttribute(string name, CommandLineArgumentType type)
		{
			this.Name = name;
			this.Type = type;
		}

		public string Name { get; private set; }

		public CommandLineArgumentType Type { get; private set; }
	}
}
