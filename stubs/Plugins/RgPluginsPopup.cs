// Stand-in for the Rg.Plugins.Popup package, which NuGet does not serve here: a popup page and the
// INavigation extensions that push it onto, and clear, one popup stack. Nothing draws it.
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static readonly List<PopupPage> PopupStack = new List<PopupPage>();

        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true)
        {
            PopupStack.Add(page);
            return Task.CompletedTask;
        }

        public static Task PopAllPopupAsync(this INavigation navigation, bool animate = true)
        {
            PopupStack.Clear();
            return Task.CompletedTask;
        }
    }
}
