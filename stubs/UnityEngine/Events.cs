// Stand-in for Unity's UnityEvent: persistent (inspector-wired, copied by Instantiate) and runtime listeners.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	/// <summary>
	/// Persistent calls are looked up by name through reflection on every invoke, and they run
	/// before the runtime delegates.
	/// </summary>
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	class PersistentCall
	{
		public Object target;
		public string methodName;
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		List<PersistentCall> persistentCalls = new List<PersistentCall>();
		[NonSerialized] List<Delegate> m_Runtime;

		// Stand-in only: wires a call as the inspector would; a method with no parameters or with the event's argument.
		public void AddPersistentListener(Object target, string methodName)
		{
			persistentCalls.Add(new PersistentCall { target = target, methodName = methodName });
		}

		public void RemoveAllListeners() { m_Runtime = null; }
		protected void AddCall(Delegate d) { (m_Runtime ?? (m_Runtime = new List<Delegate>())).Add(d); }
		/// <summary>
		/// Removes only the first equal delegate, where Unity's RemoveListener drops every matching
		/// runtime call.
		/// </summary>
		protected void RemoveCall(Delegate d) { if (m_Runtime != null) m_Runtime.Remove(d); }

		protected Delegate[] InvokePersistent(object[] args)
		{
			foreach (PersistentCall pc in persistentCalls.ToArray())
			{
				if (pc.target == null)
					continue;
				MethodInfo best = null;
				foreach (MethodInfo m in pc.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (m.Name == pc.methodName && (m.GetParameters().Length == args.Length || (best == null && m.GetParameters().Length == 0)))
						best = m;
				best.Invoke(pc.target, BindingFlags.DoNotWrapExceptions, null, best.GetParameters().Length == 0 ? null : args, null);
			}
			return m_Runtime == null ? new Delegate[0] : m_Runtime.ToArray();
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { AddCall(call); }
		public void RemoveListener(UnityAction call) { RemoveCall(call); }
		public void Invoke()
		{
			foreach (UnityAction a in InvokePersistent(new object[0]))
				a();
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { AddCall(call); }
		public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> a in InvokePersistent(new object[] { arg0 }))
				a(arg0);
		}
	}
}
