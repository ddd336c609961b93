/*
 * Pairs a view Hierarchy with a settable selection flag; it is a plain holder with no logic.
 */
namespace DeltaMasterApp.Mvx.Core.ViewModels.App.ReportView
{
    #region Using Directives

    using Pelmerel.Mobile.DeltaMaster.Core.Model.View;

    #endregion

    public class HierarchyExt
    {
        #region Public Properties

        public Hierarchy Hierarchy { get; set; }

        public bool IsSelected { get; set; }

        #endregion
    }
}
