/*
 * Turns a list of sports into ViewPager pages. Count is the list's length, each position gets a
 * new ArticleListFragment for that sport, and the tab title is the sport's name wrapped as a Java
 * string.
 */
using System.Collections.Generic;
using AndroidX.Fragment.App;
using Java.Lang;
using JallaTra.Core.Models;
using JavaString = Java.Lang.String;

namespace IxroRia.Articles
{
    /// <summary>
    /// A page per sport, titled with the sport's name, listing that sport's articles.
    /// </summary>
    public class ArticleFragmentPagerAdapter : FragmentPagerAdapter
    {
        IReadOnlyList<ISport> mSports;

        public ArticleFragmentPagerAdapter(FragmentManager fm, IReadOnlyList<ISport> sports) : base(fm)
        {
            mSports = sports;
        }

        public override int Count
        {
            get { return mSports.Count; }
        }

        public override Fragment GetItem(int position)
        {
            // The hashtag, not the name, is what ArticleListFragment compares with each feed
            // item's sport, ignoring case.
            return new ArticleListFragment() { mSport = mSports[position].Hashtag };
        }

        public override ICharSequence GetPageTitleFormatted(int position)
        {
            return new JavaString(mSports[position].Name);
        }
    }
}
