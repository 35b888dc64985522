// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.PlayerPrefs: the
// values are kept in memory and in one file under the player's root folder (one "kind key value" line each).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Keeps the preferences in a dictionary that Open fills from a text file of "kind key value"
	/// lines, with key and value percent-escaped, and that Save writes back to that file. Unlike
	/// Unity, which keeps them in a platform store such as the registry, nothing is read or written
	/// here until the player has called Open with a path.
	/// </summary>
	public static class PlayerPrefs
	{
		private static readonly Dictionary<string, object> values = new Dictionary<string, object>();
		private static string filePath;

		public static void SetInt(string key, int value) { values[key] = value; }
		public static void SetFloat(string key, float value) { values[key] = value; }
		public static void SetString(string key, string value) { values[key] = value ?? string.Empty; }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static string GetString(string key) { return GetString(key, string.Empty); }

		public static int GetInt(string key, int defaultValue)
		{
			object value;
			return values.TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue)
		{
			object value;
			return values.TryGetValue(key, out value) && value is float ? (float)value : defaultValue;
		}

		public static string GetString(string key, string defaultValue)
		{
			object value;
			return values.TryGetValue(key, out value) && value is string ? (string)value : defaultValue;
		}

		public static bool HasKey(string key)
		{
			return values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			values.Remove(key);
		}

		public static void DeleteAll()
		{
			values.Clear();
		}

		/// <summary>Writes the values to the file (if the player gave one).</summary>
		public static void Save()
		{
			if (filePath == null)
			{
				return;
			}

			StringBuilder builder = new StringBuilder();
			foreach (KeyValuePair<string, object> pair in values)
			{
				string kind = pair.Value is int ? "i" : (pair.Value is float ? "f" : "s");
				string text = Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
				builder.Append(kind).Append(' ').Append(Escape(pair.Key)).Append(' ').Append(Escape(text)).Append('\n');
			}

			Directory.CreateDirectory(Path.GetDirectoryName(filePath));
			File.WriteAllText(filePath, builder.ToString());
		}

		/// <summary>Reads the values kept in the file, which later Saves write.</summary>
		internal static void Open(string path)
		{
			filePath = path;
			values.Clear();
			if (!File.Exists(path))
			{
				return;
			}

			foreach (string line in File.ReadAllLines(path))
			{
				string[] parts = line.Split(' ');
				if (parts.Length != 3)
				{
					continue;
				}

				string key = Unescape(parts[1]);
				string text = Unescape(parts[2]);
				switch (parts[0])
				{
				case "i":
					values[key] = int.Parse(text, CultureInfo.InvariantCulture);
					break;
				case "f":
					values[key] = float.Parse(text, CultureInfo.InvariantCulture);
					break;
				default:
					values[key] = text;
					break;
				}
			}
		}

		private static string Escape(string text)
		{
			return Uri.EscapeDataString(text);
		}

		private static string Unescape(string text)
		{
			return Uri.UnescapeDataString(text);
		}
	}
}
