// Stand-in for the Rg.Plugins.Popup package (not served): only the members Dalvotra calls.
// Namespace Rg.Plugins.Popup.Extensions is imported by Dalvotra; it holds the top-of-stack lookup the phone uses.
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace Rg.Plugins.Popup.Extensions
{
    public static class PopupNavigationExtensions
    {
        // The popup on top of the stack (the one on screen), or null when none is open.
        public static PopupPage GetTopPopup(this IPopupNavigation navigation)
        {
            var stack = navigation.PopupStack;
            return stack.Count == 0 ? null : stack[stack.Count - 1];
        }
    }
}
