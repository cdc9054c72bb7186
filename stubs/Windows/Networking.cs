// Stand-in for Windows.Networking (HostName, NetworkInformation, StreamSocket, DatagramSocket):
// real TCP and UDP through System.Net.Sockets. The machine has one wired (IANA type 6) and one
// wireless (71) adapter, both on 127.0.0.1. A datagram sent to 255.255.255.255 goes to the
// address in the BRAVORIA_BROADCAST_ADDRESS environment variable instead, 127.0.0.1 when unset.
// A StreamSocket to the address of a paired Bluetooth device (see Bluetooth.cs) connects to the
// TCP endpoint that stands in for its RFCOMM channel.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Foundation;
using Windows.Networking.Connectivity;
using Windows.Storage.Streams;

namespace Windows.Networking
{
    public sealed class HostName
    {
        public HostName(string hostName)
        {
            DisplayName = hostName;
        }

        public string DisplayName { get; }

        public IPInformation IPInformation { get; internal set; }

        public override string ToString() => DisplayName;
    }
}

namespace Windows.Networking.Connectivity
{
    public sealed class NetworkAdapter
    {
        public uint IanaInterfaceType { get; internal set; }
    }

    public sealed class IPInformation
    {
        public NetworkAdapter NetworkAdapter { get; internal set; }
    }

    public static class NetworkInformation
    {
        public static IReadOnlyList<HostName> GetHostNames()
        {
            return new[] { adapterHost(6), adapterHost(71) };
        }

        private static HostName adapterHost(uint ianaInterfaceType)
        {
            return new HostName("127.0.0.1")
            {
                IPInformation = new IPInformation { NetworkAdapter = new NetworkAdapter { IanaInterfaceType = ianaInterfaceType } }
            };
        }
    }
}

namespace Windows.Networking.Sockets
{
    public sealed class StreamSocketControl
    {
        /// <summary>
        /// Stored only: neither value reaches the TcpClient, where Windows applies both to the
        /// socket.
        /// </summary>
        public uint OutboundBufferSizeInBytes { get; set; }

        public bool NoDelay { get; set; }
    }

    public sealed class StreamSocket : IDisposable
    {
        private TcpClient client;

        public StreamSocketControl Control { get; } = new StreamSocketControl();

        public IInputStream InputStream { get; private set; }

        public IOutputStream OutputStream { get; private set; }

        public IAsyncAction ConnectAsync(HostName remoteHostName, string remoteServiceName)
        {
            return AsyncOperation.Run(async token =>
            {
                string host = remoteHostName.DisplayName;
                int port;
                var paired = BluetoothDevice.findPaired(host);
                if (paired != null)
                {
                    var endpoint = IPEndPoint.Parse(paired.Endpoint);
                    host = endpoint.Address.ToString();
                    port = endpoint.Port;
                }
                else
                {
                    // The service name must be a port number; Windows also accepts service names
                    // such as "http", which throw a FormatException here.
                    port = int.Parse(remoteServiceName);
                }
                client = new TcpClient();
                await client.ConnectAsync(host, port, token);
                var stream = client.GetStream();
                InputStream = new StreamAdapter(stream);
                OutputStream = new StreamAdapter(stream);
            });
        }

        public void Dispose()
        {
            client?.Dispose();
            client = null;
        }
    }

    public sealed class DatagramSocketMessageReceivedEventArgs
    {
        private readonly DataReader reader;

        internal DatagramSocketMessageReceivedEventArgs(byte[] data)
        {
            reader = new DataReader(data);
        }

        public DataReader GetDataReader() => reader;
    }

    public sealed class DatagramSocket : IDisposable
    {
        private UdpClient udp;

        public event TypedEventHandler<DatagramSocket, DatagramSocketMessageReceivedEventArgs> MessageReceived;

        public IAsyncAction BindServiceNameAsync(string localServiceName)
        {
            return AsyncOperation.Run(token =>
            {
                // Binds only to the loopback address, so no datagram from another machine arrives;
                // Windows binds the port on every local address.
                udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, int.Parse(localServiceName)));
                _ = receiveLoop(udp);
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Both adapters of this machine are on 127.0.0.1, so the adapter changes nothing.
        /// </summary>
        public IAsyncAction BindServiceNameAsync(string localServiceName, NetworkAdapter adapter) => BindServiceNameAsync(localServiceName);

        public IAsyncOperation<IOutputStream> GetOutputStreamAsync(HostName remoteHostName, string remoteServiceName)
        {
            // On a socket that was never bound, udp is null and writes fail, whereas Windows binds
            // the socket itself.
            string host = remoteHostName.DisplayName;
            if (host == "255.255.255.255")
                host = Environment.GetEnvironmentVariable("BRAVORIA_BROADCAST_ADDRESS") ?? "127.0.0.1";
            // A host name that is not an IP address fails to parse here instead of being resolved
            // as Windows does.
            var remote = new IPEndPoint(IPAddress.Parse(host), int.Parse(remoteServiceName));
            return AsyncOperation.FromResult<IOutputStream>(new StreamAdapter(new DatagramSendStream(udp, remote)));
        }

        private async Task receiveLoop(UdpClient client)
        {
            try
            {
                while (true)
                {
                    var datagram = await client.ReceiveAsync();
                    MessageReceived?.Invoke(this, new DatagramSocketMessageReceivedEventArgs(datagram.Buffer));
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
            }
        }

        public void Dispose()
        {
            udp?.Dispose();
            udp = null;
        }

        /// <summary>
        /// Sends each write as one datagram.
        /// </summary>
        private sealed class DatagramSendStream : Stream
        {
            private readonly UdpClient udp;
            private readonly IPEndPoint remote;

            public DatagramSendStream(UdpClient udp, IPEndPoint remote)
            {
                this.udp = udp;
                this.remote = remote;
            }

            public override bool CanRead => false;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => udp.Send(buffer.AsSpan(offset, count), remote);
        }
    }

    public enum SocketErrorStatus
    {
        Unknown = 0,
    }

    public static class SocketError
    {
        /// <summary>
        /// Always Unknown here; Windows maps the HRESULT to a specific SocketErrorStatus.
        /// </summary>
        public static SocketErrorStatus GetStatus(int hresult) => SocketErrorStatus.Unknown;
    }
}
