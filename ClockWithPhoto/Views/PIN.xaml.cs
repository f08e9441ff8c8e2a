/*
 * Shows a branded PIN page that compares the typed PIN with App.mp.m_szPIN before opening the
 * settings page. The constructor styles the controls from App.mp after InitializeComponent creates
 * them. A correct PIN pushes settings, and a wrong one alerts and pops this page.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ClockWithPhoto.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PIN : ContentPage
    {
        public PIN()
        {
            InitializeComponent();
            // BrandPage needs the controls that InitializeComponent has just created.
            BrandPage();
            // The navigation bar and its back button are hidden, so btnBack is the on-page way
            // back.
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
        }

        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnLogin.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnLogin.TextColor = Color.FromHex(App.mp.m_szTextColour);
            
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
        }

        void Back_Tapped(Object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        void Login_Tapped(Object sender, EventArgs e)
        {
            LoginTapped();
      
        } 

        private async Task LoginTapped()
        {
            string szPIN = "";

            // A blank box gives null, which is turned into "" so the comparison below still runs.
            if (tbPIN.Text == null)
            {
                szPIN = "";
            }
            else
            {
                szPIN = tbPIN.Text;
            }

            if (App.mp.m_szPIN == szPIN)
            {
                await Navigation.PushAsync(new settings());
            }
            else
            {
                await DisplayAlert("PIN Authority", "PIN incorrect", "OK");
                // After the alert is dismissed, this page is popped, so the user must reopen it to
                // try again.
                await Navigation.PopAsync();
            }

        }
    }
}
