namespace Cyrotor.IO
{
	/// <summary>
	/// How an Archive is opened.
	/// </summary>
	public enum ArchiveMode
	{
		Read,
		Create,
		Update,
	}
}
