/*
 * Binding converter that paints a solid background from an indicator value class's Color, which
 * AndroidUtils.ConvertColor turns into an Android color.
 */
using System;
using System.Globalization;
using Android.Graphics.Drawables;
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using DeltaMaster.Android.UI.Utils;
using MvvmCross.Converters;
using MvvmCross.Platforms.Android.Binding.Converters;

namespace DeltaMaster.Android.UI.App.Converters
{
    public class IndicatorColorConverter : MvxValueConverter<IndicatorValueClass, Drawable>
    {
        protected override Drawable Convert(IndicatorValueClass indicator, Type targetType, object parameter, CultureInfo culture)
        {
            return new ColorDrawable(AndroidUtils.ConvertColor(indicator.Color));
        }
    }
}
