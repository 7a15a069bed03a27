// Stand-in for the Oculus platform service's requests and messages: a Request's OnComplete
// callback receives its Message (error or data) when Callback.RunCallbacks delivers it.
using Oculus.Platform.Models;

namespace Oculus.Platform
{
	public class Request
	{
		public Request(ulong requestID) { RequestID = requestID; }
		public ulong RequestID { get; private set; }

		public Request OnComplete(Message.Callback callback)
		{
			Callback.OnComplete(RequestID, m => callback(m));
			return this;
		}
	}

	public class Request<T>
	{
		public Request(ulong requestID) { RequestID = requestID; }
		public ulong RequestID { get; private set; }

		public Request<T> OnComplete(Message<T>.Callback callback)
		{
			Callback.OnComplete(RequestID, m => callback((Message<T>)m));
			return this;
		}
	}

	public class Message
	{
		public delegate void Callback(Message message);

		public enum MessageType : uint
		{
			/// <summary>
			/// These are numbered from 1 here, while the platform SDK gives its message types other
			/// fixed codes.
			/// </summary>
			Entitlement_GetIsViewerEntitled = 1,
			Leaderboard_GetEntries,
			Leaderboard_GetEntriesAfterRank,
			Leaderboard_GetNextEntries,
			Leaderboard_GetPreviousEntries,
			Leaderboard_WriteEntry
		}

		readonly Error error;

		public Message(MessageType type, Error error)
		{
			Type = type;
			this.error = error;
		}

		public MessageType Type { get; private set; }
		public ulong RequestID { get; internal set; }
		public bool IsError { get { return error != null; } }
		public Error GetError() { return error; }
	}

	public class Message<T> : Message
	{
		public new delegate void Callback(Message<T> message);

		public Message(MessageType type, T data, Error error) : base(type, error) { Data = data; }

		public T Data { get; private set; }
	}
}
