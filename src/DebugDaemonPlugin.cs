/*
 * Exposes registered debug elements (buttons and toggles) to an external debug host and runs the
 * commands it sends back. Two transports are used. The first is an outgoing UNET reliable
 * connection to an address read from a file on the device. The second is a loopback TCP listener
 * that accepts a local client. Update polls for new TCP clients and reads one event from each
 * transport. Outgoing messages go over TCP when a client stream exists and over UNET otherwise.
 * Changed elements are batched in a dirty-id set and sent as JSON on a timer.
 */
using UnityEngine;
using System.Net;
using System.Net.Sockets;
using UnityEngine.Networking;

using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System;

using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

public class DebugDaemonPlugin : Singleton<DebugDaemonPlugin>
{
    /// <summary>
    /// Read on every Connect call until the file is first found missing.
    /// </summary>
    public string IpFileName = "/sdcard/oculus/_debug_daemon.ip";

    public string HostAddress = "127.0.0.1";

    public float ReconnectRateSec = 2f;
    public float RegisteredElementsSyncRateSec = 0.5f;
    
    TcpListener tcpListener;
    TcpClient tcpClient = null;
    NetworkStream tcpStream = null;
    /// <summary>
    /// Accumulates TCP text across reads until a newline-terminated message is complete.
    /// </summary>
    string tcpReceivedData = string.Empty;

    /// <summary>
    /// Once set, Connect stops rereading the address file and keeps the last HostAddress.
    /// </summary>
    bool hostAddressFileNotFound = false;

    int socketId;
    int connectionId;
    int myReliableChannelId;
    bool connected;

    int maxDefaultConnections = 16;

    Dictionary<string, DebugDaemonElement> registeredElements = new Dictionary<string, DebugDaemonElement>(); 
    /// <summary>
    /// Ids changed since the last sync; SyncRegisteredElements sends only these and then clears the
    /// set.
    /// </summary>
    HashSet<string> elementsToUpdate = new HashSet<string>();

    /// <summary>
    /// Backing values for toggles created by FastToggle, keyed by id alone, not by group.
    /// </summary>
    Dictionary<string, bool> fastToggles = new Dictionary<string, bool>();

    [System.NonSerialized]
    public bool UsbDebuggingEnabled = true;

    /// <summary>
    /// Makes BinaryFormatter resolve only System.String; any other type name in the stream throws
    /// SerializationException, so ReceiveMessage's Deserialize can only yield a string.
    /// </summary>
    sealed class StringOnlyBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            if (typeName == typeof(string).FullName)
                return typeof(string);

