/*
 * A relative layout that fills itself from the errorview layout resource, whichever of its three
 * standard view constructors creates it, so it works from code and from XML.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace DeltaMaster.Android.Widgets
{
    public class ErrorView : RelativeLayout
    {
        public ErrorView(Context context)
            : base(context)
        {
            Init(context, null);
        }

        public ErrorView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Init(context, attrs);
        }

        public ErrorView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            Init(context, attrs);
        }

        private void Init(Context ctx, IAttributeSet attrs)
        {
            // With this as root, the inflated children are attached directly to this layout.
            Inflate(ctx, Resource.Layout.errorview, this);
        }
    }
}
