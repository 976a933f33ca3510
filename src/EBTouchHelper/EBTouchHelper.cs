using Android.Content;
using AndroidX.RecyclerView.Widget;
using IxroRia;
using JallaTra.Core.Models;

namespace EBTouchHelper
{
    /// <summary>
    /// Lets game rows and bet cards be swiped left or right, and hands the swiped card's two sides to
    /// swipeCallback. Rows without a market to pick (and futures cards) cannot be swiped.
    /// </summary>
    public class EBTouchHelper : ItemTouchHelper.Callback
    {
        public ISwipeCallback swipeCallback;

        public EBTouchHelper(Context context, ISport sport) { }

        public override int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
        {
            var canSwipe = (viewHolder as MainGameAdapterViewHolder)?.firstBet != null || (viewHolder as GameDetailAdapterViewHolder)?.firstBet != null;
            return MakeMovementFlags(0, canSwipe ? ItemTouchHelper.Left | ItemTouchHelper.Right : 0);
        }

        public override bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target) => false;

        public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
        {
            if (viewHolder is MainGameAdapterViewHolder row)
            {
                swipeCallback?.SwipeFinished(row.AdapterPosition, row.myBet, row.firstBet, row.secondBet, row.ebGame, direction);
            }
            else if (viewHolder is GameDetailAdapterViewHolder card)
            {
                swipeCallback?.SwipeFinished(card.AdapterPosition, card.myBet, card.firstBet, card.secondBet, card.thisGame, direction);
            }
        }
    }
}
