/// <summary>
/// Severity of a message panel; WARNING is 0 and therefore the default.
/// </summary>
public enum MessagePanelType
{
	WARNING,
	IMPORTANT,
	INFORMATIVE
}
