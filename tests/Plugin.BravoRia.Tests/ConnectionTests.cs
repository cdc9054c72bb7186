using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Plugin.BravoRia.Abstractions;
using Xunit;

namespace Plugin.BravoRia.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void BuildsAConnectionForEachNetworkType()
        {
            foreach (var type in new[] { MPosInterfaceType.WIFI, MPosInterfaceType.ETHERNET, MPosInterfaceType.BLUETOOTH })
                Assert.NotNull(MPosConnectionBuilder.Current.Build(type, "127.0.0.1:9100"));
            Assert.Null(MPosConnectionBuilder.Current.Build(MPosInterfaceType.TYPE_MPOS_UNKNOWN, "127.0.0.1:9100"));
        }

        [Fact]
        public async Task NativeModeFramesEachWriteAndReadReturnsTheReply()
        {
            using var standIn = Helpers.StartStandIn();
            var connection = MPosConnectionBuilder.Current.Build(MPosInterfaceType.ETHERNET, "127.0.0.1:" + standIn.Port, 7);
            Assert.Null(await connection.readAsync(1));
            Assert.True(await connection.openAsync(3));

            Assert.Equal(3, await connection.writeAsync(new byte[] { 1, 2, 3 }));
            connection.CommandMode = MPosCommandMode.UNKNOWN;
            Assert.Equal(3, await connection.writeAsync(new byte[] { 0x1D, 0x49, 0x42 }));
            Assert.Equal("SELTETEC SPP-R310", Encoding.ASCII.GetString(await connection.readAsync(3)));

            // Traced: the first write goes out as ASCII MPOS, then the 7 given to Build and the
            // length 3, each as a little-endian 32-bit value, then the payload. After CommandMode
            // is set to UNKNOWN, the next write is sent bare.
            var expected = Encoding.ASCII.GetBytes("MPOS").Concat(new byte[] { 7, 0, 0, 0, 3, 0, 0, 0, 1, 2, 3, 0x1D, 0x49, 0x42 });
            Assert.Equal(expected, standIn.Raw);
            Assert.True(await connection.closeAsync(3));
            Assert.Equal(0, await connection.writeAsync(new byte[] { 1 }));
        }

        [Fact]
        public async Task OpenFailsWhenNothingListens()
        {
            int port;
            using (var standIn = Helpers.StartStandIn())
                port = standIn.Port;
            var connection = MPosConnectionBuilder.Current.Build(MPosInterfaceType.WIFI, "127.0.0.1:" + port);
            Assert.False(await connection.openAsync(1));
        }
    }
}
