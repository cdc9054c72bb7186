using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Plugin.BravoRia.Abstractions;
using Windows.UI.Xaml.Media.Imaging;
using Xunit;

namespace Plugin.BravoRia.Tests
{
    public class ImageTests
    {
                /// <summary>
                /// Returns the received count once the given closing bytes of the open sequence
                /// have arrived, and fails the test if they don't arrive within the helper's 250
                /// polls of 20 ms.
                /// </summary>
                private static async Task<int> openedAtAsync(PrinterStandIn.StandInPrinter standIn, byte[] lastOpenBytes)
        {
            Assert.True(await Helpers.ReceivedAsync(standIn, lastOpenBytes));
            return standIn.Received.Length;
        }

        /// <summary>
        /// Columns 0 to 7 are black and the rest white, so each 16-pixel row packs to 0xFF then
        /// 0x00.
        /// </summary>
        private static byte left8Black(int x, int y) => x < 8 ? (byte)0 : (byte)255;

        [Fact]
        public async Task PrintBitmapFileSendsRasterBands()
        {
            using var standIn = Helpers.StartStandIn();
            var printer = await Helpers.OpenAsync<MPosControllerPrinter>(standIn, MPosDeviceType.ReceiptPrinter);
            int before = await openedAtAsync(standIn, new byte[] { 0x1D, 0x49, 0x42 });

            string png = Images.Write(".png", 16, 250, left8Black);
            Assert.Equal(0, await printer.printBitmapFile(png, -2, (int)MPosAlignment.CENTER, 50, false, false));
            // Width -2 keeps the 16 pixels, giving 2 bytes a row. The 250 rows go in bands of 100,
            // 100 and 50, each behind an 8-byte GS v 0 header, after the 3-byte ESC a 1 for
            // CENTER: 3 + 3*8 + 250*2 = 527.
            var sent = await Helpers.SinceAsync(standIn, before, 3 + 3 * 8 + 250 * 2);
            Assert.Equal(3 + 3 * 8 + 250 * 2, sent.Length);
            Assert.Equal(new byte[] { 0x1B, 0x61, 1, 0x1D, 0x76, 0x30, 0, 2, 0, 100, 0, 0xFF, 0x00 }, sent.Take(13));
            // The third band header sits after the alignment and two full bands of 8 + 200 bytes,
            // at offset 419.
            Assert.Equal(new byte[] { 0x1D, 0x76, 0x30, 0, 2, 0, 50, 0 }, sent.Skip(3 + 2 * (8 + 200)).Take(8));
            // Every second byte of the first band covers columns 8 to 15, which are white, so
            // their OR must be 0.
            Assert.Equal(0x00, sent.Skip(3 + 8).Take(200).Where((b, i) => i % 2 == 1).Aggregate((a, b) => (byte)(a | b)));

            before = standIn.Received.Length;
            string jpg = Images.Write(".jpg", 32, 20, (x, y) => (byte)(x < 16 ? 0 : 255));
            // Width 16 halves the 32-by-20 picture to 16 by 10 (yL 10), and LEFT gives ESC a 0, so
            // 3 + 8 + 10*2 = 31 bytes arrive.
            Assert.Equal(0, await printer.printBitmapFile(jpg, 16, (int)MPosAlignment.LEFT, 50, false, false));
            Assert.Equal(new byte[] { 0x1B, 0x61, 0, 0x1D, 0x76, 0x30, 0, 2, 0, 10, 0, 0xFF, 0x00 }, (await Helpers.SinceAsync(standIn, before, 31)).Take(13));
        }

