/*
 * Message object that carries the Tower passed to its constructor to whoever receives it.
 */
using Dalvotra.Models.TowerData;

namespace Dalvotra.Messages
{
    public class FineTuneButtonTappedMessage
    {
        public Tower Tower { get; set; }

        public FineTuneButtonTappedMessage(Tower tower)
        {
            Tower = tower;
        }

    }
}
