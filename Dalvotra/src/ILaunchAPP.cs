/*
 * Contract that asynchronously opens an app by URI and reports the outcome as a bool.
 */
using System.Threading.Tasks;

namespace Dalvotra 
{
    public interface ILaunchAPP
    {
        Task<bool> LaunchApp(string uri);
    }
}
