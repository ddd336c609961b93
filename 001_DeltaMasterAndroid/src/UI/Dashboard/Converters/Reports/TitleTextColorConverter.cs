/*
 * Binding converter that colors a report title's text with its value class's BaseColor, converted
 * to an Android color by AndroidUtils.ConvertColor.
 */
using System;
using System.Globalization;
using Android.Graphics;
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using DeltaMaster.Android.UI.Utils;
using MvvmCross.Converters;
using MvvmCross.Platforms.Android.Binding.Converters;

namespace DeltaMaster.Android.UI.Dashboard.Converters.Reports
{
    public class TitleTextColorConverter : MvxValueConverter<IndicatorValueClass, Color>
    {
        protected override Color Convert(IndicatorValueClass indicator, Type targetType, object parameter, CultureInfo culture)
        {
            return AndroidUtils.ConvertColor(indicator.BaseColor);
        }
    }
}
