/*
 * Represents a named list of runtime module configurations, with a description and a portrait. It
 * writes itself as four XML elements: the name, the description, the portrait's texture name, and
 * a comma-joined list of module names. Reading reverses this, turning the portrait name back into
 * a texture and splitting the list back into configurations. Factory methods build the vanilla and
 * anonymous playlists, which are later recognized by their fixed names. RepairPlaylistIfInvalid
 * drops modules absent from the runtime module database and records their names in MissingModules.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using UnityEngine;

public class ModulePlaylist : IXmlSerializable
{
	public ModulePlaylist(string name, string description, Texture2D portrait, RuntimeModuleConfiguration[] configuration)
	{
		this.Name = name;
		this.Description = description;
		this.Portrait = portrait;
		this.Configuration = configuration;
	}

	/// <summary>
	/// Fills every member from the reader through ReadXml, so the reader must be positioned before
	/// the Name element.
	/// </summary>
	public ModulePlaylist(XmlReader reader)
	{
		this.ReadXml(reader);
	}

	public static string ModulePlaylistUserDirectory
	{
		get
		{
			return System.IO.Path.Combine(Cyrotor.Unity.Framework.Application.UserDirectory, "Module Playlists");
		}
	}

	public string Name { get; set; }

	public string Description { get; set; }

	public Texture2D Portrait { get; set; }

	public RuntimeModuleConfiguration[] Configuration { get; set; }

	/// <summary>
	/// The file name is simply the playlist name.
	/// </summary>
	public string FileName
	{
		get
		{
			return this.Name;
		}
	}

	public short Priority { get; set; }

	public List<string> MissingModules
	{
		get
		{
			return this.missingModules;
		}
		private set
		{
			this.missingModules = value;
		}
	}

	public bool IsVanilla
	{
		get
		{
			return this.Name == "VanillaModulePlaylist";
		}
	}

	public bool IsAnonymous
	{
		get
		{
			return this.Name == "AnonymousModulePlaylist";
		}
	}

	public static ModulePlaylist GetVanillaModulePlaylist(RuntimeModule vanillaModule)
	{
		RuntimeModuleConfiguration[] configuration = new RuntimeModuleConfiguration[]
		{
			(RuntimeModuleConfiguration)((string)vanillaModule.Name)
		};
		return new ModulePlaylist("VanillaModulePlaylist", string.Empty, null, configuration);
	}

	public static ModulePlaylist GetAnonymousModulePlaylist(RuntimeModuleConfiguration[] configuration)
	{
		return new ModulePlaylist("AnonymousModulePlaylist", string.Empty, null, configuration);
	}

	public static ModulePlaylist GetAnonymousModulePlaylist(string configurationUrl)
	{
		return new ModulePlaylist("AnonymousModulePlaylist", string.Empty, null, ModulePlaylist.ParseConfigurationUrl(configurationUrl));
	}

	public static string GetConfigurationUrl(RuntimeModuleConfiguration[] configuration)
	{
		List<string> moduleNames = new List<string>();
		foreach (RuntimeModuleConfiguration runtimeModuleConfiguration in configuration)
		{
			moduleNames.Add(runtimeModuleConfiguration.ModuleName);
		}
		// Only each configuration's ModuleName is kept, so modules A and B give A,B, and an empty
		// configuration gives an empty string.
		return string.Join(",", moduleNames.ToArray());
	}

	public static RuntimeModuleConfiguration[] ParseConfigurationUrl(string url)
	{
		// Empty entries are dropped, so A,,B, yields A and B, and an empty string yields an empty
		// array.
		string[] moduleNames = url.Split(ModulePlaylist.Separators, StringSplitOptions.RemoveEmptyEntries);
		List<RuntimeModuleConfiguration> configurations = new List<RuntimeModuleConfiguration>();
		foreach (string moduleName in moduleNames)
		{
			configurations.Add(new RuntimeModuleConfiguration(moduleName));
		}
		return configurations.ToArray();
	}

	public XmlSchema GetSchema()
	{
		return null;
	}

	public Texture2D GetPortraitTexture(string identity)
	{
		Texture2D result = null;
		// An empty identity yields null. Names containing the playlist portrait prefix load a
		// dynamic texture from the mods folder, and any other name is resolved through the module
		// setup screen.
		if (identity != string.Empty)
		{
			if (identity.Contains("ModPlaylistPortrait"))
			{
				result = AgeManager.Instance.FindDynamicTexture("GUI/DynamicBitmaps/Mods/" + identity, false);
			}
			else
			{
				IGuiService service = Services.GetService<IGuiService>();
				result = service.GetGuiPanel<MenuModuleSetupScreen>().GetPortraitOfGuiModule(identity);
			}
		}
		return result;
	}

	public void ReadXml(XmlReader reader)
	{
		// ReadToFollowing skips ahead to the next element with the given name, so the four
		// elements must come in the order WriteXml writes them.
		reader.ReadToFollowing("Name");
		this.Name = reader.ReadElementContentAsString();
		reader.ReadToFollowing("Description");
		this.Description = reader.ReadElementContentAsString();
		reader.ReadToFollowing("Portrait");
		// WriteXml stores the texture name, which is passed here to be resolved back into a
		// texture.
		this.Portrait = this.GetPortraitTexture(reader.ReadElementContentAsString());
		reader.ReadToFollowing("Configuration");
		string url = reader.ReadElementContentAsString();
		this.Configuration = ModulePlaylist.ParseConfigurationUrl(url);
	}

	public void RepairPlaylistIfInvalid()
	{
		IDatabase<RuntimeModule> database = Databases.GetDatabase<RuntimeModule>(true);
		// The list is cleared first, so it holds only the modules missing on this check.
		this.MissingModules.Clear();
		List<RuntimeModuleConfiguration> validConfigurations = new List<RuntimeModuleConfiguration>();
		for (int i = 0; i < this.Configuration.Length; i++)
		{
			if (database.ContainsKey(this.Configuration[i].ModuleName))
			{
				validConfigurations.Add(this.Configuration[i]);
			}
			else
			{
				this.MissingModules.Add(this.Configuration[i].ModuleName);
			}
		}
		// A configuration of A, X, B with X absent from the database becomes A, B, and
		// MissingModules holds X.
		this.Configuration = validConfigurations.ToArray();
	}

	public void WriteXml(XmlWriter writer)
	{
		writer.WriteElementString("Name", this.Name);
		writer.WriteElementString("Description", this.Description);
		// A missing portrait is written as an empty string, which GetPortraitTexture reads back as
		// null.
		writer.WriteElementString("Portrait", (!(this.Portrait != null)) ? string.Empty : this.Portrait.name);
		writer.WriteElementString("Configuration", ModulePlaylist.GetConfigurationUrl(this.Configuration));
	}

	public const string VanillaModulePlaylistName = "VanillaModulePlaylist";

	public const string AnonymousModulePlaylistName = "AnonymousModulePlaylist";

	public const string ModulePlaylistPortraitsFolder = "GUI/DynamicBitmaps/Mods/";

	public const string ModulePlaylistPortraitsPrefix = "ModPlaylistPortrait";

	/// <summary>
	/// Only the comma splits configuration strings, matching the separator GetConfigurationUrl
	/// joins with.
	/// </summary>
	public static char[] Separators = new char[]
	{
		','
	};

	private List<string> missingModules = new List<string>();
}
