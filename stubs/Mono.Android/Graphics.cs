// Stand-in for Mono.Android's Android.Graphics (Color, Bitmap, BitmapFactory, Matrix, Format) and
// Android.Graphics.Drawables: the pixels are SkiaSharp's.
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Android.OS;
using SkiaSharp;

namespace Android.Graphics
{
    public enum Format { Rgba8888 = 1 }

    public struct Color : IEquatable<Color>
    {
        readonly uint argb;
        public Color(int argb) { this.argb = unchecked((uint)argb); }
        public Color(int r, int g, int b) : this(r, g, b, 255) { }
        public Color(int r, int g, int b, int a) { argb = (uint)(((a & 255) << 24) | ((r & 255) << 16) | ((g & 255) << 8) | (b & 255)); }

        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;
        public int ToArgb() => unchecked((int)argb);

        public static Color Rgb(int red, int green, int blue) => new Color(red, green, blue);
        public static Color Argb(int alpha, int red, int green, int blue) => new Color(red, green, blue, alpha);
        /// <summary>#RRGGBB, #AARRGGBB or a colour name, as Android parses them.</summary>
        public static Color ParseColor(string colorString)
        {
            if (colorString.StartsWith("#"))
            {
                var hex = colorString.Substring(1);
                if ((hex.Length == 6 || hex.Length == 8) && uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v))
                    return new Color(unchecked((int)(hex.Length == 6 ? v | 0xff000000 : v)));
            }
            else switch (colorString.ToLowerInvariant())
                {
                    // This stub knows fewer names than Android. Names that Android's parseColor
                    // accepts, such as cyan or magenta, throw here.
                    case "black": return Black; case "white": return White; case "red": return Red; case "green": return Green;
                    case "blue": return Blue; case "gray": case "grey": return Gray; case "yellow": return Yellow; case "transparent": return Transparent;
                }
            throw new ArgumentException("Unknown color");
        }

        public static Color Black => new Color(0, 0, 0);
        public static Color White => new Color(255, 255, 255);
        public static Color Gray => new Color(0x88, 0x88, 0x88);
        public static Color Red => new Color(255, 0, 0);
        public static Color Green => new Color(0, 255, 0);
        public static Color Blue => new Color(0, 0, 255);
        public static Color Yellow => new Color(255, 255, 0);
        public static Color Transparent => new Color(0, 0, 0, 0);

