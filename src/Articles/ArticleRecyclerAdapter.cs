/*
 * Binds a list of feed items to rows showing each title. Each view holder is given OnClick. A tap
 * passes the row's position, and OnClick uses it to serialize that item to JSON and start
 * ArticleDetailActivity from the owning fragment.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Newtonsoft.Json;
using JallaTra.Core.Models;

namespace IxroRia.Articles
{
    /// <summary>
    /// Lists article titles; a tap opens the article in ArticleDetailActivity.
    /// </summary>
    public class ArticleRecyclerAdapter : RecyclerView.Adapter
    {
        List<EBFeedItem> mItems;
        /// <summary>
        /// The fragment supplies both the Activity the intent is built from and the StartActivity
        /// call that launches it.
        /// </summary>
        AndroidX.Fragment.App.Fragment mFragment;

        public ArticleRecyclerAdapter(List<EBFeedItem> items, AndroidX.Fragment.App.Fragment fragment)
        {
            mItems = items;
            mFragment = fragment;
        }

        public override int ItemCount
        {
            // A null list shows as zero rows instead of throwing.
            get { return mItems?.Count ?? 0; }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new ArticleViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.article_item, parent, false), OnClick);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            (viewHolder as ArticleViewHolder).Title.Text = mItems[position].title;
        }

        void OnClick(int position)
        {
            var intent = new Intent(mFragment.Activity, typeof(ArticleDetailActivity));
            // The whole item goes into the extra, so the detail screen needs no further lookup.
            intent.PutExtra(ArticleDetailActivity.DATA_OBJECT_KEY, JsonConvert.SerializeObject(mItems[position]));
            mFragment.StartActivity(intent);
        }
    }

    public class ArticleViewHolder : RecyclerView.ViewHolder
    {
        public TextView Title;

        public ArticleViewHolder(View itemView, Action<int> listener) : base(itemView)
        {
            Title = itemView.FindViewById<TextView>(Resource.Id.article_title);
            // LayoutPosition is read when the tap happens, so it is the row's position at that
            // moment, not when the holder was created.
            itemView.Click += (sender, e) => listener(LayoutPosition);
        }
    }
}
