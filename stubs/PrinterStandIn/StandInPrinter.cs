// A plain stand-in for a receipt or label printer (and the hub it sits behind), which can't be
// had here. It does no rendering: it listens for TCP on 127.0.0.1, unwraps the Native frames of
// Plugin.BravoRia (12 bytes: "MPOS", device id and payload length, both 32-bit little-endian; a
// payload may hold whole frames), records every byte it receives in a readable form (printable
// text as is, other bytes as <XX>), and answers the queries the library reads:
//   receipt: GS I B with an identification text; DLE EOT n (n = 1..4) with one status byte;
//            GS a n with a four-byte automatic status report.
//   label:   "^PI2" with a firmware version line, "CB@^PI0" with a model name line, "^cp" with
//            two status bytes (byte 0: 0x80 paper empty, 0x40 cover open; byte 1: 0x20 paper near
//            end).
// With Discovery on it also answers the UDP searches on 127.0.0.1: "__[I_F]__[PRT_REG]" on port
// 3337 with a Wi-Fi record and "FIND" on port 48781 with an Ethernet record.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PrinterStandIn
{
    public sealed class StandInPrinter : IDisposable
    {
        private static readonly byte[] frameMark = Encoding.ASCII.GetBytes("MPOS");
        private const int frameHeaderLength = 12;

        private readonly CancellationTokenSource stop = new CancellationTokenSource();
        private readonly List<IDisposable> listeners = new List<IDisposable>();
        private readonly List<byte> raw = new List<byte>();
        private readonly List<byte> received = new List<byte>();
        private readonly StringBuilder record = new StringBuilder();
        private readonly List<byte> labelLine = new List<byte>();
        private int openConnections;

        public string Role { get; set; } = "receipt";
        public int Port { get; set; } = 9100;
        public string Mac { get; set; } = "00:11:22:33:44:55";
        public string Name { get; set; } = "SPP-R310";
        public string RecordFile { get; set; }
        public bool RecordToConsole { get; set; }
        public bool Discovery { get; set; } = true;
        public string Identification { get; set; } = "SELTETEC SPP-R310";
        public string ModelName { get; set; } = "SLP-TX400";
        public string FirmwareVersion { get; set; } = "V1.00 STAND-IN";
        public bool CoverOpen { get; set; }
        public bool PaperEmpty { get; set; }
        public bool PaperNearEnd { get; set; }

        /// <summary>
        /// The number of TCP connections the library holds open.
        /// </summary>
        public int OpenConnections => Volatile.Read(ref openConnections);

        /// <summary>
        /// Every byte received, as it came (frame headers included).
        /// </summary>
        public byte[] Raw { get { lock (record) return raw.ToArray(); } }

        /// <summary>
        /// Every byte received, frames unwrapped.
        /// </summary>
        public byte[] Received { get { lock (record) return received.ToArray(); } }

        /// <summary>
        /// The readable record of Received.
        /// </summary>
        public string Record { get { lock (record) return record.ToString(); } }

        public void Start()
        {
            var tcp = new TcpListener(IPAddress.Loopback, Port);
            tcp.Start();
            listeners.Add(new Disposer(tcp.Stop));
            Port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            _ = acceptLoop(tcp);
            if (Discovery)
            {
                listenUdp(3337, "__[I_F]__[PRT_REG]", WifiRecord);
                listenUdp(48781, "FIND", EthernetRecord);
            }
        }

        public void Dispose()
        {
            stop.Cancel();
            listeners.ForEach(listener => listener.Dispose());
        }

        /// <summary>
        /// The Wi-Fi announcement: the 18-byte header, MAC, IP, subnet, gateway, TCP port (high byte
        /// first), baud rate, firmware version, DHCP, inactivity time, HTTP, mask (its high bit
        /// says a system name follows) and the 64-byte system name.
        /// </summary>
        public byte[] WifiRecord()
        {
            var data = new List<byte>(Encoding.ASCII.GetBytes("__[I_F]__[REG_RSP]"));
            data.AddRange(networkFields());
            data.AddRange(new byte[] { 0x80, 0x00 });
            var name = new byte[64];
            Encoding.UTF8.GetBytes(Name).CopyTo(name, 0);
            data.AddRange(name);
            return data.ToArray();
        }

        /// <summary>
        /// The Ethernet announcement: "IMIN", then the fields of the Wi-Fi record up to HTTP.
        /// </summary>
        public byte[] EthernetRecord()
        {
            var data = new List<byte>(Encoding.ASCII.GetBytes("IMIN"));
            data.AddRange(networkFields());
            return data.ToArray();
        }

        private IEnumerable<byte> networkFields()
        {
            var fields = new List<byte>(Mac.Split(':').Select(part => Convert.ToByte(part, 16)));
            fields.AddRange(new byte[] { 127, 0, 0, 1, 255, 0, 0, 0, 127, 0, 0, 1 });
            fields.AddRange(new byte[] { (byte)(Port >> 8), (byte)Port });
            fields.AddRange(new byte[] { 0, 1, 0, 1, 0, 0, 0 });
            return fields;
        }

        private void listenUdp(int port, string search, Func<byte[]> answer)
        {
            var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            listeners.Add(udp);
            _ = Task.Run(async () =>
            {
                try
                {
                    while (true)
                    {
                        var datagram = await udp.ReceiveAsync(stop.Token);
                        if (Encoding.UTF8.GetString(datagram.Buffer) == search)
                            await udp.SendAsync(answer(), datagram.RemoteEndPoint, stop.Token);
                    }
                }
                catch (Exception)
                {
                    // stopped
                }
            });
        }

        private async Task acceptLoop(TcpListener tcp)
        {
            try
            {
                while (true)
                {
                    var client = await tcp.AcceptTcpClientAsync(stop.Token);
                    listeners.Add(client);
                    _ = serve(client);
                }
            }
            catch (Exception)
            {
                // stopped
            }
        }

        private async Task serve(TcpClient client)
        {
            Interlocked.Increment(ref openConnections);
            var stream = client.GetStream();
            var pending = new List<byte>();
            var buffer = new byte[65536];
            try
            {
                int read;
                while ((read = await stream.ReadAsync(buffer, stop.Token)) > 0)
                {
                    lock (record)
                        raw.AddRange(buffer.Take(read));
                    pending.AddRange(buffer.Take(read));
                    var block = takeBlock(pending);
                    while (block != null)
                    {
                        var answer = receive(unwrap(block));
                        if (answer.Length > 0)
                            await stream.WriteAsync(answer, stop.Token);
                        block = takeBlock(pending);
                    }
                }
            }
            catch (Exception)
            {
                // the connection or the stand-in was closed
            }
            client.Dispose();
            Interlocked.Decrement(ref openConnections);
        }

        /// <summary>
        /// Takes the next whole block from the bytes received: a frame once all of it has come,
        /// or the unframed bytes before the next frame mark. Null when more bytes are needed.
        /// </summary>
        private static byte[] takeBlock(List<byte> pending)
        {
            if (pending.Count == 0)
                return null;
            int length;
            if (startsFrame(pending, 0))
            {
                if (pending.Count < frameHeaderLength)
                    return null;
                length = frameHeaderLength + (int)BitConverter.ToUInt32(pending.Skip(8).Take(4).ToArray());
                if (pending.Count < length)
                    return null;
            }
            else
            {
                length = 1;
                while (length < pending.Count && !startsFrame(pending, length))
                    length++;
            }
            var block = pending.Take(length).ToArray();
            pending.RemoveRange(0, length);
            return block;
        }

        /// <summary>
        /// True where the bytes at index are a frame mark, or its start at the end of the bytes.
        /// </summary>
        private static bool startsFrame(IReadOnlyList<byte> data, int index)
        {
            for (int i = 0; i < frameMark.Length && index + i < data.Count; i++)
            {
                if (data[index + i] != frameMark[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The bytes of a block with every whole frame in it, nested ones too, replaced by its
        /// payload.
        /// </summary>
        private static byte[] unwrap(byte[] block)
        {
            var output = new List<byte>();
            int i = 0;
            while (i < block.Length)
            {
                if (i + frameHeaderLength <= block.Length && startsFrame(block, i))
                {
                    int length = (int)BitConverter.ToUInt32(block, i + 8);
                    if (i + frameHeaderLength + length <= block.Length)
                    {
                        output.AddRange(unwrap(block.Skip(i + frameHeaderLength).Take(length).ToArray()));
                        i += frameHeaderLength + length;
                        continue;
                    }
                }
                output.Add(block[i++]);
            }
            return output.ToArray();
        }

        /// <summary>
        /// Records the bytes and returns what the printer answers to them.
        /// </summary>
        private byte[] receive(byte[] data)
        {
            var readable = new StringBuilder();
            foreach (byte b in data)
            {
                readable.Append(b >= 0x20 && b < 0x7F ? ((char)b).ToString() : "<" + b.ToString("X2") + ">");
                if (b == 0x0A)
                    readable.Append('\n');
            }
            lock (record)
            {
                received.AddRange(data);
                record.Append(readable);
                if (RecordToConsole)
                    Console.Write(readable);
                if (RecordFile != null)
                    File.AppendAllText(RecordFile, readable.ToString());
            }
            return Role == "label" ? answerLabel(data) : answerReceipt(data);
        }

        private byte[] answerReceipt(byte[] data)
        {
            var answer = new List<byte>();
            for (int i = 0; i + 2 < data.Length; i++)
            {
                if (data[i] == 0x1D && data[i + 1] == 0x49 && data[i + 2] == 0x42)
                    answer.AddRange(Encoding.ASCII.GetBytes(Identification));
                else if (data[i] == 0x10 && data[i + 1] == 0x04 && data[i + 2] >= 1 && data[i + 2] <= 4)
                    answer.Add(statusByte(data[i + 2]));
                else if (data[i] == 0x1D && data[i + 1] == 0x61)
                    answer.AddRange(automaticStatus());
            }
            return answer.ToArray();
        }

        /// <summary>
        /// The DLE EOT n status bytes: 2 offline (0x04 cover open), 4 paper sensors (0x0C near end,
        /// 0x60 paper empty); 0x12 are the bits always set.
        /// </summary>
        private byte statusByte(int n)
        {
            int status = 0x12;
            if (n == 2 && CoverOpen)
                status |= 0x04;
            if (n == 4 && PaperNearEnd)
                status |= 0x0C;
            if (n == 4 && PaperEmpty)
                status |= 0x60;
            return (byte)status;
        }

        /// <summary>
        /// The automatic status report: byte 0 0x20 cover open; byte 2 0x03 paper near end, 0x0C
        /// paper empty.
        /// </summary>
        private byte[] automaticStatus()
        {
            return new byte[]
            {
                (byte)(CoverOpen ? 0x20 : 0x00),
                0x00,
                (byte)((PaperNearEnd ? 0x03 : 0x00) | (PaperEmpty ? 0x0C : 0x00)),
                0x00,
            };
        }

        private byte[] answerLabel(byte[] data)
        {
            var answer = new List<byte>();
            foreach (byte b in data)
            {
                labelLine.Add(b);
                int count = labelLine.Count;
                if (count < 2 || labelLine[count - 2] != 0x0D || b != 0x0A)
                    continue;
                string line = Encoding.ASCII.GetString(labelLine.ToArray(), 0, count - 2);
                labelLine.Clear();
                if (line == "^PI2")
                    answer.AddRange(Encoding.ASCII.GetBytes(FirmwareVersion + "\r\n"));
                else if (line == "CB@^PI0")
                    answer.AddRange(Encoding.ASCII.GetBytes(ModelName + "\r\n"));
                else if (line == "^cp")
                    answer.AddRange(new byte[] { (byte)((PaperEmpty ? 0x80 : 0) | (CoverOpen ? 0x40 : 0)), (byte)(PaperNearEnd ? 0x20 : 0) });
            }
            return answer.ToArray();
        }

        private sealed class Disposer : IDisposable
        {
            private readonly Action action;

            public Disposer(Action action)
            {
                this.action = action;
            }

            public void Dispose() => action();
        }
    }
}
