/*
 * Thin wrappers that forward each call with the same arguments to UnityEngine.Debug, so code using
 * this Debug also logs outside the editor.
 */
namespace Pritevo.Utility.NotEditor
{
	/// <summary>
	/// エディタ以外（端末）でも出すログ。UnityEngine.Debug にそのまま渡すので、
	/// Application.logMessageReceived（DebugLog のコンソール）にも届く
	/// </summary>
	public static class Debug
	{
		/// <summary>
		/// Reports Unity's own debug-build flag; none of the methods here filter logs by it.
		/// </summary>
		public static bool isDebugBuild { get { return UnityEngine.Debug.isDebugBuild; } }

		public static void Log(object message) { UnityEngine.Debug.Log(message); }
		public static void Log(object message, UnityEngine.Object context) { UnityEngine.Debug.Log(message, context); }
		public static void LogWarning(object message) { UnityEngine.Debug.LogWarning(message); }
		public static void LogError(object message) { UnityEngine.Debug.LogError(message); }

		public static void LogFormat(string format, params object[] args) { UnityEngine.Debug.LogFormat(format, args); }
		public static void LogWarningFormat(string format, params object[] args) { UnityEngine.Debug.LogWarningFormat(format, args); }
		public static void LogErrorFormat(string format, params object[] args) { UnityEngine.Debug.LogErrorFormat(format, args); }
	}
}
