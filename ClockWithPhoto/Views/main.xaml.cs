/*
 * Runs the clock page: it colours and lays out its buttons from settings on App.mp, hosts a
 * homeview, and turns taps into direction codes that go to App.mp.m_HandleOutput. The constructor
 * exposes the page through the static mn and App.ip, and the other public methods act on this same
 * instance. Enrolment starts with a PIN check and the selectemployee page, which switches the
 * buttons to OK/Cancel mode. Enrol then stores the ID and sets direction 11, after which OK sends
 * an empty string to the handler and Cancel returns to clock mode.
 */
using Xamarin.Essentials;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ClockWithPhoto.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class main : ContentPage
    {
        homeview hv;
        /// <summary>
        /// Holds the most recently constructed page; each new main overwrites it.
        /// </summary>
        static public main mn;

        public main()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because BrandPage uses the named controls and
            // MainGrid that it creates.
            BrandPage();
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            hv = new homeview();
            mn = this;
            myView.Children.Add(hv);
            App.ip = this;
        }

        public void BrandPage()
        {
            // A colour string of three characters or fewer counts as unset and falls back to
            // m_szColour; "#F00" (length 4) is used as is, while "" falls back.
            if (App.mp.m_szincolour.Length > 3)
            {
                btnIn.BackgroundColor = Color.FromHex(App.mp.m_szincolour);
                btnIn.TextColor = Color.FromHex(App.mp.m_szTextColour);
            }
            else
            {
                btnIn.BackgroundColor = Color.FromHex(App.mp.m_szColour);
                btnIn.TextColor = Color.FromHex(App.mp.m_szTextColour);
            }
            if (App.mp.m_szoutcolour.Length > 3)
            {
                btnOut.BackgroundColor = Color.FromHex(App.mp.m_szoutcolour);
                btnOut.TextColor = Color.FromHex(App.mp.m_szTextColour);
            }
            else
            {
                btnOut.BackgroundColor = Color.FromHex(App.mp.m_szColour);
                btnOut.TextColor = Color.FromHex(App.mp.m_szTextColour);
            }
            btnEnrol.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnEnrol.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnOK.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnOK.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnCancel.TextColor = Color.FromHex(App.mp.m_szTextColour);
            // Grid.Children.Add takes left, right, top and bottom with exclusive right and bottom
            // bounds. Without faces, In covers columns 0–2 and Out covers 3–5 of row 0; with
            // faces, each covers two columns (0–1 and 2–3). Each button is removed first so it is
            // not added to the grid twice.
            if (App.mp.m_szFace != "1")
            {//No faces
                btnEnrol.IsVisible = false;
                MainGrid.Children.Remove(btnIn);
                MainGrid.Children.Add(btnIn, 0, 3, 0, 1);
                MainGrid.Children.Remove(btnOut);
                MainGrid.Children.Add(btnOut, 3, 6, 0, 1);
            }
            else
            {//Faces
                btnEnrol.IsVisible = true;
                MainGrid.Children.Remove(btnIn);
                MainGrid.Children.Add(btnIn, 0, 2, 0, 1);
                MainGrid.Children.Remove(btnOut);
                MainGrid.Children.Add(btnOut, 2, 4, 0, 1);
            }
        }

        void btnIn_Clicked(object sender, EventArgs e)
        {
            try
            {
                // In is 0 and Out is 1, and the handler gets the same code as a string; with no
                // handler, only the direction is recorded.
                App.mp.direction = 0;
                if (App.mp.m_HandleOutput != null)
                    App.mp.m_HandleOutput("0");
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Close");
            }
        }
        void btnOut_Clicked(object sender, EventArgs e)
        {
            try
            {
                App.mp.direction = 1;
                if (App.mp.m_HandleOutput != null)
                    App.mp.m_HandleOutput("1");
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Close");
            }
        }
        async void btnEnrol_Clicked(object sender, EventArgs e)
        {
            string szCheckPIN = "";
            // The prompt is skipped while the PIN saved in the app properties equals m_szPIN. A
            // correct entry is saved there so that later taps go straight through.
            if (Application.Current.Properties.ContainsKey("SavedPIN"))
            {
                szCheckPIN = Application.Current.Properties["SavedPIN"] as String;
            }
            if (szCheckPIN != App.mp.m_szPIN)
            {
                string szPIN = await DisplayPromptAsync("PIN", "Please enter the customer secure PIN", "OK", "Cancel", null, -1, Keyboard.Numeric);
                if (szPIN != App.mp.m_szPIN)
                {
                    await DisplayAlert("Error", "Incorrect PIN", "Close");
                    return;
                }
                Application.Current.Properties["SavedPIN"] = szPIN;
            }

            // After the page is pushed, the first tab is selected and the buttons switch to mode 1
            // (OK, Cancel and the info label).
            await Navigation.PushAsync(new selectemployee());
            (Application.Current.MainPage as TabbedPage).SelectedItem = 0;
            EnableButtons(1);
        }

        /// <summary>
        /// Mode 0 shows In, Out and Enrol; mode 1 shows OK, Cancel and lblInfo; mode 2 shows only
        /// Cancel and lblInfo. Any other value leaves visibility unchanged.
        /// </summary>
        public void EnableButtons(int enrol)
        {
            if (enrol == 0)
            {
                btnIn.IsVisible = true;
                btnOut.IsVisible = true;
                btnEnrol.IsVisible = true;
                btnOK.IsVisible = false;
                btnCancel.IsVisible = false;
                lblInfo.IsVisible = false;
            }
            else if (enrol == 1)
            {
                btnIn.IsVisible = false;
                btnOut.IsVisible = false;
                btnEnrol.IsVisible = false;
                btnOK.IsVisible = true;
                btnCancel.IsVisible = true;
                lblInfo.IsVisible = true;
            }
            else if (enrol == 2)
            {
                btnIn.IsVisible = false;
                btnOut.IsVisible = false;
                btnEnrol.IsVisible = false;
                btnOK.IsVisible = false;
                btnCancel.IsVisible = true;
                lblInfo.IsVisible = true;
            }
        }
        public void SetText(string txt)
        {
            lblInfo.Text = txt;
        }
        public async void Enrol(string szID)
        {
            // On UWP, m_HandleReOpen is called with "0" before enrolment starts; unlike
            // m_HandleOutput, it is not checked for null.
            if (Device.RuntimePlatform == Device.UWP)
            {
                App.mp.m_HandleReOpen("0");
            }

            App.mp.enrolID = szID;
            // Direction 11 and enrolID stay on App.mp for the handler that OK calls with an empty
            // string.
            App.mp.direction = 11;
            SetText("Please photograph the subject from slightly up and to the left and tap OK.");
        }

        private void btnOK_Clicked(object sender, EventArgs e)
        {
            // No direction is set here, so the handler sees whatever direction was last stored,
            // such as 11 after Enrol.
            if (App.mp.m_HandleOutput != null)
                App.mp.m_HandleOutput("");
        }
        private void btnCancel_Clicked(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == Device.UWP)
            {
                App.mp.m_HandleReOpen("0");
            }

            // The message is set before EnableButtons(0), and that mode hides lblInfo.
            SetText("Enrollment not completed");
            EnableButtons(0);
        }
    }
}
