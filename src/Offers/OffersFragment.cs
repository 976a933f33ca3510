/*
 * Shows offers for one chosen state in a ViewPager, one page per offer. On resume, if no offers
 * are held, it shows the progress bar and starts GetOffers on the thread pool. GetOffers downloads
 * and deserializes the per-state list, finds the index of the state saved under "STATE", and calls
 * setupOffers on the UI thread. setupOffers gives the pager a new OffersPagerAdapter filled with
 * that state's offers. Tapping the state label or the location icon opens a bottom sheet listing
 * the held states, and picking one relabels the screen and rebuilds the pager for that index.
 * These paths all read mSportsBettingRootObject, which GetOffers replaces.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using IxroRia.CrashInfo;
using Crashlytics;
using IxroRia.Utilities;
using Google.Android.Material.BottomSheet;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using JallaTra.Core.Models;
using Square.Picasso;

namespace IxroRia.Offers
{
    public class OffersFragment : AndroidX.Fragment.App.Fragment
    {
        SettingsManager _settingsManager = new SettingsManager();
        /// <summary>
        /// OnResume downloads whenever this object's stateOffers is null or empty; GetOffers swaps
        /// in the parsed response.
        /// </summary>
        SportsBettingRootObject mSportsBettingRootObject = new SportsBettingRootObject();
        private ViewPager mViewPager;
        /// <summary>
        /// Index into stateOffers used for the first load: the saved state's entry, or 0 (the
        /// first state in the response) when the response lacks it.
        /// </summary>
        int mCurrentState;
        int mTotalOffers = 7;
        private static JsonSerializerSettings DefaultSerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };
        private LinearLayout mView;
        private ProgressBar mProgressBar;
        private TextView mStateText;
        private ImageView mLocationIcon;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_offers, container, false);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            mView = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_offer_container);
            mViewPager = view.FindViewById<ViewPager>(Resource.Id.viewPager);
            // Keeps three pages built on each side; with clipping off, the 25-pixel margin
            // separates neighbouring pages that can show in the padding.
            mViewPager.OffscreenPageLimit = (3);
            mViewPager.SetClipToPadding(false);
            mViewPager.PageMargin = (25);
            mProgressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);
            mStateText = view.FindViewById<TextView>(Resource.Id.textView_state);
            mLocationIcon = view.FindViewById<ImageView>(Resource.Id.imageView1);
        }

        public override void OnResume()
        {
            base.OnResume();

            // After a successful load this check is false, so returning to the fragment reuses the
            // held offers instead of downloading again.
            if (mSportsBettingRootObject == null ||
                mSportsBettingRootObject.stateOffers == null ||
                mSportsBettingRootObject.stateOffers.Count <= 0)
            {
                Activity.RunOnUiThread(() =>
                {
                    mProgressBar.SetVisibility(ViewStates.Visible);
                });

                // The returned task is not awaited, so OnResume finishes at once; GetOffers posts
                // its results back through RunOnUiThread.
                Task.Run(() =>
                {
                    return GetOffers();
                });
            }

            // Shows the saved state name; the first load shows that state's offers when the
            // response has it.
            mStateText.SetText(_settingsManager.Read<string>("STATE"));

            // OnResume runs on every return to this fragment, so the handlers are removed before
            // being added; one tap opens the dialog once.
            mStateText.Click -= OnStateSelectClick;
            mStateText.Click += OnStateSelectClick;
            mLocationIcon.Click -= OnStateSelectClick;
            mLocationIcon.Click += OnStateSelectClick;
        }

        void OnStateSelectClick(object sender, System.EventArgs args)
        {
            ShowStateSelectDialog();
        }

        private void setupOffers(int index)
        {
            // The old adapter is cleared before the check below, so an unavailable index leaves
            // the pager empty instead of showing the previous state's offers.
            mViewPager.Adapter = null;
            mViewPager.Invalidate();

            // Count <= index rejects any index past the end; for a list of 3 states, index 3 shows
            // the toast.
            if (mSportsBettingRootObject == null ||
                mSportsBettingRootObject.stateOffers == null ||
                mSportsBettingRootObject.stateOffers.Count <= index)
            {
                mProgressBar.SetVisibility(ViewStates.Gone);
                Toast.MakeText(Activity, "state not available", ToastLength.Short).Show();
                return;
            }

            // ChildFragmentManager ties each offer page's fragment to this fragment's lifecycle.
            OffersPagerAdapter madapter = new OffersPagerAdapter(ChildFragmentManager);
            madapter.SetOffers(mSportsBettingRootObject.stateOffers[index].offers);
            mViewPager.Adapter = (madapter);
            madapter.NotifyDataSetChanged();

            Activity.RunOnUiThread(() =>
            {
                madapter.NotifyDataSetChanged();
                mProgressBar.SetVisibility(ViewStates.Gone);
            });
        }

        /// <summary>
        /// Given a root, Inflate attaches offers_view to mView and returns mView itself, so the
        /// lookups below search the whole container.
        /// </summary>
        private View makeOfferView(int i, SportsBettingOffer offer)
        {
            var view = LayoutInflater.Inflate(Resource.Layout.offers_view, mView);
            var image = view.FindViewById<ImageView>(Resource.Id.imageView_offers_background);
            var titleText = view.FindViewById<TextView>(Resource.Id.textView_offer_name);
            var featureText = view.FindViewById<TextView>(Resource.Id.textView_features);

            Picasso.With(Android.App.Application.Context)
            .Load(offer.imageLink)
            .Into(image);

            titleText.Text = offer.offer;
            var sb = new StringBuilder();
            // Each feature becomes its own bullet line: features A and B give "• A\n• B\n".
            foreach (var feature in offer.features)
            {
                sb.Append("• " + feature + "\n");
            }
            featureText.Text = sb.ToString();

            return view;
        }

        // avoid ANR errors
        public async Task<bool> GetOffers()
        {
            string url = Utils.ServerUrl("https://api.example/statesportsbettingoffers");
            using (var httpClient = new HttpClient())
            {
                try
                {
                    var httpResponse = await httpClient.GetAsync(url);

                    var result = await httpResponse.Content.ReadAsStringAsync();
                    Console.WriteLine("result = " + result);

                    // An empty body counts as a failure: only the progress bar is hidden, and
                    // false is returned.
                    if (!string.IsNullOrEmpty(result))
                    {
                        mSportsBettingRootObject = JsonConvert.DeserializeObject<SportsBettingRootObject>(result, DefaultSerializerSettings);
                        // FindIndex gives -1 when the saved state is missing, and the null path
                        // gives 0; Math.Max turns -1 into 0. A saved state at index 2 loads index
                        // 2, and an unknown state loads index 0.
                        mCurrentState = Math.Max(0, mSportsBettingRootObject?.stateOffers?.FindIndex(o => o.state == _settingsManager.Read<string>("STATE")) ?? 0);

                        // After the awaits this code runs on a pool thread, and views may only be
                        // touched on the UI thread, so the setup is posted there.
                        Activity.RunOnUiThread(() =>
                        {
                            this.setupOffers(this.mCurrentState);
                            mProgressBar.SetVisibility(ViewStates.Gone);
                        });
                        return true;

                    }
                    else
                    {
                        Activity.RunOnUiThread(() =>
                        {
                            mProgressBar.SetVisibility(ViewStates.Gone);
                        });
                        return false;
                    }
                }
                catch (Exception e)
                {
                    // Network and parsing failures hide the progress bar and are sent to
                    // Crashlytics with a stack trace; when parsing throws, the held object is not
                    // replaced.
                    Activity.RunOnUiThread(() =>
                    {
                        mProgressBar.SetVisibility(ViewStates.Gone);
                    });
                    var stackTrace = Logging.GetStackTrace(e, this.Class.SimpleName);
                    Crashlytics.Crashlytics.LogException(new Java.Lang.Throwable(stackTrace + ": " + e.ToString()));
                    Console.WriteLine("exception = " + stackTrace + ": " + e.ToString());
                    return false;
                }
            }
        }

        /// <summary>
        /// Builds the sheet from whatever response is held; when stateOffers is null, i &lt; null
        /// is false, so no rows are added.
        /// </summary>
        private void ShowStateSelectDialog()
        {
            BottomSheetDialog dialog = new BottomSheetDialog(Activity);
            dialog.SetContentView(Resource.Layout.dialog_state_select);

            var linearLayoutContainer = dialog.FindViewById<LinearLayout>(Resource.Id.linearLayout_offer_state_options);
            for (int i = 0; i < mSportsBettingRootObject.stateOffers?.Count; i++)
            {
                // A separate copy of i per pass, because the for variable is shared and every
                // handler would otherwise see its final value.
                var index = i;
                var state = mSportsBettingRootObject.stateOffers[index];

                LinearLayout.LayoutParams lparams = new LinearLayout.LayoutParams(
                    LinearLayout.LayoutParams.MatchParent,
                    LinearLayout.LayoutParams.WrapContent);

                TextView titleItem = new TextView(Activity);
                titleItem.Gravity = GravityFlags.Center;
                titleItem.SetTextColor(Utilities.ColorHelper.GetColor(Activity, Resource.Color.black_text));
                titleItem.Text = state.state;
                // Padding is in pixels: 50 above and below each state name.
                titleItem.SetPadding(0, 50, 0, 50);
                titleItem.Click += delegate (object sender, System.EventArgs args)
                {

                    Activity.RunOnUiThread(() =>
                        {
                            mStateText.SetText(state.state);
                            // The index is the state's position in the held list, so setupOffers
                            // shows exactly the offers the tapped row names.
                            setupOffers(index);
                            dialog.Dismiss();
                        });
                };
                linearLayoutContainer.AddView(titleItem);
                // Layout parameters set after AddView still apply, so each row spans the sheet's
                // width.
                titleItem.LayoutParameters = lparams;
            }

            dialog.Show();
        }

        public static void setupOfferHelper(int position)
        {
        }
    }
}
