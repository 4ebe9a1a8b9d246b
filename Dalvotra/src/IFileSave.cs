/*
 * Contract with three string-returning calls: saving a log from a download URL, and two checks.
 */
namespace Dalvotra
{
    public interface IFileSave
    {
        string SaveLog(string downloadUrlG);
        string check();
        string checkBluetooth();
    }
}
