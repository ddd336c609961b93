/*
 * Binding converter that fills a report background with the solid color
 * AndroidUtils.GetBackgroundColor returns for the given value class; it takes the value class
 * itself and has no neutral fallback.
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
    public class IndicatorBackgroundConverter : MvxValueConverter<IndicatorValueClass, ColorDrawable>
    {
        protected override ColorDrawable Convert(IndicatorValueClass indicator, Type targetType, object parameter, CultureInfo culture)
        {
            return new ColorDrawable(AndroidUtils.GetBackgroundColor(indicator));
        }
    }
}
