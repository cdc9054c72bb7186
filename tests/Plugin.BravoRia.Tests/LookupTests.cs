/*
 * Runs device discovery through the MposLookupImplementation singleton for Wi-Fi, Ethernet and
 * Bluetooth, and checks the device lists it builds. refreshAsync starts a search, optionally
 * injects traffic while it runs, then waits long enough for the search socket to close so the next
 * search can bind the same port. Bluetooth pairing comes from the BRAVORIA_BT_PAIRED environment
 * variable, which withPairedDevice sets for one action and clears afterwards. As used here, its
 * value is a name, a MAC and a host:port separated by bars, with an optional denied flag. The last
 * test opens a receipt printer over that Bluetooth entry and then checks the refused-permission
 * path.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Plugin.BravoRia.Abstractions;
using Xunit;

namespace Plugin.BravoRia.Tests
{
    public class LookupTests
    {
        /// <summary>
        /// Used both in a discovery record and as the Bluetooth address that the paired setting
        /// maps to a TCP endpoint.
        /// </summary>
        private const string mac = "00:11:22:33:44:55";

        private static async Task<int> refreshAsync(MPosInterfaceType type, Func<Task> duringSearch = null)
        {
            // Started without awaiting, so duringSearch runs while the search is still listening.
            var refresh = MposLookupImplementation.Instance.refreshDeivcesList((int)type, 2);
            if (duringSearch != null)
                await duringSearch();
            int result = await refresh;
            // lets the search socket close before the next search binds its port
            await Task.Delay(1200);
            return result;
        }

        private static async Task<T> withPairedDevice<T>(string setting, Func<Task<T>> action)
        {
            // The variable is process-wide, so it is cleared in finally; otherwise a failing test
            // would leave a paired device visible to later searches.
            Environment.SetEnvironmentVariable("BRAVORIA_BT_PAIRED", setting);
            try
            {
                return await action();
            }
            finally
            {
                Environment.SetEnvironmentVariable("BRAVORIA_BT_PAIRED", null);
            }
        }

        [Fact]
        public async Task WifiLookupKeepsEachPrinterOnce()
        {
            // With discovery: true, standIn answers the search itself. The records sent below add
            // a duplicate of it and a second printer.
            using var standIn = Helpers.StartStandIn(discovery: true, setUp: s => { s.Mac = mac; s.Name = "Stand-in"; });

            // The search socket is bound before refreshDeivcesList returns, so the records are
            // sent at once rather than after a delay that a slow machine could stretch past the search.
            Assert.Equal(0, await refreshAsync(MPosInterfaceType.WIFI, () =>
            {
                using var again = new UdpClient();
                // Sends the same record again to port 9000 on loopback, which must not produce a
                // second list entry.
                again.Send(standIn.WifiRecord(), new IPEndPoint(IPAddress.Loopback, 9000));
                var other = new PrinterStandIn.StandInPrinter { Mac = "00:00:00:00:00:01", Name = "Other" };
                again.Send(other.WifiRecord(), new IPEndPoint(IPAddress.Loopback, 9000));
                return Task.CompletedTask;
            }));

            var devices = MposLookupImplementation.Instance.getDeviceList((int)MPosInterfaceType.WIFI);
            // Names combine the device name and MAC in parentheses and keep arrival order, with
            // the duplicate dropped.
            Assert.Equal(new[] { "Stand-in(" + mac + ")", "Other(00:00:00:00:00:01)" }, devices.Select(d => d.Name));
            var device = devices[0];
            Assert.Equal(MPosInterfaceType.WIFI, device.IntefaceType);
            Assert.Equal("127.0.0.1", device.IpAddress);
            // PortNumber is a string and must equal the TCP port standIn listens on.
            Assert.Equal(standIn.Port.ToString(), device.PortNumber);
            Assert.Equal(mac, device.MacAddress);
        }

        [Fact]
        public async Task EthernetLookupFindsTheStandIn()
        {
            using var standIn = Helpers.StartStandIn(discovery: true, setUp: s => s.Mac = "0A:0B:0C:0D:0E:0F");

            Assert.Equal(0, await refreshAsync(MPosInterfaceType.ETHERNET));

            var device = Assert.Single(MposLookupImplementation.Instance.getEthernetDeviceList());
            // Ethernet entries are named from the MAC alone, in this format.
            Assert.Equal("Ethernet (0A:0B:0C:0D:0E:0F)", device.Name);
            Assert.Equal("127.0.0.1", device.IpAddress);
            Assert.Equal(standIn.Port.ToString(), device.PortNumber);
        }

        [Fact]
        public async Task NothingFoundAnswers5000AndEmptyLists()
        {
            // A search that finds nothing returns 5000 and leaves the lists null rather than
            // empty. An interface number such as 3 also gives null.
            Assert.Equal(5000, await refreshAsync(MPosInterfaceType.WIFI));
            Assert.Null(MposLookupImplementation.Instance.getWifiDevicesList());
            Assert.Equal(5000, await refreshAsync(MPosInterfaceType.BLUETOOTH));
            Assert.Null(MposLookupImplementation.Instance.getDeviceList((int)MPosInterfaceType.BLUETOOTH));
            Assert.Null(MposLookupImplementation.Instance.getDeviceList(3));
        }

        [Fact]
        public async Task BluetoothLookupListsThePairedDevice()
        {
            var devices = await withPairedDevice("BT Printer|" + mac + "|127.0.0.1:9", async () =>
            {
                Assert.Equal(0, await refreshAsync(MPosInterfaceType.BLUETOOTH));
                return MposLookupImplementation.Instance.getBluetoothDevicesList();
            });

            // Only one paired entry is set, so exactly one device must be listed; its device id is
            // Bluetooth# followed by the MAC.
            var device = Assert.Single(devices);
            Assert.Equal(MPosInterfaceType.BLUETOOTH, device.IntefaceType);
            Assert.Equal("BT Printer", device.Name);
            Assert.Equal("Bluetooth#" + mac, device.BluetoohDeviceId);
            Assert.Equal(mac, device.MacAddress);
        }

        [Fact]
        public async Task PrintsOverBluetoothUnlessTheUserDenied()
        {
            using var standIn = Helpers.StartStandIn();
            var printer = (MPosControllerPrinter)new MPosDeviceFactoryImplementation().createDevice(MPosDeviceType.ReceiptPrinter);
            // The interface address is the MAC, and the paired setting below maps it to standIn's
            // port, so the Bluetooth path reaches the same TCP server.
            printer.selectInterface((int)MPosInterfaceType.BLUETOOTH, mac);
            printer.selectCommandMode((int)MPosCommandMode.Native);
            string paired = "BT Printer|" + mac + "|127.0.0.1:" + standIn.Port;

            await withPairedDevice(paired, async () =>
            {
                Assert.Equal(0, await printer.openService(3));
                Assert.Equal(0, await printer.printText("over bluetooth", null));
                Assert.True(await Helpers.ReceivedAsync(standIn, "over bluetooth"));
                return await printer.closeService(0);
            });

            // Appending denied keeps the same entry but makes opening fail. The raw connection
            // throws with the message checked below, and openService reports MPOS_FAIL_NOT_FOUND.
            await withPairedDevice(paired + "|denied", async () =>
            {
                var connection = MPosConnectionBuilder.Current.Build(MPosInterfaceType.BLUETOOTH, mac);
                var denied = await Assert.ThrowsAsync<Exception>(() => connection.openAsync(3));
                Assert.Equal("NOT DEVICE PERMISSION ALLOWED", denied.Message);
                Assert.Equal(MPosResultCodes.MPOS_FAIL_NOT_FOUND, await printer.openService(3));
                return 0;
            });
            // After the refused open the printer remains closed.
            Assert.False(printer.isOpen());
        }
    }
}
