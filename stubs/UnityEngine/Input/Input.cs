// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.Input. No device is
// read here: the state is what the player or a caller sets through InputDevice; nothing is pressed by default.
// A key is "down" in the frame it became pressed and "up" in the frame it was released.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> pressedLastFrame = new HashSet<KeyCode>();
		private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

		public static Vector3 mousePosition { get; internal set; }

		public static Vector2 mouseScrollDelta { get; internal set; }

		public static string inputString { get; internal set; } = string.Empty;

		public static bool anyKey
		{
			get { return pressed.Count > 0; }
		}

		public static bool anyKeyDown
		{
			get
			{
				foreach (KeyCode key in pressed)
				{
					if (!pressedLastFrame.Contains(key))
					{
						return true;
					}
				}

				return false;
			}
		}

		public static bool GetKey(KeyCode key)
		{
			return pressed.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return pressed.Contains(key) && !pressedLastFrame.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return !pressed.Contains(key) && pressedLastFrame.Contains(key);
		}

		public static bool GetKey(string name)
		{
			return GetKey(KeyFromName(name));
		}

		public static bool GetKeyDown(string name)
		{
			return GetKeyDown(KeyFromName(name));
		}

		public static bool GetKeyUp(string name)
		{
			return GetKeyUp(KeyFromName(name));
		}

		public static bool GetMouseButton(int button)
		{
			return GetKey(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return GetKeyDown(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonUp(int button)
		{
			return GetKeyUp(KeyCode.Mouse0 + button);
		}

		/// <summary>The button given by an enumeration of the engine's button indices (0 left, 1 right, 2 middle).</summary>
		public static bool GetMouseButton(System.Enum button)
		{
			return GetMouseButton(System.Convert.ToInt32(button));
		}

		public static bool GetMouseButtonDown(System.Enum button)
		{
			return GetMouseButtonDown(System.Convert.ToInt32(button));
		}

		public static bool GetMouseButtonUp(System.Enum button)
		{
			return GetMouseButtonUp(System.Convert.ToInt32(button));
		}

		/// <summary>The value set for the axis (0 if none: no device moves it).</summary>
		public static float GetAxis(string axisName)
		{
			float value;
			return axes.TryGetValue(axisName, out value) ? value : 0f;
		}

		public static float GetAxisRaw(string axisName)
		{
			return GetAxis(axisName);
		}

		internal static void SetKey(KeyCode key, bool down)
		{
			if (down)
			{
				pressed.Add(key);
			}
			else
			{
				pressed.Remove(key);
			}
		}

		internal static void SetAxis(string axisName, float value)
		{
			axes[axisName] = value;
		}

		/// <summary>At the end of a frame: what is pressed now is what the next frame compares with; typed text is used up.</summary>
		internal static void EndFrame()
		{
			pressedLastFrame.Clear();
			pressedLastFrame.UnionWith(pressed);
			inputString = string.Empty;
			mouseScrollDelta = Vector2.zero;
		}

		private static KeyCode KeyFromName(string name)
		{
			KeyCode key;
			if (Enum.TryParse(name.Replace(" ", string.Empty), true, out key))
			{
				return key;
			}

			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}
	}
}
