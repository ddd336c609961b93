/*
 * Binding converter that turns a report's value class directly into a gradient background; a boxed
 * bool parameter sets the drillup flag passed to CreateGradient, and anything else leaves it
 * false.
 */
using System;
using System.Globalization;
using Android.Graphics;
using Android.Graphics.Drawables;
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using DeltaMaster.Android.UI.Utils;
using MvvmCross.Converters;
using MvvmCross.Platforms.Android.Binding.Converters;

namespace DeltaMaster.Android.UI.Dashboard.Converters.Reports
{
    public class GradientBackgroundConverter : MvxValueConverter<IndicatorValueClass, Drawable>
    {
        protected override Drawable Convert(IndicatorValueClass indicator, Type targetType, object parameter, CultureInfo culture)
        {
            bool drillup = false;

            if (parameter is bool)
                drillup = (bool)parameter;

            return AndroidUtils.CreateGradient(indicator, drillup);
        }
    }
}
