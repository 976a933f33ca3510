/*
 * Lists contest feed items in a RecyclerView. Each row inflates promotion_item and is filled from
 * the item at its position. The list is kept by reference, not copied, so changes to it appear
 * only after the adapter is notified of them.
 */
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using JallaTra.Core.Models;
using Square.Picasso;

namespace IxroRia.Promotions
{
    /// <summary>
    /// Contest feed items as image cards with their title.
    /// </summary>
    public class PromotionsAdapter : RecyclerView.Adapter
    {
        List<EBFeedItem> mItems;

        public PromotionsAdapter(List<EBFeedItem> items)
        {
            mItems = items;
        }

        public override int ItemCount
        {
            // A null list counts as empty, so no rows are shown.
            get { return mItems?.Count ?? 0; }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new PromotionViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.promotion_item, parent, false));
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            var vh = viewHolder as PromotionViewHolder;
            vh.Title.Text = mItems[position].title;
            // Each bind requests the image again, so a recycled row is given the new item's image.
            Picasso.With(vh.Image.Context).Load(mItems[position].image).Into(vh.Image);
        }

    }

    public class PromotionViewHolder : RecyclerView.ViewHolder
    {
        /// <summary>
        /// Looked up once for each created row and reused on every bind.
        /// </summary>
        public ImageView Image;
        public TextView Title;

        public PromotionViewHolder(View itemView) : base(itemView)
        {
            Image = itemView.FindViewById<ImageView>(Resource.Id.promotion_image);
            Title = itemView.FindViewById<TextView>(Resource.Id.promotion_title);
        }
    }
}
