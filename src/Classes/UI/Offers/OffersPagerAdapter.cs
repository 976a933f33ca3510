/*
 * Feeds one state's offer list to a ViewPager as one child fragment per offer. The fragment hands
 * over the list through SetOffers, after which Count and GetItem read it, and GetItemPosition
 * makes each notify rebuild every page.
 */
using System.Collections.Generic;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using JallaTra.Core.Models;
using Fragment = Android.App.Fragment;

namespace IxroRia.Classes.UI.Offers
{
    public class OffersPagerAdapter : FragmentStatePagerAdapter
    {
        
        /// <summary>
        /// Held by reference, not copied; until SetOffers runs it is null, which Count reports as
        /// zero pages.
        /// </summary>
        List<SportsBettingOffer> mOffers;

        public OffersPagerAdapter(FragmentManager fm) : base(fm)
        {
           
        }
      
        public void SetOffers(List<SportsBettingOffer> offers)
        {
            mOffers = offers;
            NotifyDataSetChanged();
        }
        
        public override int GetItemPosition(Java.Lang.Object @object)
        {
            // PositionNone drops and rebuilds every page fragment on
            // NotifyDataSetChanged; a new offer list for another state therefore replaces the
            // pages already on screen.
            return PagerAdapter.PositionNone;
        }
        
        public override int Count {
            get {
                if (mOffers == null)
                    return 0;
                return mOffers.Count; 
            }
        }
        
        public override AndroidX.Fragment.App.Fragment GetItem(int position)
        {
            // Builds each page on demand from its position, which the pager keeps below Count.
            return new OffersChildFragment() {mOffer = mOffers[position]};
        }
    }
}
