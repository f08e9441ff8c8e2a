using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;

namespace ClockWithPhoto.Views
{
    /// <summary>
    /// Shown on the popup stack while a server call runs.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WaitPopup : PopupPage
    {
        public WaitPopup()
        {
            InitializeComponent();
        }
    }
}
