/*
 * Shows a user's profile screen from a user passed as JSON in the USER_KEY intent extra. The
 * screen shows the avatar, the username and a fragment of the user's bets. A pool thread fetches
 * the user's record and streak, and the views are then filled on the UI thread. If that fetch
 * returns a status other than 200, it gets a new token, logs in with the stored credentials and
 * fetches the user once more. The back button replaces the shared token and opens MainActivity.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Transitions;
using Android.Util;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using IxroRia.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using JallaTra.Core.Models;
using Square.Picasso;

namespace IxroRia
{
	/// <summary>
	/// The attribute fixes the Android class name and locks the screen to portrait.
	/// </summary>
	[Activity(Name = "com.jallatra.SharpSide.UserProfileActivity",
		ScreenOrientation = ScreenOrientation.Portrait)]
	public class UserProfileActivity : AppCompatActivity
	{
		public static readonly string USER_KEY = "USER_KEY";
		private EBUser mUser;
		private AppCompatImageView mAvatar;
		/// <summary>
		/// Reads property names in camel case when the user extra is deserialized below.
		/// </summary>
		public static JsonSerializerSettings DefaultSerializerSettings = new JsonSerializerSettings {ContractResolver = new CamelCasePropertyNamesContractResolver()};

		private readonly Utilities.AuthUtils _authUtils = new Utilities.AuthUtils();
		private readonly SettingsManager _settingsManager = new SettingsManager();
		private Firebase.Analytics.FirebaseAnalytics mFirebaseAnalytics;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.activity_profile);

			mFirebaseAnalytics = Firebase.Analytics.FirebaseAnalytics.GetInstance(this);
			RunOnUiThread(() =>
			{
				mFirebaseAnalytics.SetCurrentScreen(this, "Profile", "Profile");
			});

			SupportActionBar.Hide();
			this.Window.EnterTransition = new AutoTransition();
			this.Window.ExitTransition = new AutoTransition();

			string res = null;

			// With no intent, mUser stays null, so only the placeholder avatar and the empty views
			// are shown.
			if (Intent != null)
			{
				res = Intent.GetStringExtra(USER_KEY);

				// JSON "null" leaves mUser null; the avatar then shows its placeholder and the rest
				// of the screen stays empty.
				mUser = JsonConvert.DeserializeObject<EBUser>(res, UserProfileActivity.DefaultSerializerSettings);
			}

			Button backButton = FindViewById<Button>(Resource.Id.settings_back_button);
			// BringToFront draws the back button above its sibling views so it stays clickable.
			backButton.BringToFront();
			backButton.Click += async (c, e) =>
			{
				DataManager.Manager.obreRaUser = null;
				// The new token is awaited off the UI thread before returning to the main screen.
				DataManager.Manager.obreRaUser = await Task.Run(() => Utilities.Utils.getObreRaToken());
				StartActivity(new Intent(this, typeof(MainActivity)));
			};

			mAvatar = FindViewById<AppCompatImageView>(Resource.Id.avatar_view);
			// When mUser is null, Load gets null and Picasso shows the placeholder; the circle
			// transform applies in both cases.
			Picasso.With(this)
			   .Load(mUser == null ? null : Utils.getProfileImageUrl(mUser.id))
				 .Placeholder(Utils.setCircularImage(Resource.Drawable.eb_account_icon))
				.Transform(new Classes.Transformations.CircleTransformation(0, "000000"))
				.Into(mAvatar);

			var usernameView = FindViewById<TextView>(Resource.Id.username);

			if (mUser != null)
			{
				usernameView.Text = mUser.username;
			}

			var streak_tv = FindViewById<TextView>(Resource.Id.streak_tv);
			var mRecord_tv = FindViewById<TextView>(Resource.Id.mRecord_tv);

			if (mUser != null)
			{
				Task.Run(() =>
				{
					// Each Result call below waits on this pool thread, not the UI thread; the views
					// are filled on the UI thread.
					EBUserRoot thisUserObject = Task.Run(() => DataManager.Manager.getUser(mUser.id)).Result;

					// On a status other than 200, the user is fetched one more time after a new
					// token and a login, if both credentials are stored. The status of that retry
					// is not checked.
					if (thisUserObject.status != 200)
					{
						DataManager.Manager.obreRaUser = Task.Run(() => Utilities.Utils.getObreRaToken()).Result;

						string username = _settingsManager.Read<String>("USERNAME");
						string password = _settingsManager.Read<String>("PASSWORD");

						if (username != null && password != null)
						{
							Task.Run(() => _authUtils.login(username, password)).Wait();
						}

						thisUserObject = Task.Run(() => DataManager.Manager.getUser(mUser.id)).Result;
					}

					EBRecord record = null;

					// Only the first record is used. With no records, the record views keep their
					// layout text.
					if (thisUserObject?.data?.records != null && thisUserObject.data.records.Count > 0)
					{
						record = thisUserObject.data.records.ElementAt(0);
					}

					// This lookup runs on the pool thread, but the view's text is set only inside
					// RunOnUiThread.
					TextView overallRecord = FindViewById<TextView>(Resource.Id.overall_record);

					RunOnUiThread(() =>
					{
						if (record != null)
						{
							Log.Debug(Class.SimpleName, "Record = " + record.correct + "-" + record.incorrect + " net = " + record.net);
							mRecord_tv.Text = record.correct + " - " + record.incorrect;
							// A positive net gets an explicit plus sign, so 3 shows as "+3". Zero
							// and negative values use ToString, so they show as "0" and "-2".
							if (record.net > 0)
							{
								overallRecord.Text = "+" + record.net;
							}
							else
							{
								overallRecord.Text = record.net.ToString();
							}
						}

						EBRecord streak = null;

						// The streak view is written only when the list has entries, and it shows
						// the correct count of the first entry.
						if (thisUserObject?.data?.streak != null && thisUserObject.data.streak.Count > 0)
						{
							streak = thisUserObject.data.streak.ElementAt(0);
							streak_tv.Text = streak == null ? "0" : streak.correct.ToString();
						}
					});
				});

				// The bets fragment is added right away on the UI thread, without waiting for the
				// background fetch.
				SupportFragmentManager.BeginTransaction()
					.Add(Resource.Id.user_bet_fragment, new UserProfile.UserBetsFragment(mUser))
					.Commit();
			}
		}
	}
}
