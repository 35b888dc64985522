/*
 * Presents one game module to the user interface in one of three forms: a loaded module, a
 * download in progress known only by its id, or an invalid module known only by its name. The text
 * getters read from the wrapped module and fall back to a localized no-info text when a field is
 * empty; without a module they return one fixed string. The portrait image and the panel helper
 * are each looked up once and then cached. Instances sort by type and then by title.
 */
using System;
using System.Text.RegularExpressions;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;

using UnityEngine;

public class GuiModule : IComparable, IComparable<GuiModule>
{
	private GuiElement moduleGuiElement = null;
	private IGuiPanelHelper guiPanelHelper = null;
	private Texture2D portraitTexture = null;

	/// <summary>
	/// Wraps a loaded module: it starts enabled, not downloading and not invalid, with a download
	/// id of zero.
	/// </summary>
	public GuiModule(RuntimeModuleEx module)
	{
		this.Module = module;
		this.IsDownloading = false;
		this.IsEnabled = true;
		this.IsInvalid = false;
		this.DownloadingModuleID = 0UL;
	}

	/// <summary>
	/// Builds an entry for a download in progress; Module stays null, so every text getter returns
	/// its fixed string.
	/// </summary>
	public GuiModule(UInt64 downloadingModuleID)
	{
		this.IsDownloading = true;
		this.IsEnabled = false;
		this.IsInvalid = false;
		this.DownloadingModuleID = downloadingModuleID;
	}

	/// <summary>
	/// Builds an entry for a module that could not be loaded; Module stays null here as well, and
	/// only InvalidModuleName carries the name.
	/// </summary>
	public GuiModule(string invalidModuleName)
	{
		this.IsDownloading = false;
		this.IsEnabled = false;
		this.IsInvalid = true;
		this.InvalidModuleName = invalidModuleName;
	}

	public RuntimeModuleEx Module
	{
		get;
		private set;
	}

	public ModuleLine ModuleLine
	{
		get;
		set;
	}

	public string Type
	{
		get
		{
			if (this.Module != null)
			{
				return this.Module.Type.ToString();
			}

			return "AAAAAA";
		}
	}

	public string Title
	{
		get
		{
			if (this.Module != null)
			{
				return this.Module.Title;
			}

			return "AAAAAA";
		}
	}

	public string Name
	{
		get
		{
			if (this.Module != null)
			{
				return this.Module.Name;
			}

			return "AAAAAA";
		}
	}

	public string Description
	{
		get
		{
			if (this.Module != null)
			{
				string headStr = this.Module.Description;
				// Both null and empty text fall back to the localized no-info text, so the UI
				// never shows a blank description.
				if (headStr == string.Empty || headStr == null)
				{
					headStr = AgeLocalizer.Instance.LocalizeString("%NoInfoAvailableTitle");
				}

				// Collapses every run of whitespace, line breaks and tabs included, into one
				// space, so "A\n\n  B" becomes "A B".
				headStr = Regex.Replace(headStr, @"\s+", " "); // no line break        
				return headStr;
			}

			return "AAAAAA";
		}
	}

	public string Author
	{
		get
		{
			if (this.Module != null)
			{
				// Joins the author list with commas, so ["X","Y"] gives "X, Y"; an empty list
				// gives "", which then takes the no-info fallback.
				string headStr = string.Join(", ", this.Module.Authors);
				if (headStr == string.Empty || headStr == null)
				{
					headStr = AgeLocalizer.Instance.LocalizeString("%NoInfoAvailableTitle");
				}
				return headStr;
			}

			return "AAAAAA";
		}
	}

	public string Homepage
	{
		get
		{
			if (this.Module != null)
			{
				string headStr = this.Module.Homepage;
				if (headStr == string.Empty || headStr == null)
				{
					return AgeLocalizer.Instance.LocalizeString("%NoInfoAvailableTitle");
				}
				return headStr;
			}

			return "AAAAAA";
		}
	}

	public string ReleaseNotes
	{
		get
		{
			if (this.Module != null)
			{
				string headStr = this.Module.ReleaseNotes;
				if (headStr == string.Empty || headStr == null)
				{
					return AgeLocalizer.Instance.LocalizeString("%NoInfoAvailableTitle");
				}
				return headStr;
			}

			return "AAAAAA";
		}
	}

	public string Version
	{
		get
		{
			if (this.Module != null)
			{
				string headStr = this.Module.Version.ToString();
				if (headStr == string.Empty || headStr == null)
				{
					return AgeLocalizer.Instance.LocalizeString("%NoInfoAvailableTitle");
				}
				return headStr;
			}
			
			return "AAAAAA";
		}
	}

	public Texture2D Portrait
	{
		get
		{
			// The image is read only while nothing is cached yet; once loaded, later calls skip
			// the disk read. If the file is missing, the result is null and the next call tries
			// again.
			if (this.Module != null && this.Module.DirectoryName != null && this.Module.PreviewImageFile != null && this.portraitTexture == null)
			{
				// Load a Texture2D from disk and return it
				string filePath = System.IO.Path.Combine(this.Module.DirectoryName, this.Module.PreviewImageFile);

				if (System.IO.File.Exists(filePath)) // Check if file exists
				{
					// Read the file file content into that byte array
					byte[] fileData = System.IO.File.ReadAllBytes(filePath);

					// The 2x2 size is only a start, because LoadImage resizes the texture to the
					// decoded image.
					this.portraitTexture = new Texture2D(2, 2);

					this.portraitTexture.LoadImage(fileData);
				}
			}

			// Return earlier cached texture
			return this.portraitTexture;
		}

	}

	public bool IsEnabled
	{
		get;
		set;
	}

	public bool IsDownloading
	{
		get;
		set;
	}

	public bool IsUploading
	{
		get;
		set;
	}

	public bool IsInvalid
	{
		get;
		set;
	}

	public UInt64 DownloadingModuleID
	{
		get;
		set;
	}

	public string InvalidModuleName
	{
		get;
		set;
	}

	/// <summary>
	/// Fetches the panel helper from the GUI service on first use and keeps it for later calls.
	/// </summary>
	private IGuiPanelHelper GuiPanelHelper
	{
		get
		{
			if (this.guiPanelHelper == null)
			{
				this.guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
				Diagnostics.Assert(this.guiPanelHelper != null, "Unable to access GuiPanelHelper");
			}

			return this.guiPanelHelper;
		}
	}

	private GuiElement ModuleGuiElement
	{
		get
		{
			// Looks up the element by the module's name and caches it once found; while no element
			// is found, every call repeats the lookup.
			if (this.moduleGuiElement == null && !this.GuiPanelHelper.TryGetGuiElement(this.Module.Name, out this.moduleGuiElement))
			{
				Diagnostics.LogWarning("Cannot find a GuiElement for the faction trait {0}");
			}

			return this.moduleGuiElement;
		}
	}

	/// <summary>
	/// Sorts first by the type string and then by title, so modules of the same type end up grouped
	/// together.
	/// </summary>
	public int CompareTo(GuiModule other)
	{
		if (this.Type != other.Type)
		{
			return this.Type.CompareTo(other.Type);
		}

		return this.Title.CompareTo(other.Title);
	}

	public int CompareTo(object obj)
	{
		// Casts the argument, so passing an object that is not a GuiModule throws.
		return this.CompareTo((GuiModule)obj);
	}
	
	public override string ToString()
	{
		return this.Name;
	}
}
