/*
 * Inflates the parent layout, then, once the view exists, places a new LeaderboardFragment in
 * vegas_insider_container through the child fragment manager.
 */
using Android.OS;
using Android.Views;
using IxroRia.Classes.UI.Leaderboards;

namespace IxroRia.VegasInsiderContest
{
    /// <summary>
    /// Parent screen of the contest leaderboard: hosts a LeaderboardFragment.
    /// </summary>
    public class VegasInsiderParentFragment : AndroidX.Fragment.App.Fragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_vegas_insider_parent, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // Replace drops whatever the container held, so a recreated view shows one fresh
            // leaderboard. Nothing is added to the back stack.
            ChildFragmentManager.BeginTransaction().Replace(Resource.Id.vegas_insider_container, new LeaderboardFragment()).Commit();
        }
    }
}
