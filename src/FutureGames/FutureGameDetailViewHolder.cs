/*
 * Holds the views of one futures card row, looked up once when the row is created so later binds
 * need not search the layout again. It also holds the card, market and game the row was last bound
 * with.
 */
using System;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using JallaTra.Core.Models;

namespace IxroRia.FutureGames
{
	/// <summary>
	/// View references of one futures card in GameDetailAdapter; a tap reports the row's position.
	/// </summary>
	public class FutureGameDetailViewHolder : RecyclerView.ViewHolder
	{
		public TextView contestTitle, teamName, betValue, betTakenValue, betResults;
		public ImageView teamImage;
		public LinearLayout betTakenLayout;

		/// <summary>
		/// Nothing here sets these: they stay null until the adapter binds the row.
		/// </summary>
		public EBCard myBet;
		public EBMarket thisBet;
		public EBGame thisGame;

		public FutureGameDetailViewHolder(View itemView, Action<int> listener) : base(itemView)
		{
			contestTitle = itemView.FindViewById<TextView>(Resource.Id.contest_title);
			teamName = itemView.FindViewById<TextView>(Resource.Id.team_name);
			betValue = itemView.FindViewById<TextView>(Resource.Id.bet_value);
			betTakenValue = itemView.FindViewById<TextView>(Resource.Id.bet_taken_value);
			betResults = itemView.FindViewById<TextView>(Resource.Id.bet_results);
			teamImage = itemView.FindViewById<ImageView>(Resource.Id.team_image);
			betTakenLayout = itemView.FindViewById<LinearLayout>(Resource.Id.bet_taken_layout);
			// AdapterPosition is read at tap time, not at creation, so a recycled row reports the
			// position it now shows.
			itemView.Click += (sender, e) => listener(AdapterPosition);
		}
	}
}
