/*
 * Binding converter that colors a dashboard indicator's title text with its value class's
 * BaseColor, converted to an Android color; a missing indicator or class falls back to the neutral
 * class.
 */
using System;
using System.Globalization;
using Android.Graphics;
using DeltaMaster.Android.UI.Utils;
using MvvmCross.Converters;
using MvvmCross.Platforms.Android.Binding.Converters;

namespace DeltaMaster.Android.UI.Dashboard.Converters.Applications
{
    public class TitleTextColorConverter : MvxValueConverter<Pelmerel.Mobile.DeltaMaster.Core.Model.Indicator, Color>
    {
        protected override Color Convert(Pelmerel.Mobile.DeltaMaster.Core.Model.Indicator indicator, Type targetType, object parameter, CultureInfo culture)
        {
            return AndroidUtils.ConvertColor(ConverterHelper.GetIndicatorValueClass(indicator).BaseColor);
        }
    }
}
