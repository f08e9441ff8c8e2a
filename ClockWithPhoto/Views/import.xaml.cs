/*
 * Lets a user enter a customer code, posts it to a registration web service, and applies the
 * returned settings to the shared App.mp object and to Application.Current.Properties. Both the
 * text box's Completed event and the Save button start CallServerFunctionRetry. It shows a wait
 * popup, posts the code, takes the text between the first two ";;;" markers of the reply and
 * passes it to HandleReturn. HandleReturn splits that text into rows and hands fixed columns of
 * the first row to ForceSettings, which stores each value and rebrands the other pages and the tab
 * bar. Network and parse failures go through HandleFail, which re-enables the text box and shows
 * an alert.
 */
using System;
using Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;
using Plugin.Toast;
using System.Threading.Tasks;

namespace ClockWithPhoto.Views
{
    public partial class import : ContentPage
    {
        public import()
        {
            InitializeComponent();

            //integrate company brand
            BrandPage();
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            // The box is disabled while a lookup runs, so Completed cannot fire again until
            // HandleFail re-enables it or the page is popped.
            tbID.Completed += (sender, e) =>
            {
                App.mp.CreateUniqueIdentifier();

                tbID.IsEnabled = false;
                // A null Text becomes an empty string, so Trim and Uri.EscapeDataString always
                // receive a non-null value.
                string szCode = "";
                if (tbID.Text != null) szCode = tbID.Text.Trim();
                CallServerFunctionRetry(szCode);
            };
        }
        /// <summary>
        /// Reads the name and colour pair from App.mp, so ForceSettings calls it again after
        /// updating them. Color.FromHex gets hex strings, which ForceSettings replaces with
        /// "#CCCCCC" and "#000000" when the server sends empty ones.
        /// </summary>
        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;

            //background colour
            btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSave.TextColor = Color.FromHex(App.mp.m_szTextColour);

            btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnCancel.TextColor = Color.FromHex(App.mp.m_szTextColour);            
        }
        /// <summary>
        /// Runs the same lookup as the Completed handler, but leaves tbID enabled.
        /// </summary>
        void Save_Tapped(object sender, EventArgs e)
        {
            App.mp.CreateUniqueIdentifier();

            string szCode = "";
            if (tbID.Text != null) szCode = tbID.Text.Trim();
            CallServerFunctionRetry(szCode);
        }
        void Cancel_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        /// <summary>
        /// Always returns true. DisplayAlert is not awaited, so this returns while the alert is
        /// still showing, and the page stays open so the code can be retyped.
        /// </summary>
        public bool HandleFail()
        {
            tbID.IsEnabled = true;
            DisplayAlert("Communications Problem", "Customer server not found", "Close");
            return true;
        }
        /// <summary>
        /// A null input skips parsing but still pops the page. An empty input gives the "not
        /// recognised" alert even if getReturnedRows yields rows, because of the szIn != "" test.
        /// </summary>
        public bool HandleReturn(String szIn)
        {
            if (szIn != null)
            {
                string[][] rows = App.mp.getReturnedRows(szIn + ";;;");

                //handle return parameters and put in settings
                if (rows.Length > 0 && szIn != "") //valid company
                {
                    // Columns are not passed in order. For example, 22 is the text colour, 12 and
                    // 13 the in/out colours, 7 the face setting and 40 the geolocation timeout. A
                    // first row with fewer than 41 entries throws IndexOutOfRangeException, which
                    // reaches the outer catch in CallServerFunctionRetry and ends in HandleFail.
                    ForceSettings(rows[0][0], rows[0][1], rows[0][2], rows[0][3], rows[0][4], rows[0][5], rows[0][6], rows[0][10], rows[0][11], rows[0][16], rows[0][17], rows[0][22], rows[0][12], rows[0][13], rows[0][7], rows[0][20], rows[0][21], rows[0][40]);
                    DisplayAlert("Customer ID", "Customer settings imported successfully", "Close");
                }
                else DisplayAlert("Customer ID", "This customer ID is not recognised", "Close");
            }
            Navigation.PopAsync();
            return true;
        }      
        /// <summary>
        /// Each setting is written twice: to a field of App.mp for current use, and as a string to
        /// Application.Current.Properties under a fixed key.
        /// </summary>
        public void ForceSettings(string szIP, string szProject, string szTimeout, string szMethod, string szName, string szColour, string szImage, string szPIN, string szFrontBack, string ClientID, string EmployeeClockingMethod, string szTextColour, string incolour, string outcolour, string szFace, string Sound, string DirectionCheck, string GeoTimeOut)
        {
            App.mp.m_szServer = szIP;
            // Properties keeps the raw strings, while App.mp holds the Int32Parse results.
            App.mp.m_nProject = App.mp.Int32Parse(szProject);
            App.mp.m_nTimeOut = App.mp.Int32Parse(szTimeout);

            Application.Current.Properties["IPAddress"] = App.mp.m_szServer;
            Application.Current.Properties["Project"] = szProject;
            Application.Current.Properties["TimeOut"] = szTimeout;

            //method
            if (szMethod == "Both")
            {
                // "Both" maps to 2, "QR Code" to 1 and "Geolocation" to 0. Any other text leaves
                // m_nMethod and the "Method" property as they were.
                App.mp.m_nMethod = 2;
                Application.Current.Properties["Method"] = "2";
            }
            if (szMethod == "QR Code")
            {
                App.mp.m_nMethod = 1;
                Application.Current.Properties["Method"] = "1";
            }
            if (szMethod == "Geolocation")
            {
                App.mp.m_nMethod = 0;
                Application.Current.Properties["Method"] = "0";
            }
            //Name
            if (szName == "") szName = "sytaVan Ltd";
            // An empty name or colour is replaced by a default so the branding calls below still
            // get a value.
            App.mp.m_szName = szName;
            Application.Current.Properties["Name"] = szName;
            //Colour
            if (szColour == "") szColour = "#CCCCCC";
            App.mp.m_szColour = szColour;
            Application.Current.Properties["Colour"] = szColour;
            //Image
            App.mp.m_szImage = szImage;
            Application.Current.Properties["Image"] = szImage;
            //PIN
            if (szPIN.Length > 0)
            {
                // An empty PIN column keeps the previously stored PIN rather than clearing it.
                App.mp.m_szPIN = szPIN;
                Application.Current.Properties["PIN"] = szPIN;
            }
            //FrontBack
            if (szFrontBack == "1") //allowed
            {
                App.mp.m_szFrontBack = szFrontBack;
                Application.Current.Properties["FrontBack"] = App.mp.m_szFrontBack;
            }
            else //never allowed
            {
                // Any value other than "1", including an empty string, is stored as "0".
                App.mp.m_szFrontBack = "0";
                Application.Current.Properties["FrontBack"] = App.mp.m_szFrontBack;
            }
            //clock
            if (EmployeeClockingMethod == "Dropdown Only")
            {
                // "Dropdown Only" maps to 1 and "ID Only" to 0. Other text leaves the clock method
                // unchanged.
                App.mp.m_nClockMethod = 1;
                Application.Current.Properties["ClockMethod"] = "1";
            }
            if (EmployeeClockingMethod == "ID Only")
            {
                App.mp.m_nClockMethod = 0;
                Application.Current.Properties["ClockMethod"] = "0";
            }
            //client
            Application.Current.Properties["Client"] = ClientID;
            App.mp.m_szClient = ClientID;
            //text colour
            if (szTextColour == "")
                szTextColour = "#000000";
            App.mp.m_szTextColour = szTextColour;
            Application.Current.Properties["TextColour"] = szTextColour;
            //In/Out Colours
            Application.Current.Properties["InColour"] = incolour;
            App.mp.m_szincolour = incolour;
            Application.Current.Properties["OutColour"] = outcolour;
            App.mp.m_szoutcolour = outcolour;
            //photo
            Application.Current.Properties["FaceRecognition"] = szFace;
            App.mp.m_szFace = szFace;
            //Geotimeout
            App.mp.m_nGeoTimeOut = App.mp.Int32Parse(GeoTimeOut);
            Application.Current.Properties["GeoTimeOut"] = GeoTimeOut;
            //Sound
            App.mp.m_nSound = App.mp.Int32Parse(Sound);
            Application.Current.Properties["Sound"] = Sound;
            //Direction
            App.mp.m_nDirectionCheck = App.mp.Int32Parse(DirectionCheck);
            Application.Current.Properties["DirectionCheck"] = DirectionCheck;
            //rebrand pages
            AboutPage.ap.BrandPage();
            App.ip.BrandPage();
            BrandPage();

            // The cast requires MainPage to be a TabbedPage. Otherwise an InvalidCastException
            // reaches the outer catch in CallServerFunctionRetry.
            TabbedPage myTabbedPage = (TabbedPage)Application.Current.MainPage;
            myTabbedPage.BarBackgroundColor = Color.FromHex(App.mp.m_szColour);

            if (App.mp.m_HandleReOpen != null)
                App.mp.m_HandleReOpen.Invoke("0");//nomessage handler
        }
        /// <summary>
        /// Removes every popup on the page's navigation stack, including the WaitPopup pushed by
        /// CallServerFunctionRetry.
        /// </summary>
        private async Task PopAllPopupAsync(Page pg)
        {
            if (pg != null)
                await pg.Navigation.PopAllPopupAsync(true);
        }
        /// <summary>
        /// Being async void, callers cannot await it. Every exception is caught inside, and every
        /// exit path removes the wait popup.
        /// </summary>
        public async void CallServerFunctionRetry(String szCode)//co code
        {
            string szFnUrl = "";

            //pop up box
            Page pg = this;
            if (pg != null)
                await pg.Navigation.PushPopupAsync(new WaitPopup(), true);   // Pushing a page to the popup stack

            System.Net.WebResponse response = null;
            System.IO.Stream dataStream = null;
            System.IO.StreamReader reader = null;

            try
            {
                // The query is built into the URL and then split off, so the parameters are sent
                // as a form-encoded POST body. For example, the code "AB 1" becomes "ID=AB%201"
                // posted to the bare .asmx URL.
                szFnUrl = "http://registration.example/RegistrationService/Customer.asmx/GetTabletSetupEx?ID=" + Uri.EscapeDataString(szCode);
                //Separate URL from Params
                int splitPos = szFnUrl.IndexOf('?');
                string szUrl = szFnUrl;   //Assume there are no lParams
                string szParams = "";

                if (splitPos != -1)	// There are some lParams
                {
                    szUrl = szFnUrl.Substring(0, splitPos);	// szUrl now contains only the URL
                    szParams = szFnUrl.Substring(splitPos + 1, szFnUrl.Length - splitPos - 1);	// szParams now only contain the lParams
                }
                System.Net.WebRequest request = System.Net.WebRequest.Create(szUrl);
                request.ContentType = "application/x-www-form-urlencoded";
                request.Method = "POST";
                byte[] payload = App.mp.StringToAscii(szParams);
                System.IO.Stream outStream = null;
                try
                {
                    outStream = await request.GetRequestStreamAsync();
                    // Bytes are written only when the payload is non-empty, and the finally block
                    // disposes the stream on every path.
                    if (payload.Length > 0)
                        outStream.Write(payload, 0, payload.Length);
                }
                catch (System.Net.WebException)
                {
                    // This catch handles only WebException while opening the request stream. Other
                    // exceptions fall to the outer catch.
                    HandleFail();
                    try
                    {
                        await PopAllPopupAsync(pg);
                    }
                    catch
                    {
                    }
                    return ;
                }
                finally
                {
                    if (outStream != null)
                        outStream.Dispose();
                }

                // The response, stream and reader are disposed by hand on each exit path below
                // instead of with using blocks.
                response = await request.GetResponseAsync();	// Receive the response
                dataStream = response.GetResponseStream();
                reader = new System.IO.StreamReader(dataStream);
                string szFn = reader.ReadToEnd();	// Get contents from stream
                string szInput = "";

                //we need it between ;;;
                int nPosn = szFn.IndexOf(";;;", 0);
                if (nPosn != -1)
                {
                    int nEndPosn = szFn.IndexOf(";;;", nPosn + 3);
                    if (nEndPosn != -1)
                    {
                        szInput = szFn.Substring(nPosn + 3, nEndPosn - nPosn - 3);	// szInput now contains only the SOAP params
                    }
                    else
                    {
                        // Only one marker was found, so HandleReturn gets an empty string, shows
                        // "not recognised" and pops the page.
                        HandleReturn(szInput);
                        if (dataStream != null)
                            dataStream.Dispose();
                        if (reader != null)
                            reader.Dispose();
                        if (response != null)
                            response.Dispose();
                        try
                        {
                            await PopAllPopupAsync(pg);
                        }
                        catch
                        {
                        }
                        return ;
                    }
                }
                else
                {
                    // Dispose stream objects
                    if (dataStream != null)
                        dataStream.Dispose();
                    if (reader != null)
                        reader.Dispose();
                    if (response != null)
                        response.Dispose();
                    // No marker at all is treated as a communications failure, and the page stays
                    // open.
                    HandleFail();
                    try
                    {
                        await PopAllPopupAsync(pg);
                    }
                    catch
                    {
                    }
                    return ;
                }
                // HandleReturn pops this page before the popup is cleared, so the popups are
                // removed through pg.Navigation afterwards.
                HandleReturn(szInput);
                // Dispose stream objects
                if (dataStream != null)
                    dataStream.Dispose();
                if (reader != null)
                    reader.Dispose();
                if (response != null)
                    response.Dispose();
                try
                {
                    await PopAllPopupAsync(pg);
                }
                catch
                {
                }
            }
            catch (System.Exception)
            {
                // Dispose stream objects
                if (dataStream != null)
                    dataStream.Dispose();
                if (reader != null)
                    reader.Dispose();
                if (response != null)
                    response.Dispose();
                // Also covers failures in GetResponseAsync, reading the stream, HandleReturn and
                // ForceSettings.
                HandleFail();
                try
                {
                    // Errors while removing popups are swallowed so no exception escapes this
                    // async void method.
                    await PopAllPopupAsync(pg);
                }
                catch
                {
                }
            }
        }
    }
}
