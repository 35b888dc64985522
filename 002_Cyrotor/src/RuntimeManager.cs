/// <summary>
/// The game's runtime manager: the framework's, named in the game's files without its namespace (for
/// instance RuntimeManager.Folders.Workshop); the bootloader creates this class in its stead.
/// </summary>
public partial class RuntimeManager : Cyrotor.Unity.Runtime.RuntimeManager
{
	public RuntimeManager()
	{
	}
}
