using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Plugin.BravoRia.Abstractions;
using Xunit;

namespace Plugin.BravoRia.Tests
{
    public class ReceiptPrinterTests
    {
        [Fact]
        public async Task OpensPrintsAndCloses()
        {
            using var standIn = Helpers.StartStandIn();
            var printer = await Helpers.OpenAsync<MPosControllerPrinter>(standIn, MPosDeviceType.ReceiptPrinter);
            Assert.True(printer.isOpen());
            Assert.Equal(0, await printer.printText("Hello\n", null));
            Assert.True(await Helpers.ReceivedAsync(standIn, "Hello"));
            Assert.Equal(0, await printer.closeService(0));
            Assert.False(printer.isOpen());
        }
    }
}
