// Stand-in for the Unity engine's ScriptableObject (headless): a data object outside the scene.
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			foreach (string msg in new string[] { "Awake", "OnEnable" })
			{
				System.Reflection.MethodInfo m = type.GetMethod(msg, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				if (m != null) EngineLoop.Call(so, m, null);
			}
			return so;
		}

		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
	}
}
