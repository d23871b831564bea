// Stand-in for the Unity engine's SceneManagement.SceneManager and Scene (headless): scenes are builders the host registers.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		readonly string m_Name;
		internal Scene(string name) { m_Name = name; }
		public string name { get { return m_Name ?? ""; } }
	}

	public static class SceneManager
	{
		static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
		static string s_Active = "";
		static string s_Pending;
		static AsyncOperation s_PendingOp;

		public static void RegisterScene(string name, Action build) { s_Builders[name] = build; }

		public static Scene GetActiveScene() { return new Scene(s_Active); }

		public static void LoadScene(string sceneName)
		{
			// Outside a frame, this stub builds the scene at once. Unity always finishes a
			// LoadScene call in the next frame.
			if (EngineLoop.s_InFrame) s_Pending = sceneName;
			else Load(sceneName);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			AsyncOperation op = new AsyncOperation();
			s_Pending = sceneName;
			s_PendingOp = op;
			return op;
		}

		internal static void LoadPending()
		{
			if (s_Pending == null) return;
			string n = s_Pending;
			AsyncOperation op = s_PendingOp;
			s_Pending = null;
			s_PendingOp = null;
			Load(n);
			if (op != null) op.isDone = true;
		}

		static void Load(string sceneName)
		{
			foreach (GameObject go in EngineLoop.s_Objects.ToArray())
				if (!go.m_Destroyed && !go.m_DontDestroy && !go.m_IsTemplate && (object)go.transform.m_Parent == null)
					EngineLoop.DestroyNow(go);
			s_Active = sceneName;
			Action build;
			if (!s_Builders.TryGetValue(sceneName, out build)) { Debug.LogWarning("Scene '" + sceneName + "' is not registered: loaded empty."); return; }
			try { build(); }
			catch (Exception e) { Debug.LogException(e); }
		}

		internal static void ResetRegistry()
		{
			s_Builders.Clear();
			s_Active = "";
			s_Pending = null;
			s_PendingOp = null;
		}
	}
}
