using System;
using System.Text.RegularExpressions;

namespace Dalvotra.Utility
{
    /// <summary>
    /// Checks on what the user typed, before it is sent to the server.
    /// </summary>
    public static class ValidationHelper
    {
        // local-part@domain: the local part is dot-separated atoms of the characters RFC 5322
        // allows, the domain is dot-separated labels of letters, digits and inner hyphens, and the
        // last label (the top-level domain) has at least two letters.
        static readonly Regex EmailPattern = new Regex(
            @"^[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+(\.[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+)*" +
            @"@([A-Za-z0-9]([A-Za-z0-9-]*[A-Za-z0-9])?\.)+[A-Za-z]{2,}$",
            RegexOptions.CultureInvariant, TimeSpan.FromSeconds(1));

        /// <summary>
        /// True when the text is a plain e-mail address such as "name@example.com"; null, empty
        /// text, surrounding spaces, display names ("Name &lt;a@b.com&gt;") and addresses without
        /// a top-level domain are false. At most 254 characters, 64 before the '@'.
        /// </summary>
        public static bool IsValidEmailAddress(string email)
        {
            if (string.IsNullOrEmpty(email) || email.Length > 254)
                return false;

            int at = email.LastIndexOf('@');
            if (at < 1 || at > 64)
                return false;

            try
            {
                return EmailPattern.IsMatch(email);
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
        }
    }
}
