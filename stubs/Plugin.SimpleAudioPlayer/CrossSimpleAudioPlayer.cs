// Stand-in for the Plugin.SimpleAudioPlayer package (not served): only the members Dalvotra calls.
// The phone has no speaker: Load reads the sound (false when there is no stream) and Play
// sounds nothing.
using System.IO;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        bool Load(Stream audioStream);
        void Play();
    }

    public static class CrossSimpleAudioPlayer
    {
        public static ISimpleAudioPlayer CreateSimpleAudioPlayer() => new SilentAudioPlayer();
    }

    internal sealed class SilentAudioPlayer : ISimpleAudioPlayer
    {
        public bool Load(Stream audioStream)
        {
            if (audioStream == null)
                return false;
            audioStream.CopyTo(Stream.Null);
            return true;
        }

        public void Play()
        {
        }
    }
}
