namespace Cyrotor
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;

	/// <summary>
	/// The studio's log: messages, warnings, errors and assertions go to the engine's console
	/// (UnityEngine.Debug), and each message is handed to the listeners of MessageLogged. A
	/// message may carry flags (see ToFlag) so that listeners can pick the ones they show.
	/// </summary>
	public static class Diagnostics
	{
		/// <summary>
		/// What is loading, as the loading screens report it.
		/// </summary>
		public static readonly ProgressInfo Progress = new ProgressInfo();

		/// <summary>
		/// What the multiplayer session is waiting for.
		/// </summary>
		public static readonly ProgressInfo MultiplayerProgress = new ProgressInfo();

		private static readonly Dictionary<string, int> flags = new Dictionary<string, int>(StringComparer.Ordinal);

		public static event Action<LogMessage> MessageLogged;

		public enum LogType
		{
			Message,
			Warning,
			Error,
			Assert,
		}

		/// <summary>
		/// Gives the flag bit of a tag: the first call with a tag takes the next free bit, later
		/// calls with the same tag give that bit back. Past 31 tags, the bits are reused.
		/// </summary>
		public static int ToFlag(string tag)
		{
			lock (Diagnostics.flags)
			{
				int flag;
				if (!Diagnostics.flags.TryGetValue(tag ?? string.Empty, out flag))
				{
					flag = 1 << (Diagnostics.flags.Count % 31);
					Diagnostics.flags.Add(tag ?? string.Empty, flag);
				}

				return flag;
			}
		}

		public static void Assert(bool condition)
		{
			if (!condition)
			{
				Diagnostics.Write(LogType.Assert, 0, "Assertion failed.");
			}
		}

		public static void Assert(bool condition, string message)
		{
			if (!condition)
			{
				Diagnostics.Write(LogType.Assert, 0, "Assertion failed: " + message);
			}
		}

		public static void Assert(bool condition, string format, params object[] args)
		{
			if (!condition)
			{
				Diagnostics.Write(LogType.Assert, 0, "Assertion failed: " + Diagnostics.Format(format, args));
			}
		}

		/// <summary>
		/// An assertion that fails wherever it is reached (a branch that should never run).
		/// </summary>
		public static void Assert(string message)
		{
			Diagnostics.Write(LogType.Assert, 0, "Assertion failed: " + message);
		}

		public static void Assert(string format, params object[] args)
		{
			Diagnostics.Write(LogType.Assert, 0, "Assertion failed: " + Diagnostics.Format(format, args));
		}

		public static void Log(object message)
		{
			Diagnostics.Write(LogType.Message, 0, Convert.ToString(message, CultureInfo.InvariantCulture));
		}

		public static void Log(string format, params object[] args)
		{
			Diagnostics.Write(LogType.Message, 0, Diagnostics.Format(format, args));
		}

		public static void Log(int flags, object message)
		{
			Diagnostics.Write(LogType.Message, flags, Convert.ToString(message, CultureInfo.InvariantCulture));
		}

		public static void Log(int flags, string format, params object[] args)
		{
			Diagnostics.Write(LogType.Message, flags, Diagnostics.Format(format, args));
		}

		public static void LogWarning(object message)
		{
			Diagnostics.Write(LogType.Warning, 0, Convert.ToString(message, CultureInfo.InvariantCulture));
		}

		public static void LogWarning(string format, params object[] args)
		{
			Diagnostics.Write(LogType.Warning, 0, Diagnostics.Format(format, args));
		}

		public static void LogError(object message)
		{
			Diagnostics.Write(LogType.Error, 0, Convert.ToString(message, CultureInfo.InvariantCulture));
		}

		public static void LogError(string format, params object[] args)
		{
			Diagnostics.Write(LogType.Error, 0, Diagnostics.Format(format, args));
		}

		private static string Format(string format, object[] args)
		{
			if (format == null || args == null || args.Length == 0)
			{
				return format;
			}

			try
			{
				return string.Format(CultureInfo.InvariantCulture, format, args);
			}
			catch (FormatException)
			{
				// A message whose arguments don't fit its format is still shown, as written.
				return format + " [" + string.Join(", ", Array.ConvertAll(args, arg => Convert.ToString(arg, CultureInfo.InvariantCulture))) + "]";
			}
		}

		private static void Write(LogType type, int flags, string message)
		{
			switch (type)
			{
				case LogType.Warning:
					UnityEngine.Debug.LogWarning(message);
					break;

				case LogType.Error:
				case LogType.Assert:
					UnityEngine.Debug.LogError(message);
					break;

				default:
					UnityEngine.Debug.Log(message);
					break;
			}

			Action<LogMessage> messageLogged = Diagnostics.MessageLogged;
			if (messageLogged != null)
			{
				messageLogged(new LogMessage(type, flags, message));
			}
		}

		/// <summary>
		/// Names the log tag of a class (e.g. "AI", "Pathfinding").
		/// </summary>
		[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, AllowMultiple = true, Inherited = true)]
		public sealed class TagAttribute : Attribute
		{
			public TagAttribute(string tag)
			{
				this.Tag = tag;
				this.Flag = Diagnostics.ToFlag(tag);
			}

			public string Tag { get; private set; }

			public int Flag { get; private set; }
		}

		/// <summary>
		/// One logged message, as MessageLogged hands it to its listeners.
		/// </summary>
		public struct LogMessage
		{
			public LogMessage(LogType type, int flags, string message)
			{
				this.Type = type;
				this.Flags = flags;
				this.Message = message;
			}

			public LogType Type { get; private set; }

			public int Flags { get; private set; }

			public string Message { get; private set; }
		}

		/// <summary>
		/// Same calls as Diagnostics itself, under the name some files give them.
		/// </summary>
		public static class Debug
		{
			public static void Assert(bool condition, string format, params object[] args)
			{
				Diagnostics.Assert(condition, format, args);
			}

			public static void Log(string format, params object[] args)
			{
				Diagnostics.Log(format, args);
			}

			public static void LogWarning(string format, params object[] args)
			{
				Diagnostics.LogWarning(format, args);
			}

			public static void LogError(string format, params object[] args)
			{
				Diagnostics.LogError(format, args);
			}
		}

		/// <summary>
		/// The progress of a long task: how far (0 to 1), what (a localization key) and under
		/// which category. Each change is logged.
		/// </summary>
		public sealed class ProgressInfo
		{
			private readonly object syncRoot = new object();

			public float Value { get; private set; }

			public string Title { get; private set; }

			public string Category { get; private set; }

			public void SetProgress(float value, string title)
			{
				this.SetProgress(value, title, null);
			}

			public void SetProgress(float value, string title, string category)
			{
				lock (this.syncRoot)
				{
					this.Value = System.Math.Max(0f, System.Math.Min(1f, value));
					this.Title = title;
					this.Category = category;
				}

				Diagnostics.Log("Progress {0:0%}: {1}{2}", this.Value, title, string.IsNullOrEmpty(category) ? string.Empty : " (" + category + ")");
			}

			public void Clear()
			{
				lock (this.syncRoot)
				{
					this.Value = 0f;
					this.Title = null;
					this.Category = null;
				}
			}
		}
	}
}
