// Stands in for the smaller MvvmCross core parts the apps name: MvxException, value converters,
// the WebBrowser plugin interface, and the namespaces that appear only in using lines.
using System;
using System.Globalization;

namespace MvvmCross.Exceptions
{
    public class MvxException : Exception
    {
        public MvxException() { }
        public MvxException(string message) : base(message) { }
        public MvxException(string messageFormat, params object[] args) : base(string.Format(messageFormat, args)) { }
        public MvxException(Exception innerException, string message) : base(message, innerException) { }
    }
}

namespace MvvmCross.Converters
{
    public interface IMvxValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    /// <summary>A value that is not a TFrom (or TTo going back) is passed on as default.</summary>
    public abstract class MvxValueConverter<TFrom, TTo> : IMvxValueConverter
    {
        protected virtual TTo Convert(TFrom value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException(GetType().Name + " does not convert");

        protected virtual TFrom ConvertBack(TTo value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException(GetType().Name + " does not convert back");

        object IMvxValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => Convert(value is TFrom from ? from : default, targetType, parameter, culture);

        object IMvxValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => ConvertBack(value is TTo to ? to : default, targetType, parameter, culture);
    }
}

namespace MvvmCross.Plugin.WebBrowser
{
    public interface IMvxWebBrowserTask
    {
        void ShowWebPage(string url);
    }
}

// Named only in using lines; each namespace needs a type to exist.
namespace MvvmCross.Logging { internal static class Placeholder { } }
namespace MvvmCross.Localization { internal static class Placeholder { } }
namespace MvvmCross.Base { internal static class Placeholder { } }
namespace MvvmCross.Core { internal static class Placeholder { } }
