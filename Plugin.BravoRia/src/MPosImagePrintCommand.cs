/*
 * Turns an image into printer command bytes. Image files come from a download into the temporary
 * folder, from a bitmap saved there, or from the caller. getResizedPixelData decodes a file into
 * 4-byte-per-pixel Bgra8 data and writes the resulting width and height into the caller's array.
 * Those two numbers must be passed, unchanged, to a command builder together with the pixels.
 * getDitherImage optionally brightens, grays and error-diffuses the pixels, then packs them into
 * one bit per pixel in rows padded to whole bytes. Each builder wraps those rows in its own
 * header, and two of them run-length code them with compressData.
 */
using System;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Plugin.BravoRia.Abstractions;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.Graphics.Imaging;

namespace Plugin.BravoRia
{
    /// <summary>
    /// Has no fields and every member is static, so the only state shared between calls is the
    /// caller's pixel array, which dithering rewrites in place, and files in the app's temporary
    /// folder.
    /// </summary>
    internal class MPosImagePrintCommand
    {
        /// <summary>
        /// Decodes the file with the given decoder and scales it to targetWidth, keeping the aspect
        /// ratio. It returns straight-alpha Bgra8 bytes, 4 per pixel, row by row. imageSize needs
        /// at least two elements and receives the width and height of the returned data. Any
        /// exception is logged and yields null.
        /// </summary>
        public static async Task<byte[]> getResizedPixelData(StorageFile file, Guid decoderId, int targetWidth, uint[] imageSize)
        {
            MPosDebug.WriteLine("getResizedPixelData : START");

            byte[] pixelImage = null;

            try
            {
                using (IRandomAccessStream fileStream = await file.OpenAsync(FileAccessMode.Read))
                {
                    uint resizeWidth = 0;
                    uint resizeHeight = 0;
                    BitmapDecoder decoder = await BitmapDecoder.CreateAsync(decoderId, fileStream);

                    // A targetWidth of -2 keeps the decoded size unchanged and skips scaling.
                    if (targetWidth is -2)
                    {
                        resizeWidth = decoder.PixelWidth;
                        resizeHeight = decoder.PixelHeight;
                    }
                    else
                    {
                        resizeWidth = (uint)targetWidth;
                        // Height follows the aspect ratio with integer division, which truncates:
                        // 1000x600 scaled to width 576 gives 600*576/1000 = 345.6, stored as 345.
                        resizeHeight = (decoder.PixelHeight * resizeWidth) / decoder.PixelWidth;
                    }

                    // These are written before the pixels are fetched, so if GetPixelDataAsync
                    // fails, imageSize already holds the computed size while the method returns
                    // null.
                    imageSize[0] = resizeWidth;
                    imageSize[1] = resizeHeight;

                    BitmapTransform transform = new BitmapTransform()
                    {
                        ScaledWidth = resizeWidth,
                        ScaledHeight = resizeHeight
                    };
                    MPosDebug.WriteLine("getResizedPixelData : decoder.PixelWidth = " + decoder.PixelWidth.ToString());
                    MPosDebug.WriteLine("getResizedPixelData : decoder.PixelHeight = " + decoder.PixelHeight.ToString());

                    MPosDebug.WriteLine("getResizedPixelData : resizeWidth = " + resizeWidth.ToString());
                    MPosDebug.WriteLine("getResizedPixelData : resizeHeight = " + resizeHeight.ToString());

                    // Bgra8 fixes the layout that the dithering and packing code index into: 4
                    // bytes per pixel, with the fourth byte (alpha) never read there. EXIF
                    // rotation is ignored, so pixels come out in stored orientation.
                    PixelDataProvider pixelProvider = await decoder.GetPixelDataAsync(
                                            BitmapPixelFormat.Bgra8,
                                            BitmapAlphaMode.Straight,
                                            transform,
                                            ExifOrientationMode.IgnoreExifOrientation,
                                            ColorManagementMode.DoNotColorManage);

                    // Takes the pixel array out of the provider; its length is 4 * resizeWidth *
                    // resizeHeight.
                    pixelImage = pixelProvider.DetachPixelData();
                }
            }
            catch (Exception ex1)
            {
                // The exception is swallowed, so callers must check for a null result rather than
                // catch.
                MPosDebug.WriteLine("getResizedPixelData : Exception Code = 0x" + ex1.HResult.ToString("X2"));
                MPosDebug.WriteLine("getResizedPixelData : Exception = " + ex1.ToString());
            }

            MPosDebug.WriteLine("getResizedPixelData : END");

            return pixelImage;
        }

