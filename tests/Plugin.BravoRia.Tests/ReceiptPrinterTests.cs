/*
 * Drives the receipt printer controller against a PrinterStandIn server and checks both result
 * codes and the exact bytes sent. Most tests open the printer through Helpers.OpenAsync, issue
 * commands, then wait through Helpers.ReceivedAsync for a byte run built by the bytes helper.
 * Tests that prove nothing was sent take standIn.Raw.Length after a short delay and compare it
 * again later. Page mode and transaction mode are checked for holding writes back and releasing
 * them as one framed piece. Status is checked both as the checkPrinterStatus result and as the
 * value raised on statusUpdateEvent, including automatic reports that must stop after
 * closeService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Plugin.BravoRia.Abstractions;
using Xunit;

namespace Plugin.BravoRia.Tests
{
    public class ReceiptPrinterTests
    {
        /// <summary>
        /// Builds an expected byte run from mixed parts. Strings are added as ASCII, and every
        /// other part, chars such as 'a' included, goes through Convert.ToByte, so a number above
        /// 255 throws OverflowException instead of being truncated.
        /// </summary>
        private static byte[] bytes(params object[] parts)
        {
            var data = new List<byte>();
            foreach (var part in parts)
            {
                if (part is string text)
                    data.AddRange(Encoding.ASCII.GetBytes(text));
                else
                    data.Add(Convert.ToByte(part));
            }
            return data.ToArray();
        }

        [Fact]
        public async Task OpensOnTheIdentificationAndCloses()
        {
            using var standIn = Helpers.StartStandIn();
            var printer = await Helpers.OpenAsync<MPosControllerPrinter>(standIn, MPosDeviceType.ReceiptPrinter);

            Assert.True(printer.isOpen());
            // The identification query sent while opening.
            Assert.True(await Helpers.ReceivedAsync(standIn, bytes(0x1D, 0x49, 0x42)));
            // A second open and an interface change while open are each refused with their own
            // result code.
            Assert.Equal(MPosResultCodes.MPOS_ALREADY_OPEN, await printer.openService(3));
            Assert.Equal(MPosResultCodes.MPOS_FAIL_OPENED, printer.selectInterface((int)MPosInterfaceType.ETHERNET, "127.0.0.1"));
            Assert.Equal(MPosResultCodes.MPOS_OK, await printer.closeService(0));
            Assert.False(printer.isOpen());
            Assert.True(await Helpers.DisconnectedAsync(standIn));
        }

        [Fact]
        public async Task AnotherDeviceIsLeftClosedAndDisconnected()
        {
            // Only the identification reply differs, so the open fails with MPOS_FAIL_NOT_FOUND
            // and the connection must be dropped.
            using var standIn = Helpers.StartStandIn(setUp: s => s.Identification = "OTHER PRINTER");
            var printer = (MPosControllerPrinter)new MPosDeviceFactoryImplementation().createDevice(MPosDeviceType.ReceiptPrinter);
            printer.selectInterface((int)MPosInterfaceType.ETHERNET, "127.0.0.1:" + standIn.Port);
            printer.selectCommandMode((int)MPosCommandMode.Native);

            Assert.Equal(MPosResultCodes.MPOS_FAIL_NOT_FOUND, await printer.openService(3));
            Assert.False(printer.isOpen());
            Assert.True(await Helpers.DisconnectedAsync(standIn));
        }

        [Fact]
        public async Task AClosedPrinterRefusesEveryOperation()
        {
            // Never opened and given no interface.
            var printer = (MPosControllerPrinter)new MPosDeviceFactoryImplementation().createDevice(MPosDeviceType.ReceiptPrinter);

            Assert.Equal(MPosResultCodes.MPOS_FAIL_NO_OPEN, await printer.printText("x", null));
            Assert.Equal(MPosResultCodes.MPOS_FAIL_NO_OPEN, await printer.print1DBarcode("1", (int)MPos1dCodeType.CODE39, 2, 50, 0, 0));
            Assert.Equal(MPosResultCodes.MPOS_FAIL_NO_OPEN, await printer.directIO(new byte[] { 1 }));
            Assert.Equal(MPosResultCodes.MPOS_FAIL_NO_OPEN, await printer.setPagemode((int)MPosPageMode.MPOS_PAGEMODE_IN));
            // asbEnable is synchronous and still returns the not-open code.
            Assert.Equal(MPosResultCodes.MPOS_FAIL_NO_OPEN, printer.asbEnable(true));
            // Without a connection, the status comes back as 8 rather than as an error code.
            Assert.Equal(8u, await printer.checkPrinterStatus());
        }

        [Fact]
        public async Task PrintTextSendsTheEscapeTokensAndAttributesBeforeTheText()
        {
            using var standIn = Helpers.StartStandIn();
            var printer = await Helpers.OpenAsync<MPosControllerPrinter>(standIn, MPosDeviceType.ReceiptPrinter);

            Assert.Equal(0, await printer.printText("A\u001b|cAB\u001b|bCC\u001b|!bC\u001b|2hCD", null));
            Assert.True(await Helpers.ReceivedAsync(standIn, bytes("A", 0x1B, 'a', 1, "B", 0x1B, 'E', 1, "C", 0x1B, 'E', 0, 0x1D, '!', 16, "D")));

            // With an attribute, its settings are sent as one block before the text in the order
            // shown, and é is sent as the single byte 0x82.
            var attribute = new MPosFontAttribute { Alignment = MPosAlignment.CENTER, Bold = true, Underline = MPosFontUnderline.NORMAL, Width = 1 };
            Assert.Equal(0, await printer.printText("caf\u00e9", attribute));
            Assert.True(await Helpers.ReceivedAsync(standIn, bytes(0x1B, 'a', 1, 0x1B, 'M', 0, 0x1B, 'E', 1, 0x1B, '-', 1, 0x1D, 'B', 0, 0x1D, '!', 1, "caf", 0x82)));

            // A bar that does not follow ESC stays literal text.
            Assert.Equal(0, await printer.printText("No|\u001b|bCx", null));
            Assert.True(await Helpers.ReceivedAsync(standIn, bytes("No|", 0x1B, 'E', 1, "x")));

            // The byte overload sends its bytes unchanged after the attribute block; Reverse set
            // here gives 1 where the earlier attribute gave 0.
            Assert.Equal(0, await printer.printText(new byte[] { 0x41, 0x42 }, new MPosFontAttribute { Reverse = true }));
            Assert.True(await Helpers.ReceivedAsync(standIn, bytes(0x1D, 'B', 1, 0x1D, '!', 0, "AB")));
        }

        [Fact]
        public async Task PrintsBarcodesAndTwoDimensionalCodes()
        {
            using var standIn = Helpers.StartStandIn();
            var printer = await Helpers.OpenAsync<MPosControllerPrinter>(standIn, MPosDeviceType.ReceiptPrinter);

            // After "{C", the twelve digits are packed into six bytes, each holding the value of a
            // digit pair. The count byte before the data is therefore 8: 2 prefix bytes plus 6.
            Assert.Equal(0, await printer.print1DBarcode("{C123456789012", (int)MPos1dCodeType.CODE128, 2, 50, (int)MPosAlignment.CENTER, (int)MPosBarcodeTextPosition.HRI_BELOW_BARCODE));
            Assert.True(await Helpers.ReceivedAsync(standIn, bytes(0x1B, 0x61, 1, 0x1D, 0x77, 2, 0x1D, 0x68, 50, 0x1D, 0x48, 2, 0x1D, 0x66, 0, 0x1D, 0x6B, 0x49, 8, "{C", 12, 34, 56, 78, 90, 12)));

            // The block carrying the data has a two-byte little-endian length of the data plus 3.
            // "hello" gives 8, 0, and the same rule gives 6 for "pdf" and 5 for "dm" below.
            Assert.Equal(0, await printer.printQRCode("hello", (int)MPos2dCodeType.QR_CODE_MODEL2, (int)MPosAlignment.LEFT, 4, (int)MPosQRCodeECCLevel.M));
            Assert.True(await Helpers.ReceivedAsync(standIn, bytes(0x1D, 0x28, 0x6B, 4, 0, 0x31, 0x41, 0x32, 0, 0x1D, 0x28, 0x6B, 3, 0, 0x31, 0x43, 4,
                0x1D, 0x28, 0x6B, 3, 0, 0x31, 0x45, 0x31, 0x1B, 0x61, 0, 0x1D, 0x28, 0x6B, 8, 0, 0x31, 0x50, 0x30, "hello", 0x1D, 0x28, 0x6B, 3, 0, 0x31, 0x51, 0x30)));

            Assert.Equal(0, await printer.printPDF417("pdf", (int)MPos2dCodeType.PDF_417_TRUNCATED, (int)MPosAlignment.RIGHT, 40, 5, 9, 1, (int)MPosPDF417ECCLevel.EccLevel2));
            Assert.True(await Helpers.ReceivedAsync(standIn, bytes(0x1D, 0x28, 0x6B, 3, 0, 0x30, 0x41, 30, 0x1D, 0x28, 0x6B, 3, 0, 0x30, 0x42, 5,
                0x1D, 0x28, 0x6B, 3, 0, 0x30, 0x43, 8, 0x1D, 0x28, 0x6B, 3, 0, 0x30, 0x44, 2, 0x1D, 0x28, 0x6B, 4, 0, 0x30, 0x45, 0x30, 0x32,
                0x1D, 0x28, 0x6B, 3, 0, 0x30, 0x46, 1, 0x1B, 0x61, 2, 0x1D, 0x28, 0x6B, 6, 0, 0x30, 0x50, 0x30, "pdf")));

            Assert.Equal(0, await printer.printDataMatrix("dm", (int)MPosAlignment.CENTER, 9));
            Assert.True(await Helpers.ReceivedAsync(standIn, bytes(0x1D, 0x28, 0x6B, 3, 0, 0x33, 0x43, 3, 0x1B, 0x61, 1, 0x1D, 0x28, 0x6B, 5, 0, 0x33, 0x50, 0x30, "dm", 0x1D, 0x28, 0x6B, 3, 0, 0x33, 0x51, 0x30)));
        }

        [Fact]
        public async Task AnUndefinedSymbologyOrModelSendsNothing()
        {
            using var standIn = Helpers.StartStandIn();
            var printer = await Helpers.OpenAsync<MPosControllerPrinter>(standIn, MPosDeviceType.ReceiptPrinter);
            // Lets the opening traffic settle before the length is taken, so only the calls below
            // could change it.
            await Task.Delay(200);
            int before = standIn.Raw.Length;

            // An unknown symbology, and a 2D type passed to the method for a different type, are
            // refused before anything is written.
            Assert.Equal(MPosResultCodes.MPOS_FAIL_INVALID_PARAMETER, await printer.print1DBarcode("1", 99, 2, 50, 0, 0));
            Assert.Equal(MPosResultCodes.MPOS_FAIL_INVALID_PARAMETER, await printer.printQRCode("1", (int)MPos2dCodeType.PDF_417_NORMAL, 0, 4, 0));
            Assert.Equal(MPosResultCodes.MPOS_FAIL_INVALID_PARAMETER, await printer.printPDF417("1", (int)MPos2dCodeType.QR_CODE_MODEL1, 0, 1, 3, 2, 2, 0));
            await Task.Delay(200);
            Assert.Equal(before, standIn.Raw.Length);
        }

        [Fact]
        public async Task SetsTheCharacterTables()
        {
            using var standIn = Helpers.StartStandIn();
            var printer = await Helpers.OpenAsync<MPosControllerPrinter>(standIn, MPosDeviceType.ReceiptPrinter);

            // Accepted values are sent in call order: WPC1252 as 16 and 42 unchanged. 101 and 99
            // are refused and leave no bytes between them.
            Assert.Equal(0, await printer.setCharacterset((int)MPosCodePage.WPC1252));
            Assert.Equal(0, await printer.setCharacterset(42));
            Assert.Equal(MPosResultCodes.MPOS_FAIL_INVALID_PARAMETER, await printer.setCharacterset(101));
            Assert.Equal(0, await printer.setInternationalCharacterset((int)MPosICS.MPOS_ICS_GERMANY));
            Assert.Equal(MPosResultCodes.MPOS_FAIL_INVALID_PARAMETER, await printer.setInternationalCharacterset(99));
            Assert.True(await Helpers.ReceivedAsync(standIn, bytes(0x1B, 0x74, 16, 0x1B, 0x74, 42, 0x1B, 0x52, 2)));
        }

        [Fact]
        public async Task PageModeHoldsCommandsBackUntilItIsLeft()
        {
            using var standIn = Helpers.StartStandIn();
            var printer = await Helpers.OpenAsync<MPosControllerPrinter>(standIn, MPosDeviceType.ReceiptPrinter);
            // Setting a position outside page mode throws synchronously instead of returning a
            // code.
            Assert.Throws<Exception>(() => printer.setPagemodePosition(1, 1));

            Assert.Equal(0, await printer.setPagemode((int)MPosPageMode.MPOS_PAGEMODE_IN));
            // Held until page mode is left. In the released bytes, 300 and 200 appear as two-byte
            // little-endian pairs, with 300 as 44, 1.
            Assert.Equal(0, printer.setPagemodePrintArea(0, 0, 300, 200));
            Assert.Equal(0, printer.setPagemodeDirection((int)MPosPageModeDirection.BOTTOM_TO_TOP));
            Assert.Equal(MPosResultCodes.MPOS_FAIL_INVALID_PARAMETER, printer.setPagemodeDirection(7));
            // In the released bytes, the position 10 appears as 10, 0 and 20 as 40, 0.
            Assert.Equal(0, printer.setPagemodePosition(10, 20));
            Assert.Equal(0, await printer.printText("page", null));
            // A transaction cannot start while page mode holds commands.
            await Assert.ThrowsAsync<Exception>(() => printer.setTransaction((int)MPosTransactionMode.MPOS_TRANSACTION_IN));
            await Task.Delay(200);
            // Received is searched rather than Raw, so the text must not appear anywhere in what
            // has arrived.
            Assert.Equal(-1, Helpers.IndexOf(standIn.Received, bytes("page")));

            int before = standIn.Raw.Length;
            Assert.Equal(0, await printer.setPagemode((int)MPosPageMode.MPOS_PAGEMODE_OUT));
            Assert.True(await Helpers.ReceivedAsync(standIn, bytes(0x1B, 0x4C, 0x1B, 0x57, 0, 0, 0, 0, 44, 1, 200, 0, 0x1B, 0x54, 1,
                0x1B, 0x24, 10, 0, 0x1D, 0x24, 40, 0, "page", 0x0C)));
            // Every held block, ESC L first, keeps its own frame inside the one sent.
            Assert.Equal(bytes("MPOS", 255, 255, 255, 255, 2, 0, 0, 0, 0x1B, 0x4C), standIn.Raw.Skip(before + 12).Take(14));
        }

        [Fact]
        public async Task TransactionModeSendsTheHeldWritesInOnePiece()
        {
            using var standIn = Helpers.StartStandIn();
            var printer = await Helpers.OpenAsync<MPosControllerPrinter>(standIn, MPosDeviceType.ReceiptPrinter);
            await Task.Delay(200);
            int before = standIn.Raw.Length;

            // While a transaction is open, entering it again and entering page mode both throw.
            Assert.Equal(0, await printer.setTransaction((int)MPosTransactionMode.MPOS_TRANSACTION_IN));
            await Assert.ThrowsAsync<Exception>(() => printer.setTransaction((int)MPosTransactionMode.MPOS_TRANSACTION_IN));
            await Assert.ThrowsAsync<Exception>(() => printer.setPagemode((int)MPosPageMode.MPOS_PAGEMODE_IN));
            Assert.Equal(0, await printer.printText("one", null));
            Assert.Equal(0, await printer.printText("two", null));
            await Task.Delay(200);
            // Neither text may have been written while the transaction holds them.
            Assert.Equal(before, standIn.Raw.Length);

            Assert.Equal(0, await printer.setTransaction((int)MPosTransactionMode.MPOS_TRANSACTION_OUT));
            Assert.True(await Helpers.ReceivedAsync(standIn, "onetwo"));
            var piece = standIn.Raw.Skip(before).ToArray();
            Assert.Equal(bytes("MPOS"), piece.Take(4));
            // The field at offset 8, read in machine byte order, holds the number of bytes after
            // the 12-byte header.
            Assert.Equal(piece.Length - 12, BitConverter.ToInt32(piece, 8));
        }

        [Fact]
        public async Task CheckPrinterStatusReportsTheStandInState()
        {
            using var standIn = Helpers.StartStandIn(setUp: s => { s.CoverOpen = true; s.PaperNearEnd = true; });
            var printer = await Helpers.OpenAsync<MPosControllerPrinter>(standIn, MPosDeviceType.ReceiptPrinter);
            uint reported = 99;
            printer.statusUpdateEvent += status => reported = status;

            // Cover open with paper near end reports 1; once the cover closes, near end alone
            // reports 4.
            Assert.Equal(1u, await printer.checkPrinterStatus());
            Assert.Equal(1u, reported);
            standIn.CoverOpen = false;
            Assert.Equal(4u, await printer.checkPrinterStatus());
        }

        [Fact]
        public async Task AutomaticStatusIsReportedThroughTheEvent()
        {
            using var standIn = Helpers.StartStandIn(setUp: s => s.PaperEmpty = true);
            var printer = await Helpers.OpenAsync<MPosControllerPrinter>(standIn, MPosDeviceType.ReceiptPrinter);
            var reported = new TaskCompletionSource<uint>();
            // Zero statuses are ignored, so the first nonzero automatic report completes the task,
            // and TrySetResult keeps later reports from throwing.
            printer.statusUpdateEvent += status => { if (status != 0) reported.TrySetResult(status); };

            Assert.Equal(0, printer.asbEnable(true));
            // The 5 second delay bounds the wait if no report arrives. Paper empty is reported as
            // 2.
            Assert.Equal(reported.Task, await Task.WhenAny(reported.Task, Task.Delay(5000)));
            Assert.Equal(2u, await reported.Task);

            int events = 0;
            printer.statusUpdateEvent += status => events++;
            Assert.Equal(0, await printer.closeService(0));
            // The first wait absorbs reports still arriving around the close; the count taken
            // after it must not change during the following second.
            await Task.Delay(1500);
            int afterClose = events;
            await Task.Delay(1000);
            Assert.Equal(afterClose, events);
        }

        [Fact]
        public async Task DirectIOPassesTheReplyToDataEvent()
        {
            using var standIn = Helpers.StartStandIn(setUp: s => s.CoverOpen = true);
            var printer = await Helpers.OpenAsync<MPosControllerPrinter>(standIn, MPosDeviceType.ReceiptPrinter);
            // A command that gets no reply is still sent unchanged and returns 0.
            Assert.Equal(0, await printer.directIO(bytes(0x1B, '@')));
            Assert.True(await Helpers.ReceivedAsync(standIn, bytes(0x1B, '@')));

            byte[] reply = null;
            // dataEvent receives the printer's answer; with the cover open, standIn answers these
            // three bytes with 0x16.
            printer.dataEvent += data => reply = data;
            Assert.Equal(0, await printer.directIO(bytes(0x10, 0x04, 2)));
            Assert.Equal(new byte[] { 0x16 }, reply);
        }
    }
}
