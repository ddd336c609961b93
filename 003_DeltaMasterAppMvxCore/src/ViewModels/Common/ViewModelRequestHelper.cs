/*
 * Records a view model's type in a presentation bundle under a fixed key and reads that type back
 * from a navigation request's presentation values.
 */
using System;
using System.Collections.Generic;
using MvvmCross.ViewModels;

namespace DeltaMasterApp.Mvx.Core.ViewModels.Common
{
    public static class ViewModelRequestHelper
    {
        public const string ViewModelOriginKey = "viewModelRequestOriginType";

        public static IMvxBundle CreateBundleWithType(this IMvxViewModel viewModel)
        {
            // The assembly-qualified name lets Type.GetType find the type even outside the calling
            // assembly.
            return new MvxBundle(new Dictionary<string, string>
            {
                { ViewModelOriginKey, viewModel.GetType().AssemblyQualifiedName }
            });
        }

        public static Type GetTypeFromBundle(this MvxViewModelRequest request)
        {
            Type type = null;
            if (request.PresentationValues != null &&
                request.PresentationValues.TryGetValue(ViewModelOriginKey, out var typeString))
            {
                // Type.GetType returns null when the name cannot be resolved; the result is also
                // null when there are no presentation values or the key is absent.
                type = Type.GetType(typeString);
            }

            return type;
        }
    }
}
