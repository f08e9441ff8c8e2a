/*
 * An about page that brands its buttons, label and logo from strings read off App.mp, and offers
 * buttons to open web pages, push the PIN and import pages, and refresh cached lookup lists. The
 * refresh chains three server queries in a fixed order: sites, then employees, then divisions.
 * Each success handler stores its result and only then starts the next query, so a failure at any
 * step stops the chain and shows the same alert. The static ap field gives other code a handle to
 * the most recently built instance.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System.Linq;
using System.ComponentModel.Design;
using Xamarin.Essentials;
using System.IO;

namespace ClockWithPhoto.Views
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        /// <summary>
        /// Assigned in the constructor, so it always points at the last AboutPage created.
        /// </summary>
        public static AboutPage ap;

        public AboutPage()
        {
            InitializeComponent();

            ap = this;
            // Must come after InitializeComponent, because BrandPage writes to the named controls
            // that it creates.
            BrandPage();

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            lblVer.Text = App.mp.m_szID;

        }

        public ImageSource LoadImage()
        {
            byte[] ByteData = System.Convert.FromBase64String(App.mp.m_szImage);

            // The factory lambda builds a fresh MemoryStream over the decoded bytes each time the
            // image source asks for a stream.
            return ImageSource.FromStream(() => new System.IO.MemoryStream(ByteData));

        }

        public void BrandPage()
        {

            lblCompany.Text = App.mp.m_szName;
            btnSetting.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSetting.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnImport.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnImport.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnRefresh.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnRefresh.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnWeb.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnWeb.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnPrivacy.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnPrivacy.TextColor = Color.FromHex(App.mp.m_szTextColour);

            // An empty string falls back to the bundled logo file. Any other text is decoded as
            // Base64, and FromBase64String throws if it is not valid Base64.
            if (App.mp.m_szImage != "")
            {
                img.Source = LoadImage();
            }
            else
            {
                img.Source = ImageSource.FromFile("SytaVan_transp160x80.png");
            }

        }

        void Web_Tapped(System.Object sender, System.EventArgs e)
        {
            Device.OpenUri(new Uri("http://vendor.example"));
        }

        void Settings_Tapped(System.Object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new PIN());
        }

        void Import_Tapped(System.Object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new Views.import());
        }

        void BtnPrivacy_Clicked(System.Object sender, System.EventArgs e)
        {
            Device.OpenUri(new Uri("https://www.vendor.example/termsandconditions.html"));
        }

        void btnRefresh_Clicked(System.Object sender, System.EventArgs e)
        {
            // Joins rooms to areas on the area reference id. It skips rows with the
            // former-resident flag set or a non-positive DOC_ID, and orders the rows by the
            // combined "area - room" name.
            string szSQL = "select a2.InternalAreasDescription + ' - ' + a1.CAREROOMSNAME as name, a2.InternalAreasSensor from TEMPLATE_1005 as a1, TEMPLATE_40030 as a2 where a1.CAREROOMSFORMERRESIDENT=0 and a1.DOC_ID>0 and a1.DOC_ID=a2.InternalAreasRefID order by name";

            // The SQL text is passed through App.Encrypt before it is appended to the query
            // string. On success HandleReturn receives the result, and on failure HandleFail shows
            // the alert.
            App.mp.CallServerFunctionRetry("GetSQLData?TID=1005&szSQL=" + App.Encrypt(szSQL), false, HandleReturn, HandleFail, true);
        }

        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");

            return true;
        }

        public bool HandleReturn(string szIn)
        {
            // The chained assignment puts the same string in the static App field and in the
            // Application.Current.Properties dictionary.
            Application.Current.Properties["Sites"] = App.m_szSites = szIn;  // hold properties on device

            // Keeps carers whose former-resident flag is not 1 and whose DOC_ID is positive,
            // ordered by department and then by name.
            string szSQL = "select DOC_ID, CARERSSURNAME + ', ' + CARERSFIRSTNAME as Name, CARERSDEPARTMENT, CARERSOnlineId, CARERSFIRSTNAME + ' ' + CARERSSURNAME as FriendName from TEMPLATE_1006 where CARERSFORMERRESIDENT<>1 and DOC_ID>0 order by CARERSDEPARTMENT, Name";

            App.mp.CallServerFunctionRetry("GetSQLData?TID=1006&szSQL=" + App.Encrypt(szSQL), false, HandleReturnEmp, HandleFail, true);

            return true;
        }

        public bool HandleReturnEmp(string szIn)
        {
            Application.Current.Properties["Employees"] = App.m_szEmployees = szIn;  // hold properties on device

            string szSQL = "select DivisionDescription, DOC_ID from TEMPLATE_60157 order by DivisionDescription";

            // This is the third and last query. Its result goes to HandleDivisions, which ends the
            // chain.
            App.mp.CallServerFunctionRetry("GetSQLData?TID=60157&szSQL=" + App.Encrypt(szSQL), false, HandleDivisions, HandleFail, true);

            return true;
        }

        public bool HandleDivisions(string szIn)
        {
            Application.Current.Properties["Divisions"] = App.m_szDivisions = szIn;  // hold properties on device
            // Reached only when all three queries have succeeded in turn.
            DisplayAlert("Refresh", "Sites and employees have been reloaded", "Close");
            return true;
        }
    }
}
