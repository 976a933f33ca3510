/*
 * Binds a list of leaderboard users to RecyclerView rows, each showing a rank, a name, two stat
 * texts and a round profile picture. The constructor takes the user list from the leaderboard's
 * data. A flag set at construction decides whether each row shows the user's first record or first
 * streak entry. OnCreateViewHolder inflates a row, and OnBindViewHolder fills it by position,
 * stores the user on the holder and attaches a click listener built from the activity and that
 * user.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using IxroRia.Classes.Transformations;
using IxroRia.User;
using IxroRia.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using JallaTra.Core.Models;
using Square.Picasso;

namespace IxroRia.Leaderboards
{
    public class LeaderBoardAdapter: RecyclerView.Adapter
    {
        EBLeaderboard mLeaderBoard;
        List<EBUser> mUserList;
        Activity mActivity;
        string mData;
        /// <summary>
        /// When true, rows show streak figures colored by whether the streak is active; when false,
        /// rows show the first record's win-loss and net.
        /// </summary>
        bool mStreak;

        public LeaderBoardAdapter(Activity activity, EBLeaderboard leaderBoard, bool streak)
        {
            mLeaderBoard = leaderBoard;
            // The adapter holds the leaderboard's own list and reads it by position on every bind,
            // so it shows whatever that list holds at bind time.
            mUserList = leaderBoard.data;
            mActivity = activity;
            mStreak = streak;
        }

        public static JsonSerializerSettings DefaultSerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            LeaderboardViewHolder holder = viewHolder as LeaderboardViewHolder;
            holder.Username.Text = mUserList[position].username;
            // Rank comes from the list position, not from the data: position 0 shows 1, so the
            // list's order is the ranking.
            holder.Rank.Text = (position + 1).ToString();
            if (!mStreak)
            {
                // Users without records get blank win-loss and score text, so a recycled row
                // does not keep the previous user's.
                if (mUserList[position].records?.Count > 0 &&
                    mUserList[position].records != null &&
                    mUserList[position].records.Count > 0)
                {
                    // Only the first record is shown; correct 12, incorrect 8 and net 3.5 give
                    // "12-8" and "3.50".
                    var record = mUserList[position].records[0];
                    holder.Win_loss.Text = record?.correct + "-" + record?.incorrect;
                    holder.Score.Text = record?.net.ToString("0.00");
                }
                else
                {
                    holder.Win_loss.Text = holder.Score.Text = string.Empty;
                }
            }
            else
            {
                // A null or empty streak gets blank text, like a user without records.
                if (mUserList[position].streak?.Count > 0 &&
                    mUserList[position].streak != null &&
                    mUserList[position].streak.Count > 0)
                {
                    var record = mUserList[position].streak[0];
                    // Streak mode shows only the correct count, with net to two decimals.
                    holder.Win_loss.Text = record.correct.ToString();
                    holder.Score.Text = record.net.ToString("0.00");
                    // An active value above zero paints both texts green, and any other value
                    // paints them red, so each row with a streak takes its color from its own
                    // data.
                    if (record.active > 0)
                    {
                        holder.Win_loss.SetTextColor(ColorHelper.GetColor(mActivity, Resource.Color.green));
                        holder.Score.SetTextColor(ColorHelper.GetColor(mActivity, Resource.Color.green));
                    }
                    else
                    {
                        holder.Win_loss.SetTextColor(ColorHelper.GetColor(mActivity, Resource.Color.red));
                        holder.Score.SetTextColor(ColorHelper.GetColor(mActivity, Resource.Color.red));
                    }
                }
                else
                {
                    holder.Win_loss.Text = holder.Score.Text = string.Empty;
                }
            }

            // Picasso loads the avatar built from the user id into the row's image, shows the
            // placeholder until it arrives, and applies CircleTransformation.
            Picasso.With(holder.Profile_image.Context)
                .Load(CreateUserProfileImageUrl(mUserList[position].id))
                .Placeholder(Utils.setCircularImage(Resource.Drawable.placeholder_user_img))
                .Transform(new CircleTransformation(0.0, "000000"))
                .Into(holder.Profile_image);

            holder.User = mUserList[position];

            // A new listener is set on every bind, replacing the one a recycled row had for its
            // earlier user.
            holder.ItemView.SetOnClickListener(new OnClickProfile(mActivity, holder.User));
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Every row uses the same layout, so viewType is not read; attachToRoot false leaves
            // adding the row to RecyclerView.
            return new LeaderboardViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.row_community_list, parent, false));
        }

        public override int ItemCount
        {
            get
            {
                // A null list counts as empty, so the RecyclerView draws no rows instead of
                // throwing.
                if (mUserList == null)
                {
                    return 0;
                }
                return mUserList.Count;
            }
        }

        /// <summary>
        /// Puts the user id between a fixed prefix and suffix; id 42 gives a name ending in
        /// app_user_42.jpg.
        /// </summary>
        string CreateUserProfileImageUrl(long userId)
        {
            return "https://avatars.example/app_user_" + userId + ".jpg";
        }
    }
}
