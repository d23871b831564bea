// Stand-in for the Unity engine's GameObject (headless): hierarchy node, active state, component list, Find, messages.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed class GameObject : Object
	{
		[ThreadStatic] internal static GameObject s_Building;
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		internal bool m_DontDestroy;
		internal bool m_IsTemplate;
		internal bool m_Constructing;
		Transform m_Transform;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, false) { }

		internal GameObject(string name, bool constructing)
		{
			m_Name = name ?? "";
			m_Constructing = constructing;
			m_Transform = (Transform)CreateComponent(typeof(Transform));
			EngineLoop.s_Objects.Add(this);
		}

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// There is no range check here, whereas Unity accepts only layers 0 to 31.
		/// </summary>
		public int layer { get; set; }
		/// <summary>
		/// Any string can be set as the tag in this stub. Unity throws when the tag is not defined
		/// in the Tag Manager.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// This is plain string equality, so an undefined tag just gives false here. Unity reports
		/// an error for a tag that is not defined.
		/// </summary>
		public bool CompareTag(string tag) { return this.tag == tag; }

		public bool activeSelf { get { return m_ActiveSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_Transform; (object)t != null; t = t.m_Parent)
					if (!t.gameObject.m_ActiveSelf) return false;
				return !m_Destroyed;
			}
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value || m_Destroyed) return;
			bool parentActive = (object)m_Transform.m_Parent == null || m_Transform.m_Parent.gameObject.activeInHierarchy;
			if (!value && parentActive && !m_Constructing) EngineLoop.Deactivate(this);
			m_ActiveSelf = value;
			if (value && parentActive && !m_Constructing) EngineLoop.Activate(this);
		}

		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			bool rooted = name[0] == '/';
			string[] parts = name.Trim('/').Split('/');
			foreach (GameObject go in EngineLoop.s_Objects.ToArray())
			{
				if (go.m_Destroyed || go.m_Name != parts[0] || !go.activeInHierarchy) continue;
				if (rooted && (object)go.m_Transform.m_Parent != null) continue;
				Transform t = go.m_Transform;
				for (int i = 1; i < parts.Length && (object)t != null; i++) t = t.FindDirect(parts[i]);
				if ((object)t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}

		// ---- components ----
		internal Component CreateComponent(Type type)
		{
			GameObject prev = s_Building;
			s_Building = this;
			Component c;
			try { c = (Component)Activator.CreateInstance(type, true); }
			finally { s_Building = prev; }
			c.m_GameObject = this;
			m_Components.Add(c);
			if (c is MonoBehaviour) EngineLoop.s_Behaviours.Add((MonoBehaviour)c);
			return c;
		}

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type req in new Type[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (req != null && GetComponent(req) == null) AddComponent(req);
			Component c = CreateComponent(componentType);
			MonoBehaviour mb = c as MonoBehaviour;
			if ((object)mb != null && !m_Constructing && activeInHierarchy) EngineLoop.Wake(mb);
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && c is T) return (T)(object)c;
			return default(T);
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> r = new List<Component>();
			foreach (Component c in m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) r.Add(c);
			return r.ToArray();
		}

		public T[] GetComponents<T>()
		{
			List<T> r = new List<T>();
			foreach (Component c in m_Components) if (!c.m_Destroyed && c is T) r.Add((T)(object)c);
			return r.ToArray();
		}

		internal void CollectInChildren<T>(List<T> into, bool includeInactive, bool first)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (Component c in m_Components)
			{
				if (c.m_Destroyed || !(c is T)) continue;
				into.Add((T)(object)c);
				if (first) return;
			}
			foreach (Transform child in m_Transform.m_Children.ToArray())
			{
				child.gameObject.CollectInChildren(into, includeInactive, first);
				if (first && into.Count > 0) return;
			}
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			List<T> r = new List<T>();
			CollectInChildren(r, includeInactive, true);
			return r.Count > 0 ? r[0] : default(T);
		}

		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			foreach (Component c in GetComponentsInChildren<Component>(includeInactive))
				if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> r = new List<T>();
			CollectInChildren(r, includeInactive, false);
			return r.ToArray();
		}

		/// <summary>
		/// The walk up the parents has no active check, so components on inactive objects are
		/// returned in this stub. Unity's parameterless overload returns only components on active
		/// game objects.
		/// </summary>
		public T GetComponentInParent<T>()
		{
			for (Transform t = m_Transform; (object)t != null; t = t.m_Parent)
			{
				T c = t.gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default(T);
		}

		// ---- messages ----
		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		internal bool Deliver(string methodName, object value)
		{
			bool received = false;
			if (!activeInHierarchy) return false;
			foreach (Component c in m_Components.ToArray())
			{
				if (c.m_Destroyed || !(c is MonoBehaviour)) continue;
				MethodInfo m = EngineLoop.FindMessage(c.GetType(), methodName, true);
				if (m == null) continue;
				received = true;
				EngineLoop.Call(c, m, m.GetParameters().Length == 0 ? null : new object[] { value });
			}
			return received;
		}

		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }

		public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }

		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			bool received = false;
			foreach (GameObject go in Subtree())
				if (go.activeInHierarchy && go.Deliver(methodName, parameter)) received = true;
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		// this object and all descendants, parents first
		internal List<GameObject> Subtree()
		{
			List<GameObject> r = new List<GameObject>();
			r.Add(this);
			for (int i = 0; i < r.Count; i++)
				foreach (Transform c in r[i].m_Transform.m_Children) r.Add(c.gameObject);
			return r;
		}
	}
}
