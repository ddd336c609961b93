/*
 * Binding converter whose bound bool means hidden: false gives Visible, true gives Gone, which
 * also frees the view's space in the layout.
 */
using System;
using System.Globalization;
using Android.Graphics;
using Android.Views;
using DeltaMaster.Android.UI.Utils;
using MvvmCross.Converters;

namespace DeltaMaster.Android.UI.Dashboard.Converters.Reports
{
    public class VisibilityConverter : MvxValueConverter<bool, ViewStates>
    {
        protected override ViewStates Convert(bool notVisible, Type targetType, object parameter, CultureInfo culture)
        {
            return !notVisible ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
