/*
 * Opens a user's profile on click. The user is serialized to camel-case JSON once, when the
 * listener is built, and that string is passed to the profile activity under its user key.
 */
using System;
using Android.App;
using Android.Content;
using Android.Views;
using Newtonsoft.Json;
using JallaTra.Core.Models;

namespace IxroRia
{
    public class OnClickProfile : Java.Lang.Object, View.IOnClickListener
    {

        public static JsonSerializerSettings DefaultSerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
        };

        private Activity mActivity;
        private EBUser mUser;
        private string mData;

        public OnClickProfile(Activity activity, EBUser user) {
            mActivity = activity;
            mUser = user;
            // Because serialization happens here, later changes to the user object do not reach
            // the profile screen opened by this listener.
            mData = JsonConvert.SerializeObject(mUser, DefaultSerializerSettings);
        }
        public void OnClick(View v)
        {
            var myIntent = new Intent(mActivity, typeof(UserProfileActivity));
            myIntent.PutExtra(UserProfileActivity.USER_KEY, mData);
            mActivity.StartActivity(myIntent);
        }
    }
}
