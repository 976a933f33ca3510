/*
 * Caches the views of one bet card row in the game detail list so binding skips repeated lookups.
 * It also keeps the game, card and two markets the row shows. EBTouchHelper reads firstBet here to
 * decide whether the row may be swiped, then passes the card, both sides and the game to its
 * callback.
 */
using System;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using JallaTra.Core.Models;

namespace IxroRia
{
	/// <summary>
	/// View references of one bet card in GameDetailAdapter, plus the card, game and the two sides it
	/// was last bound with (read by the swipe).
	/// </summary>
	public class GameDetailAdapterViewHolder : RecyclerView.ViewHolder
	{
		/// <summary>
		/// Field names match the layout's view ids one for one, so renaming an id in the layout
		/// means renaming the field here.
		/// </summary>
		public TextView schedule, bet_description, home_team, away_team, home_bet_value_tv, away_bet_value_tv;
		public TextView win_loss_tv, bet_taken, combined_text, player_prop_text;
		public ImageView home_logo, away_logo, player_prop_image, combined_home_team_logo, combined_away_team_logo, lock_bet_button;
		public RelativeLayout lock_bet_view;
		public LinearLayout one_team_layout, both_team_layout, teams_layout;

		/// <summary>
		/// Nothing here sets these. A recycled row keeps the values of the card it showed before
		/// until the adapter binds it again.
		/// </summary>
		public EBGame thisGame;
		public EBCard myBet;
		/// <summary>
		/// A null firstBet makes EBTouchHelper allow no swipe for this row. A right swipe reports
		/// firstBet's side and a left swipe reports secondBet's.
		/// </summary>
		public EBMarket firstBet;
		public EBMarket secondBet;

		public GameDetailAdapterViewHolder(View itemView, Action<int> listener) : base(itemView)
		{
			schedule = itemView.FindViewById<TextView>(Resource.Id.schedule);
			bet_description = itemView.FindViewById<TextView>(Resource.Id.bet_description);
			home_team = itemView.FindViewById<TextView>(Resource.Id.home_team);
			away_team = itemView.FindViewById<TextView>(Resource.Id.away_team);
			home_bet_value_tv = itemView.FindViewById<TextView>(Resource.Id.home_bet_value_tv);
			away_bet_value_tv = itemView.FindViewById<TextView>(Resource.Id.away_bet_value_tv);
			win_loss_tv = itemView.FindViewById<TextView>(Resource.Id.win_loss_tv);
			bet_taken = itemView.FindViewById<TextView>(Resource.Id.bet_taken);
			combined_text = itemView.FindViewById<TextView>(Resource.Id.combined_text);
			player_prop_text = itemView.FindViewById<TextView>(Resource.Id.player_prop_text);
			home_logo = itemView.FindViewById<ImageView>(Resource.Id.home_logo);
			away_logo = itemView.FindViewById<ImageView>(Resource.Id.away_logo);
			player_prop_image = itemView.FindViewById<ImageView>(Resource.Id.player_prop_image);
			combined_home_team_logo = itemView.FindViewById<ImageView>(Resource.Id.combined_home_team_logo);
			combined_away_team_logo = itemView.FindViewById<ImageView>(Resource.Id.combined_away_team_logo);
			lock_bet_button = itemView.FindViewById<ImageView>(Resource.Id.lock_bet_button);
			lock_bet_view = itemView.FindViewById<RelativeLayout>(Resource.Id.lock_bet_view);
			one_team_layout = itemView.FindViewById<LinearLayout>(Resource.Id.one_team_layout);
			both_team_layout = itemView.FindViewById<LinearLayout>(Resource.Id.both_team_layout);
			teams_layout = itemView.FindViewById<LinearLayout>(Resource.Id.teams_layout);
			// The position is read at tap time. It can be RecyclerView.NoPosition (-1) if the row
			// has been removed but the layout has not yet been redone.
			itemView.Click += (sender, e) => listener(AdapterPosition);
		}
	}
}
