/*
 * Lets a user pick a site, department and employee, or type a staff number, and sends a clock-in
 * or clock-out with the current position and photo to the server. The constructor fills the
 * pickers from the site, employee and division row sets held on App, and restores the last site
 * and department from Application.Current.Properties. Picking a department refills the employee
 * picker and loads szEmployeeRows. Login_Tapped validates the choices and resolves the employee ID
 * and unit, then either opens a confirmation page or calls LoginTapped directly. LoginTapped
 * builds the encrypted request and passes HandleClock and HandleClockFail as the reply and failure
 * callbacks, so results arrive after the page has already been left.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Reflection;
using System.Threading.Tasks;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.SimpleAudioPlayer;
using Plugin.Toast;
using Plugin.Toast.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;

namespace ClockWithPhoto.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class selectclockoptions : ContentPage
    {
        /// <summary>
        /// Parsed employee rows, with columns used as 0 ID, 1 name, 2 department, 3 staff number
        /// and 4 friendly name. It is assigned only in cbDepartments_SelectedIndexChanged, so it
        /// stays null until that handler runs, and the foreach in Login_Tapped then throws into its
        /// catch.
        /// </summary>
        string[][] szEmployeeRows;
        /// <summary>
        /// Site rows: column 0 is the name shown in cbClients, and column 1 is the unit ID sent as
        /// clientSensor.
        /// </summary>
        string[][] szClientRows;
        /// <summary>
        /// The three selected* lists run parallel to their pickers' Items, with "-1" at index 0 for
        /// the placeholder entry, so a picker's SelectedIndex reads the matching ID directly.
        /// Example: site picker index 3 gives selectedClients[3], the column 1 ID of the third site
        /// row.
        /// </summary>
        List<string> selectedEmployees = new List<string>();
        List<string> selectedClients = new List<string>();
        List<string> selectedDivisions = new List<string>();
        string m_szEmployee = "";
        /// <summary>
        /// Friendly name from column 4 of the chosen row, used in every toast and alert from the
        /// callbacks. It is a field because HandleClock and HandleClockFail run later without
        /// access to the row.
        /// </summary>
        string m_szEmployeeFriend = "";
        bool bShowDivisions = false;

        public selectclockoptions()
        {
            try
            {
                InitializeComponent();
                // Divisions are shown and sent only for these two m_szName values. This must be
                // set before BrandPage, which hides the division picker when it is false.
                if (App.mp.m_szName == "Evretor" || App.mp.m_szName == "Obsania")
                    bShowDivisions = true;
                BrandPage();
                NavigationPage.SetHasNavigationBar(this, false);
                NavigationPage.SetHasBackButton(this, false);
                if (App.m_szSites != null)
                {
                    cbClients.Items.Clear();
                    cbClients.Items.Add("<Select Site>");
                    cbClients.SelectedIndex = 0;
                    // Kept in step with cbClients.Items: "-1" for the placeholder, then one ID per
                    // row added below.
                    selectedClients.Clear();
                    selectedClients.Add("-1");
                    szClientRows = App.mp.getReturnedRows(App.m_szSites);
                    int n = 1;
                    string szOldSite = "";
                    // The site saved by the last Login_Tapped is matched by display name. n is the
                    // picker index the current row will take, starting at 1 after the placeholder.
                    // If no name matches, index 0 stays selected.
                    if (Application.Current.Properties.ContainsKey("Site"))
                    {
                        szOldSite = Application.Current.Properties["Site"] as string;
                    }
                    foreach (string[] szRow in szClientRows)
                    {
                        cbClients.Items.Add(szRow[0]);
                        if (szOldSite == szRow[0])
                        {
                            cbClients.SelectedIndex = n;
                        }
                        n++;
                        selectedClients.Add(szRow[1]);
                    }
                }

                if (App.m_szEmployees != null)
                {
                    cbDepartments.Items.Clear();
                    cbDepartments.Items.Add("<Select Department>");
                    cbDepartments.SelectedIndex = 0;
                    string[][] szRows = App.mp.getReturnedRows(App.m_szEmployees);
                    int n = 1;
                    string szOldDepartment = "";
                    if (Application.Current.Properties.ContainsKey("Department"))
                    {
                        szOldDepartment = Application.Current.Properties["Department"] as string;
                    }
                    string szDepts = "";
                    foreach (string[] szRow in szRows)
                    {
                        // Only consecutive repeats of a department are skipped, so a department
                        // appears once only if the rows come grouped by column 2. For example,
                        // departments A, A, B, A give the items A, B, A.
                        if (szDepts != szRow[2])
                        {
                            cbDepartments.Items.Add(szRow[2]);
                            if (szOldDepartment == szRow[2])
                            {
                                cbDepartments.SelectedIndex = n;
                            }
                            // n counts only added items, so it stays equal to the index the next
                            // distinct department will take.
                            n++;
                        }
                        szDepts = szRow[2];
                    }
                }

                if (App.m_szDivisions != null)
                {
                    cbDivisions.Items.Clear();
                    cbDivisions.Items.Add("<Select Division>");
                    cbDivisions.SelectedIndex = 0;
                    selectedDivisions.Clear();
                    selectedDivisions.Add("-1");
                    // Column 0 is the text LoginTapped sends as the division, and column 1 goes
                    // into selectedDivisions.
                    string[][] szRows = App.mp.getReturnedRows(App.m_szDivisions);
                    int n = 1;
                    foreach (string[] szRow in szRows)
                    {
                        cbDivisions.Items.Add(szRow[0]);
                        n++;
                        selectedDivisions.Add(szRow[1]);
                    }
                }

            }
            catch (Exception ex)
            {
                // Not awaited, since a constructor cannot await. A failure partway through leaves
                // the remaining pickers unfilled.
                DisplayAlert("Error", ex.Message, "Close");
            }
        }

        void ShowToast(string message)
        {
            // Used on platforms other than UWP and Android; those two go through
            // App.mp.m_HandleToast.
            var toast = CrossToastPopUp.Current;
            toast.ShowToastMessage(message, ToastLength.Long);
        }

        private Stream GetStreamFromFile(string filename)
        {
            var assembly = typeof(App).GetTypeInfo().Assembly;
            // Returns the embedded Error.wav resource stream, or null when the assembly holds no
            // resource by that name, which PlaySound checks for.
            return assembly.GetManifestResourceStream("ClockWithPhoto.Resources.Error.wav");
        }

        void PlaySound()
        {
            // Sound plays only when m_nSound is 1, and the shared player is loaded with a new
            // stream on each call.
            if (App.mp.m_nSound == 1)
            {
                var ss = GetStreamFromFile("Error");
                if (ss != null)
                {
                    var player = Plugin.SimpleAudioPlayer.CrossSimpleAudioPlayer.Current;
                    if (player != null)
                    {
                        player.Load(ss);
                        player.Play();
                    }
                }
            }
        }

        /// <summary>
        /// Callback for a server reply. Any reply not starting with "OK" is shown on the current
        /// page, since the clocking was not recorded; always returns true.
        /// </summary>
        public bool HandleClock(string szIn)
		{
            try
            {
                // Replies shorter than two characters are dropped with no message to the user.
                if (szIn.Length >= 2)
                {
                    if (szIn.Substring(0, 2) == "OK")
                    {
                        // The platforms differ only in order and toast route: UWP shows the toast
                        // then plays the sound, Android plays the sound first, and others use
                        // ShowToast.
                        if (Device.RuntimePlatform == Device.UWP)
                        {
							App.mp.m_HandleToast("Clocking for " + m_szEmployeeFriend + " sent successfully");
							PlaySound();
                        }
						else if (Device.RuntimePlatform == Device.Android)
                        {
							PlaySound();
							App.mp.m_HandleToast("Clocking for " + m_szEmployeeFriend + " sent successfully");
						}
						else
                        {
							ShowToast("Clocking for " + m_szEmployeeFriend + " sent successfully");
							PlaySound();
                        }
                        // A successful reply means the server is reachable, so clockings stored
                        // offline by HandleClockFail are reloaded and resent.
                        App.mp.LoadFailData();
                        App.mp.SendFailData();
                    }
                    else
                    {
                        // Shown through App.ip rather than this page, which LoginTapped leaves
                        // right after starting the send.
                        App.ip.DisplayAlert("Clocking", "Clocking for " + m_szEmployeeFriend + " not completed - " + szIn, "Close");
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Close");
            }
            // Returns true on every path, including after an exception.
            return true;
        }

        public bool HandleClockFail(FailData fd)
        {
            try
            {
                // The failed request is queued on App.fds and saved, so the next successful
                // HandleClock can reload and send it.
                App.fds.Add(fd);
                App.mp.SaveFailData();
                if (Device.RuntimePlatform == Device.UWP)
                {
					App.mp.m_HandleToast("Off-line clocking for " + m_szEmployeeFriend + " saved");
					PlaySound();
				}
                else if (Device.RuntimePlatform == Device.Android)
                {
					PlaySound();
					App.mp.m_HandleToast("Off-line clocking for " + m_szEmployeeFriend + " saved");
				}
				else
                {
					ShowToast("Off-line clocking for " + m_szEmployeeFriend + " saved");
					PlaySound();
				}
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Close");
            }
            return true;
        }

        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            // Colours come from hex strings on App.mp through Color.FromHex.
            btnLogin.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnLogin.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
            if (bShowDivisions == false)
            {
                lblDivisions.IsVisible = false;
                cbDivisions.IsVisible = false;
            }
            // A client value of "0" means there is no site choice. The site picker is hidden, and
            // Login_Tapped sends App.mp.m_szUnit instead.
            if (App.mp.m_szClient == "0")
            {
                cbClients.IsVisible = false;
                lblClients.IsVisible = false;
            }
            // Clock method 1 picks the employee by department and name. Any other value shows only
            // the staff-number box, which Login_Tapped matches against column 3.
            if (App.mp.m_nClockMethod == 1)
            {
                tbStaff.IsVisible = false;
                lblStaff.IsVisible = false;
            }
            else
            {
                cbDepartments.IsVisible = false;
                lblDepartments.IsVisible = false;
                cbEmployees.IsVisible = false;
                lblEmployees.IsVisible = false;
            }
        }

        private void Back_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }


        /// <summary>
        /// Gets a position, builds the request and hands it to CallServerFunctionRetry, which calls
        /// HandleClock on reply or HandleClockFail on failure. The clocking is sent once in every
        /// path: with a position, with none, and after an exception before the send, where latitude
        /// and longitude go as a single space.
        /// </summary>
        public async Task LoginTapped(string dirn, string szUnit, string szEmployeeID)
        {
            bool bSent = false;
            try
            {
                // The wait popup sits on App.ip, not on this page, and is removed again once the
                // position lookup returns.
                Page pg = App.ip;
                if (pg != null)
                    await pg.Navigation.PushPopupAsync(new WaitPopup());

                // The arguments are TimeSpan(days, hours, minutes, seconds, milliseconds), so
                // m_nGeoTimeOut is in seconds; a value of 15 gives a 15-second limit. A timeout or
                // other failure that throws is handled by the catch, which sends without
                // coordinates.
                Position position = await CrossGeolocator.Current.GetPositionAsync(new TimeSpan(0, 0, 0, App.mp.m_nGeoTimeOut, 0), null, false);
                if (pg != null)
                    await pg.Navigation.PopAllPopupAsync(true);

                if (position != null)
                {
                    // geotime is the fix's own timestamp converted to local time, while phonetime
                    // is the device clock when the request is built.
                    DateTime dx = position.Timestamp.DateTime.ToLocalTime();
                    if (bShowDivisions == true)
                    {
                        // Every value is encrypted separately. The division is sent as the
                        // picker's display text, which Login_Tapped has already checked is not the
                        // placeholder.
                        string szURI = "LocateWithPhotoVerifyAndDivision?phonetime=" + App.Encrypt(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")) +
                            "&employeeID=" + App.Encrypt(szEmployeeID) +
                            "&clientSensor=" + App.Encrypt(szUnit) +
                            "&direction=" + App.Encrypt(dirn) +
                            "&latitude=" + App.Encrypt(position.Latitude.ToString()) +
                            "&longitude=" + App.Encrypt(position.Longitude.ToString()) +
                            "&geotime=" + App.Encrypt(dx.ToString("yyyy-MM-dd HH:mm:ss")) +
                            "&appid=" + App.Encrypt(App.mp.m_szID + " - " + App.m_szUnique)+
                            "&rotaid=" + App.Encrypt("-1")+
                        "&photo=" + App.Encrypt(App.m_Photo) +
                        "&division=" + App.Encrypt(cbDivisions.Items[cbDivisions.SelectedIndex]);


                        App.mp.CallServerFunctionRetry(szURI, false, HandleClock, HandleClockFail, true);
                    }
                    else
                    {
                        // Same fields as the division request, without the division, sent to
                        // LocateWithPhotoVerify.
                        string szURI = "LocateWithPhotoVerify?phonetime=" + App.Encrypt(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")) +
                            "&employeeID=" + App.Encrypt(szEmployeeID) +
                            "&clientSensor=" + App.Encrypt(szUnit) +
                            "&direction=" + App.Encrypt(dirn) +
                            "&latitude=" + App.Encrypt(position.Latitude.ToString()) +
                            "&longitude=" + App.Encrypt(position.Longitude.ToString()) +
                            "&geotime=" + App.Encrypt(dx.ToString("yyyy-MM-dd HH:mm:ss")) +
                            "&appid=" + App.Encrypt(App.mp.m_szID + " - " + App.m_szUnique) +
                            "&rotaid=" + App.Encrypt("-1") +
                        "&photo=" + App.Encrypt(App.m_Photo);

                        App.mp.CallServerFunctionRetry(szURI, false, HandleClock, HandleClockFail, true);
                    }
                    bSent = true;
                    // Leaves the page after the send is started, not after it finishes; the result
                    // reaches the user from the callbacks.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        // pg is App.ip; if that is null this throws and, inside the try, falls
                        // into the catch, which does not send the clocking again.
                        await pg.Navigation.PopToRootAsync();
                    }
                    else
                    {
                        App.SetMainPage();
                    }
                }
                else
                {
                    // With no position, geotime falls back to the device clock, and latitude and
                    // longitude each go as a single space.
                    DateTime dx = DateTime.Now;
                    if (bShowDivisions == true)
                    {
                        string szURI = "LocateWithPhotoVerifyAndDivision?phonetime=" + App.Encrypt(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")) +
                        "&employeeID=" + App.Encrypt(szEmployeeID) +
                        "&clientSensor=" + App.Encrypt(szUnit) +
                        "&direction=" + App.Encrypt(dirn) +
                        "&latitude=" + App.Encrypt(" ") +
                        "&longitude=" + App.Encrypt(" ") +
                        "&geotime=" + App.Encrypt(dx.ToString("yyyy-MM-dd HH:mm:ss")) +
                        "&appid=" + App.Encrypt(App.mp.m_szID + " - " + App.m_szUnique) +
                        "&rotaid=" + App.Encrypt("-1") +
                        "&photo=" + App.Encrypt(App.m_Photo) +
                        "&division=" + App.Encrypt(cbDivisions.Items[cbDivisions.SelectedIndex]);
                        App.mp.CallServerFunctionRetry(szURI, false, HandleClock, HandleClockFail, true);
                    }
                    else
                    {
                        string szURI = "LocateWithPhotoVerify?phonetime=" + App.Encrypt(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")) +
                        "&employeeID=" + App.Encrypt(szEmployeeID) +
                        "&clientSensor=" + App.Encrypt(szUnit) +
                        "&direction=" + App.Encrypt(dirn) +
                        "&latitude=" + App.Encrypt(" ") +
                        "&longitude=" + App.Encrypt(" ") +
                        "&geotime=" + App.Encrypt(dx.ToString("yyyy-MM-dd HH:mm:ss")) +
                        "&appid=" + App.Encrypt(App.mp.m_szID + " - " + App.m_szUnique) +
                        "&rotaid=" + App.Encrypt("-1") +
                        "&photo=" + App.Encrypt(App.m_Photo);
                        App.mp.CallServerFunctionRetry(szURI, false, HandleClock, HandleClockFail, true);
                    }
                    bSent = true;

                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        await pg.Navigation.PopToRootAsync();
                    }
                    else
                    {
                        App.SetMainPage();
                    }
                }
            }
            catch (Exception)
            {
                // Exceptions can come from geolocation or from navigation after a send, so the
                // popup is cleared again and, unless it was already sent, the record is sent with
                // blank coordinates.
                Page pg = App.ip;
                if( pg != null )
                    await pg.Navigation.PopAllPopupAsync(true);
                // Both geotime and phonetime are the current time here, since no fix is available.
                DateTime dx = DateTime.Now;
                // bSent decides whether this block sends the clocking or only clears the popup and
                // navigates.
                if (bSent == false && bShowDivisions == true)
                {
                    string szURI = "LocateWithPhotoVerifyAndDivision?phonetime=" + App.Encrypt(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")) +
                        "&employeeID=" + App.Encrypt(szEmployeeID) +
                        "&clientSensor=" + App.Encrypt(szUnit) +
                        "&direction=" + App.Encrypt(dirn) +
                        "&latitude=" + App.Encrypt(" ") +
                        "&longitude=" + App.Encrypt(" ") +
                        "&geotime=" + App.Encrypt(dx.ToString("yyyy-MM-dd HH:mm:ss")) +
                        "&appid=" + App.Encrypt(App.mp.m_szID + " - " + App.m_szUnique) +
                        "&rotaid=" + App.Encrypt("-1") +
                        "&photo=" + App.Encrypt(App.m_Photo) +
                        "&division=" + App.Encrypt(cbDivisions.Items[cbDivisions.SelectedIndex]);
                    App.mp.CallServerFunctionRetry(szURI, false, HandleClock, HandleClockFail, true);
                }
                else if (bSent == false)
                {
                    string szURI = "LocateWithPhotoVerify?phonetime=" + App.Encrypt(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")) +
                        "&employeeID=" + App.Encrypt(szEmployeeID) +
                        "&clientSensor=" + App.Encrypt(szUnit) +
                        "&direction=" + App.Encrypt(dirn) +
                        "&latitude=" + App.Encrypt(" ") +
                        "&longitude=" + App.Encrypt(" ") +
                        "&geotime=" + App.Encrypt(dx.ToString("yyyy-MM-dd HH:mm:ss")) +
                        "&appid=" + App.Encrypt(App.mp.m_szID + " - " + App.m_szUnique) +
                        "&rotaid=" + App.Encrypt("-1") +
                        "&photo=" + App.Encrypt(App.m_Photo);
                    App.mp.CallServerFunctionRetry(szURI, false, HandleClock, HandleClockFail, true);
                }

                if (Device.RuntimePlatform == Device.iOS)
                {
                    // Not covered here; an exception goes up to the caller, and Login_Tapped
                    // shows it.
                    await pg.Navigation.PopToRootAsync();
                }
                else
                {
                    App.SetMainPage();
                }
            }
        }

        private async void Login_Tapped(object sender, EventArgs e)
        {
            try
            {
                // A site is required whenever site selection is in use, that is, whenever
                // m_szClient is not "0".
                if (App.mp.m_szClient != "0")
                {
                    if (cbClients.SelectedIndex == 0)
                    {
                        await DisplayAlert("Clocking", "Please select a site", "Close");
                        return;                        
                    }
                }
                // Only the first row is checked for the five columns used below (0 to 4), because
                // the loop breaks after it. An empty set passes this check, and a null
                // szEmployeeRows throws into the catch.
                foreach (string[] szRow in szEmployeeRows)
                {
                    if (szRow.Length < 5)
                    {
                        await DisplayAlert("Upgrade", "An upgrade has taken place. Please refresh employee records", "Close");
                        return;
                    }
                    break;
                }
                string szEmployeeID = "";
                string szStaffid = "";
                if (App.mp.m_nClockMethod == 1)
                {
                    if (cbDepartments.SelectedIndex == 0)
                    {
                        await DisplayAlert("Clocking", "Please select a department", "Close");
                        return;
                    }
                    if (cbEmployees.SelectedIndex == 0)
                    {
                        await DisplayAlert("Clocking", "Please select an employee", "Close");
                        return;
                    }
                    m_szEmployee = cbEmployees.Items[cbEmployees.SelectedIndex];
                    // The employee picker's index maps through selectedEmployees to the ID. For
                    // example, index 2 is the second employee listed for the department, and
                    // selectedEmployees[2] holds that row's column 0 ID.
                    szEmployeeID = selectedEmployees[cbEmployees.SelectedIndex];
                    // The loop has no break, so if several rows share the ID, the last one
                    // supplies the friendly name and staff number.
                    foreach (string[] szRow in szEmployeeRows)
                    {
                        if (szRow[0] == szEmployeeID)
                        {
                            m_szEmployeeFriend = szRow[4];
                            szStaffid = szRow[3];
                        }
                    }
                }
                else
                {
                    foreach (string[] szRow in szEmployeeRows)
                    {
                        // The typed text must exactly match column 3. The last matching row wins,
                        // and no match leaves szEmployeeID empty.
                        if (szRow[3] == tbStaff.Text)
                        {
                            szEmployeeID = szRow[0];
                            m_szEmployee = szRow[1];
                            m_szEmployeeFriend = szRow[4];
                            szStaffid = szRow[3];
                        }
                    }
                    if (szEmployeeID == "")
                    {
                        await DisplayAlert("Clocking", "Employee has not been found. Please refresh employee records", "Close");
                        return;
                    }
                }
                // Both ways of choosing the employee send the division, so both need one chosen.
                if (bShowDivisions == true)
                {
                    if (cbDivisions.SelectedIndex == 0)
                    {
                        await DisplayAlert("Clocking", "Please select a division", "Close");
                        return;
                    }
                }
                string szDirn = "In";
                // A direction of 1 sends Out; any other value sends In.
                if (App.mp.direction == 1)
                    szDirn = "Out";
                string szUnit = "1";
                if (App.mp.m_szClient != "0")
                {
                    // These two saved values are what the constructor reads back to preselect the
                    // site and department next time. Both are saved only when sites are in use.
                    Application.Current.Properties["Site"] = cbClients.Items[cbClients.SelectedIndex];
                    szUnit = selectedClients[cbClients.SelectedIndex];
                    Application.Current.Properties["Department"] = cbDepartments.Items[cbDepartments.SelectedIndex];
                }
                else
                {
                    // Without site selection, the unit comes from App.mp.m_szUnit.
                    szUnit = App.mp.m_szUnit;
                }

                // With direction check on, the confirmation page receives the resolved values and
                // this page, and no clocking is sent from here.
                if (App.mp.m_nDirectionCheck == 1)
                {
                    await this.Navigation.PushAsync(new clockingconfirm(szStaffid, szDirn, szUnit, szEmployeeID, this));
                }
                else
                {
                    // Awaited, so an exception that LoginTapped lets out is shown by this catch.
                    await LoginTapped(szDirn, szUnit, szEmployeeID);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Close");
                return;
            }
        }

        private void cbDepartments_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (App.m_szEmployees != null)
            {
                // Rebuilt on every department change. The employee list restarts with its
                // placeholder and "-1", which keeps selectedEmployees index-aligned with
                // cbEmployees.Items.
                cbEmployees.Items.Clear();
                cbEmployees.Items.Add("<Select Employee>");
                cbEmployees.SelectedIndex = 0;
                selectedEmployees.Clear();
                selectedEmployees.Add("-1");
                // szEmployeeRows is refreshed from App.m_szEmployees here and nowhere else.
                szEmployeeRows = App.mp.getReturnedRows(App.m_szEmployees);
                int n = 1;
                string szDept = cbDepartments.Items[cbDepartments.SelectedIndex];
                foreach (string[] szRow in szEmployeeRows)
                {
                    // Rows are matched on the department's display text. With the placeholder
                    // selected, no row matches and only "<Select Employee>" remains.
                    if (szDept == szRow[2])
                    {
                        cbEmployees.Items.Add(szRow[1]);
                        selectedEmployees.Add(szRow[0]);
                        n++;
                    }
                }
            }
        }
    }
}
