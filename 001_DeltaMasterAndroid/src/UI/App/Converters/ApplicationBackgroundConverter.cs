/*
 * Binding converter that turns an indicator value class into a gradient-to-white background
 * drawable.
 */
using System;
using System.Globalization;
using Android.Graphics;
using Android.Graphics.Drawables;
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using DeltaMaster.Android.UI.Utils;
using MvvmCross.Converters;
using MvvmCross.Platforms.Android.Binding.Converters;

namespace DeltaMaster.Android.UI.App.Converters
{
    public class ApplicationBackgroundConverter : MvxValueConverter<IndicatorValueClass, Drawable>
    {
        protected override Drawable Convert(IndicatorValueClass indicatorValueClass, Type targetType, object parameter, CultureInfo culture)
        {
            bool drilldown = false;

            // A missing or non-bool parameter leaves drilldown false; true makes the gradient run
            // top to bottom instead of bottom to top.
            if (parameter is bool)
                drilldown = (bool)parameter;

            return AndroidUtils.CreateGradientToWhite(indicatorValueClass, drilldown ? GradientDrawable.Orientation.TopBottom : GradientDrawable.Orientation.BottomTop);
        }
    }
}
