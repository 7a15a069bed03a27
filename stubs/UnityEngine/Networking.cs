// Stand-in for Unity's UNET NetworkTransport: keeps hosts and connections, sends nowhere, never receives.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public enum QosType { Reliable = 3 }
	public enum NetworkEventType { DataEvent, ConnectEvent, DisconnectEvent, Nothing }
	public enum NetworkError { Ok, WrongHost, WrongConnection, WrongChannel }

	public class ConnectionConfig
	{
		public List<QosType> Channels = new List<QosType>();
		public byte AddChannel(QosType value) { Channels.Add(value); return (byte)(Channels.Count - 1); }
	}

	public class HostTopology
	{
		public ConnectionConfig DefaultConfig;
		public int MaxDefaultConnections;
		public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections) { DefaultConfig = defaultConfig; MaxDefaultConnections = maxDefaultConnections; }
	}

	public static class NetworkTransport
	{
		static List<HostTopology> s_Hosts = new List<HostTopology>();
		static Dictionary<int, int> s_Connections = new Dictionary<int, int>();

		/// <summary>
		/// Empty here, while Unity's Init sets up the transport layer before any host is added.
		/// </summary>
		public static void Init() { }

		public static void Shutdown()
		{
			s_Hosts.Clear();
			s_Connections.Clear();
		}

		public static int AddHost(HostTopology topology, int port)
		{
			// The port is ignored and no socket opens, so this never fails as Unity's AddHost can.
			s_Hosts.Add(topology);
			return s_Hosts.Count - 1;
		}

		public static int Connect(int hostId, string address, int port, int exceptionConnectionId, out byte error)
		{
			if (hostId < 0 || hostId >= s_Hosts.Count)
			{
				error = (byte)NetworkError.WrongHost;
				return 0;
			}
			int id = s_Connections.Count + 1;
			s_Connections[id] = hostId;
			error = (byte)NetworkError.Ok;
			return id;
		}

		public static bool Send(int hostId, int connectionId, int channelId, byte[] buffer, int size, out byte error)
		{
			int host;
			if (!s_Connections.TryGetValue(connectionId, out host) || host != hostId)
				error = (byte)NetworkError.WrongConnection;
			else if (channelId < 0 || channelId >= s_Hosts[host].DefaultConfig.Channels.Count)
				error = (byte)NetworkError.WrongChannel;
			else
				error = (byte)NetworkError.Ok;
			return error == 0;
		}

		public static NetworkEventType Receive(out int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
		{
			// Never reports an event here, not even a connect after Connect, unlike Unity.
			hostId = connectionId = channelId = receivedSize = 0;
			error = (byte)NetworkError.Ok;
			return NetworkEventType.Nothing;
		}
	}
}
