/*
 * Binds leaderboard users to card rows of a RecyclerView. The user list comes from the leaderboard
 * given to the constructor, and the row position doubles as the rank. A streak flag fixed at
 * construction decides whether each row's win-loss and score text come from the user's first
 * record or from their first streak. In streak mode the text color also depends on whether that
 * streak is active. Each bind also loads the user's circular profile image and attaches a click
 * listener for that user.
 */
namespace IxroRia.Classes.UI.Leaderboards
{
    using System.Collections.Generic;
    using Android.App;
    using Android.Graphics;
    using Android.Graphics.Drawables;
    using Android.Views;
    using AndroidX.RecyclerView.Widget;
    using IxroRia.Utilities;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;
    using JallaTra.Core.Models;
    using Square.Picasso;

    /// <summary>
    /// A leaderboard adapter.
    /// </summary>
    public class LeaderBoardAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// The default JSON serializer settings.
        /// </summary>
        public static JsonSerializerSettings DefaultSerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
        };

        /// <summary>
        /// Holds the leaderboard's data list as it is; it may be null, and then ItemCount reports
        /// zero rows so OnBindViewHolder is never called.
        /// </summary>
        private readonly List<EBUser> mUserList;

        private readonly Activity mActivity;
        private readonly string mData;
        private EBLeaderboard mLeaderBoard;
        /// <summary>
        /// Applies to every row: when true, the two stat fields show streak data; when false, they
        /// show record data.
        /// </summary>
        private bool mStreak;

        /// <summary>
        /// Constructs a new LeaderBoardAdapter object.
        /// </summary>
        public LeaderBoardAdapter(Activity activity, EBLeaderboard leaderBoard, bool streak)
        {
            this.mLeaderBoard = leaderBoard;
            this.mUserList = leaderBoard.data;
            this.mActivity = activity;

            this.mStreak = streak;
        }

        /// <summary>
        /// Binds view-holder with content.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            // The cast relies on holders coming from OnCreateViewHolder; any other holder type
            // gives null here and the next line throws.
            var vh = viewHolder as LeaderboardViewHolder;

            vh.Username.Text = this.mUserList[position].username;
            // Rank is taken from list order, so position 0 shows "1"; the list is assumed to
            // already be sorted by standing.
            vh.Rank.Text = (position + 1).ToString();

            if (!this.mStreak)
            {
                // Records may be null or empty; such a user's record and score are blank, so a
                // recycled holder does not keep the previous row's.
                if (this.mUserList[position].records?.Count > 0 &&
                    this.mUserList[position].records != null &&
                    this.mUserList[position].records.Count > 0)
                {
                    var record = this.mUserList[position].records[0];
                    // For example, a record with correct 7, incorrect 3 and net 1.5 shows "7-3"
                    // and "1.50".
                    vh.Win_loss.Text = record?.correct.ToString() + "-" + record?.incorrect;
                    vh.Score.Text = record?.net.ToString("0.00");
                }
                else
                {
                    vh.Win_loss.Text = vh.Score.Text = string.Empty;
                }
            }
            else
            {
                // Same guard for streaks; a user without a streak gets blank text, so the recycled
                // holder's last count and net (and their color) do not show.
                if (this.mUserList[position].streak?.Count > 0 &&
                   this.mUserList[position].streak != null &&
                   this.mUserList[position].streak.Count > 0)
                {
                    var streak = this.mUserList[position].streak[0];
                    vh.Win_loss.Text = streak.correct.ToString();
                    vh.Score.Text = streak.net.ToString("0.00");
                    // An active streak (active > 0) gets the normal text color; an ended one gets
                    // the lighter header color.
                    if (streak.active > 0)
                    {
                        vh.Win_loss.SetTextColor(ColorHelper.GetColor(this.mActivity, Resource.Color.text_color));

                        vh.Score.SetTextColor(ColorHelper.GetColor(this.mActivity, Resource.Color.text_color));
                    }
                    else
                    {
                        vh.Win_loss.SetTextColor(ColorHelper.GetColor(this.mActivity, Resource.Color.header_item_light_color));

                        vh.Score.SetTextColor(ColorHelper.GetColor(this.mActivity, Resource.Color.header_item_light_color));
                    }
                }
                else
                {
                    vh.Win_loss.Text = vh.Score.Text = string.Empty;
                }
            }

            // The placeholder shows until the image is loaded, and the transformation crops the
            // image to a circle with no border.
            Picasso
                .With(vh.Profile_image.Context)
                .Load(this.CreateUserProfileImageUrl(this.mUserList[position].id))
                .Placeholder(Utils.setCircularImage(Resource.Drawable.help_menu_icon))
                .Transform(new Classes.Transformations.CircleTransformation(borderSize: 0, borderColor: "000000"))
                .Into(vh.Profile_image);

            // The listener is replaced on every bind, so a recycled row opens the profile of its
            // current user.
            vh.User = this.mUserList[position];
            vh.ItemView.SetOnClickListener(new OnClickProfile(mActivity, vh.User));
        }

        /// <summary>
        /// Creates view-holder.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // The parent is passed so the layout parameters resolve, but attachToRoot is false
            // because RecyclerView adds the view itself.
            return new LeaderboardViewHolder(LayoutInflater
                .From(parent.Context)
                .Inflate(Resource.Layout.layout_my_friends_cardview, parent, false));
        }

        /// <summary>
        /// Returns count of items.
        /// </summary>
        public override int ItemCount
        {
            get
            {
                if (this.mUserList == null)
                {
                    return 0;
                }

                return this.mUserList.Count;
            }
        }

        /// <summary>
        /// Creates the user profile image. Url.
        /// </summary>
        /// <param name="userId">The userId argument.</param>
        /// <returns>A string Url.</returns>
        private string CreateUserProfileImageUrl(long userId)
        {
            // The user id goes between a fixed prefix and a ".jpg" suffix; for example, id 42
            // gives a name ending in "_42.jpg".
            return "https://s3.amazonaws.com/profile-images-example/rotogrinders_user_" + userId + ".jpg";
        }
    }
}
