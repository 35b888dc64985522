/// <summary>
/// Kind of downloadable content: Addon, Exclusive or Personal, with Undefined at zero.
/// </summary>
public enum DownloadableContentType
{
	Undefined,
	Addon,
	Exclusive,
	Personal
}
