using Cyrotor.Unity.Gui;

/// <summary>
/// Gives read-only access to a GuiElement through the Gui property.
/// </summary>
public interface IGuiEntity
{
    // Properties
    GuiElement Gui { get; }
}
