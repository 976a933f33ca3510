/*
 * Builds the Games tab. After inflating, it copies DataManager's sports into a list and gives it
 * to a nested FragmentPagerAdapter on the ViewPager. It then ties the TabLayout to the pager, so
 * each tab shows its sport's name. The adapter creates each sport's MainGamesFragment through
 * NewInstance.
 */
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using Google.Android.Material.Tabs;
using Java.Lang;
using JallaTra.Core.Models;

namespace IxroRia.Classes.UI.Games
{
    /// <summary>
    /// The Games tab: a tab per sport, each page that sport's MainGamesFragment.
    /// </summary>
    public class GamesParentFragment : AndroidX.Fragment.App.Fragment
    {
        private ViewPager mViewPager;
        private TabLayout mSportsTabs;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_games_parent, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            mViewPager = view.FindViewById<ViewPager>(Resource.Id.games_pager);
            mSportsTabs = view.FindViewById<TabLayout>(Resource.Id.sport_tabs);
            // ChildFragmentManager holds the pages because they live inside this fragment. The
            // sports are copied, so later changes to the source collection do not change the
            // adapter's count.
            mViewPager.Adapter = new SportsPagerAdapter(ChildFragmentManager, new List<ISport>(DataManager.Manager.Sports));
            // SetupWithViewPager builds the tabs from the adapter's count and page titles, so the
            // adapter has to be set first.
            mSportsTabs.SetupWithViewPager(mViewPager);
        }

        private class SportsPagerAdapter : FragmentPagerAdapter
        {
            private readonly List<ISport> mSports;

            public SportsPagerAdapter(FragmentManager fm, List<ISport> sports) : base(fm)
            {
                mSports = sports;
            }

            public override int Count => mSports.Count;

            public override AndroidX.Fragment.App.Fragment GetItem(int position) => MainGamesFragment.NewInstance(mSports[position]);

            /// <summary>
            /// String here is Java.Lang.String, from the using directive, not System.String.
            /// </summary>
            public override ICharSequence GetPageTitleFormatted(int position) => new String(mSports[position].Name);
        }
    }
}
