using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

/// <summary>
/// The program's GUI service: the engine's GUI manager, registered under the engine's and the
/// game's contracts, so that both see the same one. It adds the game's simulation parser and the
/// mouse cursor, chosen among the GUI cursors by name.
/// </summary>
public class GuiManager : Cyrotor.Unity.Gui.GuiManager, IGuiService
{
	private SimulationEffectParser guiSimulationParser;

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

	public override IEnumerator BindServices()
	{
		Services.AddService<IGuiService>(this);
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
}
