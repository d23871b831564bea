// Stand-in for the Unity engine's Transform and RectTransform (headless): parent/children tree, local and world pose.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();
		Vector3 m_LocalPosition = new Vector3(0f, 0f, 0f);
		Quaternion m_LocalRotation = new Quaternion(0f, 0f, 0f, 1f);
		Vector3 m_LocalScale = new Vector3(1f, 1f, 1f);

		protected Transform() { }

		public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
		public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }

		public Vector3 position
		{
			get { return (object)m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
			set { m_LocalPosition = (object)m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return (object)m_Parent == null ? m_LocalRotation : QMath.Mul(m_Parent.rotation, m_LocalRotation); }
			set { m_LocalRotation = (object)m_Parent == null ? value : QMath.Mul(QMath.Inverse(m_Parent.rotation), value); }
		}

		public Vector3 lossyScale
		{
			// Scales are multiplied per axis and parent rotation is ignored, so a rotated parent
			// with non-uniform scale gives a different value here than Unity's lossyScale.
			get { return (object)m_Parent == null ? m_LocalScale : QMath.Scale(m_Parent.lossyScale, m_LocalScale); }
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = QMath.Rotate(rotation, QMath.Scale(lossyScale, p));
			Vector3 o = position;
			return new Vector3(o.x + v.x, o.y + v.y, o.z + v.z);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 o = position;
			Vector3 v = QMath.Rotate(QMath.Inverse(rotation), new Vector3(p.x - o.x, p.y - o.y, p.z - o.z));
			return QMath.Unscale(v, lossyScale);
		}

		public Vector3 TransformDirection(Vector3 d) { return QMath.Rotate(rotation, d); }

		public void Translate(Vector3 translation) { Translate(translation, Space.Self); }

		public void Translate(Vector3 translation, Space relativeTo)
		{
			Vector3 d = relativeTo == Space.World ? translation : TransformDirection(translation);
			Vector3 p = position;
			position = new Vector3(p.x + d.x, p.y + d.y, p.z + d.z);
		}

		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }

		public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }

		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulers.x, eulers.y, eulers.z);
			if (relativeTo == Space.Self) m_LocalRotation = QMath.Mul(m_LocalRotation, q);
			else rotation = QMath.Mul(q, rotation);
		}

		// ---- hierarchy ----
		public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }

		public Transform root
		{
			get { Transform t = this; while ((object)t.m_Parent != null) t = t.m_Parent; return t; }
		}

		public void SetParent(Transform p) { SetParent(p, true); }

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if ((object)p == (object)m_Parent) return;
			for (Transform t = p; (object)t != null; t = t.m_Parent)
				if ((object)t == this) { Debug.LogError("Cannot make a transform a child of itself"); return; }
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			GameObject go = gameObject;
			bool wasActive = go.activeInHierarchy;
			bool willBeActive = go.m_ActiveSelf && !go.m_Destroyed && ((object)p == null || p.gameObject.activeInHierarchy);
			if (wasActive && !willBeActive && !go.m_Constructing) EngineLoop.Deactivate(go);
			if ((object)m_Parent != null) m_Parent.m_Children.Remove(this);
			m_Parent = p;
			if ((object)p != null) p.m_Children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				m_LocalScale = (object)p == null ? scale : QMath.Unscale(scale, p.lossyScale);
			}
			if (!wasActive && willBeActive && !go.m_Constructing) EngineLoop.Activate(go);
		}

		public int childCount { get { return m_Children.Count; } }

		public Transform GetChild(int index)
		{
			if (index < 0 || index >= m_Children.Count) throw new UnityException("Transform child out of bounds");
			return m_Children[index];
		}

		/// <summary>
		/// Enumeration walks a copy of the child list, so children reparented during the loop are
		/// still visited. Unity's enumerator reads the children live, by index.
		/// </summary>
		public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }

		internal Transform FindDirect(string n)
		{
			foreach (Transform c in m_Children) if (!c.m_Destroyed && c.gameObject.m_Name == n) return c;
			return null;
		}

		public Transform Find(string n)
		{
			if (n == null) return null;
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				if (part.Length == 0) continue;
				t = part == ".." ? t.m_Parent : t.FindDirect(part);
				if ((object)t == null) return null;
			}
			return t;
		}

		public Transform FindChild(string n) { return Find(n); }

		public void DetachChildren()
		{
			foreach (Transform c in m_Children.ToArray()) c.SetParent(null, true);
		}

		public bool IsChildOf(Transform p)
		{
			for (Transform t = this; (object)t != null; t = t.m_Parent) if ((object)t == (object)p) return true;
			return false;
		}

		public int GetSiblingIndex() { return (object)m_Parent == null ? 0 : m_Parent.m_Children.IndexOf(this); }

		public void SetSiblingIndex(int index)
		{
			// A root transform keeps its place here, and GetSiblingIndex gives 0 for it. Unity
			// reorders and indexes it among the scene's root objects.
			if ((object)m_Parent == null) return;
			List<Transform> l = m_Parent.m_Children;
			l.Remove(this);
			l.Insert(Math.Max(0, Math.Min(index, l.Count)), this);
		}

		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
	}

	public class RectTransform : Transform
	{
		/// <summary>
		/// This RectTransform has no anchors, pivot or size, so it acts as a plain Transform,
		/// unlike Unity's.
		/// </summary>
		protected RectTransform() { }
	}

	public class UnityException : Exception
	{
		public UnityException(string message) : base(message) { }
	}

	// rotation and scale helpers on raw fields (only what Transform needs)
	internal static class QMath
	{
		internal static Quaternion Mul(Quaternion a, Quaternion b)
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		internal static Quaternion Inverse(Quaternion q)
		{
			float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
			return n <= 0f ? new Quaternion(0f, 0f, 0f, 1f) : new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
		}

		internal static Vector3 Rotate(Quaternion q, Vector3 v)
		{
			if (q.x == 0f && q.y == 0f && q.z == 0f) return v;
			Quaternion r = Mul(Mul(q, new Quaternion(v.x, v.y, v.z, 0f)), Inverse(q));
			return new Vector3(r.x, r.y, r.z);
		}

		internal static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }

		internal static Vector3 Unscale(Vector3 v, Vector3 s)
		{
			return new Vector3(s.x == 0f ? 0f : v.x / s.x, s.y == 0f ? 0f : v.y / s.y, s.z == 0f ? 0f : v.z / s.z);
		}
	}
}
