/*
 * Shows a horizontally scrolling row of selection items, each with a category header and an
 * element display, followed by a transparent clear item. Assigning Selections either rebuilds or
 * rebinds the row's views. Tapping an item reads its index from the view tag and runs the
 * ItemClick command with the matching selection. ScrollToItem scrolls the row to the item's left
 * edge.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using View = Android.Views.View;
using Pelmerel.Mobile.DeltaMaster.Core.Model.View;
using MvvmCross.Commands;
using System.Collections.ObjectModel;
using System.Linq;

namespace DeltaMaster.Android.Widgets
{
    public class HorizontalListView : HorizontalScrollView
    {
        private LinearLayout _listLayout;
        private Context _context;

        private ObservableCollection<ElementSelection> _selections;
        public ObservableCollection<ElementSelection> Selections
        {
            get { return _selections; }
            set { _selections = value; UpdateItems(); }
        }

        MvxCommand<ElementSelection> _itemClick;
        /// <summary>
        /// Write-only, for binding. Clicks do nothing until a command is set.
        /// </summary>
        public MvxCommand<ElementSelection> ItemClick
        {
            set { _itemClick = value; }
        }

        public HorizontalListView(Context context) : base(context)
        {
            Init(context, null);
        }

        public HorizontalListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init(context, attrs);
        }

        public HorizontalListView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Init(context, attrs);
        }

        void Init(Context ctx, IAttributeSet attrs)
        {
            _context = ctx;

            HorizontalScrollBarEnabled = false;
            // Inflating with this as root puts the layout inside the scroll view. The linear
            // layout found by id then holds all item views.
            Inflate(ctx, Resource.Layout.view_horizontal_list, this);

            _listLayout = FindViewById<LinearLayout>(Resource.Id.horizontal_list_layout);
        }

        /// <summary>
        /// Positions include the clear item, so with n selections, position n returns the clear
        /// item and any position past it returns null.
        /// </summary>
        public View FindViewForLayoutPosition(int pos)
        {
            if (_listLayout != null && _listLayout.ChildCount > pos)
                return _listLayout.GetChildAt(pos);
            else
                return null;
        }

        public void ScrollToItem(int index)
        {
            var itemView = FindViewForLayoutPosition(index);
            // Posted, so the scroll runs later from the view's queue on the UI thread, using the
            // left edge read now as X.
            if (itemView != null)
                Post(new ScrollRunnable() { View = this, X = itemView.Left });
        }

        class ScrollRunnable : Java.Lang.Object, Java.Lang.IRunnable
        {
            public int X { get; set; }
            public HorizontalListView View { get; set; }
            public void Run()
            {
                View.ScrollTo(X, 0);
            }
        }

        /// <summary>
        /// Only selection items get this listener. The clear item has no listener and no tag, so it
        /// never reaches ItemClicked.
        /// </summary>
        class ClickListener : Java.Lang.Object, View.IOnClickListener
        {
            public HorizontalListView HorizontalListView;
            public void OnClick(View v)
            {
                if (v.Tag != null)
                {
                    HorizontalListView?.ItemClicked((int)v.Tag);
                }
            }
        }

        void UpdateItems()
        {
            // Views are only rebound while there is one per selection plus the clear item; for
            // another number of selections they are dropped and built afresh below.
            if (Selections != null && _listLayout.ChildCount != Selections.Count + 1)
            {
                _listLayout.RemoveAllViews();
            }

            // Example: with 3 selections the row has 4 children. Assigning 5 selections removes
            // them all and builds 5 items plus the clear item, while assigning another 3 keeps the
            // views and only rebinds them. An empty collection gives only the clear item.
            if (_listLayout.ChildCount == 0)
            {
                if (Selections != null)
                {
                    var inflater = LayoutInflater.From(_context);
                    for (var i = 0; i < Selections.Count; i++)
                    {
                        var selection = Selections.ElementAt(i);
                        var view = inflater.Inflate(Resource.Layout.view_horizontal_list_item, _listLayout, false);
                        SetupItemView(view, selection, i);
                        view.SetOnClickListener(new ClickListener() { HorizontalListView = this });
                        _listLayout.AddView(view);
                    }

                    // Adds a transparent item at the end so that we can click on the last item.
                    var clearItem = inflater.Inflate(Resource.Layout.view_horizontal_list_item_clear, _listLayout, false);
                    _listLayout.AddView(clearItem);
                }
            }
            else
            {
                // A null Selections with views present empties the row, and no clear item is left.
                if (Selections == null)
                {
                    _listLayout.RemoveAllViews();
                }
                else
                {
                    // The last child is the clear item, which has no matching selection, so it is
                    // skipped.
                    for (int i = 0; i < _listLayout.ChildCount; i++)
                    {
                        if (Selections.Count > i)
                        {
                            SetupItemView(_listLayout.GetChildAt(i), Selections.ElementAt(i), i);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The position comes from the view tag set in SetupItemView and is looked up in the
        /// current Selections.
        /// </summary>
        public void ItemClicked(int position)
        {
            var item = Selections.ElementAt(position);
            _itemClick?.Execute(item);
        }

        /// <summary>
        /// Fills both header texts and stores the index as the view tag that the click listener
        /// reads.
        /// </summary>
        void SetupItemView(View view, ElementSelection selection, int tag)
        {
            var title = view.FindViewById<FontTextView>(Resource.Id.view_category_header);
            title.Text = selection.Header;

            var description = view.FindViewById<FontTextView>(Resource.Id.view_selection_header);
            description.Text = selection.ElementDisplay;
            view.Tag = tag;
        }
    }
}
