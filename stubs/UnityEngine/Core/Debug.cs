// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.Debug: messages go to
// the console (errors and exceptions to the error stream); drawing calls draw nothing, as no view exists here.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static bool isDebugBuild
		{
			get { return true; }
		}

		public static void Log(object message)
		{
			Write(LogType.Log, message, null);
		}

		public static void Log(object message, Object context)
		{
			Write(LogType.Log, message, context);
		}

		public static void LogFormat(string format, params object[] args)
		{
			Write(LogType.Log, string.Format(format, args), null);
		}

		public static void LogWarning(object message)
		{
			Write(LogType.Warning, message, null);
		}

		public static void LogWarning(object message, Object context)
		{
			Write(LogType.Warning, message, context);
		}

		public static void LogWarningFormat(string format, params object[] args)
		{
			Write(LogType.Warning, string.Format(format, args), null);
		}

		public static void LogError(object message)
		{
			Write(LogType.Error, message, null);
		}

		public static void LogError(object message, Object context)
		{
			Write(LogType.Error, message, context);
		}

		public static void LogErrorFormat(string format, params object[] args)
		{
			Write(LogType.Error, string.Format(format, args), null);
		}

		public static void LogException(Exception exception)
		{
			Write(LogType.Exception, exception, null);
		}

		public static void LogException(Exception exception, Object context)
		{
			Write(LogType.Exception, exception, context);
		}

		/// <summary>
		/// Unity compiles calls to Debug.Assert out unless assertions are enabled, as in
		/// development builds; here the condition is always checked.
		/// </summary>
		public static void Assert(bool condition)
		{
			if (!condition)
			{
				Write(LogType.Assert, "Assertion failed", null);
			}
		}

		public static void Assert(bool condition, object message)
		{
			if (!condition)
			{
				Write(LogType.Assert, message, null);
			}
		}

		public static void Assert(bool condition, string message)
		{
			if (!condition)
			{
				Write(LogType.Assert, message, null);
			}
		}

		public static void Assert(bool condition, object message, Object context)
		{
			if (!condition)
			{
				Write(LogType.Assert, message, context);
			}
		}

		public static void DrawLine(Vector3 start, Vector3 end)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration)
		{
		}

		public static void Break()
		{
		}

		private static void Write(LogType type, object message, Object context)
		{
			string text = message == null ? "Null" : message.ToString();
			// Unity uses the context only to point at the object in the editor console; here its
			// name is added to the text, which logMessageReceived handlers also receive.
			if (!Object.IsNull(context))
			{
				text += " (" + context.name + ")";
			}

			Application.RaiseLogMessage(text, type == LogType.Exception && message is Exception ? ((Exception)message).StackTrace : Environment.StackTrace, type);
			switch (type)
			{
			case LogType.Log:
				Console.Out.WriteLine(text);
				break;
			case LogType.Warning:
				Console.Out.WriteLine("Warning: " + text);
				break;
			case LogType.Exception:
				Console.Error.WriteLine("Exception: " + text);
				break;
			default:
				Console.Error.WriteLine(type + ": " + text);
				break;
			}
		}
	}
}
