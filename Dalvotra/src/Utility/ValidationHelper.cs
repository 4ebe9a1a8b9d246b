using System.Text.RegularExpressions;

namespace Dalvotra.Utility
{
    /// <summary>
    /// Checks on what the user typed, before it is sent to the server.
    /// </summary>
    public static class ValidationHelper
    {
        /// <summary>
        /// True when the text is a plain e-mail address such as "name@example.com".
        /// </summary>
        public static bool IsValidEmailAddress(string email)
        {
            return Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}