        [Fact]
        public async Task PrintBitmapFileCompressesRunsAndAppliesBrightnessAndDithering()
        {
            using var standIn = Helpers.StartStandIn();
            var printer = await Helpers.OpenAsync<MPosControllerPrinter>(standIn, MPosDeviceType.ReceiptPrinter);
            int before = await openedAtAsync(standIn, new byte[] { 0x1D, 0x49, 0x42 });

            string white = Images.Write(".bmp", 2048, 1, (x, y) => 255);
            Assert.Equal(0, await printer.printBitmapFile(white, -2, 99, 50, false, true));
            var expected = new byte[] { 0, 0, 0, 0x08, 0x43, 0x52, 0, 0, 0, 0, 0, 0x00, 0x08, 1, 0, 0x00, 0xFF, 0x00, 0x01, 0x08, 0x43, 0x52, 0xFF, 0x00 };
            Assert.Equal(expected, await Helpers.SinceAsync(standIn, before, expected.Length));

            string gray = Images.Write(".png", 8, 8, (x, y) => 128);
            before = standIn.Received.Length;
            // The 8-by-8 mid-gray picture is sent three times at 19 bytes each (3 + 8 + 8), so the
            // pixel rows start at offsets 11, 30 and 49.
            Assert.Equal(0, await printer.printBitmapFile(gray, -2, 0, 50, false, false));
            Assert.Equal(0, await printer.printBitmapFile(gray, -2, 0, 60, false, false));
            Assert.Equal(0, await printer.printBitmapFile(gray, -2, 0, 70, true, false));
            var sent = await Helpers.SinceAsync(standIn, before, 3 * (3 + 8 + 8));
            Assert.Equal(3 * (3 + 8 + 8), sent.Length);
            // At brightness 50 the gray prints all white (0x00), at 60 all black (0xFF), and at 70
            // with dithering it gives mixed bytes.
            Assert.All(sent.Skip(11).Take(8), b => Assert.Equal(0x00, b));
            Assert.All(sent.Skip(19 + 11).Take(8), b => Assert.Equal(0xFF, b));
            var dithered = sent.Skip(38 + 11).Take(8).ToArray();
            Assert.Contains(dithered, b => b != 0x00 && b != 0xFF);
        }

        [Fact]
        public async Task PrintBitmapFileRefusesWhatItCannotPrint()
        {
            using var standIn = Helpers.StartStandIn();
            var printer = await Helpers.OpenAsync<MPosControllerPrinter>(standIn, MPosDeviceType.ReceiptPrinter);
            string png = Images.Write(".png", 8, 8, left8Black);

            // Width 0 returns a result code, while an unknown extension and a missing file throw.
            // ThrowsAsync<Exception> matches only the exact type Exception.
            Assert.Equal(MPosResultCodes.MPOS_FAIL_INVALID_PARAMETER, await printer.printBitmapFile(png, 0, 0, 50, false, false));
            var unknown = await Assert.ThrowsAsync<Exception>(() => printer.printBitmapFile("picture.tif", 8, 0, 50, false, false));
            Assert.Equal("NOT SUPPORTED IMAGE TYPE", unknown.Message);
            await Assert.ThrowsAsync<FileNotFoundException>(() => printer.printBitmapFile(png + ".missing.png", 8, 0, 50, false, false));
        }

