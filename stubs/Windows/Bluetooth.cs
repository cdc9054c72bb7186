// Plain stand-in for Windows' Bluetooth and device enumeration (no Bluetooth radio here).
// The paired devices come from the BRAVORIA_BT_PAIRED environment variable: entries split by
// ';', each "name|address|127.0.0.1:port" with "|denied" added for a device the user denied the
// app access to. The TCP endpoint stands in for the device's RFCOMM serial-port channel (see
// StreamSocket). No paired device when the variable is unset.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Windows.Devices.Bluetooth.Rfcomm;
using Windows.Foundation;
using Windows.Networking;
using Windows.Storage.Streams;

namespace Windows.Devices.Enumeration
{
    public sealed class DeviceInformation
    {
        public string Id { get; internal set; }

        /// <summary>
        /// Only the RFCOMM serial-port selector finds devices: one per paired device, its id holding
        /// the address in lower case.
        /// </summary>
        public static IAsyncOperation<DeviceInformationCollection> FindAllAsync(string aqsFilter)
        {
            var found = new DeviceInformationCollection();
            if (aqsFilter == RfcommDeviceService.GetDeviceSelector(RfcommServiceId.SerialPort))
            {
                found.AddRange(Bluetooth.BluetoothDevice.pairedDevices().Select(device => new DeviceInformation
                {
                    Id = "Bluetooth#RFCOMM#" + device.Address.ToLowerInvariant() + "#SerialPort",
                }));
            }
            return AsyncOperation.FromResult(found);
        }
    }

    public sealed class DeviceInformationCollection : List<DeviceInformation>
    {
    }

    public enum DeviceAccessStatus
    {
        Unspecified = 0,
        Allowed = 1,
        DeniedByUser = 2,
        DeniedBySystem = 3,
    }

    public sealed class DeviceAccessInformation
    {
        public DeviceAccessStatus CurrentStatus { get; private set; }

        public static DeviceAccessInformation CreateFromId(string deviceId)
        {
            var device = Bluetooth.BluetoothDevice.findPaired(deviceId);
            return new DeviceAccessInformation
            {
                CurrentStatus = device == null ? DeviceAccessStatus.Unspecified
                    : device.Denied ? DeviceAccessStatus.DeniedByUser : DeviceAccessStatus.Allowed,
            };
        }
    }
}

namespace Windows.Devices.Bluetooth
{
    public enum BluetoothConnectionStatus
    {
        Disconnected = 0,
    }

    public sealed class BluetoothDevice
    {
        public string DeviceId { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// The address in parentheses, e.g. "(00:11:22:33:44:55)".
        /// </summary>
        public HostName HostName { get; private set; }

        public ulong BluetoothAddress { get; private set; }

        public uint ClassOfDevice { get; private set; }

        public BluetoothConnectionStatus ConnectionStatus { get; private set; }

        public IReadOnlyList<RfcommDeviceService> RfcommServices { get; private set; }

        public IReadOnlyList<IBuffer> SdpRecords { get; private set; }

        /// <summary>
        /// The paired device whose address the id holds, or null.
        /// </summary>
        public static IAsyncOperation<BluetoothDevice> FromIdAsync(string deviceId)
        {
            var paired = findPaired(deviceId);
            BluetoothDevice device = null;
            if (paired != null)
            {
                device = new BluetoothDevice
                {
                    DeviceId = "Bluetooth#" + paired.Address.ToLowerInvariant(),
                    Name = paired.Name,
                    HostName = new HostName("(" + paired.Address.ToUpperInvariant() + ")"),
                    BluetoothAddress = ulong.Parse(paired.Address.Replace(":", ""), NumberStyles.HexNumber),
                    ConnectionStatus = BluetoothConnectionStatus.Disconnected,
                    RfcommServices = new[] { new RfcommDeviceService() },
                    SdpRecords = Array.Empty<IBuffer>(),
                };
            }
            return AsyncOperation.FromResult(device);
        }

        internal sealed class Paired
        {
            public string Name;
            public string Address;
            public string Endpoint;
            public bool Denied;
        }

        internal static IEnumerable<Paired> pairedDevices()
        {
            var setting = Environment.GetEnvironmentVariable("BRAVORIA_BT_PAIRED") ?? "";
            foreach (var entry in setting.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                var fields = entry.Split('|');
                yield return new Paired
                {
                    Name = fields[0],
                    Address = fields[1],
                    Endpoint = fields[2],
                    Denied = fields.Length > 3 && fields[3] == "denied",
                };
            }
        }

        /// <summary>
        /// The paired device whose address the text holds, in any case.
        /// </summary>
        internal static Paired findPaired(string text)
        {
            return pairedDevices().FirstOrDefault(device => text.Contains(device.Address, StringComparison.OrdinalIgnoreCase));
        }
    }
}

namespace Windows.Devices.Bluetooth.Rfcomm
{
    public sealed class RfcommServiceId
    {
        private RfcommServiceId(string uuid)
        {
            Uuid = uuid;
        }

        internal string Uuid { get; }

        public static RfcommServiceId SerialPort { get; } = new RfcommServiceId("00001101-0000-1000-8000-00805f9b34fb");
    }

    public sealed class RfcommDeviceService
    {
        public static string GetDeviceSelector(RfcommServiceId serviceId) => "RFCOMM:" + serviceId.Uuid;
    }
}
