// Stand-in for the Unity engine's player loop (headless): frame stepping, lifecycle messages, destroys, registries.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class EngineLoop
	{
		internal sealed class PendingInvoke
		{
			internal readonly MonoBehaviour owner;
			internal readonly string method;
			internal float due;
			internal readonly float repeat;
			internal PendingInvoke(MonoBehaviour o, string m, float d, float r) { owner = o; method = m; due = d; repeat = r; }
		}

		internal static readonly List<GameObject> s_Objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		internal static readonly List<PendingInvoke> s_Invokes = new List<PendingInvoke>();
		internal static readonly List<Object> s_PendingDestroy = new List<Object>();
		internal static readonly List<KeyValuePair<Object, float>> s_TimedDestroy = new List<KeyValuePair<Object, float>>();
		internal static bool s_InFrame;
		static readonly Dictionary<(Type, string, bool), MethodInfo> s_MethodCache = new Dictionary<(Type, string, bool), MethodInfo>();

		// ---- loop API for the host and tests ----
		public static void Step(float deltaTime = 1f / 30f)
		{
			s_InFrame = true;
			try
			{
				Time.Advance(deltaTime);
				RunStarts();
				// No FixedUpdate message is sent and no physics step runs in this loop, unlike
				// Unity, which calls FixedUpdate at a fixed timestep before Update.
				MessageStarted("Update");
				foreach (Coroutine c in s_Coroutines.ToArray())
				{
					if (c.m_Done) continue;
					if (!c.OwnerAlive) c.Stop();
					else if (c.Ready()) c.Advance();
				}
				RunInvokes();
				MessageStarted("LateUpdate");
				// OnGUI is called once per frame here. Unity calls it once per GUI event, which
				// usually means several times per frame.
				MessageStarted("OnGUI");
				foreach (Coroutine c in s_Coroutines.ToArray())
					if (!c.m_Done && c.m_EndOfFrame) { c.m_EndOfFrame = false; if (c.Ready()) c.Advance(); }
				EndOfFrame();
			}
			finally { s_InFrame = false; }
			WaitForIO(deltaTime);
		}

		public static void RunFrames(int n, float dt = 1f / 30f)
		{
			for (int i = 0; i < n; i++) Step(dt);
		}

		public static bool RunUntil(Func<bool> cond, float maxSeconds = 60f, float dt = 1f / 30f, bool realtimeSleep = false)
		{
			float start = Time.unscaledTime;
			while (true)
			{
				if (cond()) return true;
				if (Application.isQuitRequested || Time.unscaledTime - start >= maxSeconds) return false;
				Step(dt);
				if (realtimeSleep) Thread.Sleep(Math.Max(1, (int)(dt * 1000f)));
			}
		}

		public static void RunUntilQuit(float maxSeconds) { RunUntil(() => Application.isQuitRequested, maxSeconds); }

		public static void Reset()
		{
			foreach (GameObject go in s_Objects.ToArray())
				if (!go.m_Destroyed && (object)go.transform.m_Parent == null) DestroyNow(go);
			s_Objects.Clear();
			s_Behaviours.Clear();
			s_Coroutines.Clear();
			s_Invokes.Clear();
			s_PendingDestroy.Clear();
			s_TimedDestroy.Clear();
			Time.Reset();
			Resources.ResetRegistry();
			AssetBundle.ResetRegistry();
			UnityEngine.SceneManagement.SceneManager.ResetRegistry();
			Application.isQuitRequested = false;
		}

		// ---- frame phases ----
		static void RunStarts()
		{
			for (int pass = 0; pass < 16; pass++)
			{
				bool any = false;
				foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				{
					if (mb.m_Started || !mb.m_Awoken || mb.m_Destroyed || !mb.isActiveAndEnabled) continue;
					mb.m_Started = true;
					any = true;
					Message(mb, "Start");
				}
				if (!any) return;
			}
		}

		static void RunInvokes()
		{
			foreach (PendingInvoke i in s_Invokes.ToArray())
			{
				if (Object.IsNull(i.owner)) { s_Invokes.Remove(i); continue; }
				if (Time.time < i.due) continue;
				if (i.repeat > 0f) i.due += i.repeat; else s_Invokes.Remove(i);
				MethodInfo m = FindMessage(i.owner.GetType(), i.method, false);
				if (m == null) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
				else Call(i.owner, m, null);
			}
		}

		static void EndOfFrame()
		{
			foreach (KeyValuePair<Object, float> kv in s_TimedDestroy.ToArray())
				if (Time.time >= kv.Value) { s_TimedDestroy.Remove(kv); s_PendingDestroy.Add(kv.Key); }
			for (int pass = 0; pass < 16 && s_PendingDestroy.Count > 0; pass++)
			{
				Object[] batch = s_PendingDestroy.ToArray();
				s_PendingDestroy.Clear();
				foreach (Object o in batch) DestroyNow(o);
			}
			UnityEngine.SceneManagement.SceneManager.LoadPending();
			s_Objects.RemoveAll(g => g.m_Destroyed);
			s_Behaviours.RemoveAll(b => b.m_Destroyed);
			s_Coroutines.RemoveAll(c => c.m_Done);
		}

		// while a coroutine waits on a real HTTP request, give it up to one frame of real time
		static void WaitForIO(float dt)
		{
			if (!s_Coroutines.Exists(c => !c.m_Done && c.WaitsOnPendingIO)) return;
			Stopwatch sw = Stopwatch.StartNew();
			while (sw.Elapsed.TotalSeconds < dt && s_Coroutines.Exists(c => !c.m_Done && c.WaitsOnPendingIO)) Thread.Sleep(1);
		}

		// ---- lifecycle ----
		internal static void Wake(MonoBehaviour mb)
		{
			if (mb.m_Awoken || mb.m_Destroyed) return;
			mb.m_Awoken = true;
			Message(mb, "Awake");
			if (mb.m_Enabled && !mb.m_Destroyed && mb.gameObject.activeInHierarchy) Message(mb, "OnEnable");
		}

		// go has just become active in the hierarchy
		internal static void Activate(GameObject go)
		{
			foreach (GameObject g in go.Subtree())
			{
				foreach (Component c in g.m_Components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if ((object)mb == null || mb.m_Destroyed || !g.activeInHierarchy) continue;
					if (!mb.m_Awoken) Wake(mb);
					else if (mb.m_Enabled) Message(mb, "OnEnable");
				}
			}
		}

		// go is about to leave the active hierarchy
		internal static void Deactivate(GameObject go)
		{
			foreach (GameObject g in go.Subtree())
			{
				if (!g.activeInHierarchy) continue;
				foreach (Component c in g.m_Components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if ((object)mb == null || mb.m_Destroyed) continue;
					if (mb.m_Awoken && mb.m_Enabled) Message(mb, "OnDisable");
					mb.StopAllCoroutines();
				}
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (Object.IsNull(obj)) return;
			GameObject go = obj as GameObject;
			if ((object)go != null)
			{
				if (go.activeInHierarchy) Deactivate(go);
				List<GameObject> all = go.Subtree();
				foreach (GameObject g in all)
					foreach (Component c in g.m_Components.ToArray())
					{
						MonoBehaviour mb = c as MonoBehaviour;
						if ((object)mb == null || mb.m_Destroyed) continue;
						mb.StopAllCoroutines();
						if (mb.m_Awoken) Message(mb, "OnDestroy");
					}
				if ((object)go.transform.m_Parent != null) go.transform.m_Parent.m_Children.Remove(go.transform);
				foreach (GameObject g in all)
				{
					g.m_Destroyed = true;
					foreach (Component c in g.m_Components) c.m_Destroyed = true;
				}
				s_Invokes.RemoveAll(i => i.owner.m_Destroyed);
				return;
			}
			Component comp = obj as Component;
			if ((object)comp != null)
			{
				if (comp is Transform) { Debug.LogError("Destroying the transform component is not permitted."); return; }
				MonoBehaviour mb = comp as MonoBehaviour;
				if ((object)mb != null)
				{
					if (mb.m_Awoken && mb.m_Enabled && mb.gameObject.activeInHierarchy) Message(mb, "OnDisable");
					mb.StopAllCoroutines();
					if (mb.m_Awoken) Message(mb, "OnDestroy");
					s_Invokes.RemoveAll(i => (object)i.owner == mb);
				}
				comp.gameObject.m_Components.Remove(comp);
				comp.m_Destroyed = true;
				return;
			}
			obj.m_Destroyed = true;
		}

		// ---- message dispatch ----
		internal static MethodInfo FindMessage(Type type, string name, bool allowParam)
		{
			var key = (type, name, allowParam);
			MethodInfo found;
			if (s_MethodCache.TryGetValue(key, out found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					int n = m.GetParameters().Length;
					if (n == 0 || (allowParam && n == 1 && (found == null))) found = m;
					if (n == 0) break;
				}
				if (found != null) break;
			}
			s_MethodCache[key] = found;
			return found;
		}

		internal static object Call(object target, MethodInfo m, object[] args)
		{
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			catch (Exception e) { Debug.LogException(e); }
			return null;
		}

		/// <summary>Sends a per-frame message to every started, active and enabled behaviour.</summary>
		static void MessageStarted(string name)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				if (mb.m_Started && mb.isActiveAndEnabled && !mb.m_Destroyed) Message(mb, name);
		}

		internal static void Message(MonoBehaviour mb, string name)
		{
			MethodInfo m = FindMessage(mb.GetType(), name, false);
			if (m == null) return;
			object r = Call(mb, m, null);
			if (r is System.Collections.IEnumerator && name == "Start") mb.StartCoroutine((System.Collections.IEnumerator)r);
		}
	}
}
