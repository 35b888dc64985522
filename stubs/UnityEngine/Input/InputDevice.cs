// Part of the engine stand-in (stubs/UnityEngine): not a type of the engine's API. There is no keyboard or mouse
// here: the player (or a test) sets the input state through this class, and Input reports it.
namespace UnityEngine
{
	public static class InputDevice
	{
		/// <summary>Presses (true) or releases (false) a key or mouse button (KeyCode.Mouse0 and on).</summary>
		public static void SetKey(KeyCode key, bool pressed)
		{
			Input.SetKey(key, pressed);
		}

		public static void SetMousePosition(Vector3 position)
		{
			Input.mousePosition = position;
		}

		public static void SetMouseScroll(Vector2 delta)
		{
			Input.mouseScrollDelta = delta;
		}

		/// <summary>Text typed during the current frame.</summary>
		public static void Type(string text)
		{
			Input.inputString += text;
		}

		public static void SetAxis(string axisName, float value)
		{
			Input.SetAxis(axisName, value);
		}
	}
}
