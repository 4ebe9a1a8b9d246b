/*
 * Callback that delivers a list of TowerResponseData stations to handlers.
 */
namespace Dalvotra.Models.ServerComms
{
    using System.Collections.Generic;

    public delegate void TowerDataReceived(
            List<TowerResponseData> stations);
}
