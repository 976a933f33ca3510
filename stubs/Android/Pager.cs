// Stand-in for AndroidX.ViewPager.Widget: pages are made as they are shown, only the current one is visible.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Google.Android.Material.Tabs;

namespace AndroidX.ViewPager.Widget
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionUnchanged = -1, PositionNone = -2;
        internal ViewPager mPager;
        public abstract int Count { get; }
        public abstract Java.Lang.Object InstantiateItem(ViewGroup container, int position);
        public abstract void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object);
        public abstract bool IsViewFromObject(View view, Java.Lang.Object @object);
        public virtual int GetItemPosition(Java.Lang.Object @object) => PositionUnchanged;
        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
        public string GetPageTitle(int position) => GetPageTitleFormatted(position)?.ToString();
        public void NotifyDataSetChanged() => mPager?.DataSetChanged();
    }

    public class ViewPager : ViewGroup
    {
        readonly Dictionary<int, Java.Lang.Object> mItems = new Dictionary<int, Java.Lang.Object>();
        PagerAdapter mAdapter;
        int mCurItem;
        internal TabLayout mTabs;

        public ViewPager(Context context) : base(context) { }
        /// <summary>
        /// Both values are only stored. A page, once made, is destroyed only when the adapter is
        /// replaced or reports it PositionNone, whereas ViewPager keeps only OffscreenPageLimit
        /// pages on each side of the current one and destroys the others.
        /// </summary>
        public int OffscreenPageLimit { get; set; } = 1;
        public int PageMargin { get; set; }

        public PagerAdapter Adapter
        {
            get => mAdapter;
            set
            {
                if (mAdapter != null)
                {
                    mAdapter.mPager = null;
                    foreach (var p in mItems.ToList()) mAdapter.DestroyItem(this, p.Key, p.Value);
                    mItems.Clear();
                }
                mAdapter = value;
                mCurItem = 0;
                if (value != null) value.mPager = this;
                Populate();
                mTabs?.Populate();
            }
        }

        public int CurrentItem
        {
            get => mCurItem;
            set
            {
                if (mAdapter == null || mAdapter.Count == 0) return;
                mCurItem = System.Math.Clamp(value, 0, mAdapter.Count - 1);
                Populate();
            }
        }

        public override void AddView(View child)
        {
            base.AddView(child);
            ShowCurrent();
        }

        internal void DataSetChanged()
        {
            foreach (var p in mItems.ToList())
            {
                int np = mAdapter.GetItemPosition(p.Value);
                if (np == PagerAdapter.PositionUnchanged) continue;
                mItems.Remove(p.Key);
                if (np == PagerAdapter.PositionNone) mAdapter.DestroyItem(this, p.Key, p.Value);
                else mItems[np] = p.Value;
            }
            mCurItem = System.Math.Max(0, System.Math.Min(mCurItem, mAdapter.Count - 1));
            Populate();
            mTabs?.Populate();
        }

        void Populate()
        {
            if (mAdapter != null && mCurItem < mAdapter.Count && !mItems.ContainsKey(mCurItem))
                mItems[mCurItem] = mAdapter.InstantiateItem(this, mCurItem);
            ShowCurrent();
        }

        void ShowCurrent()
        {
            mItems.TryGetValue(mCurItem, out var current);
            for (int i = 0; i < ChildCount; i++)
                GetChildAt(i).Visibility = current != null && mAdapter.IsViewFromObject(GetChildAt(i), current) ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
