/*
 * Tests the framework's runtime module loading, command manager, and serializers in one xUnit
 * collection, so they never run in parallel with other "Framework" tests. The runtime registry and
 * the databases are static and shared, so tests that change them commit a database revision first
 * and roll back to it in a finally block. Engine coroutines such as Ignite, Load and Unload are
 * driven to completion synchronously by Run instead of across frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Runtime.Plugins;
using Cyrotor.Unity.Serialization;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	using Path = System.IO.Path;

	[Collection("Framework")]
	public class FrameworkTests
	{
		/// <summary>
		/// Runs a coroutine and the coroutines it yields to their end, as the engine would over frames.
		/// </summary>
		internal static void Run(IEnumerator coroutine)
		{
			// Nested coroutines are kept on a stack. When the top one yields an IEnumerator, that
			// one is pushed and run to its end before the outer one resumes. Any other yielded
			// value, such as null or a wait object, does not pause anything. For example, if A
			// yields B, and B yields null twice and then ends, B's steps all run, B is popped, and
			// A continues.
			Stack<IEnumerator> stack = new Stack<IEnumerator>();
			stack.Push(coroutine);
			while (stack.Count > 0)
			{
				IEnumerator top = stack.Peek();
				if (!top.MoveNext())
				{
					stack.Pop();
				}
				else if (top.Current is IEnumerator)
				{
					stack.Push((IEnumerator)top.Current);
				}
			}
		}

		/// <summary>
		/// The checkout's root folder: two levels above this test file's folder.
		/// </summary>
		internal static string FindCheckout([CallerFilePath] string testFile = null)
		{
			return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(testFile), "..", ".."));
		}

		internal static T CreateManager<T>() where T : Manager
		{
			// The manager is a component, so it needs a GameObject to live on. Ignite is run to
			// its end so the returned manager is ready, and the assert fails the test if it is
			// not.
			T manager = new GameObject(typeof(T).Name).AddComponent<T>();
			FrameworkTests.Run(manager.Ignite());
			Assert.True(manager.HasBeenIgnited);
			return manager;
		}

		private static RuntimeModuleEx AddModule(string name, RuntimeModuleType type, params RuntimePlugin[] plugins)
		{
			RuntimeModuleEx module = new RuntimeModuleEx { Name = name, Type = type, Plugins = plugins, DirectoryName = Path.GetTempPath() };
			Databases.GetDatabase<RuntimeModule>(true).Add(module);
			return module;
		}

		[Fact]
		public void RuntimeLoadsAnAcceptedConfigurationAndUnloadsIt()
		{
			// The runtimes share their registry and the databases: the program's runtime, if one runs, finds them again
			// as they were.
			string programRegistryFile = Path.Combine(Path.GetTempPath(), "FrameworkTests.ProgramRegistry.xml");
			// The current registry is saved so the finally block can clear it and import this copy
			// back.
			Cyrotor.Unity.Runtime.Runtime.Registry.Save(programRegistryFile);
			// Committing after noting the revision lets RollbackTo in the finally block drop every
			// module this test adds.
			int revision = Databases.CurrentRevision;
			Databases.Commit();
			try
			{
				string registryFile = Path.Combine(Path.GetTempPath(), "FrameworkTests.Registry.xml");
				File.WriteAllText(registryFile, "<Registry><Test><Value>42</Value></Test></Registry>");
				FrameworkTests.AddModule("TestStandalone", RuntimeModuleType.Standalone, new RuntimeRegistryPlugin { FilePaths = new[] { Path.GetFileName(registryFile) } });
				FrameworkTests.AddModule("TestConversion", RuntimeModuleType.Conversion);
				FrameworkTests.AddModule("TestExtension", RuntimeModuleType.Extension);

				string message;
				Assert.True(Cyrotor.Unity.Runtime.Runtime.CheckRuntimeConfiguration(new RuntimeModuleConfiguration[] { "TestStandalone", "TestConversion", "TestExtension" }, out message));
				// A standalone module must come first, then conversion, then extension. Swapping
				// the last two puts TestExtension at index 1, and the message names index 1. A
				// configuration without a standalone module, or one naming an unknown module, is
				// also refused.
				Assert.False(Cyrotor.Unity.Runtime.Runtime.CheckRuntimeConfiguration(new RuntimeModuleConfiguration[] { "TestStandalone", "TestExtension", "TestConversion" }, out message));
				Assert.Contains("should be defined at index 1", message);
				Assert.False(Cyrotor.Unity.Runtime.Runtime.CheckRuntimeConfiguration(new RuntimeModuleConfiguration[] { "TestExtension" }, out message));
				Assert.False(Cyrotor.Unity.Runtime.Runtime.CheckRuntimeConfiguration(new RuntimeModuleConfiguration[] { "TestStandalone", "Unknown" }, out message));

				Cyrotor.Unity.Runtime.Runtime runtime = new Cyrotor.Unity.Runtime.Runtime();
				// Load and Unload are non-public, so they are reached through reflection. Each
				// returns an IEnumerator that Run drives.
				MethodInfo load = typeof(Cyrotor.Unity.Runtime.Runtime).GetMethod("Load", BindingFlags.Instance | BindingFlags.NonPublic);
				MethodInfo unload = typeof(Cyrotor.Unity.Runtime.Runtime).GetMethod("Unload", BindingFlags.Instance | BindingFlags.NonPublic);
				FrameworkTests.Run((IEnumerator)load.Invoke(runtime, new object[] { new RuntimeModuleConfiguration[] { "TestStandalone", "TestExtension" } }));
				Assert.True(runtime.HasBeenLoaded);
				Assert.Equal(2, runtime.RuntimeModules.Count);
				Assert.Equal(42, Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<int>("Test/Value"));

				// A module added while the runtime was loaded goes away with it.
				FrameworkTests.AddModule("TestLoadedLater", RuntimeModuleType.Extension);
				// Unloading removes the modules added after Load, while the ones added before it
				// stay.
				FrameworkTests.Run((IEnumerator)unload.Invoke(runtime, null));
				Assert.False(runtime.HasBeenLoaded);
				Assert.False(Databases.GetDatabase<RuntimeModule>(false).ContainsKey("TestLoadedLater"));
				Assert.True(Databases.GetDatabase<RuntimeModule>(false).ContainsKey("TestStandalone"));

				// A refused configuration does not load.
				Assert.ThrowsAny<Exception>(() => FrameworkTests.Run((IEnumerator)load.Invoke(runtime, new object[] { new RuntimeModuleConfiguration[] { "TestConversion" } })));
				Assert.False(runtime.HasBeenLoaded);
			}
			finally
			{
				Databases.RollbackTo(revision);
				Cyrotor.Unity.Runtime.Runtime.Registry.Clear();
				Cyrotor.Unity.Runtime.Runtime.Registry.Import(programRegistryFile);
			}
		}

		[Fact]
		public void CommandManagerRunsARegisteredCommandFromALine()
		{
			CommandManager commandManager = FrameworkTests.CreateManager<CommandManager>();
			Assert.Same(commandManager, Services.GetService<ICommandService>());
			// The handler receives the parsed line with the command name at index 0, so it joins
			// the rest. For example, "/Echo \"hello world\" 2" gives ["/Echo", "hello world",
			// "2"], which becomes "hello world 2".
			Assert.True(commandManager.RegisterCommand(new Command("/Echo", "Says its arguments back."), args => string.Join(" ", args, 1, args.Length - 1)));
			List<string> outputs = new List<string>();
			commandManager.Output += (sender, e) => outputs.Add(e.Command.Name + ": " + e.Output);

			Assert.True(commandManager.Execute("/Echo \"hello world\" 2"));
			// The lowercase name still finds /Echo, and the output reports the registered name.
			Assert.True(commandManager.Execute("/echo again"));
			Assert.False(commandManager.Execute("/Unknown"));
			Assert.Equal(new[] { "/Echo: hello world 2", "/Echo: again" }, outputs);
		}

		[Fact]
		public void SerializersReadDatabaseFilesAndTheShippedModule()
		{
			int revision = Databases.CurrentRevision;
			Databases.Commit();
			try
			{
				string file = Path.Combine(Path.GetTempPath(), "FrameworkTests.Localization.xml");
				// The second pair has an empty Name, yet the load still succeeds.
				File.WriteAllText(file, "<Datatable><LocalizationPair Name=\"%TestKey\">Test text</LocalizationPair><LocalizationPair Name=\"\">x</LocalizationPair></Datatable>");
				Assert.True(Databases.LoadDatabase<LocalizationDatatableElement>(file));
				Assert.Equal("Test text", (string)Databases.GetDatabase<LocalizationDatatableElement>(false).GetValue("%TestKey").Value);
				// Truncated XML makes LoadDatabase return false rather than throw.
				File.WriteAllText(file, "<Datatable><LocalizationPair Name=\"%TestKey\">");
				Assert.False(Databases.LoadDatabase<LocalizationDatatableElement>(file));
			}
			finally
			{
				Databases.RollbackTo(revision);
			}

			SerializationManager serializationManager = FrameworkTests.CreateManager<SerializationManager>();
			// Both paths return the same serializer instance for the type.
			Assert.Same(serializationManager.GetXmlSerializer<RuntimeModuleEx>(), Services.GetService<ISerializationService>().GetXmlSerializer<RuntimeModuleEx>());
			string checkout = FrameworkTests.FindCheckout();
			using (FileStream stream = File.OpenRead(Path.Combine(checkout, "002_Cyrotor", "Public", "Modules", "Vanilla", "Vanilla.xml")))
			{
				RuntimeModuleEx module = (RuntimeModuleEx)serializationManager.GetXmlSerializer<RuntimeModuleEx>().Deserialize(stream);
				Assert.Equal("Vanilla", (string)module.Name);
				Assert.Equal(RuntimeModuleType.Standalone, module.Type);
				Assert.IsType<RuntimeRegistryPlugin>(module.Plugins[0]);
				Assert.IsType<LocalizationPlugin>(module.Plugins[1]);
			}
		}
	}
}
