/*
 * Binding converter that builds a dashboard indicator's title background from its value class
 * through AndroidUtils.CreateTitleBackground; a null indicator or class yields the neutral class's
 * background.
 */
using System;
using System.Globalization;
using Android.Graphics.Drawables;
using DeltaMaster.Android.UI.Utils;
using MvvmCross.Converters;
using MvvmCross.Platforms.Android.Binding.Converters;

namespace DeltaMaster.Android.UI.Dashboard.Converters.Applications
{
    public class TitleBackgroundConverter : MvxValueConverter<Pelmerel.Mobile.DeltaMaster.Core.Model.Indicator, ColorDrawable>
    {
        protected override ColorDrawable Convert(Pelmerel.Mobile.DeltaMaster.Core.Model.Indicator indicator, Type targetType, object parameter, CultureInfo culture)
        {
            return AndroidUtils.CreateTitleBackground(ConverterHelper.GetIndicatorValueClass(indicator));
        }
    }
}
