namespace Cyrotor.Unity.View
{
	/// <summary>
	/// The buttons of the mouse, by the engine's index.
	/// </summary>
	public enum MouseButton
	{
		Left = 0,
		Right = 1,
		Middle = 2
	}
}
