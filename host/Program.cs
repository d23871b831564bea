// The start: reads the settings, registers what Unity's assets would give, loads BootScene and runs the frame loop.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Pritevo.Host
{
	public static class Program
	{
		/// <summary>pritevo-host [seconds] [settings.json]</summary>
		public static int Main(string[] args)
		{
			float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 60f;
			string settingsPath = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "settings.json");
			GameHost.Register(GameHost.LoadSettings(settingsPath));
			UnityEngine.SceneManagement.SceneManager.LoadScene("BootScene");
			EngineLoop.RunUntilQuit(seconds);
			Debug.Log("host: stopped at " + Time.realtimeSinceStartup.ToString("0.0", CultureInfo.InvariantCulture) + " s, scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
			return 0;
		}
	}
}
