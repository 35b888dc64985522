namespace Cyrotor.Unity.Runtime
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Xml;
	using System.Xml.Serialization;
	using Cyrotor.Unity.Framework;
	using Cyrotor.Unity.Serialization;

	/// <summary>
	/// Provides the runtime. At ignition it reads the runtime module database from the module folders
	/// (each module is a folder holding an XML file whose root element is RuntimeModule). Once the
	/// bootloader has ignited every manager, it creates the game's runtime, loads it with the game's own
	/// module, starts its state machine in the initial state and updates the machine every frame.
	/// </summary>
	[Diagnostics.Tag("Runtime")]
	public class RuntimeManager : Manager, IService, IRuntimeService
	{
		public static readonly StaticString VanillaModuleNameRegistryPath = new StaticString("Settings/Runtime/VanillaModuleName");

		private ISerializationService serializationService;

		private bool isLoading;

		public RuntimeManager()
		{
		}

		public event EventHandler<RuntimeChangeEventArgs> RuntimeChange;

		public event EventHandler<RuntimeModuleDatabaseUpdateEventArgs> RuntimeModuleDatabaseUpdate;

		/// <summary>
		/// A lobby to join once the runtime has started (from an invitation); the bootstrapper hands it to
		/// the lobby state and clears it.
		/// </summary>
		public static object LobbyData { get; set; }

		public Runtime Runtime { get; private set; }

		public StaticString VanillaModuleName { get; private set; }

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			yield return this.BindService<ISerializationService>(service => this.serializationService = service);
			this.LoadRuntimeModuleDatabase();
			Services.AddService<IRuntimeService>(this);
		}

		public void ReloadRuntime(RuntimeModuleConfiguration[] configuration)
		{
			if (this.isLoading)
			{
				Diagnostics.LogWarning("The runtime is being loaded; the new configuration is ignored.");
				return;
			}

			base.StartCoroutine(this.ReloadRuntimeAsync(configuration));
		}

		/// <summary>
		/// Reads the modules of every module folder into the runtime module database (those it holds already
		/// are kept).
		/// </summary>
		public void LoadRuntimeModuleDatabase()
		{
			IDatabase<RuntimeModule> database = Databases.GetDatabase<RuntimeModule>(true);
			foreach (Folder folder in Folders.All)
			{
				string path = folder.Path;
				if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
				{
					continue;
				}

				foreach (string directory in Directory.GetDirectories(path).OrderBy(name => name, StringComparer.Ordinal))
				{
					foreach (string file in Directory.GetFiles(directory, "*.xml").OrderBy(name => name, StringComparer.Ordinal))
					{
						RuntimeModuleEx runtimeModule = this.ReadRuntimeModule(file);
						if (runtimeModule == null)
						{
							continue;
						}

						runtimeModule.FolderName = folder.Name;
						runtimeModule.DirectoryName = directory;
						runtimeModule.ResourcesFolder = new DirectoryInfo(directory);
						if (!string.IsNullOrEmpty(folder.Affix))
						{
							runtimeModule.Name = folder.Affix + runtimeModule.Name;
						}

						if (database.ContainsKey(runtimeModule.Name))
						{
							// Read again, a module already found stays the one the runtime may hold.
							continue;
						}

						database.Add(runtimeModule);
						Diagnostics.Log("Runtime module '{0}' ({1}) found in '{2}'.", runtimeModule.Name, runtimeModule.Type, directory);
						if (folder == Folders.Vanilla && runtimeModule.Type == RuntimeModuleType.Standalone && StaticString.IsNullOrEmpty(this.VanillaModuleName))
						{
							this.VanillaModuleName = runtimeModule.Name;
						}

						this.OnRuntimeModuleDatabaseUpdate(new RuntimeModuleDatabaseUpdateEventArgs(RuntimeModuleDatabaseUpdateAction.RuntimeModuleAdded, runtimeModule));
					}
				}
			}

			string vanillaModuleName = Cyrotor.Unity.Framework.Application.Registry.GetValue<string>(RuntimeManager.VanillaModuleNameRegistryPath, null);
			if (!string.IsNullOrEmpty(vanillaModuleName))
			{
				this.VanillaModuleName = vanillaModuleName;
			}
		}

		/// <summary>
		/// The configuration the runtime starts with: the game's own module alone.
		/// </summary>
		protected virtual RuntimeModuleConfiguration[] GetStartConfiguration()
		{
			return new RuntimeModuleConfiguration[] { (string)this.VanillaModuleName };
		}

		protected virtual void OnRuntimeChange(RuntimeChangeEventArgs e)
		{
			if (this.RuntimeChange != null)
			{
				this.RuntimeChange(this, e);
			}
		}

		protected virtual void OnRuntimeModuleDatabaseUpdate(RuntimeModuleDatabaseUpdateEventArgs e)
		{
			if (this.RuntimeModuleDatabaseUpdate != null)
			{
				this.RuntimeModuleDatabaseUpdate(this, e);
			}
		}

		protected virtual void Update()
		{
			if (this.Runtime == null)
			{
				// The game's runtime states look up the managers' services as they are built.
				if (!this.isLoading && Bootloader.HasIgnitedManagers && !StaticString.IsNullOrEmpty(this.VanillaModuleName))
				{
					base.StartCoroutine(this.ReloadRuntimeAsync(this.GetStartConfiguration()));
				}

				return;
			}

			if (this.Runtime.HasBeenLoaded && !this.isLoading)
			{
				this.Runtime.FiniteStateMachine.Update();
			}
		}

		protected override void Releasing()
		{
			base.Releasing();
			if (this.Runtime != null)
			{
				RuntimeManager.Run(this.Runtime.Unload());
				this.Runtime = null;
			}
		}

		/// <summary>
		/// Runs a coroutine (and the coroutines it yields) to its end within the call.
		/// </summary>
		private static void Run(IEnumerator coroutine)
		{
			IEnumerator flattened = RuntimeManager.Flatten(coroutine, null);
			while (flattened.MoveNext())
			{
			}
		}

		/// <summary>
		/// Walks a coroutine and the coroutines it yields, handing on the rest of what it yields; an
		/// exception ends the walk and is handed to <paramref name="onException"/> (thrown when null).
		/// </summary>
		private static IEnumerator Flatten(IEnumerator coroutine, Action<Exception> onException)
		{
			Stack<IEnumerator> stack = new Stack<IEnumerator>();
			stack.Push(coroutine);
			while (stack.Count > 0)
			{
				IEnumerator top = stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception exception)
				{
					if (onException == null)
					{
						throw;
					}

					onException(exception);
					yield break;
				}

				if (!moved)
				{
					stack.Pop();
				}
				else if (top.Current is IEnumerator)
				{
					stack.Push((IEnumerator)top.Current);
				}
				else
				{
					yield return top.Current;
				}
			}
		}

		private RuntimeModuleEx ReadRuntimeModule(string file)
		{
			try
			{
				using (XmlReader reader = XmlReader.Create(file, new XmlReaderSettings { XmlResolver = null, IgnoreComments = true }))
				{
					reader.MoveToContent();
					if (reader.LocalName != "RuntimeModule")
					{
						return null;
					}

					XmlSerializer serializer = (this.serializationService != null) ? this.serializationService.GetXmlSerializer<RuntimeModuleEx>() : new XmlSerializer(typeof(RuntimeModuleEx));
					return serializer.Deserialize(reader) as RuntimeModuleEx;
				}
			}
			catch (Exception exception)
			{
				Diagnostics.LogError("Failed to read the runtime module file '{0}': {1}", file, (exception.InnerException ?? exception).Message);
				return null;
			}
		}

		private IEnumerator ReloadRuntimeAsync(RuntimeModuleConfiguration[] configuration)
		{
			this.isLoading = true;
			if (this.Runtime != null)
			{
				Runtime previous = this.Runtime;
				this.OnRuntimeChange(new RuntimeChangeEventArgs(RuntimeChangeAction.Unloading, previous));
				yield return RuntimeManager.Flatten(previous.Unload(), exception => Diagnostics.LogError("Failed to unload the runtime: {0}", exception));
				previous.FiniteStateMachine.StateChange -= this.FiniteStateMachine_StateChange;
				this.Runtime = null;
				this.OnRuntimeChange(new RuntimeChangeEventArgs(RuntimeChangeAction.Unloaded, previous));
			}

			// The game's own runtime class registers its states.
			Runtime runtime = (Runtime)Activator.CreateInstance(Bootloader.FindMostDerivedType(typeof(Runtime)));
			runtime.FiniteStateMachine.StateChange += this.FiniteStateMachine_StateChange;
			this.Runtime = runtime;
			this.OnRuntimeChange(new RuntimeChangeEventArgs(RuntimeChangeAction.Loading, runtime));
			Exception failure = null;
			yield return RuntimeManager.Flatten(runtime.Load(configuration), exception => failure = exception);
			if (failure != null || !runtime.HasBeenLoaded)
			{
				Diagnostics.LogError("Failed to load the runtime: {0}", (failure != null) ? failure.Message : "unknown error");
				yield return RuntimeManager.Flatten(runtime.Unload(), exception => Diagnostics.LogError("Failed to unload the runtime: {0}", exception));
				runtime.FiniteStateMachine.StateChange -= this.FiniteStateMachine_StateChange;
				this.Runtime = null;
				this.OnRuntimeChange(new RuntimeChangeEventArgs(RuntimeChangeAction.Unloaded, runtime));
				this.isLoading = false;

				// The game's own module is loaded instead of a configuration that fails.
				if (configuration == null || configuration.Length != 1 || configuration[0] == null || configuration[0].ModuleName != this.VanillaModuleName)
				{
					this.ReloadRuntime(new RuntimeModuleConfiguration[] { (string)this.VanillaModuleName });
				}

				yield break;
			}

			Diagnostics.Log("Runtime loaded with module(s) {0}.", string.Join(", ", runtime.Configuration.Select(item => (string)item.ModuleName).ToArray()));
			this.isLoading = false;
			this.OnRuntimeChange(new RuntimeChangeEventArgs(RuntimeChangeAction.Loaded, runtime));
			if (runtime.FiniteStateMachine.InitialStateType != null)
			{
				runtime.FiniteStateMachine.PostStateChange(runtime.FiniteStateMachine.InitialStateType);
			}
		}

		private void FiniteStateMachine_StateChange(object sender, FiniteStateChangeEventArgs e)
		{
			Diagnostics.Log("[Runtime] State '{0}' {1}.", e.State.GetType().Name, e.Action.ToString().ToLowerInvariant());
		}

		/// <summary>
		/// A folder of runtime modules: its name, the affix put before the names of its modules and its path.
		/// </summary>
		public class Folder
		{
			private readonly Func<string> path;

			public Folder(string name, string affix, Func<string> path)
			{
				this.Name = name;
				this.Affix = affix;
				this.path = path;
			}

			public string Affix { get; private set; }

			public string Name { get; private set; }

			public string Path
			{
				get
				{
					return this.path();
				}
			}
		}

		/// <summary>
		/// The game's own modules ("Public/Modules" in the game's folder), the community's (in "Community"),
		/// the user's (in "Modules" in the user's folder) and the workshop's (downloaded by Steam).
		/// </summary>
		public static class Folders
		{
			public static readonly Folder Vanilla = new Folder("Vanilla", string.Empty, () => Cyrotor.Unity.Framework.Path.GetFullPath("Public/Modules"));

			public static readonly Folder Community = new Folder("Community", string.Empty, () => Cyrotor.Unity.Framework.Path.GetFullPath("Community"));

			public static readonly Folder UGC = new Folder("UGC", "UGC:", () => System.IO.Path.Combine(Cyrotor.Unity.Framework.Application.UserDirectory, "Modules"));

			public static readonly Folder Workshop = new Folder("Workshop", "Workshop:", () => RuntimeManager.Folders.WorkshopPath);

			/// <summary>
			/// Where Steam keeps the workshop items the user subscribed to; null while Steam does not run.
			/// </summary>
			public static string WorkshopPath { get; set; }

			public static IEnumerable<Folder> All
			{
				get
				{
					yield return RuntimeManager.Folders.Vanilla;
					yield return RuntimeManager.Folders.Community;
					yield return RuntimeManager.Folders.UGC;
					yield return RuntimeManager.Folders.Workshop;
				}
			}
		}
	}
}