        /// <summary>
        /// Downloads the URI into the app's temporary folder under the URI's last path segment and
        /// returns the full local path. It returns an empty string if the download, the file
        /// creation or the copy throws.
        /// </summary>
        public static async Task<string> createImageFileFromURL(string uriString)
        {
            MPosDebug.WriteLine("createImageFileFromURL : UriString = " + uriString);

            string fileName = "";

            try
            {
                using (System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient())
                {
                    System.IO.Stream downloadStream = await httpClient.GetStreamAsync(new Uri(uriString));

                    // Reverses the string, keeps the part before the first '/' and reverses it
                    // back, which yields the text after the last '/': a URI ending in
                    // "img/logo.png" gives "logo.png".
                    char[] charArray = uriString.ToCharArray();
                    Array.Reverse(charArray);
                    uriString = new string(charArray);
                    charArray = uriString.Split('/')[0].ToCharArray();
                    Array.Reverse(charArray);
                    fileName = new string(charArray);
                    MPosDebug.WriteLine("createImageFileFromURL : fileName = " + fileName);

                    MPosDebug.WriteLine("createImageFileFromURL : TemporaryFolder.Path = " + ApplicationData.Current.TemporaryFolder.Path);
                    // ReplaceExisting makes a second download with the same last segment overwrite
                    // the earlier file instead of failing.
                    StorageFile file = await ApplicationData.Current.TemporaryFolder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);

                    using (System.IO.Stream writeStream = await file.OpenStreamForWriteAsync())
                    {
                        await downloadStream.CopyToAsync(writeStream);
                    }
                }
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("createImageFileFromURL : ex = " + ex.ToString());
                // Every failure path returns "" rather than null.
                return "";
            }

            // The path is built from the folder path and the same fileName used to create the
            // file, joined with a backslash.
            return ApplicationData.Current.TemporaryFolder.Path + "\\" + fileName;
        }

        /// <summary>
        /// Encodes the bitmap's pixels with the chosen encoder into a file in the temporary folder
        /// and returns that file, or null if anything throws.
        /// </summary>
        public static async Task<StorageFile> writeableBitmapToStorageFile(Windows.UI.Xaml.Media.Imaging.WriteableBitmap writeableBitmap, Guid encoderId)
        {
            MPosDebug.WriteLine("writeableBitmapToStorageFile : START");
            MPosDebug.WriteLine("writeableBitmapToStorageFile : encoderId = " + encoderId.ToString());

            StorageFile file = null;

            // The name is fixed and has no extension, so each call overwrites the previous result;
            // a file still in use from an earlier call is replaced.
            string fileName = "tempImgFile";

            try
            {
                MPosDebug.WriteLine("writeableBitmapToStorageFile : TemporaryFolder.Path = " + ApplicationData.Current.TemporaryFolder.Path);
                file = await ApplicationData.Current.TemporaryFolder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);

                using (IRandomAccessStream stream = await file.OpenAsync(FileAccessMode.ReadWrite))
                {
                    MPosDebug.WriteLine("writeableBitmapToStorageFile : writeableBitmap.PixelWidth = " + writeableBitmap.PixelWidth); // (int) Width of the WriteableBitmap
                    MPosDebug.WriteLine("writeableBitmapToStorageFile : writeableBitmap.PixelHeight = " + writeableBitmap.PixelHeight); // (int) Height of the WriteableBitmap

                    BitmapEncoder encoder = await BitmapEncoder.CreateAsync(encoderId, stream);
                    // The pixel buffer is read whole; its length is expected to be 4 * PixelWidth
                    // * PixelHeight to match the Bgra8 format given to SetPixelData.
                    Stream pixelStream = writeableBitmap.PixelBuffer.AsStream();
                    byte[] pixels = new byte[pixelStream.Length];
                    await pixelStream.ReadAsync(pixels, 0, pixels.Length);

                    // Alpha is ignored on encode and the resolution is set to 96 DPI in both
                    // directions.
                    encoder.SetPixelData(BitmapPixelFormat.Bgra8,
                                    BitmapAlphaMode.Ignore,
                                    (uint)writeableBitmap.PixelWidth,
                                    (uint)writeableBitmap.PixelHeight,
                                    96.0,
                                    96.0,
                                    pixels);
                    await encoder.FlushAsync();
                }
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("writeableBitmapToStorageFile : Exception Code = 0x" + ex.HResult.ToString("X2"));
                MPosDebug.WriteLine("writeableBitmapToStorageFile : Exception = " + ex.ToString());
                // Clears the reference so that a partly written file is not returned after a
                // failure.
                file = null;
            }

            MPosDebug.WriteLine("writeableBitmapToStorageFile : END");

