/*
 * Channel counts by strength; TotalChannelCount is a stored field and is not computed from the
 * others.
 */
namespace Dalvotra.SmartWaveViewModels
{
    public struct ChannelBucket
    {
        public int StrongChannelCount;
        public int ModerateChannelCount;
        public int WeakChannelCount;
        public int TotalChannelCount;
    }
}
