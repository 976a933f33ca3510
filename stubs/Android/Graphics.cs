// Stand-in for Android.Graphics(+Drawables) and Square.Picasso: colours are real values, images are only recorded.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int mArgb;
        public Color(int argb) { mArgb = argb; }
        public static implicit operator int(Color c) => c.mArgb;

        static readonly Dictionary<string, int> sNames = new Dictionary<string, int>
        {
            ["black"] = 0x000000, ["darkgray"] = 0x444444, ["gray"] = 0x888888, ["lightgray"] = 0xCCCCCC, ["white"] = 0xFFFFFF,
            ["red"] = 0xFF0000, ["green"] = 0x00FF00, ["blue"] = 0x0000FF, ["yellow"] = 0xFFFF00, ["cyan"] = 0x00FFFF,
            ["magenta"] = 0xFF00FF, ["aqua"] = 0x00FFFF, ["fuchsia"] = 0xFF00FF, ["darkgrey"] = 0x444444, ["grey"] = 0x888888,
            ["lightgrey"] = 0xCCCCCC, ["lime"] = 0x00FF00, ["maroon"] = 0x800000, ["navy"] = 0x000080, ["olive"] = 0x808000,
            ["purple"] = 0x800080, ["silver"] = 0xC0C0C0, ["teal"] = 0x008080,
        };

        // android.graphics.Color.parseColor: "#RRGGBB", "#AARRGGBB" or a colour name.
        public static Color ParseColor(string colorString)
        {
            var s = colorString ?? "";
            if (s.StartsWith("#") && (s.Length == 7 || s.Length == 9) && uint.TryParse(s.Substring(1), System.Globalization.NumberStyles.HexNumber, null, out var v))
                return new Color(unchecked((int)(s.Length == 7 ? v | 0xFF000000 : v)));
            if (sNames.TryGetValue(s.ToLowerInvariant(), out var n)) return new Color(unchecked((int)(n | 0xFF000000)));
            throw new ArgumentException("Unknown color");
        }
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        public sealed class Config : Java.Lang.Object
        {
            public static readonly Config Argb8888 = new Config();
            Config() { }
        }

        Bitmap(int width, int height) { Width = width; Height = height; }
        public int Width { get; }
        public int Height { get; }
        public bool IsRecycled { get; private set; }
        public void Recycle() => IsRecycled = true;
        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height);

        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height)
        {
            if (x < 0 || y < 0 || width <= 0 || height <= 0 || x + width > source.Width || y + height > source.Height)
                throw new ArgumentException("x + width must be <= bitmap.width() and y + height <= bitmap.height()");
            return new Bitmap(width, height);
        }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// DecodeResource ignores the resource and its id and always returns an 8 by 8 bitmap.
        /// Android's BitmapFactory decodes the resource's image and returns null when it cannot be
        /// decoded.
        /// </summary>
        public static Bitmap DecodeResource(Resources res, int id) => Bitmap.CreateBitmap(8, 8, Bitmap.Config.Argb8888);
    }

    public class Shader : Java.Lang.Object
    {
        public sealed class TileMode : Java.Lang.Object
        {
            public static readonly TileMode Clamp = new TileMode();
            TileMode() { }
        }
    }

    public class BitmapShader : Shader
    {
        /// <summary>
        /// BitmapShader keeps neither the bitmap nor the tile modes, and DrawCircle below draws
        /// nothing. In Android the shader fills shapes with the bitmap and the canvas draws into
        /// its bitmap.
        /// </summary>
        public BitmapShader(Bitmap bitmap, TileMode tileX, TileMode tileY) { }
    }

    public class Paint : Java.Lang.Object
    {
        public bool AntiAlias { get; set; }
        public Color Color { get; set; }
        public Shader SetShader(Shader shader) => shader;
    }

    public class Canvas : Java.Lang.Object
    {
        public Canvas(Bitmap bitmap)
        {
            if (bitmap.IsRecycled) throw new InvalidOperationException("Canvas: trying to use a recycled bitmap");
        }

        public void DrawCircle(float cx, float cy, float radius, Paint paint) { }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        internal int ResId;
    }

    sealed class ResourceDrawable : Drawable { }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Resources res, Bitmap bitmap) { }
    }

    public class AnimationDrawable : Drawable
    {
        /// <summary>
        /// Start does nothing here; Android's AnimationDrawable starts running its frames.
        /// </summary>
        public void Start() { }
    }
}

namespace Square.Picasso
{
    public interface ITransformation
    {
        string Key { get; }
        Bitmap Transform(Bitmap source);
    }

    public class Picasso : Java.Lang.Object
    {
        static readonly Picasso sInstance = new Picasso();
        Picasso() { }
        public static Picasso With(Context context) => sInstance;

        public RequestCreator Load(string path)
        {
            if (path != null && path.Trim().Length == 0) throw new ArgumentException("Path must not be empty.");
            return new RequestCreator(path);
        }
    }

    // Nothing is fetched: the URL (or, with none, the placeholder) goes into the ImageView and the
    // transformations run on a tiny bitmap with Picasso's checks.
    public class RequestCreator : Java.Lang.Object
    {
        readonly string mPath;
        string mPlaceholder;
        readonly List<ITransformation> mTransformations = new List<ITransformation>();
        internal RequestCreator(string path) { mPath = path; }

        public RequestCreator Placeholder(int placeholderResId) { mPlaceholder = ResourceTable.Ref(placeholderResId); return this; }
        public RequestCreator Placeholder(Drawable placeholderDrawable) { mPlaceholder = ImageView.Describe(placeholderDrawable); return this; }
        public RequestCreator Transform(ITransformation transformation) { mTransformations.Add(transformation); return this; }

        public void Into(ImageView target)
        {
            target.Image = mPath ?? mPlaceholder;
            if (mPath == null) return;
            var bitmap = Bitmap.CreateBitmap(8, 8, Bitmap.Config.Argb8888);
            foreach (var t in mTransformations)
            {
                var result = t.Transform(bitmap) ?? throw new InvalidOperationException("Transformation " + t.Key + " returned null");
                if (result == bitmap && bitmap.IsRecycled) throw new InvalidOperationException("Transformation " + t.Key + " returned input Bitmap but recycled it.");
                if (result != bitmap && !bitmap.IsRecycled) throw new InvalidOperationException("Transformation " + t.Key + " mutated input Bitmap but failed to recycle the original.");
                bitmap = result;
            }
        }
    }
}
