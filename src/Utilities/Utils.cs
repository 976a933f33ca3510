using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Graphics.Drawables;
using AndroidX.Core.Content;
using IxroRia.Classes.Transformations;
using JallaTra.Core.Models;

namespace IxroRia.Utilities
{
    public static class Utils
    {
        /// <summary>
        /// With the SERVER_URL environment variable set, the URL's scheme and host (and port) become
        /// SERVER_URL's; path and query stay. Unset, the URL is returned as written.
        /// </summary>
        public static string ServerUrl(string url)
        {
            var server = Environment.GetEnvironmentVariable("SERVER_URL");
            int scheme = url?.IndexOf("://") ?? -1;
            if (string.IsNullOrEmpty(server) || scheme < 0)
                return url;
            int rest = url.IndexOfAny(new[] { '/', '?', '#' }, scheme + 3);
            var tail = rest < 0 ? "/" : url.Substring(rest);
            return server.TrimEnd('/') + (tail[0] == '/' ? "" : "/") + tail;
        }

        /// <summary>A guest token for this device (TabActivity.getObreRaToken without the activity).</summary>
        public static async Task<EBTokenObject> getObreRaToken()
        {
            try
            {
                var url = DataManager.API_URL;
                var token = await DataManager.Request<EBTokenObject>(HttpMethod.Post, url, new { ip_address = TabActivity.GetIPAddress() }).ConfigureAwait(false);
                return token.data != null ? token : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>A user with one or more groups is signed in; a guest has none.</summary>
        public static bool isUserLoggedin()
        {
            return DataManager.Manager.obreRaUser?.data?.user?.groups?.Count > 0;
        }

        /// <summary>
        /// Picks a market as the app saw it. Status 200: done. A market in the answer: the line has
        /// moved to it. Otherwise the answer's message says why not.
        /// </summary>
        public static async Task<EBError> CreatePick(EBMarket market, EBCard card, EBGame game)
        {
            var body = new
            {
                user_id = DataManager.Manager.obreRaUser?.data?.user?.id,
                game_id = game.id,
                card_id = card.id,
                market_id = market.id,
                market.value,
                market.payout
            };
            var answer = await DataManager.Request<EBError>(HttpMethod.Post, DataManager.Manager.Url("picks"), body).ConfigureAwait(false);
            if (answer.status == 200)
            {
                answer.market = null;
                DataManager.Manager.updateUnresolvedBets();
            }
            else if (answer.market == null && answer.message == null)
            {
                answer.message = "Bet could not be made at this time";
            }
            return answer;
        }

        /// <summary>Makes the pick the user's lock bet.</summary>
        public static async Task<bool> setSharpPick(EBUserPick pick)
        {
            var answer = await DataManager.Request<EBError>(HttpMethod.Post, DataManager.Manager.Url("picks/" + pick.id + "/lock")).ConfigureAwait(false);
            if (answer.status != 200)
                return false;
            DataManager.Manager.updateUnresolvedBets();
            return true;
        }

        public static async Task<bool> deletePick(EBUserPick pick)
        {
            var answer = await DataManager.Request<EBError>(HttpMethod.Delete, DataManager.Manager.Url("picks/" + pick.id)).ConfigureAwait(false);
            return answer.status == 200;
        }

        /// <summary>A lock ("sharp") bet is a pick of weight 2.</summary>
        public static bool IsSharpBet(EBUserPick pick)
        {
            return pick?.weight == 2;
        }

        public static bool HasGameStarted(EBGame game)
        {
            return DateTime.TryParse(game?.date, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var start)
                && start <= DateTime.UtcNow;
        }

        /// <summary>Flags a piece of advice as offensive.</summary>
        public static async Task<bool> SendFlag(EBAdvice advice)
        {
            var body = new { user_id = DataManager.Manager.obreRaUser?.data?.user?.id };
            var answer = await DataManager.Request<EBError>(HttpMethod.Post, DataManager.Manager.Url("posts/" + advice.id + "/flags"), body).ConfigureAwait(false);
            return answer.status == 200;
        }

        public static Task<EBAdviceObject> getAdviceByUser(EBUser user)
        {
            return DataManager.Request<EBAdviceObject>(HttpMethod.Get, DataManager.Manager.Url("users/" + user.id + "/posts"));
        }

        public static string getProfileImageUrl(long userId)
        {
            return "https://s3.amazonaws.com/profile-images-example/user_" + userId + ".jpg";
        }

        /// <summary>The drawable cropped to a circle, for a Picasso placeholder.</summary>
        public static Drawable setCircularImage(int drawableId)
        {
            var context = Android.App.Application.Context;
            var bitmap = BitmapFactory.DecodeResource(context.Resources, drawableId);
            if (bitmap == null)
                return ContextCompat.GetDrawable(context, drawableId);
            return new BitmapDrawable(context.Resources, new CircleTransformation(0, "000000").Transform(bitmap));
        }

        public static string GetHomeTeamLogoUrl(EBGame game)
        {
            return game?.home?.logo;
        }

        public static string GetAwayTeamLogoUrl(EBGame game)
        {
            return game?.away?.logo;
        }

        /// <summary>The logo of the market's team, taken from the game when the market's team has none.</summary>
        public static string GetMyMarketLogoUrl(EBMarket market, EBGame game)
        {
            if (market?.team?.logo != null)
                return market.team.logo;
            if (market?.team != null && game?.home?.id == market.team.id)
                return game.home.logo;
            return market?.team != null && game?.away?.id == market.team.id ? game.away.logo : null;
        }

        public static string createPlayerUrlString(string xmlId, string sport)
        {
            return "https://images.sportsapp.example/players/" + sport?.ToLower() + "/" + xmlId + ".png";
        }

        public static string GetFileAndLineNumber([CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
        {
            return System.IO.Path.GetFileName(file) + ":" + line;
        }
    }
}
