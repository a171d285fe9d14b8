// Stand-in for Android.Graphics, Android.Graphics.Drawables, Android.Text, Android.Text.Style and
// Android.Util (Xamarin.Android). Graphics are not drawn: bitmaps keep their size (read from the image
// header) and their source bytes; colour parsing is real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Android.Graphics
{
    public struct Color
    {
        readonly uint argb;

        public Color(int argb)
        {
            this.argb = (uint)argb;
        }

        public Color(int r, int g, int b, int a = 255)
        {
            argb = (uint)((a & 255) << 24 | (r & 255) << 16 | (g & 255) << 8 | (b & 255));
        }

        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;
        public int ToArgb() => (int)argb;

        public static Color Rgb(int red, int green, int blue) => new Color(red, green, blue);
        public static Color Transparent => new Color(0);
        public static Color Red => new Color(255, 0, 0);

        static readonly Dictionary<string, uint> names = new Dictionary<string, uint>
        {
            ["black"] = 0xFF000000, ["darkgray"] = 0xFF444444, ["gray"] = 0xFF888888, ["lightgray"] = 0xFFCCCCCC,
            ["white"] = 0xFFFFFFFF, ["red"] = 0xFFFF0000, ["green"] = 0xFF00FF00, ["blue"] = 0xFF0000FF,
            ["yellow"] = 0xFFFFFF00, ["cyan"] = 0xFF00FFFF, ["magenta"] = 0xFFFF00FF, ["aqua"] = 0xFF00FFFF,
            ["fuchsia"] = 0xFFFF00FF, ["darkgrey"] = 0xFF444444, ["grey"] = 0xFF888888, ["lightgrey"] = 0xFFCCCCCC,
            ["lime"] = 0xFF00FF00, ["maroon"] = 0xFF800000, ["navy"] = 0xFF000080, ["olive"] = 0xFF808000,
            ["purple"] = 0xFF800080, ["silver"] = 0xFFC0C0C0, ["teal"] = 0xFF008080,
        };

        /// <summary>
        /// An unknown string throws RuntimeException here, where Android throws
        /// IllegalArgumentException.
        /// </summary>
        public static Color ParseColor(string colorString)
        {
            if (colorString == null)
                throw new Java.Lang.RuntimeException("Unknown color");
            if (colorString.StartsWith("#") && (colorString.Length == 7 || colorString.Length == 9)
                && uint.TryParse(colorString.Substring(1), System.Globalization.NumberStyles.HexNumber, null, out var value))
                return new Color((int)(colorString.Length == 7 ? value | 0xFF000000 : value));
            if (names.TryGetValue(colorString.ToLowerInvariant(), out var named))
                return new Color((int)named);
            throw new Java.Lang.RuntimeException("Unknown color");
        }

        internal static Color FromResource(string value)
        {
            if (value.StartsWith("#") && (value.Length == 4 || value.Length == 5))
                value = "#" + string.Concat(value.Substring(1).Select(c => new string(c, 2)));
            return ParseColor(value);
        }

        public static implicit operator int(Color color) => color.ToArgb();
        public override string ToString() => "#" + argb.ToString("X8");
    }

    public class PorterDuff : Java.Lang.Object
    {
        public enum Mode
        {
            SrcIn,
            Multiply,
        }
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3,
    }

    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1,
        UnderlineText = 8,
        StrikeThruText = 16,
    }

    public class Typeface : Java.Lang.Object
    {
    }

    public class Rect : Java.Lang.Object
    {
        public Rect() { }

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left, Top, Right, Bottom;
    }

    public class Shader : Java.Lang.Object
    {
        public enum TileMode
        {
            Clamp,
            Repeat,
            Mirror,
        }
    }

    public class BitmapShader : Shader
    {
        internal readonly Bitmap bitmap;

        /// <summary>
        /// Tile modes are ignored; the shader only carries the bitmap for Canvas to pick up.
        /// </summary>
        public BitmapShader(Bitmap bitmap, TileMode tileX, TileMode tileY)
        {
            this.bitmap = bitmap;
        }
    }

    public class Paint : Java.Lang.Object
    {
        public bool AntiAlias { get; set; }
        public Color Color { get; set; }
        internal Shader shader;
        public Shader SetShader(Shader shader) => this.shader = shader;
    }

    /// <summary>Draws nothing; the first bitmap drawn gives the target its bytes (so Compress writes an image).</summary>
    public class Canvas : Java.Lang.Object
    {
        readonly Bitmap target;

        public Canvas(Bitmap bitmap)
        {
            target = bitmap;
        }

        public void DrawCircle(float cx, float cy, float radius, Paint paint) => Take((paint?.shader as BitmapShader)?.bitmap);
        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint) => Take(bitmap);
        public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint) => Take(bitmap);

        void Take(Bitmap bitmap)
        {
            if (target != null && target.bytes == null && bitmap != null)
            {
                target.bytes = bitmap.bytes;
                target.origin = bitmap.origin;
            }
        }
    }

    /// <summary>A bitmap: its size, and the encoded bytes it was decoded from (written back by Compress).</summary>
    public class Bitmap : Java.Lang.Object
    {
        internal byte[] bytes;
        internal string origin;

        internal Bitmap(int width, int height, byte[] bytes, string origin)
        {
            Width = width;
            Height = height;
            this.bytes = bytes;
            this.origin = origin;
        }

        public int Width { get; }
        public int Height { get; }
        /// <summary>
        /// Does nothing here; on Android a recycled bitmap frees its pixels and can no longer be
        /// drawn.
        /// </summary>
        public void Recycle() { }
        /// <summary>
        /// Always Argb8888 here, whatever config the bitmap was created or decoded with.
        /// </summary>
        public Config GetConfig() => Config.Argb8888;
        internal string Describe() => (origin ?? "bitmap") + " " + Width + "x" + Height;

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height, null, null);

        /// <summary>
        /// No pixels are cut: a crop keeps the whole source's bytes, so Compress writes the
        /// uncropped image.
        /// </summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height) =>
            x == 0 && y == 0 && width == source.Width && height == source.Height ? source : new Bitmap(width, height, source.bytes, source.origin);

        /// <summary>
        /// The filter flag is ignored and the bytes stay those of the source, so Compress writes
        /// the image at its original size.
        /// </summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new Bitmap(dstWidth, dstHeight, src.bytes, src.origin);

        /// <summary>
        /// Format and quality are ignored: the stored source bytes are written as they are, where
        /// Android encodes the pixels in the given format.
        /// </summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            var data = bytes ?? new byte[0];
            stream.Write(data, 0, data.Length);
            return true;
        }

        public enum CompressFormat
        {
            Jpeg,
            Png,
            Webp,
        }

        public sealed class Config : Java.Lang.Object
        {
            public static readonly Config Argb8888 = new Config();
        }
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; } = 1;
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        internal static (int w, int h) Size(byte[] b)
        {
            if (b.Length > 24 && b[0] == 0x89 && b[1] == 'P')
                return (b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19], b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23]);
            if (b.Length > 10 && b[0] == 'G' && b[1] == 'I')
                return (b[6] | b[7] << 8, b[8] | b[9] << 8);
            if (b.Length > 4 && b[0] == 0xFF && b[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < b.Length && b[i] == 0xFF)
                {
                    int marker = b[i + 1], length = b[i + 2] << 8 | b[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                        return (b[i + 7] << 8 | b[i + 8], b[i + 5] << 8 | b[i + 6]);
                    i += 2 + length;
                }
            }
            // Bytes without a PNG, GIF or JPEG header decode to a 1x1 bitmap here, where Android
            // returns null.
            return (1, 1);
        }

        internal static Bitmap Decode(byte[] bytes, Options options, string origin)
        {
            if (bytes == null)
                return null;
            var (w, h) = Size(bytes);
            // Any sample size divides the size directly; Android rounds it down to a power of two
            // first.
            var sample = Math.Max(1, options?.InSampleSize ?? 1);
            if (options != null)
            {
                options.OutWidth = w / sample;
                options.OutHeight = h / sample;
                if (options.InJustDecodeBounds)
                    return null;
            }
            return new Bitmap(w / sample, h / sample, bytes, origin);
        }

        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            var path = StandIn.Platform.MapPath(pathName);
            return File.Exists(path) ? Decode(File.ReadAllBytes(path), opts, "file:" + path) : null;
        }

        public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
        {
            var memory = new MemoryStream();
            stream.CopyTo(memory);
            return Decode(memory.ToArray(), opts, null);
        }

        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) => DecodeResource(res, id, null);

        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id, Options opts)
        {
            var name = StandIn.Platform.Res.Name(id);
            var type = StandIn.Platform.Res.Type(id);
            var folder = Directory.Exists(StandIn.Platform.Res.Folder) ? Directory.GetDirectories(StandIn.Platform.Res.Folder, type + "*") : new string[0];
            var file = folder.SelectMany(d => Directory.GetFiles(d, name + ".*")).FirstOrDefault(f => !f.EndsWith(".xml"));
            // A missing resource gives a 1x1 bitmap here, where Android's DecodeResource returns
            // null; the res argument is never read.
            return file == null ? new Bitmap(1, 1, null, type + "/" + name) : Decode(File.ReadAllBytes(file), opts, type + "/" + name);
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        internal string Source { get; set; }
        public int Alpha { get; set; } = 255;
        /// <summary>
        /// Colour filters are ignored.
        /// </summary>
        public void SetColorFilter(Color color, PorterDuff.Mode mode) { }
        public void ClearColorFilter() { }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
            Source = color.ToString();
        }

        public Color Color { get; set; }
    }

}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        ClassNumber = 2,
        ClassPhone = 3,
        NumberFlagSigned = 4096,
        NumberFlagDecimal = 8192,
        TextVariationPassword = 128,
    }

    public enum SpanTypes
    {
        InclusiveExclusive = 17,
        InclusiveInclusive = 18,
        ExclusiveExclusive = 33,
        ExclusiveInclusive = 34,
    }

    public interface ISpanned : Java.Lang.ICharSequence
    {
    }

    public interface ISpannable : ISpanned
    {
        void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags);
    }

    public interface IEditable : ISpannable
    {
    }

    /// <summary>Text with spans; the spans are kept but the screen shows plain text.</summary>
    public class SpannableString : Java.Lang.Object, ISpannable
    {
        readonly string text;
        internal readonly List<Java.Lang.Object> spans = new List<Java.Lang.Object>();

        public SpannableString(string source)
        {
            text = source ?? "";
        }


        public int Length() => text.Length;
        public char CharAt(int index) => text[index];
        /// <summary>
        /// Start, end and flags are ignored, so no range is checked.
        /// </summary>
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) => spans.Add(what);
        public IEnumerator<char> GetEnumerator() => text.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public override string ToString() => text;
    }

    class Editable : SpannableString, IEditable
    {
        public Editable(string text) : base(text) { }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(Java.Lang.ICharSequence text, int start, int before, int after)
        {
            Text = text;
            Start = start;
            BeforeCount = before;
            AfterCount = after;
        }

        public Java.Lang.ICharSequence Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable)
        {
            Editable = editable;
        }

        public IEditable Editable { get; }
    }

    public static class Html
    {
        /// <summary>
        /// Every tag is dropped, so bold, links and other styling give no spans, unlike Android's
        /// FromHtml; only line breaks and paragraph ends survive as newlines.
        /// </summary>
        public static ISpanned FromHtml(string source)
        {
            var text = Regex.Replace(source ?? "", @"<\s*br\s*/?>|</p>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", "");
            return new SpannableString(System.Net.WebUtility.HtmlDecode(text).Trim('\n'));
        }
    }
}

namespace Android.Text.Style
{
    public class ForegroundColorSpan : Java.Lang.Object
    {
        public ForegroundColorSpan(Android.Graphics.Color color)
        {
            ForegroundColor = color;
        }

        public int ForegroundColor { get; }
    }
}

namespace Android.Util
{

    /// <summary>A fixed 1080x1920 phone at density 3 (480 dpi).</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
        public float Density { get; set; } = 3f;
    }

    /// <summary>Log lines go to standard error when JACK_DEVICE_LOG is set.</summary>
    public static class Log
    {
        static int Write(string level, string tag, string msg)
        {
            if (Environment.GetEnvironmentVariable("JACK_DEVICE_LOG") != null)
                Console.Error.WriteLine(level + "/" + tag + ": " + msg);
            // Always 0, where Android returns the number of bytes written.
            return 0;
        }

        public static int Verbose(string tag, string msg) => Write("V", tag, msg);
        public static int Info(string tag, string msg) => Write("I", tag, msg);
        public static int Warn(string tag, string msg) => Write("W", tag, msg);
        public static int Error(string tag, string msg) => Write("E", tag, msg);
    }
}
