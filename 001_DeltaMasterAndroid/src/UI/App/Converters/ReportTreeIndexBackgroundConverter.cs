/*
 * Two binding converters for report-view colors: one wraps a System.Drawing color into a solid
 * Android ColorDrawable, the other asks a selectable element for its text color.
 */
using System;
using System.Drawing;
using System.Globalization;
using Android.Graphics.Drawables;
using DeltaMaster.Android.UI.Utils;
using MvvmCross.Converters;
using MvvmCross.Platforms.Android.Binding.Converters;

namespace DeltaMaster.Android.UI.App.Converters
{
    public class ReportTreeIndexBackgroundConverter : MvxValueConverter<Color, ColorDrawable>
    {
        protected override ColorDrawable Convert(Color color, Type targetType, object parameter, CultureInfo culture)
        {
            return new ColorDrawable(AndroidUtils.ConvertColor(color));
        }
    }

    public class SelectionTextColorConverter : MvvmCross.Plugin.Color.MvxColorValueConverter<DeltaMasterApp.Mvx.Core.ViewModels.App.ReportView.SelectableElement>
    {
        protected override System.Drawing.Color Convert(DeltaMasterApp.Mvx.Core.ViewModels.App.ReportView.SelectableElement value, object parameter, CultureInfo culture)
        {
            var isRedCircle = false;

            // Only a boxed bool parameter is honoured; anything else keeps false, which
            // GetTextColor receives as the red-circle flag.
            if (parameter is bool)
            {
                isRedCircle = (bool)parameter;
            }

            return value.GetTextColor(isRedCircle);
        }
    }
}
