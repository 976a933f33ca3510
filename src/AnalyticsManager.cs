/*
 * Declares an analytics manager class whose constructor does nothing and which holds no state.
 */
using Android.Content;
using Android.OS;
using Firebase.Analytics;

namespace IxroRia
{
    public class AnalyticsManager
    {
        public AnalyticsManager()
        {
           

        }
    }
}
