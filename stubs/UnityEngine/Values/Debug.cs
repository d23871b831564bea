// Stand-in for the Unity engine's Debug (headless): writes "[Log]/[Warning]/[Error]" lines to Console.Out and raises Application.logMessageReceived.
using System;
using System.Diagnostics;

namespace UnityEngine
{
	public static class Debug
	{
		private static readonly object gate = new object();

		/// <summary>
		/// This is settable here and defaults to true. In Unity it is read-only and reflects the
		/// kind of build.
		/// </summary>
		public static bool isDebugBuild { get; set; } = true;

		public static void Log(object message) { Write(LogType.Log, message); }
		/// <summary>
		/// The context object is ignored in this stub. Unity uses it to point the editor console at
		/// that object.
		/// </summary>
		public static void Log(object message, Object context) { Write(LogType.Log, message); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message); }

		public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
		public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
		public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }

		public static void LogException(Exception exception)
		{
			if (exception == null)
				return;
			lock (gate)
				Console.Out.WriteLine("[Exception] " + exception);
			string condition = exception.GetType().Name + ": " + exception.Message;
			Application.RaiseLog(condition, exception.StackTrace ?? "", LogType.Exception);
		}

		public static void LogException(Exception exception, Object context) { LogException(exception); }

		private static void Write(LogType type, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			lock (gate)
				Console.Out.WriteLine("[" + Tag(type) + "] " + text);
			Application.RaiseLog(text, new StackTrace(2, false).ToString(), type);
		}

		private static string Tag(LogType type)
		{
			switch (type)
			{
				case LogType.Warning:
					return "Warning";
				case LogType.Error:
				case LogType.Assert:
					return "Error";
				case LogType.Exception:
					return "Exception";
				default:
					return "Log";
			}
		}
	}
}
