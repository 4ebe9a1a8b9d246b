/*
 * Carries one settable string message and nothing else at all.
 */
namespace Dalvotra
{
    public class UpdateAPNMessage
    {
        public string message { get; set; }
    }
}
