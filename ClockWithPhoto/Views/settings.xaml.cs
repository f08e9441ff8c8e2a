/*
 * Shows a settings page that loads the server, project, PIN, unit, camera and rotation choices
 * from the shared App.mp object when it is built. On Back, the edited values are written to App.mp
 * and to Application.Current.Properties, and then the reopen handler is called if one is set.
 * Cancel leaves without saving anything.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ClockWithPhoto.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class settings : ContentPage
    {
        /// <summary>
        /// Refers to the most recently constructed settings page.
        /// </summary>
        public static settings m_this = null;

        public settings()
        {
            InitializeComponent();
            m_this = this;
            BrandPage();

            tbIP.Text = App.mp.m_szServer;
            tbProduct.Text = App.mp.m_nProject.ToString();
            tbPIN.Text = App.mp.m_szPIN;
            tbUnit.Text = App.mp.m_szUnit;
            cbCamera.Items.Add("Front");
            cbCamera.Items.Add("Rear");
            // An m_szFrontBack value that parses to 1 selects Front (index 0); any other value
            // selects Rear (index 1).
            if (App.mp.Int32Parse(App.mp.m_szFrontBack) == 1)
            {
                cbCamera.SelectedIndex = 0;
            }
            else
            {
                cbCamera.SelectedIndex = 1;
            }

            cbImage.Items.Add("0");
            cbImage.Items.Add("90");
            cbImage.Items.Add("180");
            cbImage.Items.Add("270");
            // m_nImage is used directly as the picker index, so values 0 to 3 map to 0, 90, 180
            // and 270.
            cbImage.SelectedIndex = App.mp.m_nImage;

            cbDisplay.Items.Add("0");
            cbDisplay.Items.Add("90");
            cbDisplay.Items.Add("180");
            cbDisplay.Items.Add("270");
            cbDisplay.SelectedIndex = App.mp.m_nDisplay;

            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);

        }

        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;

            btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnCancel.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
        }


        private void Back_Tapped(object sender, EventArgs e)
        {
            App.mp.CreateUniqueIdentifier();
            // PopToRootAsync is not awaited, so the saves below run while the navigation is
            // already under way.
            Navigation.PopToRootAsync();
            App.mp.m_szServer = tbIP.Text;
            App.mp.m_nProject = App.mp.Int32Parse(tbProduct.Text);
            App.mp.m_szUnit = tbUnit.Text;
            App.mp.m_szPIN = tbPIN.Text;

            Application.Current.Properties["IPAddress"] = App.mp.m_szServer;
            // Project is stored as the raw text, while m_nProject holds the parsed integer.
            Application.Current.Properties["Project"] = tbProduct.Text;
            Application.Current.Properties["PIN"] = tbPIN.Text;
            Application.Current.Properties["Unit"] = tbUnit.Text;

            App.mp.m_nImage = cbImage.SelectedIndex;
            Application.Current.Properties["ImagePhoto"] = cbImage.SelectedIndex.ToString();

            App.mp.m_nDisplay = cbDisplay.SelectedIndex;
            Application.Current.Properties["Display"] = cbDisplay.SelectedIndex.ToString();
            
            // This reverses the constructor's mapping: Rear (index 1) stores "0", and Front stores
            // "1".
            if (cbCamera.SelectedIndex == 1)
            {
                App.mp.m_szFrontBack = "0";
            }
            else
            {
                App.mp.m_szFrontBack = "1";
            }
            Application.Current.Properties["FrontBack"] = App.mp.m_szFrontBack;

            // The handler runs only after every setting is stored, so it sees the new values.
            if (App.mp.m_HandleReOpen != null)
            {
                App.mp.m_HandleReOpen.Invoke("0");
            }

        }

        private void Cancel_Tapped(object sender, EventArgs e)
        {
            // Edits are discarded, and App.mp and the stored properties stay unchanged.
            Navigation.PopToRootAsync();
        }



    }
}
