/*
 * Converts the System.Drawing colours of an indicator value class into Android colours and builds
 * drawables from them. These are two-stop gradients, from the class colour to its base colour or
 * to opaque white, and a flat title background in the base colour. Each call returns a new
 * drawable.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Pelmerel.Mobile.DeltaMaster.Core.Model;

namespace DeltaMaster.Android.UI.Utils
{
    /// <summary>
    /// Android colours and drawables for an indicator's value class.
    /// </summary>
    public static class AndroidUtils
    {
        public static Color ConvertColor(System.Drawing.Color color)
        {
            // Copies channel by channel with alpha included, so transparency carries over.
            return Color.Argb(color.A, color.R, color.G, color.B);
        }

        public static Color GetBackgroundColor(IndicatorValueClass valueClass)
        {
            return ConvertColor(valueClass.Color);
        }

        /// <summary>
        /// From the value class's colour to its base colour, downwards; drill-up turns it around.
        /// </summary>
        public static Drawable CreateGradient(IndicatorValueClass valueClass, bool drillup)
        {
            // The first colour sits at the orientation's start: the top for TopBottom, the bottom
            // for BottomTop.
            return new GradientDrawable(drillup ? GradientDrawable.Orientation.BottomTop : GradientDrawable.Orientation.TopBottom,
                new int[] { GetBackgroundColor(valueClass).ToArgb(), ConvertColor(valueClass.BaseColor).ToArgb() });
        }

        public static Drawable CreateGradientToWhite(IndicatorValueClass valueClass, GradientDrawable.Orientation orientation)
        {
            // The end colour is fully opaque white; the caller picks the direction.
            return new GradientDrawable(orientation, new int[] { GetBackgroundColor(valueClass).ToArgb(), Color.Argb(255, 255, 255, 255).ToArgb() });
        }

        public static ColorDrawable CreateTitleBackground(IndicatorValueClass valueClass)
        {
            // Uses the base colour, not the class colour that starts the gradients.
            return new ColorDrawable(ConvertColor(valueClass.BaseColor));
        }
    }
}
