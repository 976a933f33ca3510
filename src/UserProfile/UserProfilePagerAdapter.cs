/*
 * Feeds a profile pager with a single page titled "Bets" that shows a bets fragment for the stored
 * user.
 */
using System;
using AndroidX.Fragment.App;
using Java.Lang;
using JallaTra.Core.Models;
using JavaString = Java.Lang.String;

namespace IxroRia.UserProfile
{
    public class UserProfilePagerAdapter : FragmentPagerAdapter
    {
        EBUser mUser;
        public UserProfilePagerAdapter(FragmentManager fm) : base(fm)
        {
        }

        public UserProfilePagerAdapter(FragmentManager fm, EBUser user) : base(fm)
        {
            mUser = user;
        }

        public override int Count
        {
            get { return 1; }
        }

        /// <summary>
        /// The position is ignored, and each call builds a new fragment. With the one-argument
        /// constructor, mUser stays null and null is passed on.
        /// </summary>
        public override Fragment GetItem(int position)
        {
            return new UserBetsFragment(mUser);
        }

        public override ICharSequence GetPageTitleFormatted(int position)
        {
            return new JavaString("Bets");
        }
    }
}
