using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;

namespace IxroRia.SharpBets
{
    /// <summary>
    /// The lock animation shown after a pick becomes the lock bet; it removes itself once played.
    /// </summary>
    public class SharpBetAnimationFragment : AndroidX.Fragment.App.Fragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_sharp_bet_animation, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            var image = view.FindViewById<ImageView>(Resource.Id.lock_animation_image);
            image.SetImageResource(Resource.Drawable.ic_locked_green);
            image.StartAnimation(AnimationUtils.LoadAnimation(Activity, Resource.Animation.activity_open_rotate));
            // Back may already have removed it before the 1.5 seconds are up.
            new Handler().PostDelayed(() =>
            {
                if (IsAdded) FragmentManager.PopBackStack();
            }, 1500);
        }
    }
}
