/*
 * Feeds a fixed set of fragments to a ViewPager and also listens to a TabLayout, giving each tab
 * an icon and keeping the pager and the icon tints in step. GetCustomTabView builds each tab's
 * icon and tints tab 0 with the accent colour and the rest with the text colour. OnTabSelected and
 * OnTabUnselected swap those two tints as the user moves between tabs. Selecting a tab also
 * scrolls the pager to that tab's position.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;

namespace DRAROLIO.Jack.Mobile.Droid
{
    public class GenericFragmentPagerAdapter : FragmentPagerAdapter, TabLayout.IOnTabSelectedListener
    {
        readonly Fragment[] _fragments;
        readonly ViewPager pager;

        /// <summary>
        /// Indexed by tab position in GetCustomTabView; it holds four entries, one each for
        /// positions 0 to 3.
        /// </summary>
        int[] icons = new int[]
        {
            Resource.Drawable.ic_info_black_36dp,
            Resource.Drawable.ic_school_black_36dp,
            Resource.Drawable.ic_library_books_black_36dp,
            Resource.Drawable.ic_map_marker_black_36dp
        };

        public GenericFragmentPagerAdapter(FragmentManager fm, ViewPager pager, params Fragment[] fragments) : base(fm)
        {
            _fragments = fragments;
            this.pager = pager;
        }
        public override int Count
        {
            get { return _fragments.Length; }
        }
        public override Fragment GetItem(int position)
        {
            return _fragments[position];
        }

        /// <summary>
        /// The pager tags a page's fragment with this id and reuses the fragment it finds, so each
        /// fragment has its own id: a new adapter with new fragments does not get the old ones.
        /// </summary>
        public override long GetItemId(int position)
        {
            return _fragments[position].GetHashCode();
        }
        public override Java.Lang.ICharSequence GetPageTitleFormatted(int position)
        {
            // Titles come from the position alone: position 0 gives "Tab 1", position 2 gives "Tab
            // 3".
            return new Java.Lang.String(String.Format("Tab {0}", position + 1));
        }

        public View GetCustomTabView(Context context, int position)
        {
            var res = new ImageView(context);
            res.SetImageResource(icons[position]);

            // Tab 0 starts in the accent tint to match the first page. From then on, OnTabSelected
            // and OnTabUnselected switch the tints.
            if (position == 0)
                res.SetColorFilter(context.Resources.GetColor(Resource.Color.accent), PorterDuff.Mode.SrcIn);
            else
                res.SetColorFilter(context.Resources.GetColor(Resource.Color.primary_text), PorterDuff.Mode.SrcIn);
            // 12 dp is converted to pixels for the current screen and used as padding on all four
            // sides.
            var p = AndroidUtils.DPToPixels(context, 12);
            res.SetPadding(p, p, p, p);
            return res;
        }

        public void OnTabReselected(TabLayout.Tab tab)
        {

        }

        public void OnTabSelected(TabLayout.Tab tab)
        {
            // The cast relies on each tab's custom view being the ImageView built by
            // GetCustomTabView.
            var iv = (ImageView)tab.CustomView;
            iv.SetColorFilter(iv.Context.Resources.GetColor(Resource.Color.accent), PorterDuff.Mode.SrcIn);
            // Passing true animates the pager to the page at the tab's index rather than jumping
            // there.
            pager.SetCurrentItem(tab.Position, true);
        }

        public void OnTabUnselected(TabLayout.Tab tab)
        {
            var iv = (ImageView)tab.CustomView;
            iv.SetColorFilter(iv.Context.Resources.GetColor(Resource.Color.primary_text), PorterDuff.Mode.SrcIn);
        }
    }
}
