namespace Cyrotor.Unity.Runtime.Plugins
{
	using System.Xml.Serialization;
	using Cyrotor.Unity.Framework;
	using Cyrotor.Unity.Localization;

	/// <summary>
	/// Loads the module's localization files of the active language ("$(Language)" in a path stands for
	/// it) into the localization database:
	/// &lt;LocalizationPlugin&gt;&lt;FilePath&gt;Localization/$(Language)/*.xml&lt;/FilePath&gt;&lt;/LocalizationPlugin&gt;.
	/// </summary>
	public class LocalizationPlugin : RuntimePlugin
	{
		public LocalizationPlugin()
		{
		}

		[XmlElement("FilePath")]
		public string[] FilePaths { get; set; }

		public override void LoadPlugin(RuntimeModule runtimeModule)
		{
			base.LoadPlugin(runtimeModule);
			string language = LocalizationManager.GetActiveLanguage();
			foreach (string file in RuntimePluginFiles.Find(runtimeModule, this.FilePaths, language))
			{
				if (!Databases.LoadDatabase<LocalizationDatatableElement>(file))
				{
					throw new RuntimePluginLoadException(string.Format("Failed to load the localization file '{0}'.", file));
				}
			}
		}
	}
}
