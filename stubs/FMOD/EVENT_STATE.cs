// Stand-in for the FMOD audio engine (namespace FMOD): the states and modes of its events.
namespace FMOD
{
	using System;

	/// <summary>
	/// The state of an event instance, as flags.
	/// </summary>
	[Flags]
	public enum EVENT_STATE : uint
	{
		READY = 0x00000001,
		ERROR = 0x00000004,
		PLAYING = 0x00000008,
		CHANNELSACTIVE = 0x00000010,
		STARVING = 0x00000040,
	}

	/// <summary>
	/// How an event instance is fetched from the event system.
	/// </summary>
	[Flags]
	public enum EVENT_MODE : uint
	{
		DEFAULT = 0x00000000,
		NONBLOCKING = 0x00000001,
	}
}
