// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.Event, the input event
// that the immediate-mode GUI is processing. No device sends events here: the current one is a layout event at the
// mouse position that Input reports.
namespace UnityEngine
{
	public sealed class Event
	{
		private static readonly Event currentEvent = new Event();

		public Event()
		{
			this.type = EventType.Layout;
		}

		public static Event current
		{
			get
			{
				currentEvent.mousePosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
				return currentEvent;
			}

			set
			{
			}
		}

		public EventType type { get; set; }

		public EventType rawType
		{
			get { return this.type; }
		}

		public Vector2 mousePosition { get; set; }

		public Vector2 delta { get; set; }

		public int button { get; set; }

		public int clickCount { get; set; }

		public KeyCode keyCode { get; set; }

		public char character { get; set; }

		public EventModifiers modifiers { get; set; }

		public bool shift
		{
			get { return (this.modifiers & EventModifiers.Shift) != 0; }
		}

		public bool control
		{
			get { return (this.modifiers & EventModifiers.Control) != 0; }
		}

		public bool alt
		{
			get { return (this.modifiers & EventModifiers.Alt) != 0; }
		}

		public bool isKey
		{
			get { return this.type == EventType.KeyDown || this.type == EventType.KeyUp; }
		}

		public bool isMouse
		{
			get { return this.type == EventType.MouseDown || this.type == EventType.MouseUp || this.type == EventType.MouseMove || this.type == EventType.MouseDrag; }
		}

		/// <summary>Marks the event used: later controls see it as EventType.Used.</summary>
		public void Use()
		{
			this.type = EventType.Used;
		}
	}

	public enum EventType
	{
		MouseDown = 0,
		MouseUp = 1,
		MouseMove = 2,
		MouseDrag = 3,
		KeyDown = 4,
		KeyUp = 5,
		ScrollWheel = 6,
		Repaint = 7,
		Layout = 8,
		DragUpdated = 9,
		DragPerform = 10,
		Ignore = 11,
		Used = 12,
		ValidateCommand = 13,
		ExecuteCommand = 14,
		DragExited = 15,
		ContextClick = 16,
	}

	[System.Flags]
	public enum EventModifiers
	{
		None = 0,
		Shift = 1,
		Control = 2,
		Alt = 4,
		Command = 8,
		Numeric = 16,
		CapsLock = 32,
		FunctionKey = 64,
	}
}
