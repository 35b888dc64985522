namespace Cyrotor.Unity.Framework
{
	/// <summary>
	/// Whether a command line argument is a bare flag or takes the next word as its value.
	/// </summary>
	public enum CommandLineArgumentType
	{
		NoValue,
		Required,
	}
}
