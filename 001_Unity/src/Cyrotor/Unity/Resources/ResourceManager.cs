namespace Cyrotor.Unity.Resources
{
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// The manager that the game's resource manager derives from; it adds nothing to
	/// <see cref="Manager"/> that the game uses.
	/// </summary>
	public class ResourceManager : Manager
	{
	}
}
