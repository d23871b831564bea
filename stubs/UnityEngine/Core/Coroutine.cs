// Stand-in for the Unity engine's Coroutine and yield instructions (headless): a coroutine drives the caller's own IEnumerator.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public class WaitForSecondsRealtime : YieldInstruction
	{
		public float waitTime { get; set; }
		public WaitForSecondsRealtime(float time) { waitTime = time; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		/// <summary>
		/// Progress is only ever 0 or 1 in this stub, where Unity reports values in between while
		/// the operation runs.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
	}

	public class ResourceRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_Owner;
		internal readonly IEnumerator m_Root;
		internal string m_MethodName;
		internal bool m_Done;
		readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		// what the coroutine waits for
		int m_ResumeFrame;
		float m_UntilTime = -1f, m_UntilRealtime = -1f;
		internal bool m_EndOfFrame;
		object m_WaitOn;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_Owner = owner;
			m_Root = routine;
			m_Stack.Push(routine);
		}

		internal void Stop() { m_Done = true; m_Stack.Clear(); m_WaitOn = null; }

		internal bool WaitsOnPendingIO { get { return m_WaitOn is WWW && !((WWW)m_WaitOn).isDone; } }

		// may it resume now (called in the coroutine phase of a frame)?
		internal bool Ready()
		{
			if (m_Done || m_EndOfFrame || Time.frameCount < m_ResumeFrame) return false;
			if (m_UntilTime >= 0f && Time.time < m_UntilTime) return false;
			if (m_UntilRealtime >= 0f && Time.realtimeSinceStartup < m_UntilRealtime) return false;
			if (m_WaitOn is Coroutine) return ((Coroutine)m_WaitOn).m_Done;
			if (m_WaitOn is WWW) return ((WWW)m_WaitOn).isDone;
			if (m_WaitOn is AsyncOperation) return ((AsyncOperation)m_WaitOn).isDone;
			return true;
		}

		internal bool OwnerAlive { get { return !Object.IsNull(m_Owner) && m_Owner.gameObject.activeInHierarchy; } }

		// run the coroutine until its next real wait
		internal void Advance()
		{
			m_UntilTime = m_UntilRealtime = -1f;
			m_EndOfFrame = false;
			m_WaitOn = null;
			while (!m_Done)
			{
				if (!OwnerAlive) { Stop(); return; }
				IEnumerator top = m_Stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e)
				{
					Debug.LogException(e);
					Stop();
					return;
				}
				if (m_Done) return;
				if (!moved)
				{
					m_Stack.Pop();
					if (m_Stack.Count == 0) { m_Done = true; return; }
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator) { m_Stack.Push((IEnumerator)y); continue; }
				m_ResumeFrame = Time.frameCount + 1;
				if (y is WaitForSeconds) m_UntilTime = Time.time + ((WaitForSeconds)y).m_Seconds;
				else if (y is WaitForSecondsRealtime) m_UntilRealtime = Time.realtimeSinceStartup + ((WaitForSecondsRealtime)y).waitTime;
				else if (y is WaitForEndOfFrame) { m_EndOfFrame = true; m_ResumeFrame = Time.frameCount; }
				else if (y is Coroutine || y is WWW || y is AsyncOperation) m_WaitOn = y;
				return;
			}
		}
	}
}
