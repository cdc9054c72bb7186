/*
 * Builds each test picture as a temporary file with a fresh GUID name. BMP and GIF bytes are
 * written by hand, while every other extension goes through SkiaSharp, which encodes PNG for .png
 * and JPEG for anything else.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SkiaSharp;

namespace Plugin.BravoRia.Tests
{
    /// <summary>
    /// Writes the small pictures the image tests print, in a temporary folder: gray(x, y) gives
    /// each pixel's gray level.
    /// </summary>
    internal static class Images
    {
        public static string Write(string extension, int width, int height, Func<int, int, byte> gray)
        {
            string path = Path.Combine(Path.GetTempPath(), "bravoria-test-" + Guid.NewGuid().ToString("N") + extension);
            byte[] data = extension switch
            {
                ".bmp" => bmp(width, height, gray),
                ".gif" => gif(width, height, gray),
                _ => skia(extension == ".png" ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, width, height, gray),
            };
            File.WriteAllBytes(path, data);
            return path;
        }

        private static byte[] skia(SKEncodedImageFormat format, int width, int height, Func<int, int, byte> gray)
        {
            using var bitmap = new SKBitmap(width, height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    bitmap.SetPixel(x, y, new SKColor(gray(x, y), gray(x, y), gray(x, y)));
            // Quality 100 is the least lossy JPEG setting.
            using var data = SKImage.FromBitmap(bitmap).Encode(format, 100);
            return data.ToArray();
        }

        /// <summary>
        /// 24-bit BMP, rows bottom up, each padded to 4 bytes.
        /// </summary>
        private static byte[] bmp(int width, int height, Func<int, int, byte> gray)
        {
            // The row length is rounded up to a multiple of 4: width 16 gives 48 bytes, and width
            // 2 gives 6, rounded up to 8.
            int row = (width * 3 + 3) / 4 * 4;
            var data = new MemoryStream();
            var writer = new BinaryWriter(data);
            writer.Write((byte)'B');
            writer.Write((byte)'M');
            // The file size is the 54-byte header (14 file bytes plus 40 info bytes) plus the
            // padded rows. 54 is also the pixel data offset written next but one.
            writer.Write(54 + row * height);
            writer.Write(0);
            writer.Write(54);
            writer.Write(40);
            writer.Write(width);
            writer.Write(height);
            writer.Write((short)1);
            writer.Write((short)24);
            // The 24 zeros fill the rest of the 40-byte info header: compression, image size,
            // resolution and color counts.
            writer.Write(new byte[24]);
            for (int y = height - 1; y >= 0; y--)
            {
                for (int x = 0; x < width; x++)
                    writer.Write(new[] { gray(x, y), gray(x, y), gray(x, y) });
                writer.Write(new byte[row - width * 3]);
            }
            return data.ToArray();
        }

        /// <summary>
        /// Black and white GIF. The LZW codes stay 3 bits wide: a clear code comes before every
        /// two pixels, so the code table never grows past 7.
        /// </summary>
        private static byte[] gif(int width, int height, Func<int, int, byte> gray)
        {
            var data = new List<byte>();
            data.AddRange(System.Text.Encoding.ASCII.GetBytes("GIF89a"));
            // Screen width and height are little-endian, and 0x80 turns on a global color table of
            // 2 entries (size bits 0), filled next with black then white.
            data.AddRange(new[] { (byte)width, (byte)(width >> 8), (byte)height, (byte)(height >> 8), (byte)0x80, (byte)0, (byte)0 });
            data.AddRange(new byte[] { 0, 0, 0, 255, 255, 255 });
            data.AddRange(new[] { (byte)0x2C, (byte)0, (byte)0, (byte)0, (byte)0, (byte)width, (byte)(width >> 8), (byte)height, (byte)(height >> 8), (byte)0 });
            var codes = new List<int>();
            for (int i = 0; i < width * height; i++)
            {
                // With the LZW minimum code size of 2 written below, 4 is the clear code and 5 the
                // end code.
                if (i % 2 == 0)
                    codes.Add(4);
                // Gray below 128 becomes color 0 (black); anything else becomes 1 (white).
                codes.Add(gray(i % width, i / width) < 128 ? 0 : 1);
            }
            codes.Add(5);
            var packed = new List<byte>();
            int bits = 0, count = 0;
            foreach (int code in codes)
            {
                // Codes pack least significant bit first. For example, a 16-by-2 picture has 16
                // clears, 32 pixels and one end: 49 codes or 147 bits, which fill 18 bytes and
                // leave 3 bits for a 19th.
                bits |= code << count;
                count += 3;
                while (count >= 8)
                {
                    packed.Add((byte)bits);
                    bits >>= 8;
                    count -= 8;
                }
            }
            if (count > 0)
                packed.Add((byte)bits);
            data.Add(2);
            // The data goes in sub-blocks of at most 255 bytes, each led by its length. The 0
            // after them ends the image data, and 0x3B ends the file.
            for (int i = 0; i < packed.Count; i += 255)
            {
                int size = Math.Min(255, packed.Count - i);
                data.Add((byte)size);
                data.AddRange(packed.GetRange(i, size));
            }
            data.Add(0);
            data.Add(0x3B);
            return data.ToArray();
        }
    }
}
