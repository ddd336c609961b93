/*
 * Binding converter that picks the arrow icon for a tree item: a collapsed item gets the downward
 * arrow, an expanded one the upward arrow.
 */
using System;
using System.Globalization;
using Pelmerel.Mobile.Commons.Core.DataStructures;
using MvvmCross.Converters;
using MvvmCross.Platforms.Android.Binding.Converters;

namespace DeltaMaster.Android.UI.App.Converters
{
    public class ArrowDrawableConverter : MvxValueConverter<TreeItem, int>
    {
        protected override int Convert(TreeItem item, Type targetType, object parameter, CultureInfo culture) 
        {
            if (!item.Expanded)
                return Resource.Drawable.ic_arrow_down_white;

            return Resource.Drawable.ic_arrow_top_white;
        }
    }
}
