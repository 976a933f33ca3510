/*
 * Shows one state's sports betting offers as swipeable pages, with a bottom sheet for switching to
 * another state. On resume, if no state list is held yet, it shows the spinner, fetches the JSON
 * list over HTTP and deserializes it with camelCase names. It then finds the saved state's index
 * and builds a pager adapter for that state's offers on the UI thread. Tapping the state label or
 * the location icon lists every state, and picking one rebuilds the pager for it. The fetch and
 * the UI share mSportsBettingRootObject and mCurrentState, and the views found in OnViewCreated
 * must exist before OnResume touches them.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using Google.Android.Material.BottomSheet;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Square.Picasso;
using IxroRia.Analytics;
using IxroRia.CrashInfo;
using JallaTra.Core.Models;
using Activity = Android.App.Activity;
using Application = Android.App.Application;
using Context = Android.Content.Context;
using View = Android.Views.View;
using ViewGroup = Android.Views.ViewGroup;
using ViewStates = Android.Views.ViewStates;
using GravityFlags = Android.Views.GravityFlags;
using Toast = Android.Widget.Toast;
using ToastLength = Android.Widget.ToastLength;
using ImageView = Android.Widget.ImageView;
using LinearLayout = Android.Widget.LinearLayout;
using ProgressBar = Android.Widget.ProgressBar;
using TextView = Android.Widget.TextView;

namespace IxroRia.Classes.UI.Offers
{
    public class OffersFragment : Fragment
    {
        /// <summary>
        /// Supplies the saved "STATE" value, which is read both for the label and for choosing the
        /// first state to show.
        /// </summary>
        private SettingsManager _settingsManager = new SettingsManager();
        
        private ViewPager mViewPager;
        
        /// <summary>
        /// Starts as an empty object, so the first OnResume finds no state offers and fetches; each
        /// successful fetch replaces it wholesale.
        /// </summary>
        private SportsBettingRootObject mSportsBettingRootObject = new SportsBettingRootObject();
        
        /// <summary>
        /// Index into stateOffers, not a state name: the saved state's entry for the first load,
        /// or 0 (the first state in the list) when the list lacks it.
        /// </summary>
        private int mCurrentState;
        
        private LinearLayout mView;
        
        private ProgressBar mProgressBar;
        
        private int mTotalOffers = 7;
        
        private TextView mStateText;
        private ImageView mLocationIcon;
       
        public override View OnCreateView(Android.Views.LayoutInflater inflater, ViewGroup container,
            Android.OS.Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_offers, container,false);
        }


        public override void OnViewCreated(View view, Android.OS.Bundle savedInstanceState)
        {
           base.OnViewCreated(view, savedInstanceState);
           mView = view.FindViewById<LinearLayout>(Resource.Id.root_layout); 
           mViewPager = view.FindViewById<ViewPager>(Resource.Id.base_viewPager);
           // Keeps up to three pages on each side of the current one alive, and turning off
           // padding clipping lets pages draw into the pager's padding, 25 pixels apart.
           mViewPager.OffscreenPageLimit = 3;
           mViewPager.SetClipToPadding(false);
           mViewPager.PageMargin = 25;
           mProgressBar = view.FindViewById<ProgressBar>(Resource.Id.progress_bar);
           mStateText = view.FindViewById<TextView>(Resource.Id.state_text);
           mLocationIcon = view.FindViewById<ImageView>(Resource.Id.location_icon);
        }

        public async override void OnResume()
        {
            base.OnResume();
            // Fetches only when nothing is loaded, so a return after a successful load reuses the
            // held data. After a failed or empty fetch the list stays empty, and the next resume
            // tries again.
            if (mSportsBettingRootObject == null || mSportsBettingRootObject.stateOffers == null || mSportsBettingRootObject.stateOffers.Count <= 0)
            {
                Activity.RunOnUiThread(() => {
                    mProgressBar.SetVisibility(ViewStates.Visible);
                });
                await GetOffers();
            }
            // Resets the label to the saved state on every resume, whichever state was last picked
            // in the dialog.
            mStateText.SetText(_settingsManager.Read<string>("STATE"));
            // Removing before adding keeps exactly one handler per view, since OnResume runs on
            // every return to the fragment.
            mStateText.Click -= OnStateSelectClick;
            mStateText.Click += OnStateSelectClick;
            mLocationIcon.Click -= OnStateSelectClick;
            mLocationIcon.Click += OnStateSelectClick;
        }

        private void OnStateSelectClick(object sender, EventArgs args)
        {
            ShowStateSelectDialog();
        }

        private void setupOffers(int index)
        {
            // Clearing the adapter first detaches the previous state's pages before a new adapter
            // is built.
            mViewPager.Adapter = null;
            mViewPager.Invalidate();
            // An index at or beyond the list length, including any index on an empty list, gives a
            // toast instead of a crash, as does a missing stateOffers list.
            if (mSportsBettingRootObject == null || mSportsBettingRootObject.stateOffers == null || mSportsBettingRootObject.stateOffers.Count <= index) {
                mProgressBar.SetVisibility(ViewStates.Gone);
                Toast.MakeText(Activity, "state not available", ToastLength.Short).Show();
                return;
            }
            var offersPagerAdapter = new OffersPagerAdapter(ChildFragmentManager);
            offersPagerAdapter.SetOffers(mSportsBettingRootObject.stateOffers[index].offers);
            mViewPager.Adapter = offersPagerAdapter;
            offersPagerAdapter.NotifyDataSetChanged();
            Activity.RunOnUiThread(() => {
                offersPagerAdapter.NotifyDataSetChanged();
                mProgressBar.SetVisibility(ViewStates.Gone);
            });
        }
        
        private View makeOfferView(int i, SportsBettingOffer offer)
        {
            View view = LayoutInflater.Inflate(Resource.Layout.offer_card, (ViewGroup)mView);
            
            ImageView offerImg = view.FindViewById<ImageView>(Resource.Id.offer_img);
            TextView offerTitle = view.FindViewById<TextView>(Resource.Id.offer_title);
            TextView offerText = view.FindViewById<TextView>(Resource.Id.offer_content);
            
            Picasso.With(Application.Context)
                .Load(offer.imageLink)
                .Into(offerImg);
            
            offerTitle.Text = offer.offer;
            
            Java.Lang.StringBuilder offerTextValue = new Java.Lang.StringBuilder();
            
            // Each feature becomes its own bulleted line, so features "A" and "B" give "• A\n•
            // B\n", trailing newline included.
            foreach (string text in offer.features)
            {                
                offerTextValue.Append("• " + text + "\n");
            }
            
            offerText.Text = offerTextValue.ToString();
            
            return view;
        }

        /// <summary>
        /// Treats property names as camelCase JSON keys when the fetched list is deserialized.
        /// </summary>
        static JsonSerializerSettings DefaultSerializerSettings = new JsonSerializerSettings {ContractResolver = new CamelCasePropertyNamesContractResolver ()};

        /// <summary>
        /// Returns true only when the body is non-empty and was deserialized, with pager setup
        /// posted to the UI thread. Returns false on an empty body or any exception. The spinner is
        /// hidden in every case.
        /// </summary>
        public async Task<bool> GetOffers()
        {        
            string apiUrl = Utils.ServerUrl("https://api.sportsoffers.example/statesportsbettingoffers");
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    var response = await client.GetAsync(apiUrl);
                    string result = await response.Content.ReadAsStringAsync();
                    Console.WriteLine("result = " + result);
                    if (!string.IsNullOrEmpty(result))
                    {
                        mSportsBettingRootObject = JsonConvert.DeserializeObject<SportsBettingRootObject>(result, DefaultSerializerSettings);
                        // FindIndex gives -1 when no state matches the saved name, and Math.Max
                        // lifts that to 0, while a missing list gives 0 through ??. For example,
                        // with states [A, B], a saved B gives 1 and a saved C gives 0.
                        mCurrentState = Math.Max(0, mSportsBettingRootObject?.stateOffers?.FindIndex(o => o.state == _settingsManager.Read<string>("STATE")) ?? 0);
                        // Activity is null once the fragment has been left while the request ran;
                        // there is then nothing to show.
                        Activity?.RunOnUiThread(() => {
                            setupOffers(mCurrentState);
                            mProgressBar.SetVisibility(ViewStates.Gone);
                        });
                        return true;
                    } else {
                        Activity?.RunOnUiThread(() =>
                        {
                            mProgressBar.SetVisibility(ViewStates.Gone);
                        });
                        return false;
                    };
                }
                catch (Exception e)
                {
                    Activity?.RunOnUiThread(() =>
                    {
                        mProgressBar.SetVisibility(ViewStates.Gone);
                    });
                    // Failures are logged rather than rethrown, so the await in OnResume completes
                    // normally and the label and click handlers are still set.
                    EventLogger.Logger.logEvent(Logging.GetStackTrace(e, this.Class.SimpleName), null,null);
                    return false;
                }
            }
        }
        
        private void ShowStateSelectDialog()
        {
            BottomSheetDialog dialog = new BottomSheetDialog(Activity);
            
            dialog.SetContentView(Resource.Layout.layout_state_select);

            LinearLayout layout = dialog.FindViewById<LinearLayout>(Resource.Id.state_root_layout)!;
            
            // When the list is null, comparing i with a null count is false, so the sheet opens
            // with no rows.
            for (var i = 0; i < mSportsBettingRootObject?.stateOffers?.Count; i ++) {
                // The copy gives each row's click its own index; the loop variable i is shared
                // across iterations and would equal Count by the time a row is tapped.
                var index = i;
                var state =  mSportsBettingRootObject.stateOffers[index];
                var layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                TextView currentState = new TextView(Activity)
                {
                    Gravity = GravityFlags.Center, Text = state.state,
                    LayoutParameters = layoutParams
                };
                // A choice updates the label, rebuilds the pager for that index and closes the
                // sheet; the saved STATE setting and mCurrentState are left as they were.
                currentState.Click += (sender, args) =>
                {
                    Activity.RunOnUiThread(() =>
                    {
                        mStateText.SetText(state.state);
                        setupOffers(index);
                        dialog.Dismiss();
                    });
                };
                currentState.SetTextColor(ColorHelper.GetColor(Activity, Resource.Color.colorOnBackground));
                // Puts 50 pixels of space above and below each state row.
                currentState.SetPadding(0,50,0,50);
                
                layout.AddView(currentState);
            }
            
            dialog.Show();
        }
    }
}
