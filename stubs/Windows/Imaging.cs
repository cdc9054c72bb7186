// Stand-in for Windows.Graphics.Imaging (BitmapDecoder, BitmapEncoder): real decoding, scaling
// and encoding with SkiaSharp. A codec Skia lacks (TIFF and JPEG XR, and the BMP and GIF
// encoders) fails as an unsupported codec does. WriteableBitmap (Windows.UI.Xaml) is a plain
// holder of Bgra8 pixels.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using SkiaSharp;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Graphics.Imaging
{
    public enum BitmapPixelFormat
    {
        Bgra8 = 87,
    }

    public enum BitmapAlphaMode
    {
        Straight = 1,
        Ignore = 2,
    }

    public enum ExifOrientationMode
    {
        IgnoreExifOrientation = 0,
    }

    public enum ColorManagementMode
    {
        DoNotColorManage = 0,
    }

    public sealed class BitmapTransform
    {
        public uint ScaledWidth { get; set; }

        public uint ScaledHeight { get; set; }
    }

    public sealed class BitmapCodecInformation
    {
        public Guid CodecId { get; internal set; }
    }

    public sealed class PixelDataProvider
    {
        private readonly byte[] pixels;

        internal PixelDataProvider(byte[] pixels)
        {
            this.pixels = pixels;
        }

        public byte[] DetachPixelData() => pixels;
    }

    internal static class Codecs
    {
        public static readonly Dictionary<Guid, SKEncodedImageFormat> Decoders = new Dictionary<Guid, SKEncodedImageFormat>
        {
            { BitmapDecoder.BmpDecoderId, SKEncodedImageFormat.Bmp },
            { BitmapDecoder.PngDecoderId, SKEncodedImageFormat.Png },
            { BitmapDecoder.JpegDecoderId, SKEncodedImageFormat.Jpeg },
            { BitmapDecoder.GifDecoderId, SKEncodedImageFormat.Gif },
        };

        public static readonly Dictionary<Guid, SKEncodedImageFormat> Encoders = new Dictionary<Guid, SKEncodedImageFormat>
        {
            { BitmapEncoder.PngEncoderId, SKEncodedImageFormat.Png },
            { BitmapEncoder.JpegEncoderId, SKEncodedImageFormat.Jpeg },
        };

        public static Stream stream(IRandomAccessStream stream) => ((StreamAdapter)stream).Stream;
    }

    public sealed class BitmapDecoder
    {
        public static Guid BmpDecoderId { get; } = new Guid("a6b58978-d1bf-44b9-b226-8f4c7680c7dd");
        public static Guid PngDecoderId { get; } = new Guid("453bbf07-5d29-404a-b272-88f97dcbe913");
        public static Guid JpegDecoderId { get; } = new Guid("d149e24e-305f-43e3-9511-bea95ee58ebb");
        public static Guid GifDecoderId { get; } = new Guid("3c79a48e-08a0-4d81-84d4-33e7b54874de");
        public static Guid TiffDecoderId { get; } = new Guid("52f1d352-9098-4366-83f6-f4a3023dee28");
        public static Guid JpegXRDecoderId { get; } = new Guid("44f3da44-4b84-4798-addf-bbcc73805178");

        private SKBitmap bitmap;

        public uint PixelWidth => (uint)bitmap.Width;

        public uint PixelHeight => (uint)bitmap.Height;

        public BitmapCodecInformation DecoderInformation { get; private set; }

        /// <summary>
        /// Picks the decoder from the data.
        /// </summary>
        public static IAsyncOperation<BitmapDecoder> CreateAsync(IRandomAccessStream stream) => create(null, stream);

        /// <summary>
        /// Decodes with the given decoder; data of another format fails.
        /// </summary>
        public static IAsyncOperation<BitmapDecoder> CreateAsync(Guid decoderId, IRandomAccessStream stream) => create(decoderId, stream);

        private static IAsyncOperation<BitmapDecoder> create(Guid? decoderId, IRandomAccessStream stream)
        {
            return AsyncOperation.Run(async token =>
            {
                var data = new MemoryStream();
                await Codecs.stream(stream).CopyToAsync(data, token);
                using var codec = SKCodec.Create(SKData.CreateCopy(data.ToArray()));
                Guid codecId = codec == null ? default : Codecs.Decoders.FirstOrDefault(pair => pair.Value == codec.EncodedFormat).Key;
                if (codecId == default)
                    throw new NotSupportedException("No decoder for this image data.");
                if (decoderId.HasValue && decoderId.Value != codecId)
                    throw new NotSupportedException("The image data does not fit the decoder.");
                var info = new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Bgra8888, SKAlphaType.Unpremul);
                return new BitmapDecoder
                {
                    bitmap = SKBitmap.Decode(codec, info),
                    DecoderInformation = new BitmapCodecInformation { CodecId = codecId },
                };
            });
        }

        /// <summary>
        /// The pixels as Bgra8 with straight alpha, rows top to bottom, scaled to the transform.
        /// </summary>
        public IAsyncOperation<PixelDataProvider> GetPixelDataAsync(BitmapPixelFormat pixelFormat, BitmapAlphaMode alphaMode, BitmapTransform transform, ExifOrientationMode exifOrientationMode, ColorManagementMode colorManagementMode)
        {
            // Only the transform is used: pixelFormat and alphaMode are ignored, so the bytes are
            // always Bgra8 with straight alpha, where Windows converts to the requested format and
            // alpha mode.
            return AsyncOperation.Run(_ =>
            {
                var scaled = bitmap;
                if (transform.ScaledWidth != PixelWidth || transform.ScaledHeight != PixelHeight)
                {
                    var info = new SKImageInfo((int)transform.ScaledWidth, (int)transform.ScaledHeight, SKColorType.Bgra8888, SKAlphaType.Unpremul);
                    scaled = bitmap.Resize(info, new SKSamplingOptions(SKFilterMode.Linear))
                        ?? throw new ArgumentException("The image cannot be scaled to " + info.Width + "x" + info.Height + ".");
                }
                return Task.FromResult(new PixelDataProvider(scaled.Bytes));
            });
        }
    }

    public sealed class BitmapEncoder
    {
        public static Guid BmpEncoderId { get; } = new Guid("3b1e4d70-def8-4799-8656-712a2c7b4134");
        public static Guid PngEncoderId { get; } = new Guid("f62fe83b-3548-4f95-b3b9-5b03ef75792b");
        public static Guid JpegEncoderId { get; } = new Guid("c9f58421-2a1b-4782-9deb-4e4b5c4d702d");
        public static Guid GifEncoderId { get; } = new Guid("70ccf810-9762-4455-8f50-db63582223c1");
        public static Guid TiffEncoderId { get; } = new Guid("059e3e41-8485-4a31-9e2d-b30edab6ce50");
        public static Guid JpegXREncoderId { get; } = new Guid("3b56c731-f0ba-4a2d-ab98-73d00d216e55");

        private Stream output;
        private SKEncodedImageFormat format;
        private SKBitmap bitmap;

        public static IAsyncOperation<BitmapEncoder> CreateAsync(Guid encoderId, IRandomAccessStream stream)
        {
            return AsyncOperation.Run(_ =>
            {
                if (!Codecs.Encoders.TryGetValue(encoderId, out var format))
                    throw new NotSupportedException("No encoder for this codec.");
                return Task.FromResult(new BitmapEncoder { output = Codecs.stream(stream), format = format });
            });
        }

        public void SetPixelData(BitmapPixelFormat pixelFormat, BitmapAlphaMode alphaMode, uint width, uint height, double dpiX, double dpiY, byte[] pixels)
        {
            var alphaType = alphaMode == BitmapAlphaMode.Ignore ? SKAlphaType.Opaque : SKAlphaType.Unpremul;
            bitmap = new SKBitmap(new SKImageInfo((int)width, (int)height, SKColorType.Bgra8888, alphaType));
            // pixelFormat is not checked and the bytes are always read as Bgra8; dpiX and dpiY are
            // dropped, whereas Windows writes the given DPI into the encoded file.
            Marshal.Copy(pixels, 0, bitmap.GetPixels(), (int)(width * height * 4));
        }

        public IAsyncAction FlushAsync()
        {
            return AsyncOperation.Run(async token =>
            {
                // JPEG is always written at quality 100; this CreateAsync takes no encoding
                // options, the means by which Windows sets JPEG quality.
                using var data = SKImage.FromBitmap(bitmap).Encode(format, 100);
                output.SetLength(0);
                await output.WriteAsync(data.ToArray(), token);
                await output.FlushAsync(token);
            });
        }
    }
}

namespace Windows.UI.Xaml.Media.Imaging
{
    /// <summary>
    /// Only a holder of pixels: unlike the Windows WriteableBitmap it has no Invalidate and cannot
    /// be shown as an image source.
    /// </summary>
    public sealed class WriteableBitmap
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            PixelBuffer = new ByteBuffer(new byte[pixelWidth * pixelHeight * 4]);
        }

        public int PixelWidth { get; }

        public int PixelHeight { get; }

        /// <summary>
        /// Bgra8 pixels, rows top to bottom.
        /// </summary>
        public IBuffer PixelBuffer { get; }
    }
}
