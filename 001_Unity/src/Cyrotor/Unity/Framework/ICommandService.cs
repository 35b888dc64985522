namespace Cyrotor.Unity.Framework
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Runs the console's typed commands: a line's first word names the command, the whole line's words
	/// are its arguments, and what it returns is raised through <see cref="Output"/>.
	/// </summary>
	public interface ICommandService : IService
	{
		event EventHandler<CommandOutputEventArgs> Output;

		IEnumerable<Command> Commands { get; }

		bool Execute(string commandLine);

		bool Execute(params string[] commandLineArgs);

		bool RegisterAliasForCommand(string commandName, string commandAlias);

		bool RegisterCommand(Command command, Func<string[], string> function);

		void UnregisterCommand(string commandName);
	}
}
