/*
 * Holds the views of one game row in a RecyclerView list and fills them from a game. The
 * constructor looks up each child view once and sends row clicks to the listener with the holder's
 * position. BindData must run before BindView. BindData stores the game and picks its moneyline,
 * spread and total cards. BindView then clears the line texts and sets the background and the
 * premium button from that game. SetUserPick supplies the pick whose id the premium button passes
 * on when clicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.AppCompat.Content.Res;
using AndroidX.Navigation;
using AndroidX.RecyclerView.Widget;
using IxroRia.Utilities;
using JallaTra.Core.Models;
using Square.Picasso;

namespace IxroRia
{
	public class MainGameAdapterViewHolder : RecyclerView.ViewHolder
	{
		public TextView home_team { get; private set; }
		public TextView away_team { get; private set; }
		public TextView schedule { get; private set; }
		public TextView numbets { get; private set; }
		public ImageView home_logo { get; private set; }
		public ImageView away_logo { get; private set; }
		public TextView homeLogoPlaceHolder { get; private set; }
		public TextView awayLogoPlaceHolder { get; private set; }
		public TextView home_spread { get; private set; }
		public TextView home_pitcher { get; private set; }
		public TextView home_line { get; private set; }
		public TextView away_spread { get; private set; }
		public TextView away_pitcher { get; private set; }
		public TextView away_line { get; private set; }
		public TextView over_total { get; private set; }
		public TextView under_total { get; private set; }
		public TextView bet_taken { get; private set; }
		public ImageView Lock_bet_button { get; private set; }
		public TextView makePremium;

		public EBCard moneyLineCard { get; set; }
		public EBCard spreadCard { get; set; }
		public EBCard totalCard;
		
		public EBCard myBet;
		public EBGame ebGame;
		public EBMarket firstBet;
		public EBMarket secondBet;
		/// <summary>
		/// Set only through SetUserPick and read only when the premium button is clicked.
		/// </summary>
		private EBUserPick userPick;
		public RelativeLayout lock_bet_view { get; }

		public MainGameAdapterViewHolder(View itemView, Action<int> listener) : base(itemView)
		{
			home_team = itemView.FindViewById<TextView>(Resource.Id.home_team);
			away_team = itemView.FindViewById<TextView>(Resource.Id.away_team);
			schedule = itemView.FindViewById<TextView>(Resource.Id.schedule);
			numbets = itemView.FindViewById<TextView>(Resource.Id.num_bets);
			home_logo = itemView.FindViewById<ImageView>(Resource.Id.homeLogo);
			away_logo = itemView.FindViewById<ImageView>(Resource.Id.awayLogo);
			awayLogoPlaceHolder = itemView.FindViewById<TextView>(Resource.Id.awayLogoPlaceHolder);
			homeLogoPlaceHolder = itemView.FindViewById<TextView>(Resource.Id.homeLogoPlaceHolder);
			home_pitcher = itemView.FindViewById<TextView>(Resource.Id.homePitcher);
			away_pitcher = itemView.FindViewById<TextView>(Resource.Id.awayPitcher);
			home_spread = itemView.FindViewById<TextView>(Resource.Id.homeSpread);
			home_line = itemView.FindViewById<TextView>(Resource.Id.homeLine);
			away_spread = itemView.FindViewById<TextView>(Resource.Id.awaySpread);
			away_line = itemView.FindViewById<TextView>(Resource.Id.awayLine);
			over_total = itemView.FindViewById<TextView>(Resource.Id.overTotal);
			under_total = itemView.FindViewById<TextView>(Resource.Id.underTotal);
			bet_taken = itemView.FindViewById<TextView>(Resource.Id.bet_taken);
			lock_bet_view = itemView.FindViewById<RelativeLayout>(Resource.Id.lock_bet_view);
			Lock_bet_button = itemView.FindViewById<ImageView>(Resource.Id.lock_button);
			makePremium = itemView.FindViewById<TextView>(Resource.Id.make_premium);
			// Empty cards keep these fields non-null until the first BindData call.
			moneyLineCard = new EBCard();
			spreadCard = new EBCard();
			totalCard = new EBCard();
			myBet = new EBCard();			
			// Position is read when the click happens, so the listener gets the row's position at
			// that moment even after the holder has been reused.
			itemView.Click += (sender, e) =>
			{
				listener(Position);
			};
			
		}
		
		/// <summary>
		/// Takes the first card for each stat name, or an empty card when the game has none, so a
		/// recycled holder carries over no card from another game.
		/// </summary>
		public void BindData(EBGame game)
		{
			ebGame = game;
			moneyLineCard = new EBCard();
			spreadCard = new EBCard();
			totalCard = new EBCard();
			// Every card's stat must be non-null, since Equals is called on it, and the match is
			// exact and case-sensitive: a stat of "Moneyline" would not match.
			List<EBCard> moneylineCards = ebGame.cards.Where(arg => arg.stat.Equals("moneyline")).ToList(); 
			if (moneylineCards.Count > 0)
			{
				moneyLineCard = moneylineCards[0];
			}
			List<EBCard> spreadCards = ebGame.cards.Where(arg => arg.stat.Equals("spread")).ToList(); 
			if (spreadCards.Count > 0)
			{
				spreadCard = spreadCards[0];
			}
			List<EBCard> totalCards = ebGame.cards.Where(arg => arg.stat.Equals("total")).ToList(); 
			if (totalCards.Count > 0)
			{
				totalCard = totalCards[0];
			}
		}

		/// <summary>
		/// Needs BindData first, because SetBackground reads ebGame. The six line texts are emptied
		/// so a recycled row shows none of the previous game's values.
		/// </summary>
		public void BindView()
		{
			home_spread.Text = "";
			away_spread.Text = "";
			home_line.Text = "";
			away_line.Text = "";
			over_total.Text = "";
			under_total.Text = "";
			SetBackground();
			SetMakePremiumButton();
		}

		void SetMakePremiumButton()
		{
			// The first group with id 9 or 14 shows the button and ends the method, and each group
			// checked before it hides the button. With an empty group list the visibility keeps
			// whatever value the row had before.
			foreach (var group in DataManager.Manager.obreRaUser.data.user.groups)
			{
				if (group.id == 9 || group.id == 14)
				{
					makePremium.Visibility = ViewStates.Visible;
					// Removing the handler before adding it keeps only one handler attached when
					// the same holder is bound again.
					makePremium.Click -= OnMakePremiumClick;
					makePremium.Click += OnMakePremiumClick;
					return;
				}

				makePremium.Visibility = ViewStates.Gone;
			}
		}

		void OnMakePremiumClick(object sender, EventArgs args)
		{
			Bundle bundle = new Bundle();
			// SetUserPick must have been called before a click, because the pick's id is read here
			// and cast to int.
			bundle.PutInt("PICK_ID_KEY", (int) userPick.id);
			Navigation.FindNavController(ItemView).Navigate(Resource.Id.betSlipFragment, bundle);
		}

		void SetBackground()
		{
			var hasGameStarted = Utils.HasGameStarted(ebGame);
			// A game that has started gets the pink border, and any other game gets the blue one.
			var id = hasGameStarted == true ? Resource.Drawable.pink_gradient_border : Resource.Drawable.blue_gradient_border;
			ItemView.SetBackgroundResource(id);
		}

		public void SetUserPick(EBUserPick focusPick)
		{
			userPick = focusPick;
		}
	}
}
