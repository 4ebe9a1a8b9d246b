/*
 * Callback that passes one ChannelBucket by value, so handlers receive copies.
 */
using Dalvotra.Models.TowerData;
namespace Dalvotra.SmartWaveViewModels
{
    public delegate void UpdatedChannelBuckets(ChannelBucket channelBucket);
}