            throw new SerializationException("Unexpected type in message: " + typeName);
        }
    }

    /// <summary>
    /// Reads the Android adb_enabled secure setting through JNI, where a value of 1 means USB
    /// debugging is on. Networking starts only when DebugDaemonAPI.pluginPermitted is set;
    /// otherwise the object is deactivated. Reconnect attempts begin immediately and repeat every
    /// ReconnectRateSec. Element sync starts after 2 seconds and repeats every
    /// RegisteredElementsSyncRateSec.
    /// </summary>
    void Start()
    {
        AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		 AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");

        AndroidJavaClass Settings = new AndroidJavaClass("android.provider.Settings$Secure");
        UsbDebuggingEnabled = Settings.CallStatic<int>("getInt", contentResolver, "adb_enabled") == 1;

        if (DebugDaemonAPI.pluginPermitted)
        {
            NetworkTransport.Init();
            NetworkSetup();

            SetupServer();

            InvokeRepeating("AttemptReconnect", 0f, ReconnectRateSec);

            InvokeRepeating ("SyncRegisteredElements", 2f, RegisteredElementsSyncRateSec);
        }

        else
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// One reliable channel and up to maxDefaultConnections (16) connections; the host socket is
    /// bound to the client port, and Connect and Receive use it.
    /// </summary>
    void NetworkSetup()
    {
        ConnectionConfig config = new ConnectionConfig();
        myReliableChannelId = config.AddChannel(QosType.Reliable);
        HostTopology topology = new HostTopology(config, maxDefaultConnections);

        socketId = NetworkTransport.AddHost(topology, DebugDaemonConstants.clientPort);
    }

    /// <summary>
    /// Listens only on the loopback interface, so only local processes can connect; if construction
    /// throws, the listener stays null and TCP stays off.
    /// </summary>
    void SetupServer()
    {
        try
        {
            tcpListener = new TcpListener(IPAddress.Loopback, DebugDaemonConstants.deviceHostPort);
        }
        catch(System.Exception e)
        {
            tcpListener = null;
        }

        if (tcpListener != null){
            tcpListener.Start();
            Debug.Log("Listening on port " + DebugDaemonConstants.deviceHostPort);
        }
    }

    /// <summary>
    /// Only tries the UNET connection while no TCP client is attached. After one success it cancels
    /// its own repeat; a UNET disconnect schedules it again.
    /// </summary>
    void AttemptReconnect()
    {

        if (tcpClient == null){
            if (Connect()) {
                connected = true;
                Debug.Log ("Connection success!");
                CancelInvoke ("AttemptReconnect");
            }    
        }
        
    }

    /// <summary>
    /// TCP is preferred whenever a client stream exists; otherwise the UNET path is used, which
    /// sends nothing unless connected.
    /// </summary>
    void SendMessageToServer(string message)
    {
        if (tcpStream != null)
        {
            SendSocketMessageTCP(message);
        }
        else
        {
            SendSocketMessage(message);
        }
    }

    /// <summary>
    /// Sends the full element dictionary, so a newly attached client gets the complete state.
    /// </summary>
    void ResendAllElements()
    {
        SendMessageToServer(DebugDaemonConstants.string_sendElements + JsonConvert.SerializeObject(registeredElements));
    }

    void SyncRegisteredElements()
    {
        if (elementsToUpdate.Count == 0) return;

        // Filters the registry down to the dirty ids. Ids marked dirty but not registered are
        // skipped.
        Dictionary<string, DebugDaemonElement> elementsToSend = 
            registeredElements.Where(pair => elementsToUpdate.Contains(pair.Key)).ToDictionary(pair => pair.Key, pair => pair.Value);

        SendMessageToServer(DebugDaemonConstants.string_sendElements + JsonConvert.SerializeObject(elementsToSend));

        elementsToUpdate.Clear();
    }

    public void SendTestResult(Dictionary<string,string> result)
    {
        SendMessageToServer(DebugDaemonConstants.string_testResult + JsonConvert.SerializeObject(result));
    }

    public void SendTestStatus(string status)
    {
        SendMessageToServer(DebugDaemonConstants.string_testStatus + status);
    }


    /// <summary>
    /// Refreshes HostAddress from the file while it exists and tries a UNET connect to hostPort. It
    /// returns true only when NetworkTransport reports error 0, and false when the address is
    /// empty.
    /// </summary>
    public bool Connect()
    {
        if (!hostAddressFileNotFound)
        {
            try
            {
                HostAddress = System.IO.File.ReadAllText(IpFileName).Trim();
            }
            catch (System.IO.FileNotFoundException e)
            {
                hostAddressFileNotFound = true;
            }
            
        }

        if (HostAddress != string.Empty)
        {
            Debug.Log("Connecting to " + HostAddress);
            byte error;
            connectionId = NetworkTransport.Connect(socketId, HostAddress, DebugDaemonConstants.hostPort, 0, out error);

            Debug.Log("Connected to server. ConnectionId: " + connectionId + ", error: " + (NetworkError)error);

            return error == 0;
        }
            
        else
            return false;
    }

    /// <summary>
    /// Shuts down NetworkTransport, closes any accepted TCP client and stops the listener.
    /// </summary>
    protected override void OnSingletonDestroy()
    {
        NetworkTransport.Shutdown();
        if (tcpClient != null) tcpClient.Close();
        if (tcpListener != null) tcpListener.Stop();
    }

    /// <summary>
    /// Serializes the string with BinaryFormatter into a stream sized to COMMUNICATION_BUFFER_SIZE
    /// and sends the stream's whole backing array on the reliable channel.
    /// </summary>
    public void SendSocketMessage(string message)
    {
        if (!connected) return;

        byte error;

        MemoryStream stream = new MemoryStream(DebugDaemonConstants.COMMUNICATION_BUFFER_SIZE);
        BinaryFormatter formatter = new BinaryFormatter();
        formatter.Serialize(stream, message);
        byte[] buffer = stream.GetBuffer();

        NetworkTransport.Send(socketId, connectionId, myReliableChannelId, buffer, buffer.Length, out error);
    }

    /// <summary>
    /// Appends the newline that ReceiveMessageTCP uses as its message delimiter. On an IOException
    /// the client and stream are dropped, so later sends fall back to UNET and CheckForConnections
    /// can accept a new client.
    /// </summary>
    public void SendSocketMessageTCP(string message)
    {
        message = message + "\n";
        Byte[] bytes = System.Text.Encoding.Default.GetBytes(message);

        try
        {
            tcpStream.Write(bytes, 0, bytes.Length);
        }

        catch (IOException e)
        {
            tcpClient.Close();
            tcpClient = null;
            tcpStream.Close();
            tcpStream = null;
        }
    }

    /// <summary>
    /// Handles at most one UNET event per call, which means one per frame from Update. Data is
    /// decoded as a BinaryFormatter string and handed to ProcessMessage.
    /// </summary>
    void ReceiveMessage()
    {
        int recConnectionId;
        int channelId;
        int recHostId;
        byte[] recBuffer = new byte[DebugDaemonConstants.COMMUNICATION_BUFFER_SIZE];
        int dataSize;
        byte error;
        NetworkEventType recData = NetworkTransport.Receive(out recHostId, out recConnectionId, out channelId, recBuffer,
            DebugDaemonConstants.COMMUNICATION_BUFFER_SIZE, out dataSize, out error);
        switch (recData)
        {
            case NetworkEventType.DataEvent:       
                Stream stream = new MemoryStream(recBuffer);
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Binder = new StringOnlyBinder();
                string message = formatter.Deserialize(stream) as string;
                Debug.Log("incoming message event received: " + message);

                ProcessMessage(message);

                break;
            case NetworkEventType.ConnectEvent:
                Debug.Log("incoming connection event received");
                break;

            case NetworkEventType.DisconnectEvent:
                Debug.Log("remote client event disconnected");
                connected = false;
                // Restarts reconnect attempts every 2 seconds after losing the host.
                InvokeRepeating ("AttemptReconnect", 0f, 2f);

                break;

            case NetworkEventType.Nothing:
                break;

            default:
                Debug.Log(recData);
                break;
        }
    }

    void ReceiveMessageTCP()
    {
        if (tcpStream != null && tcpStream.DataAvailable)
        {
            Byte[] bytes = new Byte[DebugDaemonConstants.COMMUNICATION_BUFFER_SIZE];
            // Reads at most size-1 bytes so the terminating zero written next stays inside the
            // array.
            int read = tcpStream.Read(bytes, 0, DebugDaemonConstants.COMMUNICATION_BUFFER_SIZE - 1);

            bytes[read] = 0;

            string data = System.Text.Encoding.Default.GetString(bytes, 0, read);

            tcpReceivedData += data;
        }

        // Extracts at most one message per call and keeps the remainder: with "a\nb" buffered, "a"
        // is processed and "b" waits for its newline.
        int indexOfNewline = tcpReceivedData.IndexOf("\n");
        if (indexOfNewline != -1)
        {
            string recData = tcpReceivedData.Substring(0, indexOfNewline);
            Debug.Log("incoming tcp message received: " + recData);

            tcpReceivedData = tcpReceivedData.Substring(indexOfNewline + 1);
            ProcessMessage(recData);
        }
            
    }

    /// <summary>
    /// Accepts a pending local client, replacing any existing one, then pushes every element to it.
    /// An InvalidOperationException clears the listener and deactivates the object.
    /// </summary>
    void CheckForConnections()
    {
        try
        {
            if (tcpListener != null && tcpListener.Pending()) {

                if (tcpClient != null) tcpClient.Close();
                tcpClient = tcpListener.AcceptTcpClient();
                tcpStream = tcpClient.GetStream();

                ResendAllElements();

            }
        }
        catch (InvalidOperationException e)
        {
            tcpListener = null;
            gameObject.SetActive(false);
        }
       
    }

    void Update()
    {
        CheckForConnections();

        ReceiveMessage();
        ReceiveMessageTCP();
    }

    /// <summary>
    /// Handles only invoke-action messages, whose JSON tail holds an Id and Args. Buttons are
    /// invoked with Args. Toggles take Args[0] parsed as a bool, and the toggle is then re-synced.
    /// Success or the exception text is reported back. The type checks use exact GetType, so
    /// subclasses of either element type fall through to the wrong-type branch.
    /// </summary>
    public void ProcessMessage(string message)
    {
        if (message.StartsWith (DebugDaemonConstants.string_invokeAction))
        {
            string argsJson = message.Substring(DebugDaemonConstants.string_invokeAction.Length);
            DebugDaemonInvokeActionParams args = JsonConvert.DeserializeObject<DebugDaemonInvokeActionParams>(argsJson);

            if (!registeredElements.ContainsKey(args.Id)) //element with this id wasn't registered; it's like it doesn't exist
            {
                Debug.Log ("Could not find action with id=" + args.Id);
                return;
            }


            if (registeredElements[args.Id].GetType() == typeof(DebugDaemonElementButton))
            {
                Debug.Log ("Invoking action with id=" + args.Id);
                try
                {
                    ((DebugDaemonElementButton)registeredElements[args.Id]).Invoke(args.Args);

                    SendMessageToServer (DebugDaemonConstants.string_invokeActionSuccess + args.Id);
                }
                catch (System.Exception e)
                {
                    SendMessageToServer (DebugDaemonConstants.string_invokeActionFailure + e.ToString());
                }
            }
            else if (registeredElements[args.Id].GetType() == typeof(DebugDaemonElementToggle))
            {
                bool newState = bool.Parse(args.Args[0]);
                Debug.Log("Setting id=" + args.Id + " to " + newState);
                try {
                    ((DebugDaemonElementToggle)registeredElements[args.Id]).OnValueChanged(newState);
                    UpdateToggle(args.Id);

                    SendMessageToServer (DebugDaemonConstants.string_invokeActionSuccess + args.Id);
                }
                catch (System.Exception e)
                {
                    SendMessageToServer (DebugDaemonConstants.string_invokeActionFailure + e.ToString());
                }
            }
            else
            {
                Debug.Log ("Wrong element type: id=" + args.Id);
            }
        }
    }

    /// <summary>
    /// The key is group and idInGroup joined by "$": group "Audio" and id "Mute" give "Audio$Mute".
    /// Registering an existing key replaces the element. Either way the key is marked dirty, so the
    /// next sync sends it.
    /// </summary>
    public void RegisterElement(string group, string idInGroup, DebugDaemonElement element)
    {
        string elementId = group.ToString() + "$" + idInGroup;

        if (!registeredElements.ContainsKey (elementId)) {
            registeredElements.Add (elementId, element);
        }

        registeredElements [elementId] = element;

        elementsToUpdate.Add (elementId);
    }

    /// <summary>
    /// On the first call for an id, stores defaultValue and registers a toggle whose getter and
    /// setter read and write fastToggles. Later calls return the stored value, which a remote
    /// toggle may have changed. The group is ignored for those later lookups.
    /// </summary>
    public bool FastToggle(string group, string id, bool defaultValue)
    {
        if (!fastToggles.ContainsKey(id))
        {
            fastToggles[id] = defaultValue;
            
            RegisterElement(group, id, 
                new DebugDaemonElementToggle(() => fastToggles[id], (value) => { fastToggles[id] = value; }));
        }

        return fastToggles[id];

            
    }

    /// <summary>
    /// Refreshes the toggle's CurrentValue from its getter and marks it dirty. It throws if the id
    /// is missing or is not a toggle.
    /// </summary>
    public void UpdateToggle(string id)
    {
        DebugDaemonElementToggle toggle = (DebugDaemonElementToggle)registeredElements[id];
        toggle.CurrentValue = toggle.GetCurrentValue();
            
        elementsToUpdate.Add(id);
    }
        
}
