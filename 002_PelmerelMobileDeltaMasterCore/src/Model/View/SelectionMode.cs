/*
 * Whether one element or several can be selected.
 */
using System;

namespace Pelmerel.Mobile.DeltaMaster.Core.Model.View
{
    public enum SelectionMode
    {
        Single,
        Multi
    }
}
