using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Plugin.BravoRia;
using Plugin.BravoRia.Abstractions;
using PrinterStandIn;
using Xunit;

// The tests share fixed UDP ports and the process environment, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.BravoRia.Tests
{
    internal static class Helpers
    {
        public static StandInPrinter StartStandIn(string role = "receipt", bool discovery = false, Action<StandInPrinter> setUp = null)
        {
            var standIn = new StandInPrinter { Role = role, Port = 0, Discovery = discovery };
            setUp?.Invoke(standIn);
            standIn.Start();
            return standIn;
        }

        /// <summary>
        /// A printer from the factory, opened in Native mode on the stand-in.
        /// </summary>
        public static async Task<T> OpenAsync<T>(StandInPrinter standIn, MPosDeviceType type) where T : class, MPosControllerDevices
        {
            var printer = (T)new MPosDeviceFactoryImplementation().createDevice(type);
            Assert.Equal(0, printer.selectInterface((int)MPosInterfaceType.WIFI, "127.0.0.1:" + standIn.Port));
            Assert.Equal(0, printer.selectCommandMode((int)MPosCommandMode.Native));
            Assert.Equal(0, await printer.openService(3));
            return printer;
        }

        /// <summary>
        /// Waits until the stand-in has received the bytes (sends are not awaited by the printer).
        /// </summary>
        public static async Task<bool> ReceivedAsync(StandInPrinter standIn, byte[] expected)
        {
            for (int i = 0; i < 250; i++)
            {
                if (IndexOf(standIn.Received, expected) >= 0)
                    return true;
                await Task.Delay(20);
            }
            return false;
        }

        /// <summary>
        /// Waits until the library holds no connection to the stand-in.
        /// </summary>
        public static async Task<bool> DisconnectedAsync(StandInPrinter standIn)
        {
            for (int i = 0; i < 250 && standIn.OpenConnections > 0; i++)
                await Task.Delay(20);
            return standIn.OpenConnections == 0;
        }

        /// <summary>
        /// The bytes the stand-in received after the first `before`, once `length` of them have
        /// come (or 5 s have passed; 200 ms when none are expected).
        /// </summary>
        public static async Task<byte[]> SinceAsync(StandInPrinter standIn, int before, int length)
        {
            await Task.Delay(length == 0 ? 200 : 0);
            for (int i = 0; i < 250 && standIn.Received.Length - before < length; i++)
                await Task.Delay(20);
            return standIn.Received.Skip(before).ToArray();
        }

        public static Task<bool> ReceivedAsync(StandInPrinter standIn, string expected) => ReceivedAsync(standIn, Encoding.ASCII.GetBytes(expected));

        public static int IndexOf(byte[] data, byte[] part, int start = 0)
        {
            for (int i = start; i + part.Length <= data.Length; i++)
            {
                if (data.AsSpan(i, part.Length).SequenceEqual(part))
                    return i;
            }
            return -1;
        }
    }
}
