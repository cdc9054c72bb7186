// A caller's use of Plugin.BravoRia against the stand-in printers (see README): finds the
// receipt printer with the Wi-Fi lookup, prints on it, then prints a label on the label printer.
using System;
using System.Threading.Tasks;
using Plugin.BravoRia;
using Plugin.BravoRia.Abstractions;

public static class Program
{
    /// <summary>
    /// show takes a long so that both the int results and checkPrinterStatus's uint widen into it;
    /// results are only printed, not checked, so later steps run after a failure too.
    /// </summary>
    private static void show(string what, long result) => Console.WriteLine(what + " = " + result);

    public static async Task Main(string[] args)
    {
        // The label printer is not searched for: it is reached at this "host:port", by default
        // port 9101 on the local machine.
        string labelAddress = args.Length > 0 ? args[0] : "127.0.0.1:9101";

        var lookup = MposLookupImplementation.Instance;
        show("refreshDeivcesList(WIFI)", await lookup.refreshDeivcesList((int)MPosInterfaceType.WIFI, 2));
        var found = lookup.getDeviceList((int)MPosInterfaceType.WIFI);
        // getDeviceList gives null when the last search found nothing, which ends the run before
        // any printer is made.
        if (found == null)
            return;
        var device = found[0];
        Console.WriteLine("found " + device.Name + " at " + device.IpAddress + ":" + device.PortNumber);

        var factory = new MPosDeviceFactoryImplementation();
        var printer = (MPosControllerPrinter)factory.createDevice(MPosDeviceType.ReceiptPrinter);
        show("selectInterface", printer.selectInterface((int)MPosInterfaceType.WIFI, device.IpAddress + ":" + device.PortNumber));
        // Native must be chosen before openService, which refuses UNKNOWN, the mode a new printer
        // starts in.
        show("selectCommandMode", printer.selectCommandMode((int)MPosCommandMode.Native));
        show("openService", await printer.openService(3));
        // Width 1 is one GS ! size step above normal; Height stays 0 and CodePage stays PC437.
        var attribute = new MPosFontAttribute { Alignment = MPosAlignment.CENTER, Bold = true, Width = 1 };
        show("printText", await printer.printText("Hello from Plugin.BravoRia\n", attribute));
        show("print1DBarcode", await printer.print1DBarcode("{C123456", (int)MPos1dCodeType.CODE128, 2, 60, (int)MPosAlignment.CENTER, (int)MPosBarcodeTextPosition.HRI_BELOW_BARCODE));
        show("printQRCode", await printer.printQRCode("https://example.org", (int)MPos2dCodeType.QR_CODE_MODEL2, (int)MPosAlignment.CENTER, 4, (int)MPosQRCodeECCLevel.M));
        show("checkPrinterStatus", await printer.checkPrinterStatus());
        show("closeService", await printer.closeService(0));

        var label = (MPosControllerLabelPrinter)factory.createDevice(MPosDeviceType.LabelPrinter);
        show("label selectInterface", label.selectInterface((int)MPosInterfaceType.ETHERNET, labelAddress));
        show("label selectCommandMode", label.selectCommandMode((int)MPosCommandMode.Native));
        show("label openService", await label.openService(3));
        show("label setWidth", await label.setWidth(400));
        // 'G' selects gap media: label length 300, gap 24 and offset 0, on the width of 400 set
        // above.
        show("label setLength", await label.setLength('G', 300, 24, 0));
        show("label drawTextDeviceFont", await label.drawTextDeviceFont("Label", 20, 20, '3', 1, 1, 0, 0, false, true, false, 0));
        show("label drawBarcodeCode49", await label.drawBarcodeCode49("CODE49", 20, 80, 2, 5, 60, 0, 0, 0));
        // 'B' is the box option, which takes the thickness 3; it frames (10,10) to (390,290),
        // inside the 400 by 300 label set above.
        show("label drawBlock", await label.drawBlock('B', 10, 10, 390, 290, 3));
        show("label print", await label.print(1));
        show("label closeService", await label.closeService(0));
    }
}