            return file;
        }

        /// <summary>
        /// Counts how many consecutive bytes from dwCurrentPos equal byCode, stopping at the first
        /// different byte, at index dwRemainDataLength, or at 255. For example, {0,0,0,7} with
        /// byCode 0 from position 0 gives 3. Callers pass a position that already holds byCode, so
        /// the result is at least 1.
        /// </summary>
        public static uint compressData(byte byCode, byte[] pSourceData, uint dwCurrentPos, uint dwRemainDataLength)
        {
            uint dwCompDataLength = 0;

            uint i = 0;

            // The bound is an absolute end index into pSourceData, not a length counted from
            // dwCurrentPos; getRleCmd relies on this to stop runs at the end of a chunk.
            for (i = dwCurrentPos; i < dwRemainDataLength; i++)
            {
                if (pSourceData[i] != byCode)
                {
                    break;
                }
                else
                {
                    dwCompDataLength++;
                    // The cap keeps the count within the single byte the callers write it into;
                    // longer runs are emitted as several pairs.
                    if (dwCompDataLength == 0XFF)
                    {
                        break;
                    }
                }
            }

            return dwCompDataLength;
        }

        /// <summary>
        /// Adds 0.5 away from zero; callers then cast to byte, and the truncation completes the
        /// rounding for positive values: 127.6 becomes 128.1, then 128.
        /// </summary>
        private static double Round(double value)
        {
            return value + (value > 0 ? 0.5 : -0.5);
        }

        /// <summary>
        /// Works on channel bytes 0 to 2 of every 4-byte pixel in place, in three passes. It
        /// brightens, then replaces each pixel with the average of its three channels, then applies
        /// Floyd–Steinberg error diffusion to 0/255. pixelImg must hold at least 4 * width * height
        /// bytes.
        /// </summary>
        private static void applyDitherAlgorithm(byte[] pixelImg, uint width, uint height)
        {
            MPosDebug.WriteLine("applyDitherAlgorithm : START");
            MPosDebug.WriteLine("applyDitherAlgorithm : width = " + width.ToString() + ", height = " + height.ToString());

            // A percentage of full scale: 255 * 15 / 100 = 38.25 is added to every channel.
            double brightOffset = 15;

            long dwWidth = (long)width;
            long dwHeight = (long)height;

            int y, x;

            for (y = 0; y < dwHeight; y++)
            {
                for (x = 0; x < dwWidth; x++)
                {
                    int r = pixelImg[(4 * (x + dwWidth * y))];
                    int g = pixelImg[(4 * (x + dwWidth * y)) + 1];
                    int b = pixelImg[(4 * (x + dwWidth * y)) + 2];

                    // The int cast truncates the sum and values above 255 are clamped: 220 + 38.25
                    // = 258.25, then 258, then 255.
                    r = (int)(pixelImg[(4 * (x + dwWidth * y))] + ((255 * brightOffset) / 100));
                    g = (int)(pixelImg[(4 * (x + dwWidth * y)) + 1] + ((255 * brightOffset) / 100));
                    b = (int)(pixelImg[(4 * (x + dwWidth * y)) + 2] + ((255 * brightOffset) / 100));

                    pixelImg[(4 * (x + dwWidth * y))] = (byte)((r <= 255) ? r : 255);
                    pixelImg[(4 * (x + dwWidth * y)) + 1] = (byte)((g <= 255) ? g : 255);
                    pixelImg[(4 * (x + dwWidth * y)) + 2] = (byte)((b <= 255) ? b : 255);
                }
            }

            float grayValue;

            for (y = 0; y < dwHeight; y++)
            {
                for (x = 0; x < dwWidth; x++)
                {
                    byte oldR = pixelImg[(4 * (x + dwWidth * y))];
                    byte oldG = pixelImg[(4 * (x + dwWidth * y)) + 1];
                    byte oldB = pixelImg[(4 * (x + dwWidth * y)) + 2];

                    // The integer division truncates before the float is stored: (100 + 101 + 103)
                    // / 3 = 101. Rounding a whole number adds 0.5, and the byte cast drops it
                    // again, so the value is unchanged.
                    grayValue = (int)((oldR + oldG + oldB) / 3);

                    pixelImg[(4 * (x + dwWidth * y))] = (byte)MPosImagePrintCommand.Round(grayValue);
                    pixelImg[(4 * (x + dwWidth * y)) + 1] = (byte)MPosImagePrintCommand.Round(grayValue);
                    pixelImg[(4 * (x + dwWidth * y)) + 2] = (byte)MPosImagePrintCommand.Round(grayValue);
                }
            }

            long new_pixel = 0;
            long quant_error = 0;
            float dither_val;
            float pixel_val;

            // Diffusion reads and writes only channel byte 0. The other two channels of a pixel
            // are overwritten once that pixel itself is processed, so the threshold always sees
            // the error already pushed in from earlier pixels.
            for (y = 0; y < dwHeight; y++)
            {
                for (x = 0; x < dwWidth; x++)
                {
                    int r = 0;  // R: 0, G: 1, B: 2
                    var old_pixel = pixelImg[(4 * (x + dwWidth * y)) + r];

                    // A mid-point threshold: 0 to 127 becomes 0 and 128 to 255 becomes 255.
                    if (old_pixel < 128) new_pixel = 0; else new_pixel = 255;

                    // The error is positive when a pixel is forced to 0 and negative when it is
                    // forced to 255, so neighbors are pushed lighter or darker to compensate.
                    quant_error = old_pixel - new_pixel;

                    pixelImg[(4 * (x + dwWidth * y)) + r] = (byte)new_pixel;

                    // With an old value of 100 (error 100), the right neighbor gains 7/16 * 100 =
                    // 43.75. A neighbor of 90 becomes 133.75, then Round gives 134.25, stored as
                    // 134. Results are clamped to 0 to 255.
                    if (x + 1 < dwWidth)
                    {
                        dither_val = (float)((7.0 / 16) * quant_error);
                        pixel_val = pixelImg[(4 * ((x + 1) + dwWidth * y)) + r] + dither_val;
                        if (pixel_val < 0)
                            pixelImg[(4 * ((x + 1) + dwWidth * y)) + r] = 0;
                        else if (pixel_val >= 0 && pixel_val < 255)
                            pixelImg[(4 * ((x + 1) + dwWidth * y)) + r] = (byte)MPosImagePrintCommand.Round(pixel_val);
                        else
                            pixelImg[(4 * ((x + 1) + dwWidth * y)) + r] = 255;
                    }

                    // The below-left share needs both a next row and a column to the left, so it
                    // is skipped for pixels in the first column and the last row.
                    if (y + 1 < dwHeight && x - 1 >= 0)
                    {
                        dither_val = (float)((3.0 / 16) * quant_error);
                        pixel_val = pixelImg[(4 * ((x - 1) + dwWidth * (y + 1))) + r] + dither_val;
                        if (pixel_val < 0)
                            pixelImg[(4 * ((x - 1) + dwWidth * (y + 1))) + r] = 0;
                        else if (pixel_val >= 0 && pixel_val < 255)
                            pixelImg[(4 * ((x - 1) + dwWidth * (y + 1))) + r] = (byte)MPosImagePrintCommand.Round(pixel_val);
                        else
                            pixelImg[(4 * ((x - 1) + dwWidth * (y + 1))) + r] = 255;
                    }

                    // The shares 7, 3, 5 and 1 sixteenths add up to the whole error, so the
                    // image's overall darkness is kept apart from clamping.
                    if (y + 1 < dwHeight)
                    {
                        dither_val = (float)((5.0 / 16) * quant_error);
                        pixel_val = pixelImg[(4 * (x + dwWidth * (y + 1))) + r] + dither_val;
                        if (pixel_val < 0)
                            pixelImg[(4 * (x + dwWidth * (y + 1))) + r] = 0;
                        else if (pixel_val >= 0 && pixel_val < 255)
                            pixelImg[(4 * (x + dwWidth * (y + 1))) + r] = (byte)MPosImagePrintCommand.Round(pixel_val);
                        else
                            pixelImg[(4 * (x + dwWidth * (y + 1))) + r] = 255;
                    }

                    if (y + 1 < dwHeight && x + 1 < dwWidth)
                    {
                        dither_val = (float)((1.0 / 16) * quant_error);
                        pixel_val = pixelImg[(4 * ((x + 1) + dwWidth * (y + 1))) + r] + dither_val;
                        if (pixel_val < 0)
                            pixelImg[(4 * ((x + 1) + dwWidth * (y + 1))) + r] = 0;
                        else if (pixel_val >= 0 && pixel_val < 255)
                            pixelImg[(4 * ((x + 1) + dwWidth * (y + 1))) + r] = (byte)MPosImagePrintCommand.Round(pixel_val);
                        else
                            pixelImg[(4 * ((x + 1) + dwWidth * (y + 1))) + r] = 255;
                    }

                    // All three channels get the 0/255 result, so getDitherImage's test on three
                    // channels decides on the dithered value alone.
                    pixelImg[(4 * (x + dwWidth * y)) + r] = (byte)new_pixel;
                    pixelImg[(4 * (x + dwWidth * y)) + 1] = (byte)new_pixel;
                    pixelImg[(4 * (x + dwWidth * y)) + 2] = (byte)new_pixel;
                }
            }

            MPosDebug.WriteLine("applyDitherAlgorithm : END");
        }

        /// <summary>
        /// Produces a 1-bit image of height rows, each (width + 7) / 8 bytes, most significant bit
        /// first, where 1 marks a dark pixel. Dithering, when enabled, changes pixelImg itself, so
        /// the caller's array is not preserved.
        /// </summary>
        private static byte[] getDitherImage(byte[] pixelImg, uint width, uint height, uint brightnessLevel, bool isDithering = true)
        {
            uint i = 0;

            uint pos = 0;

            uint dwWidth = width;
            uint dwHeight = height;

            uint bufferSize = 0;

            uint index = 0;
            byte bit = 0;

            byte shiftVal = 0;

            byte[] imgBuffer = null;

            MPosDebug.WriteLine("getDitherImage : START");
            MPosDebug.WriteLine("getDitherImage : width = " + width.ToString() + ", height = " + height.ToString());
            MPosDebug.WriteLine("getDitherImage : brightnessLevel = " + brightnessLevel.ToString() + ", isDithering = " + isDithering.ToString());

            // Skipped when isDithering is false, so the plain threshold below works directly on
            // the colored pixels.
            if (isDithering is true) applyDitherAlgorithm(pixelImg, width, height);

            // Converts a percentage into a 0 to 255 threshold with integer math: 50 gives 12750 /
            // 100 = 127.
            brightnessLevel = (brightnessLevel * 255) / 100;
            MPosDebug.WriteLine("getDitherImage : brightnessLevel = " + brightnessLevel.ToString());

            // Rounds the row width up to whole bytes: width 10 gives 1 + 1 = 2 bytes per row.
            bufferSize = (dwWidth / 8) + (uint)((dwWidth % 8) == 0 ? 0 : 1);
            imgBuffer = new byte[dwHeight * bufferSize];

            for (i = 0; i < dwHeight; i++)
            {
                uint j = 0;

                for (uint x = 0; x < dwWidth; x++)
                {
                    pos = (4 * (x + dwWidth * i));

                    // A pixel is left blank (0) only when all three channel bytes are above the
                    // threshold; a single dark channel sets the bit. After dithering, with all
                    // channels at 0 or 255, any threshold below 255 separates them cleanly.
                    if ((pixelImg[pos] > brightnessLevel) &&
                        (pixelImg[pos + 1] > brightnessLevel) &&
                        (pixelImg[pos + 2] > brightnessLevel))
                    {
                        bit = 0;
                    }
                    else
                    {
                        bit = 1;
                    }

                    // Pixel 0 of each group of eight goes into bit 7: for width 10, pixels 8 and 9
                    // fill bits 7 and 6 of the row's second byte, and the other six bits stay 0.
                    shiftVal = (byte)(7 - (x % 8));
                    // Adding into the byte works because each bit is set at most once and a new
                    // array starts zeroed.
                    imgBuffer[index] += (byte)(bit << shiftVal);

                    if (j == 7)
                    {
                        index++;
                        j = 0;
                    }
                    else j++;
                }
                // A row that ends partway through a byte still advances index, so every row starts
                // on a byte boundary and index ends at height * bufferSize.
                if (j != 0) index++;
            }

            MPosDebug.WriteLine("getDitherImage : imgBuffer length = " + imgBuffer.Length.ToString());
            MPosDebug.WriteLine("getDitherImage : END");

            return imgBuffer;
        }

        /// <summary>
        /// Builds an "LD" command: 10 header bytes followed by the packed 1-bit rows unchanged.
        /// Position, bytes per row and row count are each stored as 16-bit little-endian values.
        /// </summary>
        public static byte[] getLabelLDCmd(byte[] pixelImg, uint xPos, uint yPos, uint width, uint height, uint brightnessLevel, bool isDithering = true)
        {
            uint dwWidth = width;
            uint dwHeight = height;

            uint bufferSize = 0;
            uint i = 0;

            byte[] imgBuffer = null;
            byte[] outBuffer = null;

            bufferSize = (dwWidth / 8) + (uint)((dwWidth % 8) == 0 ? 0 : 1);

            MPosDebug.WriteLine("getLabelLDCmd : START");
            MPosDebug.WriteLine("getLabelLDCmd : xPos = " + xPos.ToString() + ", yPos = " + yPos.ToString());
            MPosDebug.WriteLine("getLabelLDCmd : width = " + width.ToString() + ", height = " + height.ToString());

            imgBuffer = getDitherImage(pixelImg, width, height, brightnessLevel, isDithering);

            MPosDebug.WriteLine("getLabelLDCmd : imgBuffer.Length = " + imgBuffer.Length.ToString());

            if (imgBuffer is null)
            {
                MPosDebug.WriteLine("getLabelLDCmd : END");
                return null;
            }

            if (xPos < 0) xPos = 0;
            if (yPos < 0) yPos = 0;

            // The buffer holds exactly the 10 header bytes and the image bytes, so nothing is
            // copied out of range.
            outBuffer = new byte[imgBuffer.Length + 10];

            outBuffer[i++] = 0x4c;
            outBuffer[i++] = 0x44;
            // Low byte first, then high: xPos 300 is written as 0x2C, 0x01.
            outBuffer[i++] = (byte)((uint)(xPos % 0X100));
            outBuffer[i++] = (byte)((uint)(xPos / 0x100));
            outBuffer[i++] = (byte)((uint)(yPos % 0X100));
            outBuffer[i++] = (byte)((uint)(yPos / 0x100));
            // This field is bytes per row, not pixels: width 203 gives 26.
            outBuffer[i++] = (byte)(bufferSize % 0X100);
            outBuffer[i++] = (byte)(bufferSize / 0x100);
            outBuffer[i++] = (byte)(dwHeight % 0X100);
            outBuffer[i++] = (byte)(dwHeight / 0x100);

            for (i = 0; i < imgBuffer.Length; i++)
            {
                outBuffer[i + 10] = imgBuffer[i];
            }
            // i equals imgBuffer.Length after the loop, so this keeps the length at image bytes
            // plus 10.
            Array.Resize(ref outBuffer, (int)(i + 10));

            MPosDebug.WriteLine("getLabelLDCmd : outBuffer length = " + outBuffer.Length.ToString());
            MPosDebug.WriteLine("getLabelLDCmd : END");

            return outBuffer;
        }

        /// <summary>
        /// Builds an "LCR" command: a 12-byte header, then the packed rows run-length coded. A 0x00
        /// or 0xFF byte is always followed by a count of how many times it repeats, from 1 to 255;
        /// any other byte is written once as it is.
        /// </summary>
        public static byte[] getLabelRleCmd(byte[] pixelImg, uint xPos, uint yPos, uint width, uint height, uint brightnessLevel, bool isDithering = true)
        {
            uint dwWidth = width;
            uint dwHeight = height;

            uint bufferSize = 0;
            uint i = 0;

            byte[] imgBuffer = null;
            byte[] outBuffer = null;

            bufferSize = (dwWidth / 8) + (uint)((dwWidth % 8) == 0 ? 0 : 1);

            MPosDebug.WriteLine("getLabelRleCmd : START");
            MPosDebug.WriteLine("getLabelRleCmd : xPos = " + xPos.ToString() + ", yPos = " + yPos.ToString());
            MPosDebug.WriteLine("getLabelRleCmd : width = " + width.ToString() + ", height = " + height.ToString());

            imgBuffer = getDitherImage(pixelImg, width, height, brightnessLevel, isDithering);

            MPosDebug.WriteLine("getLabelRleCmd : imgBuffer.Length = " + imgBuffer.Length.ToString());

            if (imgBuffer is null)
            {
                MPosDebug.WriteLine("getLabelRleCmd : END");
                return null;
            }

            if (xPos < 0) xPos = 0;
            if (yPos < 0) yPos = 0;

            // Starts with room for the header plus one output byte per image byte; runs of two or
            // more shrink the output, and single 0/255 bytes grow it.
            outBuffer = new byte[imgBuffer.Length + 12];

            outBuffer[i++] = 0x4c;      // L
            outBuffer[i++] = 0x43;      // C
            outBuffer[i++] = 0x52;      // R
            outBuffer[i++] = 0x00;      // Version
            outBuffer[i++] = (byte)((uint)(xPos % 0X100));
            outBuffer[i++] = (byte)((uint)(xPos / 0x100));
            outBuffer[i++] = (byte)((uint)(yPos % 0X100));
            outBuffer[i++] = (byte)((uint)(yPos / 0x100));
            outBuffer[i++] = (byte)(bufferSize % 0X100);
            outBuffer[i++] = (byte)(bufferSize / 0x100);
            outBuffer[i++] = (byte)(dwHeight % 0X100);
            outBuffer[i++] = (byte)(dwHeight / 0x100);


            for (uint p = 0; p < imgBuffer.Length; p++)
            {
                byte curColor = imgBuffer[p];

                // Runs may continue across row boundaries because the packed rows are scanned as
                // one continuous array.
                if (curColor == 0 || curColor == 255)
                {
                    uint dwCompDataLength = compressData(curColor, imgBuffer, p, (uint)imgBuffer.Length);
                    // A run of one takes two output bytes for one input byte, so the buffer grows
                    // by one to keep room for the rest of the data.
                    if (dwCompDataLength == 1)
                    {
                        byte[] tempBuffer = new byte[outBuffer.Length + 1];
                        Buffer.BlockCopy(outBuffer, 0, tempBuffer, 0, outBuffer.Length);
                        outBuffer = tempBuffer;
                    }

                    outBuffer[i++] = curColor;
                    outBuffer[i++] = (byte)(dwCompDataLength);
                    // Together with the loop's own increment, p lands on the first byte after the
                    // run: a run of 3 at p = 10 resumes at 13.
                    p += dwCompDataLength - 1;
                }
                else
                {
                    outBuffer[i++] = curColor;
                }
            }
            // Trims the unused space left after runs of two or more.
            Array.Resize(ref outBuffer, (int)(i));

            MPosDebug.WriteLine("getLabelRleCmd : outBuffer length = " + outBuffer.Length.ToString());
            MPosDebug.WriteLine("getLabelRleCmd : END");

            return outBuffer;
        }

        /// <summary>
        /// Builds a printer-ready byte stream. It starts with a three-byte alignment prefix, then
        /// adds one run-length coded block per group of up to 100 rows. Each block has a 12-byte
        /// header and ends with a 5-byte trailer. The coding matches getLabelRleCmd, except that
        /// runs never cross a block.
        /// </summary>
        public static byte[] getRleCmd(byte[] pixelImg, uint width, uint height, uint brightnessLevel, int alignment, bool isDithering = true)
        {
            uint maxLine = 100;         // Max line per command length
            uint headerSize = 12;       // ESC GS VERSION xOffset yOffset xSize ySize
            uint commandLength = 5;     // pixel print command length

            uint dwWidth = width;
            uint dwHeight = height;
            uint dwLine = dwHeight;
            uint dwMaxLine = maxLine;

            // Number of blocks, rounded up: height 250 gives 2 + 1 = 3 blocks of 100, 100 and 50
            // rows.
            uint totalCnt = dwLine / dwMaxLine + (uint)((dwLine % dwMaxLine) == 0 ? 0 : 1);

            MPosDebug.WriteLine("getRleCmd : START");
            MPosDebug.WriteLine("getRleCmd : width = " + width.ToString() + ", height = " + height.ToString());
            MPosDebug.WriteLine("getRleCmd : brightnessLevel = " + brightnessLevel.ToString() + ", alignment = " + alignment.ToString());

            uint lineSize = (dwWidth / 8) + (uint)((dwWidth % 8) == 0 ? 0 : 1);
            // Initial capacity is every block's header and trailer plus one byte per image byte;
            // the in-loop growth covers single-byte runs.
            int size = (int)(headerSize + commandLength) * (int)totalCnt + (int)(lineSize * dwHeight);

            uint remainLine = dwLine;
            uint totalLine = 0;
            uint pos = 0;
            byte[] tempBuffer = new byte[size];

            byte[] pBuffer = getDitherImage(pixelImg, width, height, brightnessLevel, isDithering);

            uint remainBuffer = (uint)pBuffer.Length;

            while (remainLine > 0)
            {
                uint curLine = remainLine > maxLine ? maxLine : remainLine;

                tempBuffer[pos++] = 0x08;
                tempBuffer[pos++] = 0x43;       // C
                tempBuffer[pos++] = 0x52;       // R

                tempBuffer[pos++] = 0x00;       // <Version>
                tempBuffer[pos++] = 0x00;       // <Reseved>
                tempBuffer[pos++] = 0x00;       // <Reseved>
                tempBuffer[pos++] = 0x00;       // <Reseved>
                tempBuffer[pos++] = 0x00;       // <Reseved>

                // Width is written in pixels rounded up to whole bytes (lineSize * 8): width 203
                // is sent as 208, low byte first.
                tempBuffer[pos++] = (byte)(lineSize * 8 % 0x100);
                tempBuffer[pos++] = (byte)(lineSize * 8 / 0x100);

                tempBuffer[pos++] = (byte)(curLine % 0x100);
                tempBuffer[pos++] = (byte)(curLine / 0x100);

                // The end index of this block inside the packed image, used both as the loop bound
                // and as compressData's stop index.
                uint curDataSize = lineSize * (totalLine + curLine);
                uint compSize = 0;

                for (uint p = totalLine * lineSize; p < curDataSize; p++)
                {
                    byte curColor = pBuffer[p];

                    if (curColor == 0 || curColor == 255)
                    {
                        // Passing curDataSize keeps a run inside the current block, so every block
                        // can be decoded without the next one.
                        compSize = compressData(curColor, pBuffer, p, curDataSize);
                        if (compSize == 1)
                        {
                            byte[] tempBufferCpy = new byte[tempBuffer.Length + 1];
                            System.Buffer.BlockCopy(tempBuffer, 0, tempBufferCpy, 0, tempBuffer.Length);
                            tempBuffer = tempBufferCpy;
                        }

                        tempBuffer[pos++] = curColor;
                        tempBuffer[pos++] = (byte)(compSize);
                        // Moves p to the last byte of the run so that the loop increment lands on
                        // the next unread byte.
                        p += compSize - 1;
                    }
                    else
                    {
                        tempBuffer[pos++] = curColor;
                    }
                }

                remainLine = remainLine - curLine;
                totalLine = totalLine + curLine;

                // Written after the counters move on, so the trailer closes the block whose data
                // was just written.
                tempBuffer[pos++] = 0x08;
                tempBuffer[pos++] = 0x43;       // C
                tempBuffer[pos++] = 0x52;       // R

                tempBuffer[pos++] = 0xff;       // <Version>
                tempBuffer[pos++] = 0x00;       // <X-Offset>
            }

            // 0x1B 0x61 is the ESC/POS "ESC a" justification command; its third byte selects left
            // (0), center (1) or right (2).
            byte[] alignmentCmd = new byte[] { 0x1b, 0x61, 0x00 };
            byte[] command = new byte[pos + alignmentCmd.Length];

            switch (alignment)
            {
                case (int)MPosAlignment.MPosAlignmentLeft:
                    alignmentCmd[2] = 0x00;
                    break;
                case (int)MPosAlignment.MPosAlignmentCenter:
                    alignmentCmd[2] = 0x01;
                    break;
                case (int)MPosAlignment.MPosAlignmentRight:
                    alignmentCmd[2] = 0x02;
                    break;
                // An unknown alignment leaves three zero bytes at the front of the command instead
                // of a justification command.
                default:
                    alignmentCmd[0] = 0x00;
                    alignmentCmd[1] = 0x00;
                    break;
            }

            Buffer.BlockCopy(alignmentCmd, 0, command, 0, alignmentCmd.Length);
            // Only the pos bytes actually written are copied, so the unused capacity of tempBuffer
            // is dropped.
            Buffer.BlockCopy(tempBuffer, 0, command, alignmentCmd.Length, (int)pos);

            MPosDebug.WriteLine("getRleCmd : outBuffer length = " + command.Length.ToString());
            MPosDebug.WriteLine("getRleCmd : END");

            return command;
        }

        /// <summary>
        /// Builds an ESC/POS "GS v 0" raster stream with the same alignment prefix as getRleCmd.
        /// The packed rows are sent uncompressed, in blocks of up to 100 rows, each with an 8-byte
        /// header giving bytes per row and row count.
        /// </summary>
        public static byte[] getGSv0Cmd(byte[] pixelImg, uint width, uint height, uint brightnessLevel, int alignment, bool isDithering = true)
        {
            uint maxLine = 100;             // Max line per command length
            uint headerSize = 12;           // ESC GS VERSION xOffset yOffset xSize ySize

            uint dwWidth = width;
            uint dwHeight = height;
            uint dwLine = dwHeight;
            uint dwMaxLine = maxLine;

            uint totalCnt = dwLine / dwMaxLine + (uint)((dwLine % dwMaxLine) == 0 ? 0 : 1);

            MPosDebug.WriteLine("getGSv0Cmd : START");
            MPosDebug.WriteLine("getGSv0Cmd : width = " + width.ToString() + ", height = " + height.ToString());
            MPosDebug.WriteLine("getGSv0Cmd : brightnessLevel = " + brightnessLevel.ToString() + ", alignment = " + alignment.ToString());

            uint lineSize = (dwWidth / 8) + (uint)((dwWidth % 8) == 0 ? 0 : 1);
            // Sized with 12 header bytes per block, more than the 8 written, so the buffer never
            // overflows; the extra space is left out of the final copy.
            int size = (int)headerSize * (int)totalCnt + (int)(lineSize * dwHeight);

            uint remainLine = dwLine;
            uint totalLine = 0;
            uint pos = 0;
            byte[] tempBuffer = new byte[size];

            byte[] pBuffer = getDitherImage(pixelImg, width, height, brightnessLevel, isDithering);

            uint remainBuffer = (uint)pBuffer.Length;

            while (remainLine > 0)
            {
                uint curLine = remainLine > maxLine ? maxLine : remainLine;

                tempBuffer[pos++] = 0x1d;       // Gs
                tempBuffer[pos++] = 0x76;       // v
                tempBuffer[pos++] = 0x30;       // 0

                // Mode byte 0 is normal scale in the GS v 0 parameter layout.
                tempBuffer[pos++] = 0x00;       // <Version>

                // Unlike getRleCmd, the horizontal size here is in bytes per row: width 203 gives
                // 26, i.e. 0x1A, 0x00.
                tempBuffer[pos++] = (byte)(lineSize % 0x100);       // <Line Size Low byte>
                tempBuffer[pos++] = (byte)(lineSize / 0x100);       // <Line Size Hihg byte>

                tempBuffer[pos++] = (byte)(curLine % 0x100);       // <Line Count Low byte>
                tempBuffer[pos++] = (byte)(curLine / 0x100);       // <Line Count High byte>

                uint curDataSize = lineSize * (totalLine + curLine);

                // Copies this block's rows verbatim from the packed image, from the first byte of
                // row totalLine up to the block's end index.
                for (uint p = totalLine * lineSize; p < curDataSize; p++)
                {
                    tempBuffer[pos++] = pBuffer[p];
                }

                remainLine = remainLine - curLine;
                totalLine = totalLine + curLine;
            }

            byte[] alignmentCmd = new byte[] { 0x1b, 0x61, 0x00 };
            byte[] command = new byte[pos + alignmentCmd.Length];

            // Same mapping as in getRleCmd: left, center and right become 0, 1 and 2; anything
            // else becomes three zero bytes.
            switch (alignment)
            {
                case (int)MPosAlignment.MPosAlignmentLeft:
                    alignmentCmd[2] = 0x00;
                    break;
                case (int)MPosAlignment.MPosAlignmentCenter:
                    alignmentCmd[2] = 0x01;
                    break;
                case (int)MPosAlignment.MPosAlignmentRight:
                    alignmentCmd[2] = 0x02;
                    break;
                default:
                    alignmentCmd[0] = 0x00;
                    alignmentCmd[1] = 0x00;
                    break;
            }

            Buffer.BlockCopy(alignmentCmd, 0, command, 0, alignmentCmd.Length);
            // The output is the alignment prefix followed by exactly pos block bytes.
            Buffer.BlockCopy(tempBuffer, 0, command, alignmentCmd.Length, (int)pos);

            MPosDebug.WriteLine("getGSv0Cmd : outBuffer length = " + command.Length.ToString());
            MPosDebug.WriteLine("getGSv0Cmd : END");

            return command;
        }
    }
}
