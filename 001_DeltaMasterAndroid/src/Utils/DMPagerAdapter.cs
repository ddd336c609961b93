/*
 * Holds the dashboard pager's fragment infos together with its context and fragment manager. The
 * page count it reports is capped by EnabledPageCount, which callers set.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using MvvmCross.Platforms.Android.Views.ViewPager;

namespace DeltaMaster.Android.Utils
{
    /// <summary>
    /// Pages the dashboard fragments; only the first EnabledPageCount pages are shown.
    /// </summary>
    public class DMPagerAdapter : PagerAdapter
    {
        public DMPagerAdapter(Context context, FragmentManager fragmentManager, List<MvxViewPagerFragmentInfo> fragments)
        {
            Context = context;
            FragmentManager = fragmentManager;
            Fragments = fragments;
        }

        public Context Context { get; }
        public FragmentManager FragmentManager { get; }
        public List<MvxViewPagerFragmentInfo> Fragments { get; }
        public int EnabledPageCount { get; set; }

        /// <summary>
        /// Takes the smaller of the two values: 5 fragments with EnabledPageCount 3 gives 3. With
        /// the default of 0, no page counts until EnabledPageCount is set.
        /// </summary>
        public int Count => Math.Min(EnabledPageCount, Fragments.Count);
    }
}
