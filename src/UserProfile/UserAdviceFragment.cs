/*
 * Shows one user's advice entries in a scrolling list, with a progress bar visible while they
 * load. The user given to the constructor is also stored as JSON in the fragment arguments, so a
 * fragment recreated through the empty constructor can restore it. OnCreateView inflates the
 * layout, starts the fetch and then finds the list view. The fetch runs off the UI thread, and
 * afterwards the list gets a linear layout and an adapter.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using IxroRia.Classes.BetBreakdown;
using IxroRia.Utilities;
using JallaTra.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using AndroidX.Navigation;
using Xamarin.Essentials;
using Newtonsoft.Json;

namespace IxroRia.UserProfile
{
    public class UserAdviceFragment : Fragment
    {
        EBUser mUser;
        RecyclerView mRecyclerView;
        RecyclerView.LayoutManager mLayoutManager;
        EBAdviceObject myAdviceObject;
        ProgressBar mProgressBar;
        public List<EBAdvice> myAdvice = new List<EBAdvice>();

        public UserAdviceFragment(EBUser user) {
            mUser = user;
            Arguments = new Bundle();
            Arguments.PutString(UserProfileActivity.USER_KEY, JsonConvert.SerializeObject(user, UserProfileActivity.DefaultSerializerSettings));
        }

        // Android recreates the fragment with this constructor; the user comes back from the arguments.
        public UserAdviceFragment() {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The constructor's user is kept. The arguments are read only when mUser is still
            // null, which is the recreated case.
            mUser ??= JsonConvert.DeserializeObject<EBUser>(Arguments.GetString(UserProfileActivity.USER_KEY), UserProfileActivity.DefaultSerializerSettings);
            var defaultView = inflater.Inflate(Resource.Layout.fragment_user_advice, container, false);
            mProgressBar = defaultView.FindViewById<ProgressBar>(Resource.Id.progress_advice_bar);
            // Only the part before the first await runs now. The list is used only after the fetch
            // finishes, and by then the next line has set mRecyclerView.
            getAdviceData();
            mRecyclerView = defaultView.FindViewById<RecyclerView>(Resource.Id.rv_advice);
            return defaultView;
        }

        /// <summary>
        /// async void lets OnCreateView return without waiting. The code after the await resumes on
        /// the captured UI context, so the view updates run on the main thread.
        /// </summary>
        async void getAdviceData() {
            mProgressBar.Visibility = ViewStates.Visible;
            myAdviceObject = await Task.Run(() => Utils.getAdviceByUser(mUser));
            myAdvice = myAdviceObject.data;
            mLayoutManager = new LinearLayoutManager(this.Activity);
            mRecyclerView.SetLayoutManager(mLayoutManager);
            mRecyclerView.SetAdapter(new AdviceAdapter(myAdvice, false, Activity));
            mProgressBar.Visibility = ViewStates.Gone;
        }
    }
}
