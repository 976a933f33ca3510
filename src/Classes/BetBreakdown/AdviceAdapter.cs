/*
 * Shows a list of EBAdvice items in a RecyclerView and lets the user flag one as offensive.
 * OnCreateViewHolder inflates each cell and hands the view holder the adapter's OnClick callback,
 * which re-raises taps as the ItemClick event. OnBindViewHolder fills a cell with the advice text,
 * username, relative age and a circular avatar, and attaches fresh click listeners for flagging
 * and opening the profile. Flagging runs from a confirmation dialog to a background send, then to
 * a result dialog on the hosting activity.
 */
using Android.App;
using Android.Content;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using Android.Widget;
using Refractored.Controls;
using Square.Picasso;
using IxroRia.Classes.Transformations;
using Android.Graphics.Drawables;
using IxroRia.Utilities;
using Newtonsoft.Json;
using JallaTra.Core.Models;
using Android.Runtime;
using AndroidX.Core.Graphics;
using Android.Graphics;
using Android.Util;

namespace IxroRia.Classes.BetBreakdown
{
    /// <summary>
    /// The adapter holds the list it was given, so the caller's list and this adapter refer to the
    /// same items.
    /// </summary>
    public class AdviceAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// When true, each bound cell's advice text is capped at four lines with a trailing
        /// ellipsis.
        /// </summary>
        private bool truncateAdvice;
        /// <summary>
        /// Used both to build dialogs and, during flagging, as the BetBreakdownActivity whose
        /// progress bar is toggled.
        /// </summary>
        private Activity activity;

        public event EventHandler<int> ItemClick;
        public List<EBAdvice> adviceList = new List<EBAdvice>();
        public AdviceAdapter(List<EBAdvice> advice, bool truncateAdvice, Activity activity)
        {
            this.adviceList = advice;
            this.truncateAdvice = truncateAdvice;
            this.activity = activity;
        }
        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            // The cast assumes every holder came from OnCreateViewHolder, which only creates
            // AdviceViewHolder instances.
            AdviceViewHolder vh = viewHolder as AdviceViewHolder;
            if (this.truncateAdvice)
            {
                vh.advice.SetMaxLines(4);
                vh.advice.Ellipsize = Android.Text.TextUtils.TruncateAt.End;
            }
            vh.advice.Text = adviceList[position].content;
            vh.username.Text = adviceList[position].user.username;
            vh.user = adviceList[position].user;
            // The stored date string is parsed and converted to local time before being compared
            // with the local clock.
            DateTime thisTime = DateTime.Parse(adviceList[position].date);
            TimeSpan ts = DateTime.Now - thisTime.ToLocalTime();
            // Each unit is truncated by the int cast. At 90 minutes the age is 1.5 hours, which
            // shows "~1h ago". At 30 hours it shows "~1d ago", and at 59 minutes "~59m ago".
            if (ts.TotalHours < 1)
            {
                vh.timeStamp.Text = "~" + (int)ts.TotalMinutes + "m ago";
            }
            else if (ts.TotalHours < 24)
            {
                vh.timeStamp.Text = "~" + (int)ts.TotalHours + "h ago";
            }
            else
            {
                vh.timeStamp.Text = "~" + (int)ts.TotalDays + "d ago";
            }

