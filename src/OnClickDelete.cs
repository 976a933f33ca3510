/*
 * Deletes a user pick when its view is clicked. The listener shows the progress bar, runs the
 * delete call on a background thread, hides the bar, and reports the outcome with a toast or an
 * error dialog. Whether or not the deletion succeeded, it then asks the shared data manager to
 * refresh unresolved bets and tells the adapter its data changed.
 */
using System;
using Android.Widget;
using Android.Views;
using Android.App;
using JallaTra.Core.Models;
using AndroidX.RecyclerView.Widget;
using System.Threading.Tasks;

namespace IxroRia
{
    public class OnClickDelete : Java.Lang.Object, View.IOnClickListener
    {
        Activity activity;
        EBUserPick pickToDelete;
        RecyclerView.Adapter adapter;
        ProgressBar prog;

        public OnClickDelete(Activity activity, EBUserPick pickToDelete, RecyclerView.Adapter adapter, ProgressBar prog)
        {
            this.activity = activity;
            this.pickToDelete = pickToDelete;
            this.adapter = adapter;
            this.prog = prog;
        }
        public void OnClick(Android.Views.View v)
        {
            deleteHelper(v);
        }

        /// <summary>
        /// Declared async void because it is started from OnClick, which cannot await; OnClick
        /// returns before the deletion finishes.
        /// </summary>
        async void deleteHelper(Android.Views.View v)
        {
            // RunOnUiThread makes the visibility change run on the UI thread whichever thread
            // calls this.
            activity.RunOnUiThread(() => { prog.Visibility = Android.Views.ViewStates.Visible; });

            var res = await Task.Run<bool>(() => IxroRia.Utilities.Utils.deletePick(pickToDelete));
            if (res == true)
            {
                activity.RunOnUiThread(() => { prog.Visibility = Android.Views.ViewStates.Gone; });
                Toast.MakeText(activity, "Bet Deleted", ToastLength.Short).Show();
            }
            else
            {
                activity.RunOnUiThread(() => { prog.Visibility = Android.Views.ViewStates.Gone; });
                showErrorMessage("Could not delete bet at this time.");
            }


            // This runs for both outcomes, so the list is refreshed even after a failed delete.
            DataManager.Manager.updateUnresolvedBets();
            this.adapter.NotifyDataSetChanged();
        }

        void showErrorMessage(String message)
        {
            // The variable starts null and is captured by the button callback; Create assigns it
            // before Show, so Dismiss acts on the shown dialog.
            AndroidX.AppCompat.App.AlertDialog alert = null;
            var builder = new AndroidX.AppCompat.App.AlertDialog.Builder(activity);
            builder.SetTitle("Error");
            builder.SetMessage(message);
            builder.SetNeutralButton("Ok", (sender, args) =>
            {
                alert.Dismiss();
            });
            alert = builder.Create();
            alert.Show();
        }
    }
}