        public bool Equals(Color other) => argb == other.argb;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => (int)argb;
        public static bool operator ==(Color a, Color b) => a.argb == b.argb;
        public static bool operator !=(Color a, Color b) => a.argb != b.argb;
    }

    /// <summary>The transformations Bitmap.CreateBitmap applies (post-concatenated, as Android's Matrix does).</summary>
    public class Matrix : Java.Lang.Object
    {
        internal SKMatrix Value = SKMatrix.Identity;
        public bool PostRotate(float degrees) { Value = Value.PostConcat(SKMatrix.CreateRotationDegrees(degrees)); return true; }
        public bool PostScale(float sx, float sy) { Value = Value.PostConcat(SKMatrix.CreateScale(sx, sy)); return true; }
    }

    public sealed class Bitmap : Java.Lang.Object, IParcelable
    {
        /// <summary>Stand-in only: wraps SkiaSharp pixels (for the other stand-ins, e.g. the signature pad).</summary>
        public Bitmap(SKBitmap skia) { Skia = skia ?? throw new ArgumentNullException(nameof(skia)); }
        /// <summary>Stand-in only: the SkiaSharp pixels.</summary>
        public SKBitmap Skia { get; }
        public int Width => Skia.Width;
        public int Height => Skia.Height;

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using var image = SKImage.FromBitmap(Skia);
            using var data = image.Encode(format.Skia, Math.Clamp(quality, 0, 100));
            if (data == null) return false;
            data.SaveTo(stream);
            return true;
        }

        /// <summary>The (x, y, width, height) part of source, transformed by m; the result's size is the transformed bounds.</summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            if (x < 0 || y < 0 || width <= 0 || height <= 0 || x + width > source.Width || y + height > source.Height)
                throw new ArgumentException("x + width must be <= bitmap.width() and y + height <= bitmap.height()");
            var matrix = m?.Value ?? SKMatrix.Identity;
            var bounds = matrix.MapRect(new SKRect(0, 0, width, height));
            int w = Math.Max(1, (int)Math.Round(bounds.Width)), h = Math.Max(1, (int)Math.Round(bounds.Height));
            var result = new SKBitmap(new SKImageInfo(w, h, SKColorType.Rgba8888, SKAlphaType.Premul));
            using (var canvas = new SKCanvas(result))
            using (var image = SKImage.FromBitmap(source.Skia))
            {
                canvas.Clear(SKColors.Transparent);
                canvas.Translate(-bounds.Left, -bounds.Top);
                canvas.Concat(matrix);
                var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None) : new SKSamplingOptions(SKFilterMode.Nearest);
                canvas.DrawImage(image, SKRect.Create(x, y, width, height), SKRect.Create(0, 0, width, height), sampling, null);
            }
            return new Bitmap(result);
        }
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            var m = new Matrix();
            m.PostScale((float)dstWidth / src.Width, (float)dstHeight / src.Height);
            var scaled = CreateBitmap(src, 0, 0, src.Width, src.Height, m, filter);
            if (scaled.Width == dstWidth && scaled.Height == dstHeight) return scaled;
            return new Bitmap(scaled.Skia.Resize(new SKImageInfo(dstWidth, dstHeight, SKColorType.Rgba8888, SKAlphaType.Premul), new SKSamplingOptions(SKFilterMode.Nearest)));
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            internal readonly SKEncodedImageFormat Skia;
            CompressFormat(SKEncodedImageFormat f) { Skia = f; }
            /// <summary>
            /// Only PNG is offered; Android's CompressFormat also has Jpeg and Webp.
            /// </summary>
            public static CompressFormat Png { get; } = new CompressFormat(SKEncodedImageFormat.Png);
        }
    }

    /// <summary>Decodes image files and bytes (PNG, JPEG, BMP, WebP, GIF), with Android's bounds-only and sample-size options.</summary>
    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            using var ms = new MemoryStream(data, offset, length, false);
            return DecodeStream(ms, null);
        }
        public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, null);
        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            try
            {
                using var fs = new FileStream(pathName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                return DecodeStream(fs, opts);
            }
            catch (IOException e) { Console.Error.WriteLine("BitmapFactory: Unable to decode stream: " + e.Message); return null; }
        }
        public static Task<Bitmap> DecodeFileAsync(string pathName) => Task.Run(() => DecodeFile(pathName));
        public static Task<Bitmap> DecodeFileAsync(string pathName, Options opts) => Task.Run(() => DecodeFile(pathName, opts));
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id)
        {
            var path = StandIn.Device.Current.Res.ImagePath(id);
            return path == null ? null : DecodeFile(path);
        }
        static Bitmap DecodeStream(Stream stream, Options opts)
        {
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            ms.Position = 0;
            using var codec = SKCodec.Create(ms);
            if (codec == null) return null;
            if (opts != null)
            {
                opts.OutWidth = codec.Info.Width; opts.OutHeight = codec.Info.Height;
                if (opts.InJustDecodeBounds) return null;
            }
            var decoded = SKBitmap.Decode(codec, new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Rgba8888, SKAlphaType.Premul));
            if (decoded == null) return null;
            int sample = 1;
            if (opts != null && opts.InSampleSize > 1) while (sample * 2 <= opts.InSampleSize) sample *= 2;
            if (sample > 1)
            {
                var smaller = decoded.Resize(new SKImageInfo(Math.Max(1, decoded.Width / sample), Math.Max(1, decoded.Height / sample), SKColorType.Rgba8888, SKAlphaType.Premul),
                    new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None));
                decoded.Dispose();
                decoded = smaller;
                if (opts != null) { opts.OutWidth = decoded.Width; opts.OutHeight = decoded.Height; }
            }
            return new Bitmap(decoded);
        }
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>A drawable resource, known by its name.</summary>
    public class Drawable : Java.Lang.Object
    {
        internal Drawable(int id, string name) { ResId = id; Name = name; }
        internal int ResId { get; }
        internal string Name { get; }
    }
}
