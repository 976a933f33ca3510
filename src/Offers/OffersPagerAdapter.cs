/*
 * Supplies one OffersChildFragment page per offer to a ViewPager. SetOffers swaps the list and
 * notifies the pager. GetItemPosition returns PositionNone, so on each notify the pager drops
 * every existing page and rebuilds pages from the new list. Count is zero until offers are set.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using JallaTra.Core.Models;

namespace IxroRia.Offers
{
    public class OffersPagerAdapter : FragmentStatePagerAdapter
    {
        List<SportsBettingOffer> mOffers;

        public OffersPagerAdapter(FragmentManager fm) : base(fm)
        {

        }

        public void SetOffers(List<SportsBettingOffer> offers)
        {
            mOffers = offers;
            // Without this notify, the pager would keep its old page count after the list changes.
            NotifyDataSetChanged();
        }

        public override int GetItemPosition(Java.Lang.Object @object)
        {
            return PagerAdapter.PositionNone;
        }

        public override int Count
        {
            get
            {
                if (mOffers == null)
                {
                    return 0;
                }
                return mOffers.Count;
            }
        }

        // Returns the fragment to display for that page
        public override Fragment GetItem(int position)
        {
            // The pager asks only for positions below Count, so position always indexes into
            // mOffers.
            return new OffersChildFragment()
            {
                mOffer = mOffers[position]
            };
        }
    }
}
