/*
 * Shows a report view as two swappable lists, the main items and a hierarchy list, bound to a
 * ViewViewModel through MvvmCross. OnCreateView wires both lists, loads four slide animations and
 * subscribes two PropertyChanged handlers that OnDestroyView removes again. The "Items" handler
 * resizes the main list in single window mode, and the "HierarchyVisible" handler slides one list
 * out and the other in. SetPosition lines a selection area up under the view model's
 * SelectionPositionX range, once at creation and again after each configuration change. The nested
 * DmItemTouchHelper turns row swipes into view-model commands or selection changes, and paints a
 * labelled strip behind a row while it is swiped.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using Com.Google.Android.Material.FloatingActionButton;
using DeltaMaster.Android.UI.App;
using DeltaMaster.Android.Views.Common;
using DeltaMasterApp.Mvx.Core.ViewModels.App.ReportView;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.DroidX.RecyclerView.ItemTemplates;
using MvvmCross.Platforms.Android.Views.Fragments;
using static System.Math;

namespace DeltaMaster.Android.Views;
public class BaseViewFragment<TViewModel> : MvxFragment<TViewModel> where TViewModel : ViewViewModel
{
    /// <summary>
    /// Main report list. Only this list gets the template selector, the swipe helper and the fixed
    /// height, and it trades places with _hierarchyRecyclerView whenever HierarchyVisible changes.
    /// </summary>
    DeltaMvxRecyclerView _recyclerView;
    DeltaMvxRecyclerView _hierarchyRecyclerView;

    /// <summary>
    /// Loaded once per view in OnCreateView and reused by every ChangeViewsAnimated call. The two
    /// slide-in animations also carry the listener that hides the outgoing list.
    /// </summary>
    Animation _slideInLeftRight;
    Animation _slideInRightLeft;
    Animation _slideOutLeftRight;
    Animation _slideOutRightLeft;
    /// <summary>
    /// Null when the layout has no selectionArea; in that case SetPosition never runs.
    /// </summary>
    View _selectionArea;
    /// <summary>
    /// Kept so OnDestroyView can unsubscribe the same delegates. _itemsChangedHandler stays null
    /// outside single window mode.
    /// </summary>
    PropertyChangedEventHandler _itemsChangedHandler;
    PropertyChangedEventHandler _hierarchyVisibleChangedHandler;

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        base.OnCreateView(inflater, container, savedInstanceState);
        // Inflated without a parent. The base result is not used; this bound view is the one
        // returned.
        var view = this.BindingInflate(Resource.Layout.view_fragment_view, null);

        _hierarchyRecyclerView = view.FindViewById<DeltaMvxRecyclerView>(Resource.Id.hierarchyRecyclerView);
        _hierarchyRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));

        _recyclerView = view.FindViewById<DeltaMvxRecyclerView>(Resource.Id.recyclerView);
        _recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
        _recyclerView.ItemTemplateSelector = new ReportViewTemplateSelector();

        _slideInLeftRight = AnimationUtils.LoadAnimation(Context, Resource.Animation.slide_in_left_right);
        _slideInRightLeft = AnimationUtils.LoadAnimation(Context, Resource.Animation.slide_in_right_left);
        _slideOutLeftRight = AnimationUtils.LoadAnimation(Context, Resource.Animation.slide_out_left_right);
        _slideOutRightLeft = AnimationUtils.LoadAnimation(Context, Resource.Animation.slide_out_right_left);

        // In single window mode the main list gets an exact pixel height when all rows fit, or
        // WrapContent when they don't. That height is recomputed when Items changes and after
        // configuration changes.
        if (Resources.GetBoolean(Resource.Boolean.single_window_mode))
        {
            _recyclerView.LayoutParameters.Height = CalculateRecyclerViewHeight();
            _recyclerView.ScrollToPosition(1);

            ViewModel.PropertyChanged += _itemsChangedHandler = (sender, args) =>
            {
                if (args.PropertyName == "Items")
                {
                    // While search is visible the list always wraps its content; otherwise it
                    // returns to the computed fit-or-wrap height.
                    _recyclerView.LayoutParameters.Height = ViewModel.SearchVisible ? ViewGroup.LayoutParams.WrapContent : CalculateRecyclerViewHeight();
                }
            };
        }

        // The callback reads Items from the view model on every touch, so it always works on the
        // list's current contents.
        new ItemTouchHelper(new DmItemTouchHelper(Context, ViewModel)).AttachToRecyclerView(_recyclerView);

        _selectionArea = view.FindViewById(Resource.Id.selectionArea);
        if (_selectionArea != null)
        {
            SetPosition();
        }

        // When HierarchyVisible is true, the hierarchy list comes in, the main list goes out and
        // left is true; when false, both roles are reversed.
        ViewModel.PropertyChanged += _hierarchyVisibleChangedHandler = (sender, args) =>
        {
            if (args.PropertyName == "HierarchyVisible")
            {
                ChangeViewsAnimated(ViewModel.HierarchyVisible ? _hierarchyRecyclerView : _recyclerView, ViewModel.HierarchyVisible ? _recyclerView : _hierarchyRecyclerView, ViewModel.HierarchyVisible);
            }
        };

        return view;
    }

    public override void OnDestroyView()
    {
        // The view model may outlive this view, so its handlers, which hold the views, go with it;
        // OnCreateView adds them again for a new view.
        ViewModel.PropertyChanged -= _itemsChangedHandler;
        ViewModel.PropertyChanged -= _hierarchyVisibleChangedHandler;
        base.OnDestroyView();
    }

    /// <summary>
    /// Returns the exact height of all rows when it fits under the display height minus the
    /// floating-button reserve and a margin, otherwise WrapContent. Example: a 1920 px display with
    /// 96 px reserved and a 16 px margin allows 1808 px. Eleven rows (636 px) keep 636, but 40 rows
    /// (40 × 56 + 39 × 2 = 2318 px) give WrapContent.
    /// </summary>
    int CalculateRecyclerViewHeight()
    {
        int displayHeight = Resources.DisplayMetrics.HeightPixels;
        int detailsFabHeight = Resources.GetDimensionPixelSize(Resource.Dimension.fab_height);
        int fabMargin = Resources.GetDimensionPixelSize(Resource.Dimension.fab_margin);
        int variationsBadgeHeight = Resources.GetDimensionPixelSize(Resource.Dimension.variation_badge_height);
        int reservedHeight = detailsFabHeight + fabMargin + variationsBadgeHeight;
        int highlightsIndicatorMargin = Resources.GetDimensionPixelSize(Resource.Dimension.fab_margin);
        int dividerHeight = Resources.GetDimensionPixelSize(Resource.Dimension.divider_list_thickness);
        int rowHeight = Resources.GetDimensionPixelSize(Resource.Dimension.view_item_height);
        // Counts the rows and the dividers between them, so 11 items of 56 px with a 2 px divider
        // give 636 px; with no items this is negative.
        int itemHeight = ViewModel.Items.Count * rowHeight + (ViewModel.Items.Count - 1) * dividerHeight;
        if (itemHeight > displayHeight - reservedHeight - highlightsIndicatorMargin)
        {
            itemHeight = ViewGroup.LayoutParams.WrapContent;
        }

        return itemHeight;

    }

    public override void OnConfigurationChanged(Configuration newConfig)
    {
        base.OnConfigurationChanged(newConfig);
        // Runs SetPosition 200 ms later on the selection area's message queue instead of at once.
        // It does nothing when the layout has no selection area.
        _selectionArea?.PostDelayed(SetPosition, 200);

        // Recomputed because CalculateRecyclerViewHeight reads the current display height.
        if (Resources.GetBoolean(Resource.Boolean.single_window_mode))
        {
            _recyclerView.LayoutParameters.Height = CalculateRecyclerViewHeight();
        }
    }

    /// <summary>
    /// Centres the selection area and its icon on the midpoint of SelectionPositionX[0] and [1],
    /// which ViewModel.CalculatePosition fills first. The area's left margin is never below
    /// fab_margin, and near the right edge the area is pinned to the right instead.
    /// </summary>
    void SetPosition()
    {
        ViewModel.CalculatePosition();

        int highlightMarginLeft = Resources.GetDimensionPixelSize(Resource.Dimension.fab_margin);
        int expectedMarginLeft = highlightMarginLeft;
        int expectedMarginRight = 0;
        int expectedSelectionIconWidth = Resources.GetDimensionPixelSize(Resource.Dimension.selection_area_width);
        int displayWidth = Resources.DisplayMetrics.WidthPixels;

        var selectionIcon = _selectionArea.FindViewById(Resource.Id.selectionIcon);
        // Clamps the right end to the display width. The clamped value is written back through the
        // view model, not kept local.
        if (ViewModel.SelectionPositionX[1] >= displayWidth)
        {
            ViewModel.SelectionPositionX[1] = displayWidth;
        }
        int selectionWidth = Resources.GetDimensionPixelSize(Resource.Dimension.fab_margin);
        // Left edge for the icon so that its centre, half of selectionWidth (fab_margin), lands on
        // the midpoint. For X = [300, 500] and a 16 px fab_margin this is 400 - 8 = 392.
        int selectionMargin = (ViewModel.SelectionPositionX[0] + ViewModel.SelectionPositionX[1]) / 2 - (selectionWidth / 2);

        // Left edge of an area of selection_area_width centred on the midpoint. With a 200 px area
        // this is (800 - 200) / 2 = 300.
        int highlightWidth = (ViewModel.SelectionPositionX[0] + ViewModel.SelectionPositionX[1] - expectedSelectionIconWidth) / 2;

        if (highlightWidth > expectedMarginLeft)
        {
            expectedMarginLeft = highlightWidth;
        }

        // Icon offset inside the area; in the example, 392 - 300 = 92.
        int selectionMarginLeft = selectionMargin - expectedMarginLeft;
        // If the area would run past the right margin, it is pinned right at fab_margin, and the
        // icon offset grows by how far the area moved left. For X = [900, 1080] on a 1080 px
        // display, the area left of 890 plus 200 exceeds 1064. The area then spans 864 to 1064,
        // and the offset becomes 92 + 26 = 118, so the icon centre stays at 990.
        if (expectedMarginLeft + expectedSelectionIconWidth > displayWidth - highlightMarginLeft)
        {
            expectedMarginRight = highlightMarginLeft;
            selectionMarginLeft += expectedMarginLeft - (displayWidth - highlightMarginLeft - expectedSelectionIconWidth);
        }

        var highlightParams = (RelativeLayout.LayoutParams)_selectionArea.LayoutParameters;

        // Both margins and the AlignParentRight rule are set in each branch, because the params
        // object still holds rules from the previous call.
        if (expectedMarginRight > 0)
        {
            highlightParams.RightMargin = expectedMarginRight;
            highlightParams.LeftMargin = 0;
            highlightParams.AddRule(LayoutRules.AlignParentRight);
        }
        else
        {
            highlightParams.LeftMargin = expectedMarginLeft;
            highlightParams.RightMargin = 0;
            highlightParams.RemoveRule(LayoutRules.AlignParentRight);
        }

        _selectionArea.LayoutParameters = highlightParams;

        var selectionParams = (RelativeLayout.LayoutParams)selectionIcon.LayoutParameters;

        // An icon that would overflow the area is pinned to the area's right edge. A negative
        // offset is clamped to 0; for example, X = [0, 20] gives 2 - 16 = -14.
        if (selectionMarginLeft + selectionWidth > expectedSelectionIconWidth)
        {
            selectionParams.LeftMargin = 0;
            selectionParams.AddRule(LayoutRules.AlignParentRight);
        }
        else
        {
            selectionParams.LeftMargin = selectionMarginLeft > 0 ? selectionMarginLeft : 0;
            selectionParams.RemoveRule(LayoutRules.AlignParentRight);
        }

        selectionIcon.LayoutParameters = selectionParams;
    }

    /// <summary>
    /// Hides the outgoing list through a listener on the incoming animation, so the outgoing view
    /// turns Gone when the slide-in ends. When left is true the right-to-left animations are used;
    /// otherwise the left-to-right pair is used.
    /// </summary>
    void ChangeViewsAnimated(View enteringView, View exitingView, bool left)
    {

        // Both listeners are cleared first, so a listener left from an earlier switch in the other
        // direction cannot hide a view that is now showing.
        _slideInRightLeft.SetAnimationListener(null);
        _slideInLeftRight.SetAnimationListener(null);

        if (left)
        {
            _slideInRightLeft.SetAnimationListener(new AnimationListener() { View = exitingView });

            exitingView.StartAnimation(_slideOutRightLeft);

            // Made visible before its animation starts, because a previous switch may have left it
            // Gone.
            enteringView.Visibility = ViewStates.Visible;
            enteringView.StartAnimation(_slideInRightLeft);
        }
        else
        {
            _slideInLeftRight.SetAnimationListener(new AnimationListener() { View = exitingView });

            exitingView.StartAnimation(_slideOutLeftRight);

            enteringView.Visibility = ViewStates.Visible;
            enteringView.StartAnimation(_slideInLeftRight);
        }
    }

    public void OnBackPressed()
    {
        ViewModel?.Close();
    }

    /// <summary>
    /// One-shot hider: when the animation it is attached to ends, it sets the assigned View to
    /// Gone. Its start and repeat callbacks do nothing.
    /// </summary>
    class AnimationListener : Java.Lang.Object, Animation.IAnimationListener
    {
        public View View { private get; set; }

        public void OnAnimationEnd(Animation animation)
        {
            View.Visibility = ViewStates.Gone;
        }

        public void OnAnimationRepeat(Animation animation)
        {

        }

        public void OnAnimationStart(Animation animation)
        {

        }
    }

    /// <summary>
    /// Swipe-only touch callback: it sets no drag flags and OnMove returns false. Each row's
    /// allowed swipe directions and its swipe result depend on the row's item type.
    /// </summary>
    public class DmItemTouchHelper : ItemTouchHelper.Callback
    {
        readonly Context _context;
        /// <summary>
        /// Held weakly. Once the view model is gone, GetItemFromHolder returns null, which allows
        /// no swipe, and OnSwiped does nothing.
        /// </summary>
        readonly WeakReference<ViewViewModel> _viewModelRef;

        public DmItemTouchHelper(Context c, ViewViewModel vm)
        {
            _context = c;
            _viewModelRef = new WeakReference<ViewViewModel>(vm);
        }

        /// <summary>
        /// A selection row can always swipe toward start, and also toward end when
        /// CanChangeHierarchy allows. Element and search-result rows swipe toward start only if
        /// they can be added to or removed from the selection. Any other item, including null,
        /// cannot be swiped.
        /// </summary>
        public override int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
        {
            var item = GetItemFromHolder(viewHolder);
            int swipeFlags = 0;
            var selection = item as ViewSelectionItem;
            if (selection != null)
            {
                if (ViewViewModel.CanChangeHierarchy(selection.ElementSelection))
                {
                    swipeFlags = ItemTouchHelper.Start | ItemTouchHelper.End;
                }
                else
                {
                    swipeFlags = ItemTouchHelper.Start;
                }
            }
            else
            {
                var viewElementItem = item as ViewElementItem;
                if (viewElementItem != null)
                {
                    if (viewElementItem.SelectableElement.CanAddToSelection)
                        swipeFlags = ItemTouchHelper.Start;
                    else if (viewElementItem.SelectableElement.CanRemoveFromSelection)
                        swipeFlags = ItemTouchHelper.Start;
                }
                else
                {
                    var searchResultItem = item as ViewSearchResultItem;
                    if (searchResultItem != null)
                    {
                        if (searchResultItem.SelectableElement.CanAddToSelection || searchResultItem.SelectableElement.CanRemoveFromSelection)
                            swipeFlags = ItemTouchHelper.Start;
                    }
                }
            }

            return MakeMovementFlags(0, swipeFlags);
        }

        public override bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target)
        {
            return false;
        }

        /// <summary>
        /// While a row is swiped, paints the strip it uncovers with a white action label and caps
        /// how far the row moves. Example: a 60 px row gives a margin of 20, so a 150 px label caps
        /// the shift at 150 + 80 = 230 px. A 400 px drag then moves the row only 230 px, and the
        /// label starts 40 px in from the edge.
        /// </summary>
        public override void OnChildDraw(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder,
            float dX, float dY, int actionState, bool isCurrentlyActive)
        {
            var textPaint = new Paint();

            float adjustedDx = dX;

            var item = GetItemFromHolder(viewHolder);

            if (actionState == ItemTouchHelper.ActionStateSwipe)
            {
                var itemView = viewHolder.ItemView;
                var viewHeight = (float)itemView.Bottom - (float)itemView.Top;
                var margin = (viewHeight / 3);
                var primaryColor = new Color(ContextCompat.GetColor(_context, Resource.Color.orange_dark));
                var white = new Color(ContextCompat.GetColor(_context, Resource.Color.white));
                if (dX > 0)
                {
                    //swipe from left to right
                    var label = Strings.ChangeHierarchy;

                    textPaint.Color = primaryColor;
                    var background = new RectF(itemView.Left, itemView.Top, dX, itemView.Bottom);
                    c.DrawRect(background, textPaint);
                    textPaint.Color = white;
                    textPaint.TextSize = _context.Resources.GetDimensionPixelSize(Resource.Dimension.textsize_normal);

                    // Ascent is negative, so subtracting half of descent plus ascent lowers the
                    // baseline from the row's middle until the glyphs sit vertically centred.
                    var textY = (int)((itemView.Top + viewHeight / 2) - (textPaint.Descent() + textPaint.Ascent()) / 2);
                    var bounds = new Rect();
                    textPaint.GetTextBounds(label, 0, label.Length, bounds);
                    var textWidth = bounds.Right - bounds.Left;
                    adjustedDx = Min(dX, textWidth + (margin * 4));

                    c.DrawText(label, itemView.Left + (margin * 2), textY, textPaint);
                }
                else
                {
                    // The label matches what OnSwiped will do for the same item: search for
                    // selection rows, otherwise add or remove, whichever the element allows.
                    var label = "";

                    if (item is ViewSelectionItem)
                    {
                        label = Strings.Search;
                    }
                    else if (item is ViewElementItem viewElementItem)
                    {
                        if (viewElementItem.SelectableElement.CanAddToSelection)
                        {
                            label = Strings.AddToSelection;
                        }
                        else if (viewElementItem.SelectableElement.CanRemoveFromSelection)
                        {
                            label = Strings.RemoveFromSelection;
                        }
                    }
                    else if (item is ViewSearchResultItem viewSearchResultItem)
                    {
                        if (viewSearchResultItem.SelectableElement.CanAddToSelection)
                        {
                            label = Strings.AddToSelection;
                        }
                        else if (viewSearchResultItem.SelectableElement.CanRemoveFromSelection)
                        {
                            label = Strings.RemoveFromSelection;
                        }
                    }

                    textPaint.Color = primaryColor;
                    var background = new RectF(itemView.Right + dX, itemView.Top, itemView.Right, itemView.Bottom);
                    c.DrawRect(background, textPaint);
                    textPaint.Color = white;
                    textPaint.TextSize = _context.Resources.GetDimensionPixelSize(Resource.Dimension.textsize_normal);

                    var textY = (int)((itemView.Top + viewHeight / 2) - (textPaint.Descent() + textPaint.Ascent()) / 2);
                    var bounds = new Rect();
                    textPaint.GetTextBounds(label, 0, label.Length, bounds);
                    var textWidth = bounds.Right - bounds.Left;
                    // Here dX is negative, so Max limits the leftward shift to the label width
                    // plus four margins. The label is right-aligned two margins in from the row's
                    // right edge.
                    adjustedDx = Max(dX, -1 * (textWidth + (margin * 4)));
                    c.DrawText(label, itemView.Right - textWidth - (margin * 2), textY, textPaint);
                }
            }
            // The row is moved by the capped offset, not by the raw dX.
            base.OnChildDraw(c, recyclerView, viewHolder, adjustedDx, dY, actionState, isCurrentlyActive);
        }

        /// <summary>
        /// A selection row runs the search command when swiped toward start and the hierarchy
        /// command otherwise. Element and search-result rows toggle their own selection membership,
        /// whatever the direction.
        /// </summary>
        public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
        {
            var item = GetItemFromHolder(viewHolder);
            var selection = item as ViewSelectionItem;
            if (selection != null)
            {
                if (_viewModelRef.TryGetTarget(out var vm))
                {
                    if (direction == ItemTouchHelper.Start)
                    {
                        vm.SearchClickedCommand.Execute(selection);
                    }
                    else
                    {
                        vm.HierarchyClickedCommand.Execute(selection);
                    }
                }
            }
            else
            {
                var element = item as ViewElementItem;
                if (element != null)
                {
                    element.AddOrRemoveSelection();
                }
                else
                {
                    var searchResultItem = item as ViewSearchResultItem;
                    if (searchResultItem != null)
                    {
                        searchResultItem.AddOrRemoveSelection();
                    }
                }
            }
        }

        ViewBaseItem GetItemFromHolder(RecyclerView.ViewHolder viewHolder)
        {
            // A negative position, such as NO_POSITION during a rebind, or one past the current
            // Items count yields null instead of throwing.
            int position = viewHolder.AdapterPosition;
            if (_viewModelRef.TryGetTarget(out var vm) && position >= 0 && position < vm.Items.Count)
            {
                return vm.Items[position];
            }

            return null;
        }
    }
}
