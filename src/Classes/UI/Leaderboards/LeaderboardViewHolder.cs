/*
 * Holds the views of one leaderboard row, looked up once by id in the constructor, so the adapter
 * can fill them each time it binds.
 */
namespace IxroRia.Classes.UI.Leaderboards
{
    using Android.Views;
    using Android.Widget;
    using AndroidX.RecyclerView.Widget;
    using JallaTra.Core.Models;

    /// <summary>
    /// One leaderboard row: rank, avatar, username, record (or streak) and net score.
    /// </summary>
    public class LeaderboardViewHolder : RecyclerView.ViewHolder
    {
        public TextView Rank;
        public ImageView Profile_image;
        public TextView Username;
        public TextView Win_loss;
        public TextView Score;
        /// <summary>
        /// Not set by the constructor; it stays null until other code assigns it.
        /// </summary>
        public EBUser User;

        public LeaderboardViewHolder(View itemView) : base(itemView)
        {
            this.Rank = itemView.FindViewById<TextView>(Resource.Id.rank);
            this.Profile_image = itemView.FindViewById<ImageView>(Resource.Id.profile_image);
            this.Username = itemView.FindViewById<TextView>(Resource.Id.username);
            this.Win_loss = itemView.FindViewById<TextView>(Resource.Id.win_loss);
            this.Score = itemView.FindViewById<TextView>(Resource.Id.score);
        }
    }
}
