/*
 * Extends both the framework IService and the Gui library's IGuiService, adding a simulation
 * parser accessor and a cursor change call that returns a bool.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public interface IGuiService : IService, Cyrotor.Unity.Gui.IGuiService
{
	IGuiSimulationParser GuiSimulationParser { get; }

	bool ChangeMouseCursor(StaticString cursorName);
}
