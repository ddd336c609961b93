/*
 * Binding converter that passes a report's value class to AndroidUtils.CreateTitleBackground and
 * returns that drawable as the title background.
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
    public class TitleBackgroundConverter : MvxValueConverter<IndicatorValueClass, ColorDrawable>   
    {
        protected override ColorDrawable Convert(IndicatorValueClass indicator, Type targetType, object parameter, CultureInfo culture)
        {
            return AndroidUtils.CreateTitleBackground(indicator);
        }
    }
}
