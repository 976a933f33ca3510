/*
 * Makes a user pick the lock bet, after the user confirms. A click opens a warning dialog, and
 * choosing Yes runs the lock call on a background thread. On success the adapter is refreshed and
 * an animation fragment is added over the main fragment container with a back-stack entry. On
 * failure an error dialog is shown, and Cancel only dismisses the warning.
 */
using System;
using Android.Views;
using JallaTra.Core.Models;
using AndroidX.RecyclerView.Widget;
using AndroidX.AppCompat.App;

namespace IxroRia
{
    public class OnClickLockBet : Java.Lang.Object, View.IOnClickListener
    {
        AppCompatActivity activity;
        EBUserPick pickToLock;
        RecyclerView.Adapter adapter;

        public OnClickLockBet(EBUserPick pickToLock, AppCompatActivity activity, RecyclerView.Adapter adapter)
        {
            this.activity = activity;
            this.pickToLock = pickToLock;
            this.adapter = adapter;
        }
        public void OnClick(View v)
        {
            showLockWarning();
        }

        /// <summary>
        /// Declared async void so the dialog callback can start it without waiting; results are
        /// handled after the await resumes.
        /// </summary>
        async void lockHelper()
        {
            var lockRes = await System.Threading.Tasks.Task.Run(() => IxroRia.Utilities.Utils.setSharpPick(pickToLock));
            if (lockRes == true)
            {
                this.adapter.NotifyDataSetChanged();
                SharpBets.SharpBetAnimationFragment frag = new SharpBets.SharpBetAnimationFragment();
                // Add rather than Replace keeps the current fragment underneath, and
                // AddToBackStack lets Back remove the animation fragment.
                activity.SupportFragmentManager.BeginTransaction().Add(Resource.Id.mainFragment, frag).AddToBackStack(null).Commit();
            }
            else
            {
                showErrorMessage("Bet could not be locked at this time.");
            }
        }

        void showErrorMessage(String message)
        {
            // The variable is captured before Create assigns it; the null-conditional Dismiss
            // tolerates a tap before assignment.
            AndroidX.AppCompat.App.AlertDialog alert = null;
            var builder = new AndroidX.AppCompat.App.AlertDialog.Builder(activity);
            builder.SetTitle("Error");
            builder.SetMessage(message);
            builder.SetNeutralButton("Ok", (sender, args) =>
            {
                alert?.Dismiss();
            });
            alert = builder.Create();
            alert.Show();
        }

        void showLockWarning()
        {
            AndroidX.AppCompat.App.AlertDialog alert = null;
            var builder = new AndroidX.AppCompat.App.AlertDialog.Builder(activity);
            builder.SetTitle("Lock bet");
            builder.SetMessage("Are you sure you want to make this your Lock bet? You wont be able to edit or cancel it, and you can't make another Lock bet until it is resolved.");
            builder.SetPositiveButton("Yes", (sender, args) =>
            {
                // lockHelper returns at its first await, so the warning is dismissed while the
                // lock call is still running.
                lockHelper();
                alert?.Dismiss();
            });
            builder.SetNegativeButton("Cancel", (sender, args) =>
            {
                alert?.Dismiss();
            });
            alert = builder.Create();
            alert.Show();
        }
    }
}
