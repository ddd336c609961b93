using Android.Graphics;

namespace DeltaMaster.Android.UI.Utils
{
    /// <summary>
    /// The app's three font weights, from the platform's sans-serif family.
    /// </summary>
    public static class Typefaces
    {
        public static readonly Typeface Light = Typeface.Create("sans-serif-light", TypefaceStyle.Normal);
        public static readonly Typeface Regular = Typeface.Create("sans-serif", TypefaceStyle.Normal);
        public static readonly Typeface Medium = Typeface.Create("sans-serif-medium", TypefaceStyle.Normal);
    }
}
