/*
 * Holds app-wide constant keys, two colors and WebView callback signatures. Almost every value is
 * a static field read from Android resources through Application.Context. Each one is resolved
 * once, when its nested class is first used, so the application context must exist by then. Keys
 * are grouped by screen under Intent and AppLink.
 */
using Android.App;
using Android.Graphics;
using Android.Content;
using Android.Webkit;
using Java.Lang;
using JallaTra.Core.Models;


namespace IxroRia
{
    public static class Constants
    {
        public const string ANIMATION_VIEW_COUNT = "ANIMATION_VIEW_COUNT";
        public static class Colors
        {
            /// <summary>
            /// Resolved through ColorHelper from the app's color resources when Colors is first
            /// used, and fixed for the rest of the process after that.
            /// </summary>
            public static readonly Color Confirmed = ColorHelper.GetColor(Application.Context, Resource.Color.lhqx_blue);
            public static readonly Color Unconfirmed = ColorHelper.GetColor(Application.Context, Resource.Color.text_primary);
        }

        public static class DataKeys
        {
            /// <summary>
            /// A literal rather than a resource lookup, so unlike the keys below it needs no
            /// context.
            /// </summary>
            public static readonly string SHOW_STREAK = "showStreak";

            public static class Intent
            {
                public static class GamesList
                {
                    /// <summary>
                    /// Reads the same SportId resource as GameDetail.SportId, so both screens use
                    /// an identical key.
                    /// </summary>
                    public static string SportId = Application.Context.Resources.GetString(Resource.String.SportId);
                }

                public static class GameDetail
                {
                    public static string ShouldRefresh = Application.Context.Resources.GetString(Resource.String.ShouldRefresh);
                    public static string SportId = Application.Context.Resources.GetString(Resource.String.SportId);
                    public static string GameId = Application.Context.Resources.GetString(Resource.String.GameId);
                    public static string TeamId = Application.Context.Resources.GetString(Resource.String.TeamId);
                }

                public static class LineupBuilder
                {
                    public static string LBListId = Application.Context.Resources.GetString(Resource.String.LBListId);
                    public static string LBStringId = Application.Context.Resources.GetString(Resource.String.LBStringId);
                    public static string SiteId = Application.Context.Resources.GetString(Resource.String.SiteId);
                    public static string UseOptimal = Application.Context.Resources.GetString(Resource.String.UseOptimal);
                }

				public static class WebView
				{
					public static string Url = Application.Context.Resources.GetString(Resource.String.Url);
				}
            }

            public static class AppLink
            {
                public static class GameDetail
                {
                    /// <summary>
                    /// The deep-link keys read their own app_link_ resources, so they can differ
                    /// from the Intent keys that share their names.
                    /// </summary>
                    public static string SportId = Application.Context.Resources.GetString(Resource.String.app_link_sport_id);
                    public static string GameId = Application.Context.Resources.GetString(Resource.String.app_link_game_id);
                    public static string TeamId = Application.Context.Resources.GetString(Resource.String.app_link_team_id);
                }
            }
        }
    }

	/// <summary>
	/// The parameter lists match the Android WebViewClient and WebChromeClient callbacks of the
	/// same names.
	/// </summary>
	public delegate void ReceivedError(WebView view, IWebResourceRequest request, WebResourceError error);
	public delegate void ProgressChanged(WebView view, int newProgress);
	public delegate void ReceivedTitle(WebView view, string title);
	public delegate void PageStarted(WebView view, string url, Bitmap favicon);
	public delegate void PageFinished(WebView view, string url);
}
