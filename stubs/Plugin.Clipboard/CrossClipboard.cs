// Stand-in for the Plugin.Clipboard package (not served): only the members Dalvotra calls.
// The clipboard is this process's memory: SetText keeps the text, GetTextAsync gives it back.
using System.Threading.Tasks;
using Plugin.Clipboard.Abstractions;

namespace Plugin.Clipboard.Abstractions
{
    public interface IClipboard
    {
        void SetText(string text);
        Task<string> GetTextAsync();
    }
}

namespace Plugin.Clipboard
{
    public static class CrossClipboard
    {
        public static IClipboard Current { get; } = new MemoryClipboard();
    }

    internal sealed class MemoryClipboard : IClipboard
    {
        private volatile string text;

        public void SetText(string text) => this.text = text;

        public Task<string> GetTextAsync() => Task.FromResult(text);
    }
}
