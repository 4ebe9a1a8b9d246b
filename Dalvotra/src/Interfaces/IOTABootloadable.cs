/*
 * Byte-level bootloader channel: messages go out through SendBootloaderMessage, and replies come
 * back through the OnRecievedBootloaderMessage event.
 */
namespace Dalvotra.Interfaces
{
    public delegate void RecievedBootloaderMessage(byte[] message);

    public interface IOTABootloadable
    {
        event RecievedBootloaderMessage OnRecievedBootloaderMessage;

        void SendBootloaderMessage(byte[] message);
        void Disconnect();
    }
}
