/*
 * Builds one offer card from mOffer. That field must be set before the fragment's view is created,
 * because the image, the title and the bullet list are all read from it.
 */
using System.Text;
using Android.OS;
using Android.Views;
using Android.Widget;
using JallaTra.Core.Models;
using Square.Picasso;

namespace IxroRia
{
    /// <summary>
    /// One offer card of the offers pager: image, offer title and its features as bullets.
    /// </summary>
    public class OffersChildFragment : AndroidX.Fragment.App.Fragment
    {
        public SportsBettingOffer mOffer;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.offer_card, container, false);

            // Picasso loads the image in the background, using the application context rather than
            // the fragment's, and fills the view when the image arrives.
            Picasso.With(Android.App.Application.Context)
                .Load(mOffer.imageLink)
                .Into(view.FindViewById<ImageView>(Resource.Id.offer_img));

            view.FindViewById<TextView>(Resource.Id.offer_title).Text = mOffer.offer;

            var offerTextValue = new StringBuilder();
            // Each feature ends with a newline, so the text also ends with one. An offer with no
            // features gives empty text.
            foreach (string text in mOffer.features)
            {
                offerTextValue.Append("• " + text + "\n");
            }
            view.FindViewById<TextView>(Resource.Id.offer_content).Text = offerTextValue.ToString();

            return view;
        }
    }
}
