/*
 * Lets the user write advice about one bet and post it to the server. Typing updates a character
 * counter and enables Post only while the text is non-empty. Post sends the user id, the text and
 * one card holding the bet id as camel-case JSON, with the current token code in the query string.
 * A 200 reply leaves the screen, a 401 refreshes the token, logs in again and retries, and other
 * statuses or exceptions show a toast.
 */
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Provider;
using AndroidX.Fragment.App;
using Firebase.Analytics;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using JallaTra.Core.Data;
using JallaTra.Core.Models;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

using Android.Views;
using Android.Widget;

namespace IxroRia.BetBreakdown
{
    public class CreateAdviceFragment : AndroidX.Fragment.App.Fragment
    {
        public EBMyBetData myBet;
        private Button postButton;
        private EditText adviceText;
        private TextView countLabel;
        private int currentSize = 0;
        /// <summary>
        /// Used only as the denominator of the counter label.
        /// </summary>
        private const int MAX_LENGTH = 1500;
        public EBGame thisGame;

        public static JsonSerializerSettings DefaultSerializerSettings = new JsonSerializerSettings()
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };
        public CreateAdviceFragment(EBMyBetData betData)
        {

            myBet = betData;
            thisGame = betData.thisGame;
        }

        /// <summary>
        /// Android needs a parameterless constructor to recreate a fragment. CreateAdviceActivity
        /// replaces that instance with one made from its intent's bet.
        /// </summary>
        public CreateAdviceFragment()
        {
        }

        private FirebaseAnalytics mFirebaseAnalytics;
        /// <summary>
        /// Stored credentials for re-login after a 401 are read through this instance.
        /// </summary>
        protected readonly ISettingsManager SettingsManager = new SettingsManager();
        private SettingsManager _settingsManager = new SettingsManager();
        private AuthUtils _authUtils = new AuthUtils();

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Obtain the FirebaseAnalytics instance.
                mFirebaseAnalytics = FirebaseAnalytics.GetInstance(Activity);
           

            
            Activity.RunOnUiThread(() =>
            {
                // Records this screen as "AddAdvice" in Firebase Analytics.
                this.mFirebaseAnalytics.SetCurrentScreen(Activity, "AddAdvice", "AddAdvice");
            });
           

        }


        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View v = inflater.Inflate(Resource.Layout.fragment_create_advice, container, false);


            this.postButton = v.FindViewById<Button>(Resource.Id.bu_create_advice_post);
            this.adviceText = v.FindViewById<EditText>(Resource.Id.txt_create_advice);
            this.countLabel = v.FindViewById<TextView>(Resource.Id.tv_create_advice_count);

            // Post starts disabled because the field is empty and TextChanged has not yet fired.
            postButton.Enabled = false;
            // Counter and button state are recomputed on every change. For example, 12 characters
            // show "12/1500" and enable Post, while clearing the field shows "0/1500" and disables
            // it.
            this.adviceText.TextChanged += (c, e) => {
                this.currentSize = adviceText.Text.Length;
                this.countLabel.Text = currentSize.ToString() + "/" + MAX_LENGTH.ToString();
                if (currentSize > 0)
                {
                    this.postButton.Enabled = true;
                }
                else
                {
                    this.postButton.Enabled = false;
                }
            };
            this.postButton.Click += (c, e) => { postAdvice(); };


            return v;
        }

        /// <summary>
        /// Declared async void so it can start from the click handler and from its own retry.
        /// Exceptions from the request and from parsing are caught inside.
        /// </summary>
        private async void postAdvice()
        {
            
            // The URL is built from the current token's code on each call, so a retry after a
            // token refresh uses the new code.
            var url = Utils.ServerUrl(@"https://api.example/posts?key=" + DataManager.Manager.obreRaUser.data.code);


            
            var posts = new List<EBPostCard>();
            var card = new EBPostCard();
            card.card_id = myBet.thisBet.id;
            posts.Add(card);
            // The camel-case resolver lowers only a name's first letter, so the snake-case names
            // user_id, body and cards are sent as written.
            var json = JsonConvert.SerializeObject(new { user_id = DataManager.Manager.obreRaUser.data.user.id, body = adviceText.Text, cards = posts }, DefaultSerializerSettings);
            using (var httpClient = new HttpClient())
            {


                HttpContent content = new StringContent(json, Encoding.UTF8, "application/json");


                try
                {
                    var response = await httpClient.PostAsync(url, content);

                    var result = await response.Content.ReadAsStringAsync();

                    Console.WriteLine("result = " + result);

                    // Every reply, success or error, is parsed as EBError, and its status field
                    // alone decides the outcome.
                    EBError error = JsonConvert.DeserializeObject<EBError>(result, DefaultSerializerSettings);

                    if (error.status != 200)
                    {
                        if (error.status == 401)
                        {
                            // On 401 the token is replaced and the stored credentials are used to
                            // log in. The post is repeated only if login succeeds; otherwise
                            // nothing is shown to the user.
                            DataManager.Manager.obreRaUser = await Task.Run(() => Utils.getObreRaToken());


                            var username = this.SettingsManager.Read<string>("USERNAME");
                            var password = this.SettingsManager.Read<string>("PASSWORD");

                            if (username != null && password != null)
                            {

                                var isAuthenticated = await Task.Run(() => _authUtils.login(username, password));
                                if (isAuthenticated)
                                {
                                    postAdvice();
                                }
                            }
                        }
                        else
                        {
                            Toast.MakeText(Android.App.Application.Context, error.message, ToastLength.Long).Show();
                        }
                    }
                    else {
                        // Success leaves the screen by acting as if Back had been pressed.
                        Activity.OnBackPressed();
                    }
                }

                catch (Exception ex)
                {
                    Console.WriteLine("exception = " + ex.ToString());
                    // Any exception from sending, reading or parsing ends in a generic toast, and
                    // the screen stays open for another try.
                    Toast.MakeText(Android.App.Application.Context, "Something went wrong. Please try again later.", ToastLength.Long).Show();
                }
            }
          
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
        }
    }
}
