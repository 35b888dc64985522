/// <summary>
/// Possible answers from a message panel, with None as the zero default.
/// </summary>
public enum MessagePanelResult
{
	None,
	Ok,
	Cancel,
	Abort,
	Retry,
	Ignore,
	Yes,
	No
}
