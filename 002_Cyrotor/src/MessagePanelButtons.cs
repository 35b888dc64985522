/// <summary>
/// Button sets for a message panel, ranging from a lone Ok to YesNo.
/// </summary>
public enum MessagePanelButtons
{
	Ok,
	OkCancel,
	RetryCancel,
	YesNo
}
