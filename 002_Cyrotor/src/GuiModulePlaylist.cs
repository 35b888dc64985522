/*
 * Adapts a module playlist for display, taking its title, description and portrait from a GUI
 * element that matches the playlist's name. When no such element exists, each of these falls back
 * to the playlist's own values. The element and the panel helper are looked up lazily, and the
 * nested comparer orders playlists by priority.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public class GuiModulePlaylist : ITitleFeatureProvider
{
	private GuiElement modulePlaylistGuiElement = null;
	private IGuiPanelHelper guiPanelHelper = null;

	public GuiModulePlaylist(ModulePlaylist modulePlaylist)
	{
		this.ModulePlaylist = modulePlaylist;
	}

	public ModulePlaylist ModulePlaylist
	{
		get;
		private set;
	}

	public string Name
	{
		get
		{
			return this.ModulePlaylist.Name;
		}
	}

	public string Title
	{
		get 
		{
			// A matching GUI element takes priority, and its title is treated as a localization
			// key; otherwise the raw playlist name is shown.
			if (this.ModulePlaylistGuiElement != null)
			{
				return AgeLocalizer.Instance.LocalizeString(this.ModulePlaylistGuiElement.Title);
			}

			return this.ModulePlaylist.Name;
		}     
	}

	public string Description
	{
		get 
		{
			if (this.ModulePlaylistGuiElement != null)
			{
				return AgeLocalizer.Instance.LocalizeString(this.ModulePlaylistGuiElement.Description);
			}

			return this.ModulePlaylist.Description;
		}
	}

	public Texture2D Portrait
	{
		get 
		{
			if (this.ModulePlaylistGuiElement != null)
			{
				// Resolves the element's default icon to a texture; without an element, the
				// playlist's own portrait is used.
				return AgeManager.Instance.FindDynamicTexture(this.ModulePlaylistGuiElement.Icons.Default, false);
			}

			return this.ModulePlaylist.Portrait;
		}
	}

	public bool IsLocalOnly
	{
		get;
		set;
	}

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

	private GuiElement ModulePlaylistGuiElement
	{
		get
		{
			// The name is converted to a StaticString for the lookup; a miss leaves the field
			// null, so the lookup runs again on the next access.
			if (this.modulePlaylistGuiElement == null && !this.GuiPanelHelper.TryGetGuiElement((StaticString)this.ModulePlaylist.Name, out modulePlaylistGuiElement))
			{
			}
			return this.modulePlaylistGuiElement;
		}
	}

	/// <summary>
	/// Sorts playlists by ascending Priority, so lower values come first.
	/// </summary>
	public class Comparer : Comparer<GuiModulePlaylist>
	{
		public override int Compare(GuiModulePlaylist x, GuiModulePlaylist y)
		{
			return x.ModulePlaylist.Priority.CompareTo(y.ModulePlaylist.Priority);
		}
	}

	public override string ToString()
	{
		return this.Name;
	}
}
