using System.Threading.Tasks;
using Plugin.BravoRia.Abstractions;
using Xunit;

namespace Plugin.BravoRia.Tests
{
    public class BuildTests
    {
        [Fact]
        public void BuilderGivesNoConnectionForAnUndefinedOrUnsupportedType()
        {
            Assert.Null(MPosConnectionBuilder.Current.Build((MPosInterfaceType)3, "127.0.0.1"));
            Assert.Null(MPosConnectionBuilder.Current.Build(MPosInterfaceType.USB, "127.0.0.1"));
        }

        [Fact]
        public void FactoryCreatesEachPrinterAndNullForAnUndefinedType()
        {
            var factory = new MPosDeviceFactoryImplementation();
            Assert.IsAssignableFrom<MPosControllerPrinter>(factory.createDevice(MPosDeviceType.ReceiptPrinter));
            Assert.IsAssignableFrom<MPosControllerLabelPrinter>(factory.createDevice(MPosDeviceType.LabelPrinter));
            Assert.Null(factory.createDevice((MPosDeviceType)99));
        }

        [Fact]
        public async Task LookupRefusesAnUndefinedInterfaceType()
        {
            Assert.Equal(1001, await MposLookupImplementation.Instance.refreshDeivcesList(3, 0));
        }

        [Fact]
        public async Task OpenServiceWithoutACommandModeFailsWithoutConnecting()
        {
            using var standIn = Helpers.StartStandIn();
            var factory = new MPosDeviceFactoryImplementation();
            var receipt = factory.createDevice(MPosDeviceType.ReceiptPrinter);
            var label = factory.createDevice(MPosDeviceType.LabelPrinter);
            receipt.selectInterface((int)MPosInterfaceType.WIFI, "127.0.0.1:" + standIn.Port);
            label.selectInterface((int)MPosInterfaceType.WIFI, "127.0.0.1:" + standIn.Port);

            // The receipt and label printers report the same bad mode with different codes,
            // MPOS_FAIL_NOT_FOUND against MPOS_FAIL_PARAM, so each is asserted on its own.
            Assert.Equal(MPosResultCodes.MPOS_FAIL_NOT_FOUND, await receipt.openService(3));
            Assert.Equal(MPosResult.MPOS_FAIL_PARAM, await label.openService(3));
            Assert.False(receipt.isOpen());
            Assert.Empty(standIn.Raw);
        }
    }
}
