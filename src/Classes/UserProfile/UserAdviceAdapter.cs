/*
 * An abstract RecyclerView adapter base whose only member is a get-only ItemCount override.
 */
using Android.Content;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;
using JallaTra.Core.Models;
using Square.Picasso;

namespace IxroRia.Classes.UserProfile
{
    public abstract class UserAdviceAdapter : RecyclerView.Adapter
    {
        public override int ItemCount { get; }
    }
}
