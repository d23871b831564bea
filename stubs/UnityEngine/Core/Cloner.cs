// Stand-in for the Unity engine's Instantiate cloning (headless): deep copy of a hierarchy, references inside it remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		static readonly object Skip = new object();
		static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
		const BindingFlags Fields = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		internal static Object Clone(Object original, Transform parent, bool worldStays, Action<Transform> pose)
		{
			if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcRoot = original as GameObject;
			if ((object)srcRoot == null && original is Component) srcRoot = ((Component)original).gameObject;
			if ((object)srcRoot == null)
			{
				// This copies every field shallowly, serialized or not; Unity's Instantiate copies
				// only the serialized data of such an object.
				Object copy = (Object)s_MemberwiseClone.Invoke(original, null);
				copy.m_Id = Object.NextId();
				copy.m_Name = original.name + "(Clone)";
				return copy;
			}

			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<KeyValuePair<Component, Component>> comps = new List<KeyValuePair<Component, Component>>();
			List<GameObject> srcAll = srcRoot.Subtree();
			List<GameObject> dstAll = new List<GameObject>();
			foreach (GameObject src in srcAll)
			{
				GameObject dst = new GameObject(src.m_Name, true);
				dstAll.Add(dst);
				dst.m_ActiveSelf = src.m_ActiveSelf;
				dst.layer = src.layer;
				dst.tag = src.tag;
				map[src] = dst;
				map[src.transform] = dst.transform;
				Transform st = src.transform, dt = dst.transform;
				dt.localPosition = st.localPosition;
				dt.localRotation = st.localRotation;
				dt.localScale = st.localScale;
				if ((object)src != srcRoot)
				{
					Transform p = (Transform)map[st.m_Parent];
					dt.m_Parent = p;
					p.m_Children.Add(dt);
				}
				foreach (Component c in src.m_Components)
				{
					if (c is Transform || c.m_Destroyed) continue;
					Component dc = dst.CreateComponent(c.GetType());
					if (c is Behaviour) ((Behaviour)dc).m_Enabled = ((Behaviour)c).m_Enabled;
					map[c] = dc;
					comps.Add(new KeyValuePair<Component, Component>(c, dc));
				}
			}
			foreach (KeyValuePair<Component, Component> kv in comps) CopyFields(kv.Key, kv.Value, map);

			GameObject root = dstAll[0];
			root.m_Name = srcRoot.m_Name + "(Clone)";
			if (srcRoot.m_IsTemplate) root.m_ActiveSelf = true;
			Transform rt = root.transform;
			if ((object)parent != null && !worldStays)
			{
				rt.m_Parent = parent;
				parent.m_Children.Add(rt);
			}
			else
			{
				rt.localPosition = srcRoot.transform.position;
				rt.localRotation = srcRoot.transform.rotation;
				if ((object)parent != null) rt.SetParent(parent, true);
			}
			if (pose != null) pose(rt);
			foreach (GameObject g in dstAll) g.m_Constructing = false;
			if (root.activeInHierarchy) EngineLoop.Activate(root);
			return original is GameObject ? root : (Object)map[original];
		}

		static bool FullCopy(Assembly a)
		{
			string n = a.GetName().Name;
			return n == "UnityEngine" || n == "Plugins";
		}

		static bool IsCore(Type t)
		{
			return t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
				|| t == typeof(MonoBehaviour) || t == typeof(Transform);
		}

		static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			for (Type t = src.GetType(); t != null && !IsCore(t); t = t.BaseType)
			{
				bool full = FullCopy(t.Assembly);
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
					// Classes from the UnityEngine and Plugins assemblies get every field copied,
					// private ones included; Unity copies only public or SerializeField fields of
					// any class.
					if (!full && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
					object v = CopyValue(f.GetValue(src), map, full, 0);
					if (v != Skip) f.SetValue(dst, v);
				}
			}
		}

		static object CopyValue(object v, Dictionary<object, object> map, bool full, int depth)
		{
			if (v == null) return null;
			object mapped;
			if (v is Object) return map.TryGetValue(v, out mapped) ? mapped : v;
			Type t = v.GetType();
			if (t.IsValueType || v is string) return v;
			// Delegates are shared in full-copy classes, though Unity does not serialize them;
			// elsewhere the clone keeps its own initial value.
			if (v is Delegate) return full ? v : Skip;
			// Values nested more than seven levels below a field are shared or skipped here;
			// Unity's serializer goes ten levels deep.
			if (depth > 6) return full ? v : Skip;
			Array a = v as Array;
			if (a != null)
			{
				Type et = t.GetElementType();
				if (et.IsPrimitive || et.IsEnum || et == typeof(string)) return a.Clone();
				Array na = Array.CreateInstance(et, a.Length);
				for (int i = 0; i < a.Length; i++)
				{
					object e = CopyValue(a.GetValue(i), map, full, depth + 1);
					na.SetValue(e == Skip ? null : e, i);
				}
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList nl = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v)
				{
					object c = CopyValue(e, map, full, depth + 1);
					nl.Add(c == Skip ? null : c);
				}
				return nl;
			}
			if (t.IsSerializable && t.Namespace != null && !t.Namespace.StartsWith("System") || t.IsSerializable && t.Namespace == null)
			{
				object copy = s_MemberwiseClone.Invoke(v, null);
				for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
					foreach (FieldInfo f in bt.GetFields(Fields))
					{
						if (f.IsLiteral) continue;
						object fv = CopyValue(f.GetValue(v), map, full, depth + 1);
						if (fv != Skip) f.SetValue(copy, fv);
					}
				return copy;
			}
			return full ? v : Skip;
		}
	}
}
