using JallaTra.Core.Models;

namespace EBTouchHelper
{
    /// <summary>
    /// Told which side of a card was swiped: direction is ItemTouchHelper.Right (firstBet) or Left (secondBet).
    /// </summary>
    public interface ISwipeCallback
    {
        void SwipeFinished(int pos, EBCard card, EBMarket firstBet, EBMarket secondBet, EBGame game, int direction);
    }
}
