/*
 * Resolves a color resource id through ContextCompat and wraps the ARGB integer as a Color.
 */
using Android.Content;
using Android.Graphics;
using AndroidX.Core.Content;

namespace IxroRia.Utilities
{
    public static class ColorHelper
    {
        public static Color GetColor(Context context, int colorId)
        {
            return new Color(ContextCompat.GetColor(context, colorId));
        }
    }
}
