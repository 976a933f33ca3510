/*
 * Hosts article lists in one tab per sport. The layout's toolbar becomes the activity's action bar
 * with home, up and title display turned off. A ViewPager is then backed by one page per sport
 * from DataManager and linked to the TabLayout. The pager adapter uses ChildFragmentManager, so
 * the page fragments belong to this fragment.
 */
using System.Linq;
using Android;
using Google.Android.Material.Tabs;

using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using JallaTra.Core.Data;
using JallaTra.Core.Models;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using IxroRia.Articles;

namespace IxroRia.Classes
{
    public class ArticlesParentFragment: AndroidX.Fragment.App.Fragment
    {
        private ViewPager mViewPager;
        private TabLayout mSportsTabs;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_articles_parent, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            Toolbar toolbar = view.FindViewById<Toolbar>(Resource.Id.toolbar_odds_detail);
            // The host must be an AppCompatActivity; with any other host the cast yields null and
            // the next line throws.
            AppCompatActivity baseActivity = this.Activity as AppCompatActivity;
            baseActivity.SetSupportActionBar(toolbar);
            baseActivity.SupportActionBar.SetHomeButtonEnabled(false);
            baseActivity.SupportActionBar.SetDisplayHomeAsUpEnabled(false);
            baseActivity.SupportActionBar.SetDisplayShowTitleEnabled(false);

            var adapter = new ArticleFragmentPagerAdapter(ChildFragmentManager, DataManager.Manager.Sports.ToList());
            mViewPager = view.FindViewById<ViewPager>(Resource.Id.container);
            mSportsTabs = view.FindViewById<TabLayout>(Resource.Id.sport_picker_tabs);
            mViewPager.Adapter = adapter;
            mSportsTabs.SetupWithViewPager(mViewPager);
        }
    }
}
