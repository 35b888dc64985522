namespace Cyrotor.Unity.Runtime.Plugins
{
	using System;
	using System.Collections.Generic;
	using System.Xml.Serialization;
	using Cyrotor.Unity.Framework;
	using Cyrotor.Xml.Serialization;

	/// <summary>
	/// Loads datatable files of the module into the database of their element type:
	/// &lt;DatabasePlugin DataType="Faction"&gt;&lt;FilePath&gt;Databases/Factions.xml&lt;/FilePath&gt;&lt;/DatabasePlugin&gt;.
	/// The kinds of the element type that the files hold are listed as extra types:
	/// &lt;ExtraType DataType="MinorFaction" /&gt;.
	/// </summary>
	public class DatabasePlugin : RuntimePlugin
	{
		public DatabasePlugin()
		{
		}

		/// <summary>
		/// The element type's name (with its namespace, or assembly-qualified).
		/// </summary>
		[XmlAttribute]
		public string DataType { get; set; }

		[XmlElement("FilePath")]
		public string[] FilePaths { get; set; }

		[XmlElement("ExtraType")]
		public XmlExtraType[] ExtraTypes { get; set; }

		/// <summary>
		/// The members of the elements (a type's member by name) that hold more kinds than they
		/// declare, each with its extra types read under their element names.
		/// </summary>
		[XmlElement("Override")]
		public Cyrotor.Xml.Serialization.XmlAttributeOverride[] Overrides { get; set; }

		public override void LoadPlugin(RuntimeModule runtimeModule)
		{
			base.LoadPlugin(runtimeModule);
			Type type = string.IsNullOrEmpty(this.DataType) ? null : (Type.GetType(this.DataType, false) ?? typeof(DatabasePlugin).Assembly.GetType(this.DataType, false));
			if (type == null || !typeof(IDatatableElement).IsAssignableFrom(type))
			{
				throw new RuntimePluginLoadException(string.Format("The database type '{0}' of runtime module '{1}' is not a datatable element type.", this.DataType, runtimeModule.Name));
			}

			foreach (string file in RuntimePluginFiles.Find(runtimeModule, this.FilePaths))
			{
				if (!Databases.LoadDatabase(type, file, (this.Overrides != null && this.Overrides.Length > 0) ? this.Overrides : null, (this.ExtraTypes != null && this.ExtraTypes.Length > 0) ? this.ExtraTypes : null))
				{
					throw new RuntimePluginLoadException(string.Format("Failed to load the file '{0}' in the database of type '{1}'.", file, type));
				}
			}

			// Elements that keep their origin learn the directory of the module that brought them.
			IEnumerable<IDatatableElement> elements = Databases.GetDatabaseOfTypeAsEnumerable(type);
			if (elements != null && typeof(IDatatableElementWithRuntimeModuleOrigin).IsAssignableFrom(type))
			{
				foreach (IDatatableElement element in elements)
				{
					IDatatableElementWithRuntimeModuleOrigin elementWithOrigin = (IDatatableElementWithRuntimeModuleOrigin)element;
					if (string.IsNullOrEmpty(elementWithOrigin.RuntimeModuleDirectoryName))
					{
						elementWithOrigin.RuntimeModuleDirectoryName = runtimeModule.DirectoryName;
					}
				}
			}
		}
	}
}
