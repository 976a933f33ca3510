/*
 * Picasso transformation that takes the largest centred square of the image and draws it as a
 * circle. When the border size is positive, the circle is drawn over a filled disk of the border
 * colour so that a ring shows around it. Key includes both border settings, so Picasso caches each
 * combination separately.
 */
using System;
using Android.Graphics;
using Square.Picasso;

namespace IxroRia.Classes.Transformations
{
    /// <summary>
    /// Crops an image to a centred circle, ringed by borderSize pixels of borderColor (hex, no '#').
    /// </summary>
    public class CircleTransformation : Java.Lang.Object, ITransformation
    {
        private readonly double mBorderSize;
        private readonly string mBorderColor;

        public CircleTransformation(double borderSize, string borderColor)
        {
            mBorderSize = borderSize;
            mBorderColor = borderColor;
        }

        public string Key => "circle(" + mBorderSize + "," + mBorderColor + ")";

        public Bitmap Transform(Bitmap source)
        {
            int size = Math.Min(source.Width, source.Height);
            // For a 300×200 image, size is 200 and the crop starts at x 50, y 0.
            Bitmap squared = Bitmap.CreateBitmap(source, (source.Width - size) / 2, (source.Height - size) / 2, size, size);
            Bitmap bitmap = Bitmap.CreateBitmap(size, size, Bitmap.Config.Argb8888);
            var canvas = new Canvas(bitmap);
            float r = size / 2f;
            if (mBorderSize > 0)
            {
                // The border disk has the full radius r; the picture disk drawn next is smaller,
                // so only a ring of the border colour stays visible.
                canvas.DrawCircle(r, r, r, new Paint { AntiAlias = true, Color = Color.ParseColor("#" + mBorderColor) });
            }
            var paint = new Paint { AntiAlias = true };
            paint.SetShader(new BitmapShader(squared, Shader.TileMode.Clamp, Shader.TileMode.Clamp));
            // With size 200 and border 4, the picture circle has radius 96 inside a disk of radius
            // 100.
            canvas.DrawCircle(r, r, r - (float)mBorderSize, paint);
            // Picasso requires the source to be recycled when another bitmap is returned.
            if (squared != source) squared.Recycle();
            source.Recycle();
            return bitmap;
        }
    }
}
