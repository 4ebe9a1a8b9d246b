/*
 * Callback that passes a List of integer channel values to handlers.
 */
using System.Collections.Generic;
namespace Dalvotra.ViewModels
{
    public delegate void UpdatedChannelsToScan(List<int> Channels);
}
