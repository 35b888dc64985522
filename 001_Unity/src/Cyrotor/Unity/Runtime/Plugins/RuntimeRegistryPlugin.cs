/*
 * Imports each registry file found for the module into the shared Runtime.Registry, in the order
 * the names are listed. The first import that returns false stops the plugin with a
 * RuntimePluginLoadException.
 */
namespace Cyrotor.Unity.Runtime.Plugins
{
	using System.Xml.Serialization;

	/// <summary>
	/// Reads registry files of the module into the runtime's registry:
	/// &lt;RuntimeRegistryPlugin&gt;&lt;FilePath&gt;Registry.xml&lt;/FilePath&gt;&lt;/RuntimeRegistryPlugin&gt;.
	/// </summary>
	public class RuntimeRegistryPlugin : RuntimePlugin
	{
		public RuntimeRegistryPlugin()
		{
		}

		[XmlElement("FilePath")]
		public string[] FilePaths { get; set; }

		public override void LoadPlugin(RuntimeModule runtimeModule)
		{
			base.LoadPlugin(runtimeModule);
			foreach (string file in RuntimePluginFiles.Find(runtimeModule, this.FilePaths))
			{
				// Files after a failing one are not imported.
				if (!Runtime.Registry.Import(file))
				{
					throw new RuntimePluginLoadException(string.Format("Failed to read the registry file '{0}'.", file));
				}
			}
		}
	}
}
