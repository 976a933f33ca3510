/*
 * Reads the bet's JSON from the DATA_KEY extra, deserializes it as EBMyBetData with
 * CreateAdviceFragment's serializer settings, and shows a CreateAdviceFragment built around that
 * bet.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.App;
using JallaTra.Core.Models;
using Newtonsoft.Json;

namespace IxroRia.BetBreakdown
{
    /// <summary>
    /// Hosts CreateAdviceFragment for the bet whose JSON comes in DATA_KEY; posting goes back.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class CreateAdviceActivity : AppCompatActivity
    {
        public static readonly string DATA_KEY = "DATA_KEY";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_create_advice);
            var betData = JsonConvert.DeserializeObject<EBMyBetData>(Intent.GetStringExtra(DATA_KEY), CreateAdviceFragment.DefaultSerializerSettings);
            // This runs on every creation, including after a restore, and each time puts in a
            // newly built fragment.
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.create_advice_container, new CreateAdviceFragment(betData)).Commit();
        }
    }
}
