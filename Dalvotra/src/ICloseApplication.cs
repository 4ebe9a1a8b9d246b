/*
 * Contract for a platform service that closes the running application.
 */
namespace Dalvotra
{
    public interface ICloseApplication
    {
        void closeApplication();
    }
}
