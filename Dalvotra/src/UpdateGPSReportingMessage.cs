/*
 * Carries one settable string message and no other data or behaviour.
 */
namespace Dalvotra
{
    public class UpdateGPSReportingMessage
    {
        public string message { get; set; }
    }
}
