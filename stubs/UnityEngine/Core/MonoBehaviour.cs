// Stand-in for the Unity engine's MonoBehaviour (headless): coroutines, Invoke, print; messages are sent by EngineLoop.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken;
		internal bool m_Started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) return null;
			if (m_Destroyed || (object)m_GameObject == null || !m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine);
			EngineLoop.s_Coroutines.Add(c);
			c.Advance();
			return c;
		}

		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = EngineLoop.FindMessage(GetType(), methodName, true);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			IEnumerator e = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new object[] { value });
			Coroutine c = StartCoroutine(e);
			if (c != null) c.m_MethodName = methodName;
			return c;
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine c in EngineLoop.s_Coroutines.ToArray())
				if ((object)c.m_Owner == this && c.m_Root == routine) c.Stop();
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && (object)routine.m_Owner == this) routine.Stop();
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in EngineLoop.s_Coroutines.ToArray())
				if ((object)c.m_Owner == this && c.m_MethodName == methodName) c.Stop();
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in EngineLoop.s_Coroutines.ToArray())
				if ((object)c.m_Owner == this) c.Stop();
		}

		public void Invoke(string methodName, float time) { EngineLoop.s_Invokes.Add(new EngineLoop.PendingInvoke(this, methodName, Time.time + time, -1f)); }

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			// A repeat rate of zero or less makes this a one-shot Invoke, because RunInvokes
			// removes entries whose repeat is not positive. Unity throws for such a rate.
			EngineLoop.s_Invokes.Add(new EngineLoop.PendingInvoke(this, methodName, Time.time + time, repeatRate));
		}

		public void CancelInvoke() { EngineLoop.s_Invokes.RemoveAll(i => (object)i.owner == this); }

		public void CancelInvoke(string methodName) { EngineLoop.s_Invokes.RemoveAll(i => (object)i.owner == this && i.method == methodName); }

		public bool IsInvoking() { return EngineLoop.s_Invokes.Exists(i => (object)i.owner == this); }

		public bool IsInvoking(string methodName) { return EngineLoop.s_Invokes.Exists(i => (object)i.owner == this && i.method == methodName); }

		public static void print(object message) { Debug.Log(message); }
	}
}
