/*
 * Channel options struct; a default instance has all flags false and FavoritesIndex zero.
 */
namespace Dalvotra.Models.User
{
    public struct ChannelSettings
    {
        public bool OfflineMode;
        public bool FullScan;
        public int FavoritesIndex;
        public bool ContinuousScan;
    }
}
