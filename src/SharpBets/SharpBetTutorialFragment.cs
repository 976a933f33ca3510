using Android.OS;
using Android.Views;
using Android.Widget;
using JallaTra.Core.Models;
using Newtonsoft.Json;

namespace IxroRia.SharpBets
{
    /// <summary>
    /// Shown over the games after a swipe while SHOW_TUTORIAL is set: explains lock bets using the
    /// swiped card. Its button turns the tutorial off and removes it.
    /// </summary>
    public class SharpBetTutorialFragment : AndroidX.Fragment.App.Fragment
    {
        private readonly EBMyBetData mBetData;
        private readonly SettingsManager _settingsManager = new SettingsManager();

        public SharpBetTutorialFragment(string json)
        {
            mBetData = JsonConvert.DeserializeObject<EBMyBetData>(json, new JsonSerializerSettings
            {
                ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
            });
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_sharp_bet_tutorial, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            view.FindViewById<TextView>(Resource.Id.tutorial_card).Text = mBetData?.thisBet?.description;
            view.FindViewById(Resource.Id.tutorial_got_it_button).Click += (c, e) =>
            {
                _settingsManager.Write("SHOW_TUTORIAL", false);
                FragmentManager.PopBackStack();
            };
        }
    }
}
