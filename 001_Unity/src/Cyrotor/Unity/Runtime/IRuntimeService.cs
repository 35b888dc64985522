namespace Cyrotor.Unity.Runtime
{
	using System;
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// Holds the runtime: the game's modules loaded in a configuration, and the state machine that runs
	/// the program (bootstrapper, main menu, lobby, game).
	/// </summary>
	public interface IRuntimeService : IService
	{
		event EventHandler<RuntimeChangeEventArgs> RuntimeChange;

		event EventHandler<RuntimeModuleDatabaseUpdateEventArgs> RuntimeModuleDatabaseUpdate;

		Runtime Runtime { get; }

		/// <summary>
		/// The name of the game's own standalone module.
		/// </summary>
		StaticString VanillaModuleName { get; }

		/// <summary>
		/// Unloads the runtime and loads a new one with the configuration; the state machine starts over
		/// from its initial state.
		/// </summary>
		void ReloadRuntime(RuntimeModuleConfiguration[] configuration);
	}
}
