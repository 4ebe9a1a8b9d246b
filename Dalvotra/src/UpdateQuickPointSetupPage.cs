/*
 * Carries one settable string message and nothing else at all.
 */
namespace Dalvotra
{
    public class UpdateQuickPointSetupPage
    {
        public string message { get; set; }
    }
}
