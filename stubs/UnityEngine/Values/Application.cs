// Stand-in for the Unity engine's Application (headless): data folders, Quit flag for the loop, OpenURL log, log event.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		private static string m_PersistentDataPath;
		private static string m_TemporaryCachePath;
		private static string m_DataPath;

		// Set by Quit(); the frame loop stops when it is true.
		public static bool isQuitRequested { get; internal set; }

		public static int targetFrameRate { get; set; } = -1;

		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.Japanese;

		public static string persistentDataPath
		{
			get { return Folder(ref m_PersistentDataPath, "persistent"); }
			set { m_PersistentDataPath = value; }
		}

		public static string temporaryCachePath
		{
			get { return Folder(ref m_TemporaryCachePath, "cache"); }
			set { m_TemporaryCachePath = value; }
		}

		public static string dataPath
		{
			get { return Folder(ref m_DataPath, "data"); }
			set { m_DataPath = value; }
		}

		// Default: a folder under the system temp dir. The folder is created when read, as on a device.
		private static string Folder(ref string field, string leaf)
		{
			if (string.IsNullOrEmpty(field))
				field = Path.Combine(Path.GetTempPath(), "Pritevo-headless", leaf);
			Directory.CreateDirectory(field);
			return field;
		}

		public static void Quit()
		{
			Debug.Log("Application.Quit()");
			PlayerPrefs.Save();
			isQuitRequested = true;
		}

		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL(" + url + ")");
		}

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			LogCallback handler = logMessageReceived;
			if (handler == null)
				return;
			try
			{
				handler(condition, stackTrace ?? "", type);
			}
			catch (Exception e)
			{
				// a failing log handler must not recurse into the log
				Console.Out.WriteLine("[Exception] in logMessageReceived handler: " + e);
			}
		}
	}
}
