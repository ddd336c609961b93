/*
 * Lets the dashboard application converters read an indicator's value class, substituting the
 * neutral class when the indicator or its value class is null.
 */
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using DeltaMaster.Android.UI.Utils;
using MvvmCross.Converters;
using MvvmCross.Platforms.Android.Binding.Converters;

namespace DeltaMaster.Android.UI.Dashboard.Converters
{
    public class ConverterHelper
    {
        public static IndicatorValueClass GetIndicatorValueClass(Indicator indicator)
        {
            return indicator?.ValueClass ?? IndicatorValueClass.Neutral;
        }
    }
}
