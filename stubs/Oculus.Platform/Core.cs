// Stand-in for the Oculus platform service's core, entitlement check and callback pump: the core
// starts on Initialize (a new run, Engine.Reset, starts without it); the entitlement (licence)
// check always refuses; requests complete when the engine's player loop calls the stand-in-only
// Callback.RunCallbacks on the next frame.
using System;
using System.Collections.Generic;
using Oculus.Platform.Models;

namespace Oculus.Platform
{
	public static class Core
	{
		static bool initialized;

		public static void Initialize(string appId = null) { initialized = true; }
		public static bool IsInitialized() { return initialized; }
		internal static void Reset() { initialized = false; }
	}

	public static class Entitlements
	{
		public static Request IsUserEntitledToApplication()
		{
			if (!Core.IsInitialized()) return null;
			return new Request(Callback.Post(new Message(Message.MessageType.Entitlement_GetIsViewerEntitled,
				new Error(1, "The user is not entitled to this application", 403))));
		}
	}

	public static class Callback
	{
		static List<Message> queue = new List<Message>();
		static readonly Dictionary<ulong, Action<Message>> handlers = new Dictionary<ulong, Action<Message>>();
		static ulong lastId;

		internal static ulong Post(Message message)
		{
			message.RequestID = ++lastId;
			queue.Add(message);
			return lastId;
		}

		internal static void OnComplete(ulong requestID, Action<Message> handler) { handlers[requestID] = handler; }

		public static void RunCallbacks()
		{
			List<Message> due = queue;
			queue = new List<Message>();
			foreach (Message m in due)
			{
				Action<Message> handler;
				if (!handlers.TryGetValue(m.RequestID, out handler)) continue;
				handlers.Remove(m.RequestID);
				try { handler(m); }
				catch (Exception e) { UnityEngine.Debug.LogError(e); }
			}
		}
	}
}
