// Stand-in for the SIMPL# sockets (Crestron.SimplSharp.CrestronSockets), handed to .NET sockets.
// Servers bind with address reuse; UDP multicast goes out of and is received on the loopback
// adapter, so nothing leaves this machine. Callbacks run on worker threads, as on the processor.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Crestron.SimplSharp.CrestronSockets
{
    public enum SocketErrorCodes
    {
        SOCKET_OK,
        SOCKET_OPERATION_PENDING,
        SOCKET_NOT_CONNECTED,
        SOCKET_INVALID_CLIENT_INDEX
    }

    public enum SocketStatus
    {
        SOCKET_STATUS_NO_CONNECT,
        SOCKET_STATUS_CONNECTED,
        SOCKET_STATUS_CONNECT_FAILED
    }

    public delegate void TCPClientConnectCallback(TCPClient client);
    public delegate void TCPClientReceiveCallback(TCPClient client, int numberOfBytesReceived);
    public delegate void TCPClientSendCallback(TCPClient client, int numberOfBytesSent);
    public delegate void TCPServerWaitingForConnectionCallback(TCPServer server, uint clientIndex);
    public delegate void TCPServerReceiveCallback(TCPServer server, uint clientIndex, int numberOfBytesReceived);
    public delegate void TCPServerSendCallback(TCPServer server, uint clientIndex, int numberOfBytesSent);
    public delegate void UDPServerReceiveCallback(UDPServer server, int numberOfBytesReceived);

    public static class Sockets
    {
        internal static Socket Reusable(SocketType type, ProtocolType protocol)
        {
            var s = new Socket(AddressFamily.InterNetwork, type, protocol);
            ReuseAddress(s);
            return s;
        }

        /// <summary>
        /// SO_REUSEADDR alone (Linux: level 1, option 2); .NET's ReuseAddress also sets SO_REUSEPORT,
        /// under which a datagram to one address of a shared port can be lost.
        /// </summary>
        public static void ReuseAddress(Socket s)
        {
            s.SetRawSocketOption(1, 2, BitConverter.GetBytes(1));
        }

        /// <summary>Receives into buffer on a worker thread; a closed or failed socket reports 0 bytes.</summary>
        internal static void Receive(Socket socket, byte[] buffer, Action<int> done)
        {
            Task.Run(async () =>
            {
                int n;
                try { n = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), SocketFlags.None); }
                catch (Exception) { n = 0; }
                Runtime.Run(() => done(n));
            });
        }

        /// <summary>Sends on a worker thread; a failed send calls nothing, and the next receive reports the drop.</summary>
        internal static void Send(Socket socket, byte[] buffer, int count, Action<int> done)
        {
            Task.Run(async () =>
            {
                int n;
                try { n = await socket.SendAsync(new ArraySegment<byte>(buffer, 0, count), SocketFlags.None); }
                catch (Exception) { return; }
                Runtime.Run(() => done(n));
            });
        }
    }

    public class TCPClient : IDisposable
    {
        readonly string _address;
        readonly int _port;
        readonly Socket _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

        public TCPClient(string addressToConnectTo, int portNumber, int bufferSize)
        {
            _address = addressToConnectTo;
            _port = portNumber;
            IncomingDataBuffer = new byte[bufferSize];
        }

        public TCPClient(IPEndPoint endPointToConnectTo, int bufferSize)
            : this(endPointToConnectTo.Address.ToString(), endPointToConnectTo.Port, bufferSize) { }

        public byte[] IncomingDataBuffer { get; private set; }
        public SocketStatus ClientStatus { get; private set; }
        public string AddressClientConnectedTo { get { return _address; } }
        public bool Nagle { get { return !_socket.NoDelay; } set { _socket.NoDelay = !value; } }

        public SocketErrorCodes ConnectToServerAsync(TCPClientConnectCallback callback)
        {
            Task.Run(async () =>
            {
                try
                {
                    await _socket.ConnectAsync(_address, _port);
                    ClientStatus = SocketStatus.SOCKET_STATUS_CONNECTED;
                }
                catch (Exception) { ClientStatus = SocketStatus.SOCKET_STATUS_CONNECT_FAILED; }
                Runtime.Run(() => callback(this));
            });
            return SocketErrorCodes.SOCKET_OPERATION_PENDING;
        }

        public SocketErrorCodes ReceiveDataAsync(TCPClientReceiveCallback callback)
        {
            if (ClientStatus != SocketStatus.SOCKET_STATUS_CONNECTED) return SocketErrorCodes.SOCKET_NOT_CONNECTED;
            Sockets.Receive(_socket, IncomingDataBuffer, n =>
            {
                if (n == 0) ClientStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
                callback(this, n);
            });
            return SocketErrorCodes.SOCKET_OPERATION_PENDING;
        }

        public SocketErrorCodes SendDataAsync(byte[] buffer, int count, TCPClientSendCallback callback)
        {
            if (ClientStatus != SocketStatus.SOCKET_STATUS_CONNECTED) return SocketErrorCodes.SOCKET_NOT_CONNECTED;
            Sockets.Send(_socket, buffer, count, n => callback(this, n));
            return SocketErrorCodes.SOCKET_OPERATION_PENDING;
        }

        public SocketErrorCodes DisconnectFromServer()
        {
            ClientStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
            try { _socket.Shutdown(SocketShutdown.Both); } catch (Exception) { }
            _socket.Close();
            return SocketErrorCodes.SOCKET_OK;
        }

        public void Dispose() { _socket.Dispose(); }
    }

    public class TCPServer
    {
        readonly System.Net.IPEndPoint _endpoint;
        readonly int _bufferSize;
        readonly Dictionary<uint, Socket> _clients = new Dictionary<uint, Socket>();
        readonly Dictionary<uint, byte[]> _buffers = new Dictionary<uint, byte[]>();
        Socket _listener;
        uint _nextIndex = 1;

        public TCPServer(string addressToAcceptConnectionFrom, int portNumber, int bufferSize,
            EthernetAdapterType ethernetAdapterToBindTo, int numberOfConnections)
        {
            // The adapter type and numberOfConnections are ignored here, so clients are accepted
            // without limit. Crestron's TCPServer, by contrast, accepts at most
            // numberOfConnections clients.
            _endpoint = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(addressToAcceptConnectionFrom), portNumber);
            _bufferSize = bufferSize;
        }

        /// <summary>The buffer that each receive of this client fills; it outlives a disconnect.</summary>
        public byte[] GetIncomingDataBufferForSpecificClient(uint clientIndex) { lock (_clients) return _buffers[clientIndex]; }
        public int NumberOfClientsConnected { get { lock (_clients) return _clients.Count; } }

        /// <summary>Listens on first use, then accepts one client and calls back with its index.</summary>
        public SocketErrorCodes WaitForConnectionAsync(TCPServerWaitingForConnectionCallback callback)
        {
            if (_listener == null)
            {
                _listener = Sockets.Reusable(SocketType.Stream, ProtocolType.Tcp);
                _listener.Bind(_endpoint);
                _listener.Listen(16);
            }
            Task.Run(async () =>
            {
                var socket = await _listener.AcceptAsync();
                uint index;
                lock (_clients) { index = _nextIndex++; _clients[index] = socket; _buffers[index] = new byte[_bufferSize]; }
                Runtime.Run(() => callback(this, index));
            });
            return SocketErrorCodes.SOCKET_OPERATION_PENDING;
        }

        Socket Client(uint clientIndex)
        {
            lock (_clients) { Socket s; return _clients.TryGetValue(clientIndex, out s) ? s : null; }
        }

        public SocketErrorCodes ReceiveDataAsync(uint clientIndex, TCPServerReceiveCallback callback)
        {
            var socket = Client(clientIndex);
            if (socket == null) return SocketErrorCodes.SOCKET_INVALID_CLIENT_INDEX;
            Sockets.Receive(socket, GetIncomingDataBufferForSpecificClient(clientIndex), n =>
            {
                if (n == 0) Disconnect(clientIndex);
                callback(this, clientIndex, n);
            });
            return SocketErrorCodes.SOCKET_OPERATION_PENDING;
        }

        public SocketErrorCodes SendDataAsync(uint clientIndex, byte[] buffer, int count, TCPServerSendCallback callback)
        {
            var socket = Client(clientIndex);
            if (socket == null) return SocketErrorCodes.SOCKET_INVALID_CLIENT_INDEX;
            Sockets.Send(socket, buffer, count, n => callback(this, clientIndex, n));
            return SocketErrorCodes.SOCKET_OPERATION_PENDING;
        }

        public bool ClientConnected(uint clientIndex) { return Client(clientIndex) != null; }

        public SocketErrorCodes Disconnect(uint clientIndex)
        {
            Socket socket;
            lock (_clients)
            {
                if (!_clients.TryGetValue(clientIndex, out socket)) return SocketErrorCodes.SOCKET_INVALID_CLIENT_INDEX;
                _clients.Remove(clientIndex);
            }
            socket.Close();
            return SocketErrorCodes.SOCKET_OK;
        }
    }

    public class UDPServer : IDisposable
    {
        readonly int _localPort;
        Socket _socket;

        public UDPServer(string addressToAcceptConnectionFrom, int portNumber, int bufferSize, EthernetAdapterType ethernetAdapterToBindTo)
            : this(addressToAcceptConnectionFrom, portNumber, bufferSize, ethernetAdapterToBindTo, portNumber) { }

        /// <summary>portNumber is the remote port (0 for any); the server binds localPortNumber.</summary>
        public UDPServer(string addressToAcceptConnectionFrom, int portNumber, int bufferSize,
            EthernetAdapterType ethernetAdapterToBindTo, int localPortNumber)
        {
            PortNumber = portNumber;
            _localPort = localPortNumber;
            EthernetAdapterToBindTo = ethernetAdapterToBindTo;
            LocalAddressOfServer = CrestronEthernetHelper.GetEthernetParameter(CrestronEthernetHelper.ETHERNET_PARAMETER_TO_GET.GET_CURRENT_IP_ADDRESS,
                CrestronEthernetHelper.GetAdapterdIdForSpecifiedAdapterType(ethernetAdapterToBindTo));
            IncomingDataBuffer = new byte[bufferSize];
        }

        public int PortNumber { get; private set; }
        public EthernetAdapterType EthernetAdapterToBindTo { get; private set; }
        public string LocalAddressOfServer { get; private set; }
        public byte[] IncomingDataBuffer { get; private set; }
        public string IPAddressLastMessageReceivedFrom { get; private set; }
        public int IPPortLastMessageReceivedFrom { get; private set; }

        public SocketErrorCodes EnableUDPServer()
        {
            _socket = Sockets.Reusable(SocketType.Dgram, ProtocolType.Udp);
            _socket.Bind(new System.Net.IPEndPoint(System.Net.IPAddress.Any, _localPort));
            _socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface,
                System.Net.IPAddress.Parse(LocalAddressOfServer).GetAddressBytes());
            _socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastLoopback, true);
            return SocketErrorCodes.SOCKET_OK;
        }

        public SocketErrorCodes DisableUDPServer()
        {
            if (_socket != null) _socket.Close();
            return SocketErrorCodes.SOCKET_OK;
        }

        /// <summary>Calls back with the datagram's length, or with 0 once the server is closed.</summary>
        public SocketErrorCodes ReceiveDataAsync(UDPServerReceiveCallback callback)
        {
            if (_socket == null) return SocketErrorCodes.SOCKET_NOT_CONNECTED;
            Task.Run(async () =>
            {
                int n = 0;
                try
                {
                    var r = await _socket.ReceiveFromAsync(new ArraySegment<byte>(IncomingDataBuffer), SocketFlags.None,
                        new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0));
                    var from = (System.Net.IPEndPoint)r.RemoteEndPoint;
                    IPAddressLastMessageReceivedFrom = from.Address.ToString();
                    IPPortLastMessageReceivedFrom = from.Port;
                    n = r.ReceivedBytes;
                }
                catch (Exception) { }
                Runtime.Run(() => callback(this, n));
            });
            return SocketErrorCodes.SOCKET_OPERATION_PENDING;
        }

        public SocketErrorCodes SendData(byte[] buffer, int count, IPEndPoint endpoint)
        {
            if (_socket == null) return SocketErrorCodes.SOCKET_NOT_CONNECTED;
            _socket.SendTo(buffer, 0, count, SocketFlags.None, endpoint.ToSystem());
            return SocketErrorCodes.SOCKET_OK;
        }

        public SocketErrorCodes SendData(byte[] buffer, int count, string address, int port)
        {
            return SendData(buffer, count, new IPEndPoint(IPAddress.Parse(address), port));
        }

        public void Dispose() { if (_socket != null) _socket.Dispose(); }
    }
}