            // While the image loads, the placeholder drawable is shown, and the loaded image is
            // cropped to a circle.
            Picasso.With(vh.avatarImage.Context)
            .Load(Utils.getProfileImageUrl(adviceList[position].user.id))
            .Placeholder(Utils.setCircularImage(Resource.Drawable.person_placeholder))
            .Transform(new CircleTransformation(0, "000000"))
            .Into(vh.avatarImage);
            // New listeners are made on every bind, so a recycled cell always flags and opens the
            // item currently at this position.
            vh.flagIcon.SetOnClickListener(new OnClickFlag(this, adviceList[position], this.activity));
            vh.username.SetOnClickListener(new OnClickProfile(activity, vh.user));
        }
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // OnClick is passed to the holder as its callback so that taps on a cell reach
            // ItemClick with the item position.
            return new AdviceViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.cell_composite, parent, false), OnClick);
        }
        public override int ItemCount
        {
            // If the list is null, the count is zero, so the RecyclerView shows no rows.
            get { return adviceList?.Count ?? 0; }
        }
        void OnClick(int position)
        {
            // No subscribers means the tap is ignored.
            if (ItemClick != null)
            {
                ItemClick(this, position);
            }
        }

        private static JsonSerializerSettings DefaultSerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
        };

        /// <summary>
        /// Captures the advice item and activity at bind time so that the dialog acts on that exact
        /// item.
        /// </summary>
        public class OnClickFlag : Java.Lang.Object, View.IOnClickListener
        {
            private AdviceAdapter adapter;
            private EBAdvice myAdvice;
            private Activity activity;

            public OnClickFlag(AdviceAdapter adapter, EBAdvice myAdvice, Activity activity)
            {
                this.adapter = adapter;
                this.myAdvice = myAdvice;
                this.activity = activity;
            }
            public void OnClick(View v)
            {
                // The dialog variable is declared first so the button lambdas can dismiss it. It
                // is assigned by Create before Show, so it is set by the time a button is pressed.
                AlertDialog dialog = null;
                AlertDialog.Builder builder = new AlertDialog.Builder(this.activity);
                builder.SetTitle("Flag Message");
                builder.SetMessage($"Are you sure you want to flag this advice as offensive?");
                builder.SetNegativeButton("No", (object sender, DialogClickEventArgs args) =>
                {
                    dialog.Dismiss();
                });

                builder.SetPositiveButton("Yes", (sender, args) =>
                {
                    dialog.Dismiss();
                    // The dialog is dismissed before flagging starts, so the progress bar appears
                    // over the activity rather than behind the dialog.
                    this.confirmFlag();
                });

                dialog = builder.Create();
                dialog.Show();
            }

            private async void confirmFlag()
            {
                // Requires the host to be a BetBreakdownActivity, since its mProgressBar is shown
                // during the request.
                BetBreakdownActivity act = this.activity as BetBreakdownActivity;
                act.RunOnUiThread(() =>
                {
                    act.mProgressBar.Visibility = ViewStates.Visible;
                });
                // The network call runs on a thread-pool task. Its boolean result decides between
                // the completion dialog and the error dialog.
                bool flagResult = await Task.Run(async () => await Utils.SendFlag(myAdvice));
                if (flagResult)
                {
                    AlertDialog completeDialog = null;
                    AlertDialog.Builder completeAlert = new AlertDialog.Builder(act);
                    completeAlert.SetTitle("Complete");
                    completeAlert.SetNeutralButton("Ok", (object o, DialogClickEventArgs eventArgs) =>
                    {
                        completeDialog.Dismiss();
                    });
                    completeDialog = completeAlert.Create();
                    // Showing the dialog and hiding the progress bar are routed through
                    // RunOnUiThread because both touch views.
                    act.RunOnUiThread(() =>
                    {
                        completeDialog.Show();
                        act.mProgressBar.Visibility = ViewStates.Gone;
                    });
                }
                else
                {
                    // On failure, the progress bar is hidden and an error dialog is shown, both on
                    // the UI thread.
                    act.RunOnUiThread(() =>
                    {
                        act.mProgressBar.Visibility = ViewStates.Gone;
                        AlertDialog errorDialog = null;
                        AlertDialog.Builder errorAlert = new AlertDialog.Builder(act);
                        errorAlert.SetTitle("Something went wrong. Please try again later.");
                        errorAlert.SetNeutralButton("Ok", (object o, DialogClickEventArgs eventArgs) =>
                        {
                            errorDialog.Dismiss();
                        });
                        errorDialog = errorAlert.Create();
                        errorDialog.Show();
                    });
                }
            }

        }
    }
}
