/*
 * Exercises the label printer controller against a PrinterStandIn server reached over loopback.
 * Each test opens a printer through the helper or the device factory, drives it, and compares the
 * bytes the server received with an expected command string. expectLinesAsync is the shared check:
 * it waits until the opening line has arrived, records how much has been received, runs the
 * commands, then reads back exactly as many bytes as the expected text holds. Return codes are
 * checked next to the wire output, so a refused call must both return its code and add nothing to
 * the stream. Other tests cover failed opens that must drop the connection, status decoding, and
 * transaction mode holding commands back.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Plugin.BravoRia.Abstractions;
using Xunit;

namespace Plugin.BravoRia.Tests
{
    public class LabelPrinterTests
    {
        /// <summary>
        /// Opens a label printer connected to standIn through the shared helper, so each test that
        /// uses it starts from a printer already reported as open.
        /// </summary>
        private static Task<MPosControllerLabelPrinter> openAsync(PrinterStandIn.StandInPrinter standIn) =>
            Helpers.OpenAsync<MPosControllerLabelPrinter>(standIn, MPosDeviceType.LabelPrinter);

        /// <summary>
        /// Runs the commands on an open printer and checks the lines the stand-in received.
        /// </summary>
        private static async Task expectLinesAsync(PrinterStandIn.StandInPrinter standIn, Func<Task> commands, string expected)
        {
            // The opening output ends with this line. Waiting for it before taking the count keeps
            // the open traffic out of the comparison, so only bytes sent by the commands are
            // checked.
            Assert.True(await Helpers.ReceivedAsync(standIn, "CB@^PI0\r\n"));
            int before = standIn.Received.Length;
            await commands();
            // Latin1 maps each byte to exactly one char, so expected.Length is also the number of
            // bytes to wait for. A code-page byte, such as the one for the Cyrillic text,
            // therefore compares as a single character.
            Assert.Equal(expected, Encoding.Latin1.GetString(await Helpers.SinceAsync(standIn, before, expected.Length)));
        }

        [Fact]
        public async Task OpensWithTheFirmwareAndModelAndCloses()
        {
            using var standIn = Helpers.StartStandIn("label");
            var printer = await openAsync(standIn);

            Assert.True(printer.isOpen());
            // These are the values standIn reports by default; the next test overrides only the
            // model name.
            Assert.Equal("V1.00 STAND-IN", await printer.getFirmwareVersion());
            Assert.Equal("SLP-TX400", await printer.getModelName());
            // Reopening an already open label printer still returns 0, while changing the
            // interface of an open one is refused with 1010.
            Assert.Equal(0, await printer.openService(3));
            Assert.Equal(1010, printer.selectInterface((int)MPosInterfaceType.WIFI, "127.0.0.1"));
            Assert.Equal(0, await printer.closeService(0));
            Assert.False(printer.isOpen());
            // Closing must also drop the TCP connection, which the helper checks from the server
            // side.
            Assert.True(await Helpers.DisconnectedAsync(standIn));
        }

        [Fact]
        public async Task AnotherModelIsLeftClosedAndDisconnected()
        {
            // Only the reported model differs from the default, so the failed open is caused by
            // the model alone.
            using var standIn = Helpers.StartStandIn("label", setUp: s => s.ModelName = "XYZ-100");
            // Built by hand instead of through openAsync because the open is expected to fail; the
            // address carries the port after the colon.
            var printer = new MPosDeviceFactoryImplementation().createDevice(MPosDeviceType.LabelPrinter);
            printer.selectInterface((int)MPosInterfaceType.WIFI, "127.0.0.1:" + standIn.Port);
            printer.selectCommandMode((int)MPosCommandMode.Native);

            Assert.Equal(MPosResult.MPOS_FAIL_UNKNOWN, await printer.openService(3));
            Assert.False(printer.isOpen());
            Assert.True(await Helpers.DisconnectedAsync(standIn));
            // After the refused open, directIO returns 1002 instead of writing.
            Assert.Equal(1002, await printer.directIO(new byte[] { 1 }));
        }

        [Fact]
        public async Task AShortReplyLeavesItClosedAndDisconnected()
        {
            // Port 0 lets the OS choose a free port, which is read back from LocalEndpoint below,
            // so the test needs no fixed port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var printer = new MPosDeviceFactoryImplementation().createDevice(MPosDeviceType.LabelPrinter);
                printer.selectInterface((int)MPosInterfaceType.WIFI, "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
                printer.selectCommandMode((int)MPosCommandMode.Native);
                // Not awaited yet: the open has to be in flight before the listener can accept it
                // and answer.
                var open = printer.openService(3);
                using var client = await listener.AcceptTcpClientAsync();
                var stream = client.GetStream();
                var buffer = new byte[256];
                // Reads whatever the printer sends while opening, then answers with a single byte,
                // a reply too short to be accepted.
                await stream.ReadAsync(buffer);
                await stream.WriteAsync(new byte[] { 0x0A });

                Assert.Equal(MPosResult.MPOS_FAIL_UNKNOWN, await open);
                Assert.False(printer.isOpen());
                // A read that completes with 0 bytes means the printer closed its side. WhenAny
                // with a 5 second delay stops a hung connection from stalling the test.
                var closed = stream.ReadAsync(buffer).AsTask();
                Assert.Equal(closed, await Task.WhenAny(closed, Task.Delay(5000)));
                Assert.Equal(0, await closed);
            }
            finally
            {
                // Stopped in finally so the port is freed even when an assertion fails.
                listener.Stop();
            }
        }

        [Fact]
        public async Task SendsRawDataAndPrintCommands()
        {
            using var standIn = Helpers.StartStandIn("label");
            var printer = await openAsync(standIn);
            await expectLinesAsync(standIn, async () =>
            {
                // In the expected text, directIO and printRawData pass their bytes unchanged and
                // the two print calls add the next two lines. directIO(null) returns 1000 and adds
                // nothing.
                Assert.Equal(0, await printer.directIO(Encoding.ASCII.GetBytes("RAW\r\n")));
                Assert.Equal(0, await printer.printRawData(Encoding.ASCII.GetBytes("RAW2\r\n")));
                Assert.Equal(0, await printer.print(2));
                Assert.Equal(0, await printer.printBuffer(0));
                Assert.Equal(1000, await printer.directIO(null));
            }, "RAW\r\nRAW2\r\n^PR2\r\nP1\r\n");
        }

        [Fact]
        public async Task SettersSendTheirCommandLines()
        {
            using var standIn = Helpers.StartStandIn("label");
            var printer = await openAsync(standIn);
            await expectLinesAsync(standIn, async () =>
            {
                // Each accepted setter adds one line in call order, and calls returning 1004 add
                // none. Values traced from the expected text: a length offset of -24 becomes 0,
                // width -1 becomes SW0, density 25 becomes SD20, cutting position 250 becomes
                // TA100, auto cutter 0 becomes 1, and margin -5 becomes 0. The offset keeps its
                // sign as SA-15.
                Assert.Equal(0, await printer.setBackFeedOption(true, 5));
                Assert.Equal(0, await printer.setLength('G', 400, -24, 0));
                Assert.Equal(1004, await printer.setLength('X', 400, 24, 0));
                Assert.Equal(0, await printer.setWidth(-1));
                Assert.Equal(0, await printer.setBufferMode(true));
                Assert.Equal(0, await printer.setSpeed(5));
                Assert.Equal(0, await printer.setDensity(25));
                Assert.Equal(0, await printer.setOrientation('T'));
                Assert.Equal(1004, await printer.setOrientation('X'));
                Assert.Equal(0, await printer.setOffset(-15));
                Assert.Equal(0, await printer.setCuttingPosition(250));
                Assert.Equal(0, await printer.setAutoCutter(true, 0));
                Assert.Equal(0, await printer.setPrintingType('d'));
                Assert.Equal(1004, await printer.setPrintingType('x'));
                Assert.Equal(0, await printer.setMargin(10, -5));
                // No line in the expected text matches the code-page change; after the margin line
                // the text ends with three bytes that have no line ending.
                Assert.Equal(0, await printer.setTextEncoding((int)MPosLabelCodePage.MPOS_LABELCCP_1251));
                Assert.Equal(1004, await printer.setTextEncoding(1));
                Assert.Equal(0, await printer.moveStopPosition(true, 3));
            }, "SF1,5\r\nSL400,0,G,0\r\nSW0\r\nSB1\r\nSS5\r\nSD20\r\nSOT\r\nSA-15\r\nTA100\r\nCUTy,1\r\nSTd\r\nSM10,0\r\n\u0010\u0004\u0004");
        }

        [Fact]
        public async Task DrawsShapesAndTextInTheChosenCodePage()
        {
            using var standIn = Helpers.StartStandIn("label");
            var printer = await openAsync(standIn);
            await expectLinesAsync(standIn, async () =>
            {
                // A negative x is sent as 0 and the last argument 9 is sent as 4. A size outside
                // the enum, such as 99, returns 1004.
                Assert.Equal(0, await printer.drawCircle(-5, 10, (int)MPosLabelCircle.MPOS_LABEL_CIRCLE_SIZE2, 9));
                Assert.Equal(1004, await printer.drawCircle(0, 0, 99, 1));
                // Block type B gets a trailing 1 from the 0 passed in. Type D is sent without that
                // field and with x -1 raised to 0, and the unknown type Z is refused.
                Assert.Equal(0, await printer.drawBlock('B', 10, 20, 100, 200, 0));
                Assert.Equal(0, await printer.drawBlock('D', -1, 20, 100, 200, 3));
                Assert.Equal(1004, await printer.drawBlock('Z', 10, 20, 100, 200, 3));
                Assert.Equal(0, await printer.setTextEncoding((int)MPosLabelCodePage.MPOS_LABELCCP_1251));
                Assert.Equal(0, await printer.drawTextVectorFont("\u0416", 10, 20, 'U', 25, 0, 2, 1, true, true, true, true, 1));
                // x -3 is sent as 0. In the next call, the value 9 in the eighth argument makes
                // the call return 1004.
                Assert.Equal(0, await printer.drawTextDeviceFont("ab", -3, 4, '3', 1, 1, 0, 0, false, false, false, 0));
                Assert.Equal(1004, await printer.drawTextDeviceFont("ab", 0, 0, '3', 1, 1, 0, 9, false, false, false, 0));
            }, "CD0,10,2,4\r\nBD10,20,100,200,B,1\r\nBD0,20,100,200,D\r\n"
                + "V10,20,U,25,1,2,1,R,EI,1,1,'\u00c6'\r\nT0,4,3,1,1,0,0,N,N,0,0,'ab'\r\n");
        }

        [Fact]
        public async Task BarcodesSendTheirCommandLinesWithClampedValues()
        {
            using var standIn = Helpers.StartStandIn("label");
            var printer = await openAsync(standIn);
            await expectLinesAsync(standIn, async () =>
            {
                // Out-of-range values come back clamped in the expected text. For example, Aztec
                // 15 becomes 10, CodaBlock 70 and 20 become 62 and 18, MicroPDF 1, 100 and 40
                // become 2, 99 and 33, Code49 9 becomes 7, TLC39 300 becomes 255, RSS 12, 3, -1
                // and 30 become 10, 2, 0 and 22, and DataMatrix 9 becomes 4. The negative x in the
                // Plessey line is raised to 0.
                Assert.Equal(0, await printer.drawBarcodeAztec("AZ", 10, 20, 15, true, 23, false, 0, 5, 0));
                Assert.Equal(0, await printer.drawBarcodeCodaBlock('A', "CB", 10, 20, 2, 5, 50, true, 70, 20));
                // This CodaBlock overload takes the mode character later in its argument list than
                // the one above, yet produces the same line layout.
                Assert.Equal(0, await printer.drawBarcodeCodaBlock("CB2", 1, 2, 0, 5, 50, false, 10, 'E', 10));
                Assert.Equal(0, await printer.drawBarcodeMicroPDF("MP", 10, 20, 1, 100, 40, 1));
                Assert.Equal(0, await printer.drawBarcodeIMB("IMB", 10, 20, true, 2));
                Assert.Equal(0, await printer.drawBarcodeITF(true, 1, "1234", 10, 20, 2, 5, 50, 2, 0));
                Assert.Equal(0, await printer.drawBarcodeCode49("C49", 10, 20, 0, 5, 50, 1, 9, 0));
                Assert.Equal(0, await printer.drawBarcodeMSI("123", 10, 20, 2, 5, 50, 1, true, 2, 0));
                Assert.Equal(0, await printer.drawBarcodePlessey("PL", -5, 10, 2, 5, 50, true, (int)MPosLabelHRI.MPOS_LABEL_HRI_FONTB_BELOW, 1));
                Assert.Equal(0, await printer.drawBarcodeTLC39("TLC", 10, 20, 2, 5, 50, 300, 0, 0));
                Assert.Equal(0, await printer.drawBarcodeRSS("RSS", 10, 20, (int)MPosLabelRSSType.MPOS_LABEL_RSS_LIMITED, 12, 3, -1, 30, 0));
                Assert.Equal(0, await printer.drawBarcodeMaxiCode((int)MPosLabelMaxicodeMode.MPOS_LABEL_MAXICODE_MODE2, "MAXI", 10, 20));
                Assert.Equal(0, await printer.drawBarcodeDataMatrix(0, "DM", 10, 20, 9, true));
            }, "B210,20,A,10,1,23,0,1,5,0,'AZ'\r\nB210,20,C,2,5,50,1,62,A,18,0,'CB'\r\nB21,2,C,1,5,50,0,10,E,4,0,'CB2'\r\n"
                + "B210,20,B,2,99,33,1,'MP'\r\nB310,20,I,2,1,'IMB'\r\nB210,20,D,2,5,50,1,1,2,0,'1234'\r\nB310,20,C,1,5,50,1,7,0,'C49'\r\n"
                + "B310,20,M,2,5,50,1,1,2,0,'123'\r\nB30,10,P,2,5,50,1,1,2,'PL'\r\nB310,20,T,2,5,50,255,1,0,'TLC'\r\n"
                + "B310,20,R,5,10,2,0,22,0,'RSS'\r\nB210,20,M,2,'MAXI'\r\nB210,20,D,4,R,0,'DM'\r\n");
        }

        [Fact]
        public async Task BarcodesRefuseAnUndefinedRotationOrAClosedPrinter()
        {
            using var standIn = Helpers.StartStandIn("label");
            var printer = await openAsync(standIn);
            // Created but never opened and given no interface, so every call on it exercises the
            // closed-printer result.
            var closed = (MPosControllerLabelPrinter)new MPosDeviceFactoryImplementation().createDevice(MPosDeviceType.LabelPrinter);
            await expectLinesAsync(standIn, async () =>
            {
                // Each drawer is called on the open printer with r = 4, expecting 1004, and on the
                // closed printer with r = 0, expecting 1010. The expected text is empty, so none
                // of these calls may write anything.
                foreach (var draw in new Func<MPosControllerLabelPrinter, int, Task<int>>[]
                {
                    (p, r) => p.drawBarcodeAztec("A", 0, 0, 1, false, 0, false, 1, 0, r),
                    (p, r) => p.drawBarcodeMicroPDF("A", 0, 0, 2, 1, 0, r),
                    (p, r) => p.drawBarcodeIMB("A", 0, 0, false, r),
                    (p, r) => p.drawBarcodeITF(false, 0, "A", 0, 0, 1, 1, 1, 0, r),
                    (p, r) => p.drawBarcodeCode49("A", 0, 0, 1, 1, 1, 0, 0, r),
                    (p, r) => p.drawBarcodeMSI("A", 0, 0, 1, 1, 1, 0, false, 0, r),
                    (p, r) => p.drawBarcodePlessey("A", 0, 0, 1, 1, 1, false, 0, r),
                    (p, r) => p.drawBarcodeTLC39("A", 0, 0, 1, 1, 1, 1, 1, r),
                    (p, r) => p.drawBarcodeRSS("A", 0, 0, 1, 1, 1, 1, 1, r),
                    (p, r) => p.drawBarcodeDataMatrix(r, "A", 0, 0, 1, false),
                })
                {
                    Assert.Equal(1004, await draw(printer, 4));
                    Assert.Equal(1010, await draw(closed, 0));
                }
                // CodaBlock and MaxiCode have no r argument here; they are refused through an
                // unknown mode character or mode number instead.
                Assert.Equal(1004, await printer.drawBarcodeCodaBlock('Z', "A", 0, 0, 1, 1, 1, false, 2, 2));
                Assert.Equal(1004, await printer.drawBarcodeMaxiCode(9, "A", 0, 0));
                Assert.Equal(1010, await closed.drawBarcodeMaxiCode(2, "A", 0, 0));
                // setWidth on the closed printer returns 1002, not the 1010 the draw calls return.
                Assert.Equal(1002, await closed.setWidth(1));
            }, "");
        }

        [Fact]
        public async Task CheckPrinterStatusDecodesTheStatusBytes()
        {
            using var standIn = Helpers.StartStandIn("label", setUp: s => { s.CoverOpen = true; s.PaperEmpty = true; });
            var printer = await openAsync(standIn);
            // Starts at 99 so the assertion proves the event fired with the same value that was
            // returned.
            uint reported = 99;
            printer.statusUpdateEvent += status => reported = status;

            // With cover open and paper empty the result is 1, with cover open alone it is 2, and
            // adding paper near end gives 9. The values follow the standIn flags changed between
            // calls.
            Assert.Equal(1, await printer.checkPrinterStatus());
            Assert.Equal(1u, reported);
            standIn.PaperEmpty = false;
            Assert.Equal(2, await printer.checkPrinterStatus());
            standIn.PaperNearEnd = true;
            Assert.Equal(9, await printer.checkPrinterStatus());
            // The query line sent by each status check.
            Assert.True(await Helpers.ReceivedAsync(standIn, "^cp\r\n"));
        }

        [Fact]
        public async Task TransactionModeSendsTheHeldCommandsInOnePiece()
        {
            using var standIn = Helpers.StartStandIn("label");
            var printer = await openAsync(standIn);
            // Same opening-line wait as expectLinesAsync, but this test measures Raw, where the
            // frame header bytes checked at the end are counted.
            Assert.True(await Helpers.ReceivedAsync(standIn, "CB@^PI0\r\n"));
            int before = standIn.Raw.Length;

            Assert.Equal(0, await printer.setTransactionMode((int)MPosTransactionMode.MPOS_TRANSACTION_IN));
            // A second enter is thrown as an exception rather than returned as a code, and the
            // unknown mode 5 returns 1004.
            await Assert.ThrowsAsync<Exception>(() => printer.setTransactionMode((int)MPosTransactionMode.MPOS_TRANSACTION_IN));
            Assert.Equal(1004, await printer.setTransactionMode(5));
            Assert.Equal(0, await printer.setWidth(400));
            Assert.Equal(0, await printer.printBuffer(1));
            // Gives any write time to arrive; Raw must not have grown while the mode holds
            // commands.
            await Task.Delay(200);
            Assert.Equal(before, standIn.Raw.Length);

            Assert.Equal(0, await printer.setTransactionMode((int)MPosTransactionMode.MPOS_TRANSACTION_OUT));
            // Leaving the mode sends both held lines together.
            Assert.True(await Helpers.ReceivedAsync(standIn, "SW400\r\nP1\r\n"));
            var piece = standIn.Raw.Skip(before).ToArray();
            // The piece starts with a 12-byte header whose 32-bit field at offset 8, read in
            // machine byte order, equals the number of bytes after it. For SW400 and P1 with their
            // line endings that is 11, so the piece is 23 bytes.
            Assert.Equal(piece.Length - 12, BitConverter.ToInt32(piece, 8));
        }
    }
}
