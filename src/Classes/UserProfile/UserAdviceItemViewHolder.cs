/*
 * A view holder for user advice rows with only the two base constructors. One wraps an inflated
 * item view; the other lets the Android runtime recreate the managed wrapper from a Java
 * reference.
 */
using Android.Content;
using Android.Runtime;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;
using IxroRia.Utilities;
using JallaTra.Core.Models;
using Square.Picasso;
using System;

namespace IxroRia.Classes.UserProfile
{
    public class UserAdviceItemViewHolder: RecyclerView.ViewHolder   {
        public UserAdviceItemViewHolder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public UserAdviceItemViewHolder(View itemView) : base(itemView) { }
    }
}
