/*
 * A confirmation page for one clocking. The constructor stores the request details, colours the
 * page and asks the server, through App.mp.CallServerFunctionRetry, for clocking information on
 * the employee, time and direction. HandleReturnInfo then shows the returned name and either
 * disables one direction button or plays an error sound. HandleFail shows an alert when the server
 * can't be reached. The two direction buttons pass the chosen direction, with the stored unit and
 * employee id, back to the parent selectclockoptions page.
 */
using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.SimpleAudioPlayer;

namespace ClockWithPhoto.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class clockingconfirm : ContentPage
    {
        selectclockoptions   m_parent;
        /// <summary>
        /// Set again in the constructor, so the time sent to the server is the moment the page was
        /// built.
        /// </summary>
        DateTime            m_dt = DateTime.Now;
        string              m_OnlineID = "";
        string              m_dirn = "";
        string              m_unit = "";
        string              m_employeeid = "";
        public clockingconfirm(string OnlineID,string dirn, string unit,string employeeid, selectclockoptions parent)
        {
            InitializeComponent();
            // BrandPage runs first and sets the plain brand colour with black text. The colour
            // blocks below then override btnLogin and btnOut, while btnBack keeps the BrandPage
            // styling.
            BrandPage();
            NavigationPage.SetHasNavigationBar(this, false);

            NavigationPage.SetHasBackButton(this, false);
            m_dt = DateTime.Now;
            m_OnlineID = OnlineID;
            m_dirn = dirn;
            m_unit = unit;
            m_employeeid = employeeid;
            m_parent = parent;
            // A colour string longer than three characters counts as configured; otherwise the
            // button falls back to the general brand colour.
            if (App.mp.m_szincolour.Length > 3)
            {

                btnLogin.BackgroundColor = Color.FromHex(App.mp.m_szincolour);
                btnLogin.TextColor = Color.FromHex(App.mp.m_szTextColour);
            }
            else
            {
                btnLogin.BackgroundColor = Color.FromHex(App.mp.m_szColour);
                btnLogin.TextColor = Color.FromHex(App.mp.m_szTextColour);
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
            // The ID, the time formatted as "dd/MM/yyyy HH:mm" and the direction are each passed
            // through App.Encrypt before being appended to the query. The reply goes to
            // HandleReturnInfo and a failure goes to HandleFail.
            App.mp.CallServerFunctionRetry("GetClockingInformationEx?ID="     + App.Encrypt(OnlineID) +
                                                   "&date="    + App.Encrypt(m_dt.ToString("dd/MM/yyyy HH:mm")) +
                                                   "&dirn="    + App.Encrypt(dirn),false,HandleReturnInfo,HandleFail,true);

        }
        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Customer server not found", "Close");
            return true;
        }
        /// <summary>
        /// The filename argument is not used: this always asks for the Error.wav embedded resource,
        /// and the result is null if that resource is absent.
        /// </summary>
        System.IO.Stream GetStreamFromFile(string filename)
        {
            // Access the assembly object
            var assembly = typeof(App).GetTypeInfo().Assembly;

            // Create a stream with the file in the assembly
            return assembly.GetManifestResourceStream("ClockWithPhoto.Resources.Error.wav");
        }
        /// <summary>
        /// Expects fields separated by ";;;": the text after the first separator is the name and
        /// the text after the second is a flag. For "x;;;Jo;;;no;;;", n=1 and m=6 give szName "Jo",
        /// and l=11 gives szOK "no". A reply with fewer than three separators changes nothing on
        /// the page.
        /// </summary>
        public bool HandleReturnInfo(string szIn)
        {
        
            if (szIn != null)
            { 
           
                int n = szIn.IndexOf(";;;");
                if (n >= 0)
                {
                    int m = szIn.IndexOf(";;;",n+3);
                    if (m >= 0)
                    {
                        string  szName = szIn.Substring(n+3,m - n-3);
                        int l = szIn.IndexOf(";;;",m+3) ;
                        if (l >= 0)
                        {
                            string szOK = szIn.Substring(m+3,l - m - 3);
                        
                            // On "no" the name is shown and the button for the opposite direction
                            // is disabled: an Out/Departed request leaves only btnOut enabled, and
                            // any other direction leaves only btnLogin enabled.
                            if (szOK == "no")
                            {
                                lblMessage.Text = szName;
                                if (m_dirn == "Out" || m_dirn == "Departed")
                                {
                                    btnLogin.IsEnabled = false;

                                }
                                else
                                {
                                    btnOut.IsEnabled = false;
                                }
                                
                            }
                            else
            {
                // The error sound plays only when the sound setting equals 1, and only if the
                // resource stream was found.
                if (App.mp.m_nSound == 1)
                {
                    var stream = GetStreamFromFile("Error");

                        if (stream != null)
                        {
                            var player = CrossSimpleAudioPlayer.Current;
                            player?.Load(stream);
                            player?.Play();
                        }
                }
                                lblMessage.Text = szName;
                            }
                        }
                    }


                }
            }
            return true;
        }
        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnLogin.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnOut.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnLogin.TextColor = Color.Black;
            btnOut.TextColor = Color.Black;
            btnBack.TextColor = Color.Black;
        }
        private void Back_Tapped(object sender, EventArgs e)
        {
            // On iOS the navigation stack is popped to its root; other platforms replace the main
            // page through App.SetMainPage instead.
            if (Device.RuntimePlatform == Device.iOS)
            {
                Navigation.PopToRootAsync();
            }
            else
            {
                App.SetMainPage();
            }
        }
      
        private void Login_Tapped(object sender, EventArgs e)
        {

            // "In" and "Out" keep the In/Out wording, while any other direction is mapped to the
            // Arrived/Departed pair.
            if (m_dirn == "In" || m_dirn == "Out")
            {
                m_parent.LoginTapped("In", m_unit, m_employeeid);
            }
            else
            {
                m_parent.LoginTapped("Arrived", m_unit, m_employeeid);
            }
                
            
        }

        private void btnOut_Clicked(object sender, EventArgs e)
        {
            if (m_dirn == "In" || m_dirn == "Out")
            {
                m_parent.LoginTapped("Out", m_unit, m_employeeid);
            }
            else
            {
                m_parent.LoginTapped("Departed", m_unit, m_employeeid);
            }
        }
    }
}