        [Fact]
        public async Task LabelDrawImageSendsAnLdOrLcrCommand()
        {
            using var standIn = Helpers.StartStandIn("label");
            var printer = await Helpers.OpenAsync<MPosControllerLabelPrinter>(standIn, MPosDeviceType.LabelPrinter);
            int before = await openedAtAsync(standIn, System.Text.Encoding.ASCII.GetBytes("CB@^PI0\r\n"));

            string bmp = Images.Write(".bmp", 16, 2, left8Black);
            string text = Path.Combine(Path.GetTempPath(), "bravoria-test-" + Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllText(text, "not a picture");
            // A .png file whose contents are not a picture, and a width of 0, both give 1000.
            Assert.Equal(1000, await printer.drawImage(text, 10, 20, -2, false, false, 50));
            Assert.Equal(1000, await printer.drawImage(bmp, 10, 20, 0, false, false, 50));
            Assert.Equal(0, await printer.drawImage(bmp, 10, 20, -2, false, false, 50));
            string gif = Images.Write(".gif", 16, 2, left8Black);
            Assert.Equal(0, await printer.drawImage(gif, 300, 0, -2, true, false, 0));
            // x and y go as 16-bit little-endian values (10,0 and 20,0; 300 is 44,1). Then come
            // bytes per row and row count, 2,0 each, then the rows, then CR LF. The second
            // command, sent with compression on, follows each byte with a count of 1.
            var expected = new byte[] { 0x4C, 0x44, 10, 0, 20, 0, 2, 0, 2, 0, 0xFF, 0x00, 0xFF, 0x00, 0x0D, 0x0A,
                0x4C, 0x43, 0x52, 0, 44, 1, 0, 0, 2, 0, 2, 0, 0xFF, 1, 0x00, 1, 0xFF, 1, 0x00, 1, 0x0D, 0x0A };
            Assert.Equal(expected, await Helpers.SinceAsync(standIn, before, expected.Length));
        }

        [Fact]
        public async Task LabelDrawImageTakesAWriteableBitmap()
        {
            using var standIn = Helpers.StartStandIn("label");
            var printer = await Helpers.OpenAsync<MPosControllerLabelPrinter>(standIn, MPosDeviceType.LabelPrinter);
            int before = await openedAtAsync(standIn, System.Text.Encoding.ASCII.GetBytes("CB@^PI0\r\n"));

            var bitmap = new WriteableBitmap(32, 2);
            // The 32-by-2 bitmap has 64 pixels of four bytes each, and the first 16 of each row
            // are black with full alpha.
            var pixels = Enumerable.Range(0, 64).SelectMany(i => i % 32 < 16 ? new byte[] { 0, 0, 0, 255 } : new byte[] { 255, 255, 255, 255 }).ToArray();
            bitmap.PixelBuffer.AsStream().Write(pixels, 0, pixels.Length);

            // Width 16 halves the bitmap to one row of 16 pixels, hence height 1,0 and the single
            // row 0xFF 0x00.
            Assert.Equal(0, await printer.drawImage(bitmap, 0, 0, 16, false, false, 50));
            Assert.Equal(1004, await printer.drawImage((object)"not a bitmap", 0, 0, 8, false, false, 50));
            Assert.Equal(1004, await printer.drawImage(bitmap, 0, 0, 0, false, false, 50));
            var expected = new byte[] { 0x4C, 0x44, 0, 0, 0, 0, 2, 0, 1, 0, 0xFF, 0x00, 0x0D, 0x0A };
            Assert.Equal(expected, await Helpers.SinceAsync(standIn, before, expected.Length));
        }

        [Fact]
        public async Task LabelDrawImageFileChecksThenSendsTheImage()
        {
            using var standIn = Helpers.StartStandIn("label");
            var printer = await Helpers.OpenAsync<MPosControllerLabelPrinter>(standIn, MPosDeviceType.LabelPrinter);
            var closed = (MPosControllerLabelPrinter)new MPosDeviceFactoryImplementation().createDevice(MPosDeviceType.LabelPrinter);
            int before = await openedAtAsync(standIn, System.Text.Encoding.ASCII.GetBytes("CB@^PI0\r\n"));
            string jpg = Images.Write(".jpeg", 16, 8, (x, y) => (byte)(x < 8 ? 0 : 255));

            Assert.Equal(1010, await closed.drawImageFile(jpg, 50, 0, 0, 16, false, false));
            Assert.Equal(1004, await printer.drawImageFile(jpg, 50, 0, 0, 0, false, false));
            await Assert.ThrowsAsync<Exception>(() => printer.drawImageFile("label.txt", 50, 0, 0, 16, false, false));
            await Assert.ThrowsAsync<FileNotFoundException>(() => printer.drawImageFile(jpg + ".missing.jpg", 50, 0, 0, 16, false, false));
            // drawImageFile takes brightness before x and y. Width 8 scales 16 by 8 to 8 by 4, so
            // each of the four rows is one byte 0xF0 (left half black), sent at x 5 and y 6.
            Assert.Equal(0, await printer.drawImageFile(jpg, 50, 5, 6, 8, false, false));
            var expected = new byte[] { 0x4C, 0x44, 5, 0, 6, 0, 1, 0, 4, 0, 0xF0, 0xF0, 0xF0, 0xF0, 0x0D, 0x0A };
            Assert.Equal(expected, await Helpers.SinceAsync(standIn, before, expected.Length));
        }
    }
}
