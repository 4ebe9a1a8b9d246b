/*
 * Holds a single string message; the class has no other members.
 */
namespace Dalvotra
{
    public class StopGettingData
    {
        public string message { get; set; }
    }
}
