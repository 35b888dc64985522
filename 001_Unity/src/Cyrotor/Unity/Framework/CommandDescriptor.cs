namespace Cyrotor.Unity.Framework
{
	using System;

	/// <summary>
	/// A registered command with the function that runs it; Alias marks every entry other than the one
	/// under the command's exact name.
	/// </summary>
	internal class CommandDescriptor
	{
		public CommandDescriptor(Command command, Func<string[], string> function, bool alias = false)
		{
			this.Command = command;
			this.Function = function;
			this.Alias = alias;
		}

		public bool Alias { get; private set; }

		public Command Command { get; private set; }

		public Func<string[], string> Function { get; private set; }
	}
}
