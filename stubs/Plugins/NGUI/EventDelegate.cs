// Stand-in for NGUI's EventDelegate (headless): a callback held either as a delegate or as a target MonoBehaviour plus a method name.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	MonoBehaviour mTarget;
	string mMethodName;
	[NonSerialized] Callback mCallback;	// the delegate given, or the one bound from target + methodName
	[NonSerialized] MethodInfo mMethod;	// a method with parameters, invoked by reflection
	[NonSerialized] bool mBound;	// the lookup by name was done for the current target and method name
	public bool oneShot;

	public EventDelegate() { }

	public EventDelegate(Callback call)
	{
		mCallback = call;
		mBound = true;
		if (call != null)
		{
			mTarget = call.Target as MonoBehaviour;
			mMethodName = call.Method.Name;
		}
	}

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		mTarget = target;
		mMethodName = methodName;
	}

	public MonoBehaviour target
	{
		get { return mTarget; }
		set { mTarget = value; Unbind(); }
	}

	// Setting it drops the bound delegate: the next Execute calls the named method on the same target.
	public string methodName
	{
		get { return mMethodName; }
		set { mMethodName = value; Unbind(); }
	}

	// Valid while it has a callback whose MonoBehaviour (if any) is alive, or a living target and a method name.
	public bool isValid
	{
		get
		{
			if (mCallback != null) return !(mCallback.Target is MonoBehaviour) || mTarget != null;
			return mTarget != null && !string.IsNullOrEmpty(mMethodName);
		}
	}

	void Unbind() { mCallback = null; mMethod = null; mBound = false; }

	// Looks the method up on the target's class and its bases (private ones too).
	void Bind()
	{
		mBound = true;
		const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		for (Type t = mTarget.GetType(); t != null && mMethod == null; t = t.BaseType)
		{
			foreach (MethodInfo m in t.GetMethods(flags))
				if (m.Name == mMethodName && (mMethod == null || m.GetParameters().Length < mMethod.GetParameters().Length)) mMethod = m;
		}
		if (mMethod == null)
		{
			Debug.LogError("Could not find method '" + mMethodName + "' on " + mTarget.GetType());
			return;
		}
		if (mMethod.GetParameters().Length == 0 && mMethod.ReturnType == typeof(void))
		{
			mCallback = (Callback)Delegate.CreateDelegate(typeof(Callback), mTarget, mMethod);
			mMethod = null;
		}
	}

	public bool Execute()
	{
		if (!isValid) return false;
		// a copy (Instantiate) keeps the original's bound delegate while its target points into the copy: bind again
		if (mCallback != null && mCallback.Target is MonoBehaviour && (object)mCallback.Target != (object)mTarget) Unbind();
		if (!mBound) Bind();
		if (mCallback != null)
		{
			mCallback();
			return true;
		}
		if (mMethod != null)
		{
			ParameterInfo[] ps = mMethod.GetParameters();
			object[] args = new object[ps.Length];
			for (int i = 0; i < ps.Length; i++)
				args[i] = ps[i].HasDefaultValue ? ps[i].DefaultValue : (ps[i].ParameterType.IsValueType ? Activator.CreateInstance(ps[i].ParameterType) : null);
			mMethod.Invoke(mTarget, args);
			return true;
		}
		return false;
	}

	public override bool Equals(object obj)
	{
		if (obj == null) return !isValid;
		if (obj is Callback)
		{
			Callback cb = (Callback)obj;
			if (mCallback != null && mCallback.Equals(cb)) return true;
			return cb.Target is MonoBehaviour && (object)mTarget == cb.Target && mMethodName == cb.Method.Name;
		}
		EventDelegate del = obj as EventDelegate;
		if (del != null)
		{
			if (mCallback != null && del.mCallback != null && mCallback.Equals(del.mCallback)) return true;
			return (object)mTarget != null && (object)mTarget == (object)del.mTarget && mMethodName == del.mMethodName;
		}
		return false;
	}

	public override int GetHashCode() { return mMethodName == null ? 0 : mMethodName.GetHashCode(); }

	public override string ToString()
	{
		if (mTarget != null) return mTarget.GetType().Name + "/" + mMethodName;
		return mMethodName ?? "[delegate]";
	}

	// Runs each valid delegate in order; one-shot ones are removed after running. The list may change while it runs.
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; )
		{
			EventDelegate del = list[i];
			if (del != null)
			{
				del.Execute();
				if (i >= list.Count) break;
				if (list[i] != del) continue;
				if (del.oneShot) { list.RemoveAt(i); continue; }
			}
			i++;
		}
	}

	public static bool IsValid(List<EventDelegate> list)
	{
		if (list == null) return false;
		foreach (EventDelegate del in list)
			if (del != null && del.isValid) return true;
		return false;
	}

	// Replaces the whole list by this one callback.
	public static EventDelegate Set(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		EventDelegate del = new EventDelegate(callback);
		list.Clear();
		list.Add(del);
		return del;
	}

	// Adds the callback unless an equal one (same target and method) is already there; returns the entry.
	public static EventDelegate Add(List<EventDelegate> list, Callback callback) { return Add(list, callback, false); }

	public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
	{
		if (list == null) return null;
		foreach (EventDelegate d in list)
			if (d != null && d.Equals(callback)) return d;
		EventDelegate del = new EventDelegate(callback);
		del.oneShot = oneShot;
		list.Add(del);
		return del;
	}

	public static bool Remove(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i] != null && list[i].Equals(callback)) { list.RemoveAt(i); return true; }
		}
		return false;
	}
}
