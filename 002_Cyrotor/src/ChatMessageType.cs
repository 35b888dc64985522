/// <summary>
/// Chat channel or audience of a message, stored in a single byte.
/// </summary>
public enum ChatMessageType : byte
{
	Global,
	Group,
	Empire,
	Player,
	Server,
	Whisper,
	System
}
