using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Options;
using UnityEngine;

/// <summary>
/// The program's GUI service: the engine's GUI manager, registered under the engine's and the
/// game's contracts, so that both see the same one. It adds the game's simulation parser, the
/// mouse cursor, chosen among the GUI cursors by name, and the GUI's settings, kept in the
/// registry (the high definition, latent, takes effect when the GUI starts).
/// </summary>
public class GuiManager : Cyrotor.Unity.Gui.GuiManager, IGuiService, IGuiSettingsService
{
	private SimulationEffectParser guiSimulationParser;

	private bool highDefinitionUI;

	private string empireColorPalette;

	public IGuiSimulationParser GuiSimulationParser
	{
		get
		{
			if (this.guiSimulationParser == null)
			{
				this.guiSimulationParser = new SimulationEffectParser
				{
					GuiService = this
				};
			}

			return this.guiSimulationParser;
		}
	}

	/// <summary>
	/// The GUI cursor shown, or null before the first change.
	/// </summary>
	public GuiCursor CurrentMouseCursor { get; private set; }

	/// <summary>
	/// The image of the cursor shown.
	/// </summary>
	public Texture2D CurrentMouseCursorTexture { get; private set; }

	public bool HighDefinitionUI
	{
		get
		{
			return this.highDefinitionUI;
		}

		set
		{
			if (value != this.highDefinitionUI)
			{
				this.highDefinitionUI = value;
				Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>(GuiManager.Registers.HighDefinitionUI, value);
			}
		}
	}

	/// <summary>
	/// The name of the palette the empires' colors are taken from.
	/// </summary>
	public string EmpireColorPalette
	{
		get
		{
			return this.empireColorPalette;
		}

		set
		{
			if (value != this.empireColorPalette)
			{
				this.empireColorPalette = value;
				Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(GuiManager.Registers.EmpireColorPalette, value);
			}
		}
	}

	public override IEnumerator BindServices()
	{
		Services.AddService<IGuiService>(this);
		this.highDefinitionUI = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GuiManager.Registers.HighDefinitionUI, false);
		AgeUtils.HighDefinition = this.highDefinitionUI;
		this.empireColorPalette = Cyrotor.Unity.Framework.Application.Registry.GetValue<string>(GuiManager.Registers.EmpireColorPalette, "Standard");
		Services.AddService<IGuiSettingsService>(this);
		yield return base.BindServices();
	}

	/// <summary>
	/// Shows the GUI cursor of that name; false if there is none or its image is not found.
	/// </summary>
	public bool ChangeMouseCursor(StaticString cursorName)
	{
		IDatabase<GuiCursor> database = Databases.GetDatabase<GuiCursor>(false);
		GuiCursor guiCursor;
		if (database == null || StaticString.IsNullOrEmpty(cursorName) || !database.TryGetValue(cursorName, out guiCursor))
		{
			return false;
		}

		Texture2D texture = (AgeManager.Instance != null) ? AgeManager.Instance.FindDynamicTexture(guiCursor.Image.Path, false) : null;
		if (texture == null)
		{
			return false;
		}

		this.CurrentMouseCursor = guiCursor;
		this.CurrentMouseCursorTexture = texture;
		return true;
	}

	/// <summary>
	/// The high definition, larger, is offered on screens of at least so many lines (the registry's
	/// HighDefinitionMinimumScreenHeight, by default 1440).
	/// </summary>
	private OptionTypeConstrainedResult CheckHighDefinitionUI()
	{
		int minimumScreenHeight = Cyrotor.Unity.Framework.Application.Registry.GetValue<int>(GuiManager.Registers.HighDefinitionMinimumScreenHeight, 1440);
		return (Screen.height >= minimumScreenHeight) ? OptionTypeConstrainedResult.Satisfied : OptionTypeConstrainedResult.Disabled;
	}

	/// <summary>
	/// The palette is chosen only among several.
	/// </summary>
	private OptionTypeConstrainedResult CheckEmpireColorPalette()
	{
		IDatabase<Palette> database = Databases.GetDatabase<Palette>(false);
		return (database != null && database.GetValues().Length > 1) ? OptionTypeConstrainedResult.Satisfied : OptionTypeConstrainedResult.Hidden;
	}

	/// <summary>
	/// Where the GUI's settings are kept in the registry.
	/// </summary>
	public static class Registers
	{
		public static readonly StaticString HighDefinitionUI = new StaticString("Settings/UI/HighDefinitionUI");

		public static readonly StaticString HighDefinitionMinimumScreenHeight = new StaticString("Settings/UI/HighDefinitionMinimumScreenHeight");

		public static readonly StaticString EmpireColorPalette = new StaticString("Settings/UI/EmpireColorPalette");
	}
}
