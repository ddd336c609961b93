/*
 * Binding converter that turns a dashboard indicator into a gradient background, using the neutral
 * value class when the indicator or its class is null.
 */
using System;
using System.Globalization;
using Android.Graphics;
using Android.Graphics.Drawables;
using DeltaMaster.Android.UI.Utils;
using MvvmCross.Converters;
using MvvmCross.Platforms.Android.Binding.Converters;

namespace DeltaMaster.Android.UI.Dashboard.Converters.Applications
{
    public class GradientBackgroundConverter : MvxValueConverter<Pelmerel.Mobile.DeltaMaster.Core.Model.Indicator, Drawable> 
    {
        protected override Drawable Convert(Pelmerel.Mobile.DeltaMaster.Core.Model.Indicator indicator, Type targetType, object parameter, CultureInfo culture)
        {
            bool drillup = false;

            // Only a boxed bool parameter sets drillup; CreateGradient receives it unchanged.
            if (parameter is bool)
                drillup = (bool)parameter;

            return AndroidUtils.CreateGradient(ConverterHelper.GetIndicatorValueClass(indicator), drillup);
        }
    }
}
