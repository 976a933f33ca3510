// Stand-in for AndroidX.RecyclerView.Widget: every item gets a bound holder (no scrolling), swipes come from the device.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup
    {
        public abstract class ViewHolder : Java.Lang.Object
        {
            internal int mPosition = -1;
            protected ViewHolder(View itemView) { ItemView = itemView ?? throw new ArgumentException("itemView may not be null"); }
            protected ViewHolder(IntPtr javaReference, JniHandleOwnership transfer) { }
            public View ItemView { get; }
            public int ItemViewType { get; internal set; }
            /// <summary>
            /// All three positions read the same field, set when the row is laid out, whereas on
            /// Android the adapter and layout positions can differ while updates are pending.
            /// </summary>
            public int Position => mPosition;
            public int LayoutPosition => mPosition;
            public int AdapterPosition => mPosition;
        }

        public abstract class Adapter : Java.Lang.Object
        {
            readonly List<AdapterDataObserver> mObservers = new List<AdapterDataObserver>();
            bool mNotifying;
            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual int GetItemViewType(int position) => 0;
            public void NotifyDataSetChanged() => Notify(o => o.OnChanged());
            public void NotifyItemChanged(int position) => Notify(o => o.OnItemRangeChanged(position, 1));

            public void RegisterAdapterDataObserver(AdapterDataObserver observer)
            {
                if (mObservers.Contains(observer)) throw new InvalidOperationException("Observer " + observer + " is already registered.");
                mObservers.Add(observer);
            }

            public void UnregisterAdapterDataObserver(AdapterDataObserver observer) => mObservers.Remove(observer);

            // Android would recurse without end when an observer notifies its own adapter; here the
            // inner notification is dropped (the outer one already relays the change).
            void Notify(Action<AdapterDataObserver> call)
            {
                if (mNotifying) return;
                mNotifying = true;
                try { for (int i = mObservers.Count - 1; i >= 0; i--) call(mObservers[i]); }
                finally { mNotifying = false; }
            }
        }

        public abstract class AdapterDataObserver : Java.Lang.Object
        {
            public virtual void OnChanged() { }
            public virtual void OnItemRangeChanged(int positionStart, int itemCount) { }
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            internal RecyclerView mRecyclerView;
            public View FindViewByPosition(int position) => mRecyclerView?.FindViewHolderForAdapterPosition(position)?.ItemView;
        }

        sealed class Observer : AdapterDataObserver
        {
            readonly RecyclerView mRv;
            internal Observer(RecyclerView rv) { mRv = rv; }
            public override void OnChanged() => mRv.Layout();
            public override void OnItemRangeChanged(int positionStart, int itemCount) => mRv.Rebind(positionStart, itemCount);
        }

        readonly Observer mObserver;
        readonly List<ViewHolder> mRows = new List<ViewHolder>();
        Adapter mAdapter;
        LayoutManager mLayout;
        internal ItemTouchHelper mTouchHelper;

        public RecyclerView(Context context) : base(context) { mObserver = new Observer(this); }
        public ViewHolder FindViewHolderForAdapterPosition(int position) => mRows.FirstOrDefault(h => h.mPosition == position);

        public ViewHolder GetChildViewHolder(View child) =>
            mRows.FirstOrDefault(h => h.ItemView == child) ?? throw new ArgumentException("View " + child + " is not a direct child of " + this);

        public void SetAdapter(Adapter adapter)
        {
            mAdapter?.UnregisterAdapterDataObserver(mObserver);
            mAdapter = adapter;
            adapter?.RegisterAdapterDataObserver(mObserver);
            mRows.Clear();
            Layout();
        }

        public void SetLayoutManager(LayoutManager layout)
        {
            if (mLayout != null) mLayout.mRecyclerView = null;
            mLayout = layout;
            if (layout != null) layout.mRecyclerView = this;
            Layout();
        }

        // A holder per item (holders of the same view type are reused and rebound), then the
        // observers' global layout callback one UI message later.
        void Layout()
        {
            var spare = mRows.ToList();
            mRows.Clear();
            RemoveAllViews();
            if (mAdapter == null || mLayout == null) return;
            for (int i = 0, n = mAdapter.ItemCount; i < n; i++)
            {
                int type = mAdapter.GetItemViewType(i);
                var h = spare.FirstOrDefault(s => s.ItemViewType == type);
                if (h != null) spare.Remove(h);
                else if ((h = mAdapter.OnCreateViewHolder(this, type)) == null) continue;
                h.ItemViewType = type;
                h.mPosition = i;
                mAdapter.OnBindViewHolder(h, i);
                mRows.Add(h);
                AddView(h.ItemView);
            }
            if (HasGlobalLayoutListeners) UiQueue.Post(ViewTreeObserver.DispatchOnGlobalLayout);
        }

        void Rebind(int start, int count)
        {
            for (int i = start; i < start + count; i++)
            {
                var h = FindViewHolderForAdapterPosition(i);
                if (h == null) continue;
                if (h.ItemViewType != mAdapter.GetItemViewType(i)) { Layout(); return; }
                mAdapter.OnBindViewHolder(h, i);
            }
        }

        // Stand-in for the device: a finger swiping row `position` Left (4) or Right (8) through the attached
        // ItemTouchHelper. The row moves only if the callback allows that direction (or its Start/End twin).
        public bool SwipeRow(int position, int direction) => mTouchHelper != null && mTouchHelper.Swipe(this, position, direction);

        internal override string DumpInfo() => "(" + mRows.Count + " rows)";
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0, Vertical = 1;
        public LinearLayoutManager(Context context) { }
        /// <summary>
        /// Orientation and reverseLayout are ignored here, whereas Android's LinearLayoutManager
        /// lays rows out horizontally or from the end when asked.
        /// </summary>
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout) { }
    }

    public class ItemTouchHelper : Java.Lang.Object
    {
        public const int Left = 4, Right = 8, Start = 16, End = 32;

        public abstract class Callback : Java.Lang.Object
        {
            public abstract int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder);
            public abstract bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target);
            public abstract void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction);

            // Flags per action state (idle, swipe, drag), 8 bits each.
            public static int MakeMovementFlags(int dragFlags, int swipeFlags) => (swipeFlags | dragFlags) | swipeFlags << 8 | dragFlags << 16;
        }

        readonly Callback mCallback;
        public ItemTouchHelper(Callback callback) { mCallback = callback; }
        /// <summary>
        /// A null RecyclerView is ignored here, so the previous one keeps this helper, whereas
        /// Android detaches the helper from the view it was attached to.
        /// </summary>
        public void AttachToRecyclerView(RecyclerView recyclerView) { if (recyclerView != null) recyclerView.mTouchHelper = this; }

        internal bool Swipe(RecyclerView recyclerView, int position, int direction)
        {
            var holder = recyclerView.FindViewHolderForAdapterPosition(position);
            if (holder == null) return false;
            int allowed = mCallback.GetMovementFlags(recyclerView, holder) >> 8 & 0xFF;
            // Left always pairs with Start and Right with End, as in a left-to-right layout,
            // whereas Android swaps them in a right-to-left layout.
            int relative = direction == Left ? Start : direction == Right ? End : 0;
            int dir = (allowed & direction) != 0 ? direction : (allowed & relative) != 0 ? relative : 0;
            if (dir == 0) return false;
            mCallback.OnSwiped(holder, dir);
            return true;
        }
    }
}
