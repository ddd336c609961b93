/*
 * Maps each report-view item's runtime type to the row layout that displays it, for a RecyclerView
 * adapter. The layout resource id itself serves as the view type, so GetItemLayoutId just hands
 * the view type back unchanged.
 */
using System;
using System.Collections.Generic;
using MvvmCross;
using MvvmCross.DroidX.RecyclerView.ItemTemplates;

namespace DeltaMaster.Android.UI.App
{
    public class ReportViewTemplateSelector : IMvxTemplateSelector
    {
        private readonly Dictionary<Type, int> _typeMapping;

        public ReportViewTemplateSelector()
        {
            _typeMapping = new Dictionary<Type, int>
            {
                [typeof(DeltaMasterApp.Mvx.Core.ViewModels.App.ReportView.ViewSelectionItem)] = Resource.Layout.row_reportviewselection,
                [typeof(DeltaMasterApp.Mvx.Core.ViewModels.App.ReportView.ViewElementItem)] = Resource.Layout.row_reportviewelement,
                [typeof(DeltaMasterApp.Mvx.Core.ViewModels.App.ReportView.ViewLoadingItem)] = Resource.Layout.row_reportviewloadingitem,
                [typeof(DeltaMasterApp.Mvx.Core.ViewModels.App.ReportView.ViewSearchItem)] = Resource.Layout.row_reportviewsearch,
                [typeof(DeltaMasterApp.Mvx.Core.ViewModels.App.ReportView.ViewSearchResultItem)] = Resource.Layout.row_reportviewsearchresultitem,
                [typeof(DeltaMasterApp.Mvx.Core.ViewModels.App.ReportView.ViewSearchProxyItem)] = Resource.Layout.row_reportviewsearchproxyitem,
            };
        }

        public int GetItemViewType(object forItemObject)
        {
            // The lookup uses the exact runtime type, so a subclass of a mapped type is not
            // matched, and an unmapped type throws KeyNotFoundException.
            return _typeMapping[forItemObject.GetType()];
        }

        public int GetItemLayoutId(int fromViewType)
        {
            return fromViewType;
        }

        public int ItemTemplateId { get; set; }
    }
}
