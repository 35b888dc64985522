/*
 * Loads and unloads a configured set of runtime modules as a sequence of coroutine steps over the
 * shared framework databases. Load saves the current database revision, clears the static
 * Registry, checks the configuration, then loads each module in configuration order by running its
 * plugins, commits, and derives a hex hash key from the databases. Unload aborts the state
 * machine, walks the loaded modules, and rolls the databases back to the saved revision.
 * CheckRuntimeConfiguration is public so callers can check a list before loading; the load
 * coroutines repeat its checks and throw RuntimeException when one fails.
 */
#pragma warning disable 0219

namespace Cyrotor.Unity.Runtime
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using Cyrotor.Unity.Framework;
    using UnityEngine;

    [Diagnostics.Tag("Runtime")]
    public class Runtime
    {
        #region Fields

        /// <summary>
        /// Null until Coroutine_LoadModules runs and null again after Unload; modules are appended
        /// in configuration order, each only after its plugins have loaded.
        /// </summary>
        private List<RuntimeModule> runtimeModules = null;
        private static Registry registry;

        #endregion

        /// <summary>
        /// The registry is created once and shared by every Runtime instance; Load clears it
        /// instead of replacing it.
        /// </summary>
        static Runtime()
        {
            Runtime.registry = new Registry();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Runtime"/> class.
        /// </summary>
        public Runtime()
        {
            // Starts with an empty configuration; a LastRevision of -1 means no database revision
            // has been saved, which Unload checks before rolling back.
            this.Configuration = new RuntimeModuleConfiguration[0];
            this.FiniteStateMachine = new Cyrotor.Unity.Framework.FiniteStateMachine();
            this.LastRevision = -1;
        }
        ~Runtime()
        {
        }

        #region Properties

        public static Registry Registry
        {
            get { return Runtime.registry; }

            private set
            {
                registry = value;
            }
        }

        public RuntimeModuleConfiguration[] Configuration
        {
            get;
            private set;
        }

        public Cyrotor.Unity.Framework.FiniteStateMachine FiniteStateMachine
        {
            get;
            private set;
        }

        public bool HasBeenLoaded
        { get; private set; }

        public byte[] HashBytes
        {
            get;
            private set;
        }

        public string HashKey
        {
            get;
            private set;
        }

        public int LastRevision
        {
            get;
            private set;
        }

        /// <summary>
        /// Reading this before a load or after Unload throws, because the backing list is null at
        /// those times.
        /// </summary>
        public ReadOnlyCollection<RuntimeModule> RuntimeModules
        {
            get { return this.runtimeModules.AsReadOnly(); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Checks ordering rules without throwing: index 0 must be a Standalone module, and later
        /// entries may be at most one Conversion, which must come before every Extension, plus any
        /// number of Extensions. A second Standalone or any other type fails. The method returns
        /// false at the first bad entry and puts a description in message. For example, types
        /// [Standalone, Conversion, Extension, Extension] pass, while [Standalone, Extension,
        /// Conversion] fails at index 2.
        /// </summary>
        public static bool CheckRuntimeConfiguration(RuntimeModuleConfiguration[] configuration, out string message)
        {
            message = string.Empty;

            if (configuration == null)
            {
                message = string.Format("Runtime configuration is null.");
                return false;
            }

            if (configuration.Length == 0)
            {
                message = string.Format("Runtime configuration is empty.");
                return false;
            }

            Cyrotor.Unity.Framework.IDatabase<RuntimeModule> runtimeModuleDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<RuntimeModule>(true);

            bool hasBeenFound = false;
            bool foundModuleTypeConversion = false;
            bool foundModuleTypeExtension = false;

            for (int index = 0; index < configuration.Length; ++index)
            {
                if (configuration[index] == null)
                {
                    message = string.Format("Runtime module configuration is null at index {0}.", index);
                    return false;
                }

                StaticString runtimeModuleName = configuration[index].ModuleName;
                if (StaticString.IsNullOrEmpty(runtimeModuleName))
                {
                    message = string.Format("Runtime module name is either null or empty in runtime module configuration at index {0}.", index);
                    return false;
                }

                RuntimeModule runtimeModule;
                // Every named module must already be present in the RuntimeModule database.
                if (runtimeModuleDatabase.TryGetValue(runtimeModuleName, out runtimeModule) == false)
                {
                    message = string.Format("Unable to retrieve runtime module (name: '{0}') from runtime module database.", runtimeModuleName, index);
                    return false;
                }

                if (index == 0)
                {
                    if (runtimeModule.Type != RuntimeModuleType.Standalone)
                    {
                        message = string.Format("Invalid runtime module configuration at index {0}, runtime module (name: '{1}', type: '{2}') must be of type '{3}'.", index, runtimeModuleName, runtimeModule.Type.ToString(), RuntimeModuleType.Standalone.ToString());
                        return false;
                    }

                    hasBeenFound = true;
                }
                else if (hasBeenFound == true)
                {
                    switch (runtimeModule.Type)
                    {
                        case RuntimeModuleType.Conversion:
                            if (foundModuleTypeConversion == true)
                            {
                                message = string.Format("Invalid runtime module configuration at index {0}, runtime module (name: '{1}', type: '{2}'), only one module of type '{3}' is allowed.", index, runtimeModuleName, runtimeModule.Type.ToString(), RuntimeModuleType.Conversion.ToString());
                                return false;
                            }

                            if (foundModuleTypeExtension == true)
                            {
                                message = string.Format("Invalid runtime module configuration at index {0}, runtime module (name: '{1}', type: '{2}') should be defined at index 1 right after the module of type '{3}'.", index, runtimeModuleName, runtimeModule.Type.ToString(), RuntimeModuleType.Standalone.ToString());
                                return false;
                            }

                            foundModuleTypeConversion = true;
                            break;

                        case RuntimeModuleType.Extension:
                            foundModuleTypeExtension = true;
                            break;

                        case RuntimeModuleType.Standalone:
                            message = string.Format("Invalid runtime module configuration at index {0}, runtime module (name: '{1}', type: '{2}'), only one module of type '{3}' is allowed at index 0.", index, runtimeModuleName, runtimeModule.Type.ToString(), RuntimeModuleType.Standalone.ToString());
                            return false;

                        default:
                            message = string.Format("Invalid runtime module configuration at index {0}, runtime module (name: '{1}', type: '{2}').", index, runtimeModuleName, runtimeModule.Type.ToString());
                            return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Replaces each character that is not a letter or digit with '?' and returns true only
        /// when nothing was replaced. For "My_Mod" it returns false with replacement "My?Mod". The
        /// message is always empty, and name must not be null. The replacement character is the
        /// same '?' that RuntimeModuleConfiguration splits on.
        /// </summary>
        public static bool CheckRuntimeModuleName(string name, out string message, out string replacement)
        {
            char[] chars = name.ToCharArray();
            for (int index = 0; index < chars.Length; ++index)
                if (char.IsLetterOrDigit(chars[index]) == false)
                {
                    chars[index] = '?';
                }

            message = string.Empty;
            replacement = new string(chars);
            return name == replacement;
        }

        /// <summary>
        /// Each stage is yielded as a nested enumerator, so the code driving this coroutine decides
        /// when it runs. HasBeenLoaded is set only after every stage finishes, so a throw in any
        /// stage leaves the runtime marked as not loaded.
        /// </summary>
        internal IEnumerator Load(RuntimeModuleConfiguration[] configuration)
        {
            if (this.HasBeenLoaded == true)
            {
                Diagnostics.LogWarning("The runtime has already been loaded, ignoring the new configuration...");
                yield break;
            }

            // Save a revision number in the database.
            this.LastRevision = Cyrotor.Unity.Framework.Databases.CurrentRevision;
            // The revision is read before this commit, and Unload later rolls back to it.
            Cyrotor.Unity.Framework.Databases.Commit();

            // Reset the runtime registry
            Registry.Clear();

            // Load the configuration.
            yield return this.Coroutine_LoadConfiguration(configuration);

            // Load the modules.
            yield return this.Coroutine_LoadModules();

            // Commit the databases and compute the hash.
            Cyrotor.Unity.Framework.Databases.Commit();
            // When no hash algorithm is set, hashing is skipped and HashBytes and HashKey keep
            // their earlier values, which are null on a new instance.
            if (Cyrotor.Unity.Framework.Databases.HashAlgorithm != null)
            {
                this.HashBytes = Cyrotor.Unity.Framework.Databases.ComputeHash();
                if (this.HashBytes == null)
                {
                    Diagnostics.LogError("Invalid runtime hash.");
                    // A null or empty hash still gets a fixed marker key, so HashKey is set
                    // whenever a hash algorithm exists.
                    this.HashKey = "1NV4L1DRUNT1M3H4SH";
                }
                else if (this.HashBytes.Length == 0)
                {
                    Diagnostics.LogError("Invalid runtime hash.");
                    this.HashKey = "1NV4L1DRUNT1M3H4SH";
                }
                else
                {
                    // Writes two uppercase hex digits per byte, in order: bytes 0x0A, 0xFF give
                    // "0AFF".
                    this.HashKey = string.Empty;
                    for (int index = 0; index < this.HashBytes.Length; ++index)
                        this.HashKey += this.HashBytes[index].ToString("X2");
                    Diagnostics.Log("Runtime hash key = '{0}'.", this.HashKey);
                }
            }

            this.HasBeenLoaded = true;
        }

        /// <summary>
        /// Reverses Load in order: the state machine is aborted first, each loaded module gets its
        /// unload step, the list is dropped, and the databases roll back to the revision Load
        /// saved. Each step checks its own state, so calling this when nothing was loaded only
        /// resets HasBeenLoaded.
        /// </summary>
        internal IEnumerator Unload()
        {
            this.FiniteStateMachine.Abort();

            if (this.runtimeModules != null)
            {
                foreach (RuntimeModule runtimeModule in this.runtimeModules)
                {
                    yield return this.Coroutine_UnloadModule(runtimeModule);
                }

                this.runtimeModules = null;
            }

            if (this.LastRevision != -1)
            {
                Cyrotor.Unity.Framework.Databases.RollbackTo(this.LastRevision);
                this.LastRevision = -1;
            }

            this.HasBeenLoaded = false;
        }

        #endregion

        #region Coroutines

        /// <summary>
        /// Repeats the null and empty checks as exceptions, then runs CheckRuntimeConfiguration and
        /// throws its message. Configuration is replaced only when every entry passes.
        /// </summary>
        private IEnumerator Coroutine_LoadConfiguration(RuntimeModuleConfiguration[] configuration)
        {
            if (configuration == null)
            {
                throw new RuntimeException("Runtime configuration is null.");
            }

            if (configuration.Length == 0)
            {
                throw new RuntimeException("Runtime configuration is empty.");
            }

            string message = null;
            if (Runtime.CheckRuntimeConfiguration(configuration, out message) == false)
            {
                throw new RuntimeException(message);
            }

            this.Configuration = configuration;
            yield break;
        }

        private IEnumerator Coroutine_LoadModule(RuntimeModule runtimeModule)
        {
            Diagnostics.Assert(runtimeModule != null);
            Diagnostics.Log("Loading runtime module '{0}'...", runtimeModule.Name);

            // Load the runtime module plugins.
            yield return this.Coroutine_LoadModulePlugins(runtimeModule);

            // Store the loaded module.
            this.runtimeModules.Add(runtimeModule);
        }

        private IEnumerator Coroutine_LoadModuleDependencies(RuntimeModule runtimeModule)
        {
            Diagnostics.Assert(runtimeModule != null);

            yield break;
        }

        /// <summary>
        /// Calls LoadPlugin on each plugin in array order and yields one null step after each, so
        /// the driver can resume between plugins. It commits the databases once after the last
        /// plugin and logs the elapsed wall-clock time. A null Plugins array loads nothing and
        /// skips the commit.
        /// </summary>
        private IEnumerator Coroutine_LoadModulePlugins(RuntimeModule runtimeModule)
        {
            Diagnostics.Assert(runtimeModule != null);

            if (runtimeModule.Plugins == null)
            {
                yield break;
            }

            DateTime startTime = DateTime.Now;

            for (int index = 0; index < runtimeModule.Plugins.Length; ++index)
            {
                RuntimePlugin runtimePlugin = runtimeModule.Plugins[index];
                runtimePlugin.LoadPlugin(runtimeModule);
                yield return null;
            }

            Cyrotor.Unity.Framework.Databases.Commit();

            TimeSpan elapsedTime = (DateTime.Now - startTime);
            Diagnostics.Log("Spent {0} second(s) loading the module plugins.", elapsedTime.TotalSeconds);
        }

        private IEnumerator Coroutine_LoadModules()
        {
            if (this.Configuration == null)
            {
                throw new RuntimeException("Runtime configuration is null.");
            }

            if (this.Configuration.Length == 0)
            {
                throw new RuntimeException("Runtime configuration is empty.");
            }

            // The list must not exist yet; Unload sets it back to null, so a second load needs an
            // Unload in between.
            Diagnostics.Assert(this.runtimeModules == null);
            this.runtimeModules = new List<RuntimeModule>();

            Cyrotor.Unity.Framework.IDatabase<RuntimeModule> runtimeModuleDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<RuntimeModule>(false);

            for (int index = 0; index < this.Configuration.Length; ++index)
            {
                RuntimeModuleConfiguration configuration = this.Configuration[index];

                // Only an empty name is rejected here; the fuller per-entry checks already ran in
                // Coroutine_LoadConfiguration.
                if (configuration.ModuleName == StaticString.Empty)
                {
                    throw new RuntimeException("Runtime module name is null or empty.");
                }

                RuntimeModule module = null;
                if (!runtimeModuleDatabase.TryGetValue(configuration.ModuleName, out module))
                {
                    throw new RuntimeException("Failed to retrieve runtime module '" + (string)configuration.ModuleName + "' from the database.");
                }

                // Dependencies are handled before the module itself, and modules are handled one
                // at a time in configuration order.
                yield return this.Coroutine_LoadModuleDependencies(module);
                yield return this.Coroutine_LoadModule(module);
            }
        }

        private IEnumerator Coroutine_UnloadModule(RuntimeModule runtimeModule)
        {
            Diagnostics.Assert(runtimeModule != null);

            yield break;
        }

        #endregion
    }
}
