/*
 * Holds the app's saved settings, builds the start-up UI and calls a web service. The constructor
 * copies values from Application.Current.Properties into fields, reloads the queue of failed calls
 * and then builds the tabbed main page. Camera photos arrive through ClockIn, which either starts
 * a PIN-checked clock-in or sends one enrolment photo. CallServerFunctionRetry posts each request,
 * takes the payload between ";;;" markers, decrypts it and passes it to a success or failure
 * callback. Encrypt and Decrypt pair AES-ECB with upper-case hex text, and HandleClock replays the
 * FailData queue one call at a time.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;

using Xamarin.Forms;

using Plugin.Geolocator;
using Plugin.SimpleAudioPlayer;
using Rg.Plugins.Popup.Extensions;
using ClockWithPhoto.Views;

namespace ClockWithPhoto
{
	public partial class App : Application
	{
        /// <summary>
        /// Set to the running instance in the constructor before SetMainPage runs, because the
        /// static SetMainPage reads m_szColour through it.
        /// </summary>
        public static App mp = null;
        public static string m_szServiceVer = "";
        public static string m_szUnique = "";
        public static string m_Photo = "";
        public static string m_szSites = "";
        public static string m_szEmployees = "";
        public static string m_szDivisions = "";

        public int m_nImage = 0;
        public int m_nDisplay = 0;
        /// <summary>
        /// Page that hosts every alert, prompt, wait popup and navigation push in this class; it
        /// must be assigned before ClockInNow, the enrolment handlers or HandleReturnFail run.
        /// </summary>
        public static main ip;
        public static List<string> szAreaRows;

        public string m_szName = "sytaVan Ltd";
        public string m_szColour = "#CCCCCC";
        public string m_szTextColour = "#000000";
        public string m_szImage = "";

        public string m_szServer = "";
        public string m_szLastUser = "";
        public string m_szID = "2.29";
        public int m_nProject = 1;
        public string m_szUnit = "1";
        public int m_nMethod = 2;
        public int m_nTimeOut = 300;
        /// <summary>
        /// Compared with the PIN the user types in ClockInNow; it is overwritten by the "PIN"
        /// property when that key exists.
        /// </summary>
        public string m_szPIN = "0000";
        public string szLogID = "0";
        public string m_szPanic = "False";

        /// <summary>
        /// Filled in the constructor from the ";;;"-separated "Areas" property, with empty entries
        /// left out.
        /// </summary>
        public List<string> selectedAreas = new List<string>();
        public List<string> selectedWorkGroups = new List<string>();
        public string enrolID = "";
        public string m_szFrontBack = "0";
        /// <summary>
        /// True whenever a "Mode" property exists and is anything other than the exact string
        /// "False".
        /// </summary>
        public bool m_bMode = false;

        public int m_nClockMethod = 1;
        public string m_szClient = "1";
        public string m_szincolour = "";
        public string m_szoutcolour = "";
        public string m_szFace = "1";
        public int m_nGeoTimeOut = 10;
        /// <summary>
        /// Selects what ClockIn does: 0 or 1 clocks in, and anything above 1 sends an enrolment
        /// photo. During enrolment it runs from 12 to 20, and HandleReturn moves it on by one after
        /// each "OK" reply.
        /// </summary>
        public int direction = 0;

        /// <summary>
        /// Queue of server calls still to be replayed, oldest first; it is saved to the "FailData"
        /// property after each change made by HandleClock.
        /// </summary>
        public static List<FailData> fds;

        DateTime m_dt = new DateTime();
        ISimpleAudioPlayer player;
        /// <summary>
        /// Callbacks stored by PassFunction, PassReOpen and PassToast so that other pages can
        /// receive output through this instance.
        /// </summary>
        public Func<string, bool> m_HandleOutput;
        public Func<string, bool> m_HandleReOpen;
        public Func<string, Task> m_HandleToast;
        public int m_nSound = 1;
        public int m_nDirectionCheck = 0;

        public App ()
		{
			// Each saved value is read only when its key exists, so the field initialisers above
			// stay as defaults. Numeric values pass through Int32Parse, so unreadable text becomes
			// 0 rather than throwing.
			InitializeComponent();

            fds = new List<FailData>();

            mp = this;
            if (Application.Current.Properties.ContainsKey("Ver"))
            {
                m_szServiceVer = Application.Current.Properties["Ver"] as string;
            }



            if (Application.Current.Properties.ContainsKey("Areas"))
            {
                string szRequiredAreas = Application.Current.Properties["Areas"] as string;
                int nIndexAreaPos = 0;
                int nOldIndexAreaPos = 0;
                // Each entry must end with ";;;"; any text after the last marker is ignored. For
                // example, "A;;;;;;B;;;" adds "A" and "B" and skips the empty middle entry.
                while ((nIndexAreaPos = szRequiredAreas.IndexOf(";;;", nOldIndexAreaPos)) != -1)
                {
                    if (szRequiredAreas.Substring(nOldIndexAreaPos, nIndexAreaPos - nOldIndexAreaPos) != null && szRequiredAreas.Substring(nOldIndexAreaPos, nIndexAreaPos - nOldIndexAreaPos) != "")
                    {
                        selectedAreas.Add(szRequiredAreas.Substring(nOldIndexAreaPos, nIndexAreaPos - nOldIndexAreaPos));
                    }
                    // Skips the three-character separator so the next search starts just after it.
                    nOldIndexAreaPos = nIndexAreaPos + 3;
                }

            }

            if (Application.Current.Properties.ContainsKey("WorkGroups"))
            {
                string szRequiredWorkGroups = Application.Current.Properties["WorkGroups"] as string;
                int nIndexWorkGroupPos = 0;
                int nOldIndexWorkGroupPos = 0;
                // Uses the same ";;;"-terminated format as Areas, and empty work-group names are
                // dropped as well.
                while ((nIndexWorkGroupPos = szRequiredWorkGroups.IndexOf(";;;", nOldIndexWorkGroupPos)) != -1)
                {
                    if (szRequiredWorkGroups.Substring(nOldIndexWorkGroupPos, nIndexWorkGroupPos - nOldIndexWorkGroupPos) != null && szRequiredWorkGroups.Substring(nOldIndexWorkGroupPos, nIndexWorkGroupPos - nOldIndexWorkGroupPos) != "")
                    {
                        selectedWorkGroups.Add(szRequiredWorkGroups.Substring(nOldIndexWorkGroupPos, nIndexWorkGroupPos - nOldIndexWorkGroupPos));
                    }
                    nOldIndexWorkGroupPos = nIndexWorkGroupPos + 3;
                }

            }
            
            if (Application.Current.Properties.ContainsKey("IPAddress"))
            {
                m_szServer = Application.Current.Properties["IPAddress"] as string;
            }

            if (Application.Current.Properties.ContainsKey("User"))
            {
                m_szLastUser = Application.Current.Properties["User"] as string;
            }

            if (Application.Current.Properties.ContainsKey("Project"))
            {
                m_nProject = Int32Parse(Application.Current.Properties["Project"] as string);
            }

            if (Application.Current.Properties.ContainsKey("Unit"))
            {
                m_szUnit = Application.Current.Properties["Unit"] as string;
            }
            
            if (Application.Current.Properties.ContainsKey("TimeOut"))
            {
                m_nTimeOut = Int32Parse(Application.Current.Properties["TimeOut"] as string);
            }

            if (Application.Current.Properties.ContainsKey("Method"))
            {
                m_nMethod = Int32Parse(Application.Current.Properties["Method"] as string);
            }

            if (Application.Current.Properties.ContainsKey("Display"))
            {
                m_nDisplay = Int32Parse(Application.Current.Properties["Display"] as string);
            }

            if (Application.Current.Properties.ContainsKey("ImagePhoto"))
            {
                m_nImage = Int32Parse(Application.Current.Properties["ImagePhoto"] as string);
            }
            
            if (Application.Current.Properties.ContainsKey("PIN"))
            {
                m_szPIN = Application.Current.Properties["PIN"] as string;
            }
            
            if (Application.Current.Properties.ContainsKey("FrontBack"))
            {
                m_szFrontBack = Application.Current.Properties["FrontBack"] as string;
            }

            if (Application.Current.Properties.ContainsKey("Name"))
            {
                m_szName = Application.Current.Properties["Name"] as string;
            }

            if (Application.Current.Properties.ContainsKey("Colour"))
            {
                m_szColour = Application.Current.Properties["Colour"] as string;
            }

            if (Application.Current.Properties.ContainsKey("TextColour"))
            {
                m_szTextColour = Application.Current.Properties["TextColour"] as string;
            }

            if (Application.Current.Properties.ContainsKey("Image"))
            {
                m_szImage = Application.Current.Properties["Image"] as string;
            }

            if (Application.Current.Properties.ContainsKey("Unique"))
            {
                m_szUnique = Application.Current.Properties["Unique"] as string;
            }

            if (Application.Current.Properties.ContainsKey("Panic"))
            {
                m_szPanic = Application.Current.Properties["Panic"] as string;
            }

            if (Application.Current.Properties.ContainsKey("Sites"))
            {
                m_szSites = Application.Current.Properties["Sites"] as string;
            }

            if (Application.Current.Properties.ContainsKey("Employees"))
            {
                m_szEmployees = Application.Current.Properties["Employees"] as string;
            }

            if (Application.Current.Properties.ContainsKey("Divisions"))
            {
                m_szDivisions = Application.Current.Properties["Divisions"] as string;
            }
           
            if (Application.Current.Properties.ContainsKey("ClockMethod"))
            {
                m_nClockMethod = Int32Parse(Application.Current.Properties["ClockMethod"] as string);
            }

            if (Application.Current.Properties.ContainsKey("Client"))
            {
                m_szClient = Application.Current.Properties["Client"] as string;
            }

            if (Application.Current.Properties.ContainsKey("InColour"))
            {
                m_szincolour = Application.Current.Properties["InColour"] as string;
            }

            if (Application.Current.Properties.ContainsKey("OutColour"))
            {
                m_szoutcolour = Application.Current.Properties["OutColour"] as string;
            }

            if (Application.Current.Properties.ContainsKey("FaceRecognition"))
            {
                m_szFace = Application.Current.Properties["FaceRecognition"] as string;
            }

            if (Application.Current.Properties.ContainsKey("GeoTimeOut"))
            {
                m_nGeoTimeOut = Int32Parse(Application.Current.Properties["GeoTimeOut"] as string);
            }

            if (Application.Current.Properties.ContainsKey("Sound"))
            {
                m_nSound = Int32Parse(Application.Current.Properties["Sound"] as string);
            }

            if (Application.Current.Properties.ContainsKey("DirectionCheck"))
            {
                m_nDirectionCheck = Int32Parse(Application.Current.Properties["DirectionCheck"] as string);
            }


            if (Application.Current.Properties.ContainsKey("Mode"))
            {
                // Only the exact text "False" clears the flag; "false" or any other value sets it.
                if (Application.Current.Properties["Mode"] as string == "False")
                {
                    m_bMode = false;
                }
                else
                {
                    m_bMode = true;
                }

            }


            // Reloads the failed-call queue before the UI exists. Nothing is sent at this point,
            // because replay starts only when SendFailData is called.
            LoadFailData();


            // Must run after mp is set above, because SetMainPage reads the background colour
            // through mp.
            SetMainPage();
		}

        /// <summary>
        /// Returns 0 for null, empty, non-numeric or out-of-range text, so a corrupt setting
        /// silently becomes 0.
        /// </summary>
        public int Int32Parse(string szIn)
        {
            try
            {
                return Int32.Parse(szIn);

            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Success callback for replaying queued calls. Any reply not starting with "OK" leaves the
        /// queue unchanged and stops the chain. An "OK" reply drops the head entry, saves the queue
        /// and sends the next one, so entries go out strictly one at a time, in order. The queue
        /// must not be empty when an "OK" arrives.
        /// </summary>
        public bool HandleClock(string szIn)
        {
            if (szIn.Length < 2 || szIn.Substring(0, 2) != "OK")
                return true;
            fds.RemoveAt(0);
            SaveFailData();
            if (fds.Count > 0)
            {
                FailData fd = fds[0];
                // The call recurses through this same handler, and it continues until the queue is
                // empty or a reply is not "OK".
                CallServerFunctionRetry(fd.function, false, HandleClock, HandleClockFail, true);
            }

            return true;
        }


        /// <summary>
        /// Failure callback for replay. It does nothing, so the failed entry stays at the head and
        /// is sent again on the next SendFailData call.
        /// </summary>
        public bool HandleClockFail(FailData fd)
        {
            return true;
        }

        public bool HandleReturnFail(FailData fd)
        {
            // The alert is not awaited, so the method returns true while the dialog is still
            // showing.
            ip.DisplayAlert("Communications Failure", fd.error, "OK");
            return true;
        }

        public void PassFunction(Func<string, bool> HandleOutput)
        {
            m_HandleOutput = HandleOutput;
        }

        public void PassReOpen(Func<string, bool> HandleOutput)
        {
            m_HandleReOpen = HandleOutput;
        }

        public void PassToast(Func<string, Task> HandleOutput)
        {
            m_HandleToast = HandleOutput;
        }

        /// <summary>
        /// Starts replaying the queue by sending only its head entry; HandleClock sends each later
        /// entry after an "OK" reply.
        /// </summary>
        public bool SendFailData()
        {
            if (fds.Count > 0)
            {
                FailData fd = fds[0];
                CallServerFunctionRetry(fd.function, false, HandleClock, HandleClockFail, true);
            }
            return true;
        }

        public void SaveFailData()
        {
            // Each function string is followed by "+++", so ["A?x=1","B"] saves as "A?x=1+++B+++".
            // A function string that contains "+++" would be split into parts when LoadFailData
            // reads it back.
            string szEncoded = "";
            foreach (FailData fd in fds)
            {
                szEncoded += fd.function + "+++";
            }
            Application.Current.Properties["FailData"] = szEncoded;
        }

        public void CreateUniqueIdentifier()
        {
            // The value is the current tick count as decimal text, saved so that the constructor
            // restores the same identifier on the next start.
            m_szUnique = DateTime.Now.Ticks.ToString();
            Application.Current.Properties["Unique"] = m_szUnique;

        }
        public void LoadFailData()
        {
            if (Application.Current.Properties.ContainsKey("FailData"))
            {
                string szEncoded = Application.Current.Properties["FailData"] as string;
                int nIndexPos = 0;
                int nOldIndexPos = 0;
                // Clears the queue first, so loading twice does not duplicate entries. Unlike the
                // Areas parsing, empty segments are kept here as entries with an empty function.
                fds.Clear();
                while ((nIndexPos = szEncoded.IndexOf("+++", nOldIndexPos)) != -1)
                {
                    string szString = szEncoded.Substring(nOldIndexPos, nIndexPos - nOldIndexPos);
                    FailData fd = new FailData();
                    fd.function = szString;
                    fds.Add(fd);
                    // Moves past the "+++" marker; any text after the final marker is dropped.
                    nOldIndexPos = nIndexPos + 3;


                }
            }

        }



        public void ClockIn(byte[] bts)
        {
            // Any value from 2 upward, including the 12 to 20 range used by enrolment, sends the
            // photo to the enrolment service instead of clocking in.
            if (direction > 1)
            {
                Enrol(bts);
                return;
            }
            ClockInNow(bts);
        }

        /// <summary>
        /// Success callback for enrolment uploads. An "OK" reply moves direction on and shows the
        /// prompt for the next angle; any other reply shows the server text and leaves direction
        /// unchanged, so the same angle can be sent again. For example, after photo 19 is accepted,
        /// direction becomes 20, which shows the completion text and enables the buttons.
        /// </summary>
        public bool HandleReturn(string szIn)
        {
            if (szIn.Length >= 2)
            {
                if (szIn.Substring(0, 2) == "OK")
                {
                    direction++;
                    // Values 12 to 19 each have their own prompt; any other value below 20 changes
                    // no text.
                    if (direction < 20)
                    {
                        if (direction == 12)
                        {
                            ip.SetText("Please photograph the subject from slightly up and tap OK.");
                        }
                        else if (direction == 13)
                        {
                            ip.SetText("Please photograph the subject from slightly up and to the right and tap OK.");
                        }
                        else if (direction == 14)
                        {
                            ip.SetText("Please photograph the subject from slightly to the left and tap OK.");
                        }
                        else if (direction == 15)
                        {
                            ip.SetText("Please photograph the subject from straight ahead and tap OK.");
                        }
                        else if (direction == 16)
                        {
                            ip.SetText("Please photograph the subject from slightly to the right and tap OK.");
                        }
                        else if (direction == 17)
                        {
                            ip.SetText("Please photograph the subject from slightly down and to the left and tap OK.");
                        }
                        else if (direction == 18)
                        {
                            ip.SetText("Please photograph the subject from slightly down and tap OK.");
                        }
                        else if (direction == 19)
                        {
                            ip.SetText("Please photograph the subject from slightly down and to the right and tap OK.");
                        }
                    }
                    if (direction == 20)
                    {
                        ip.SetText("Enrollment complete.");
                        ip.EnableButtons(2);
                    }

                }
                else
                {
                    ip.SetText("Enrollment not completed - " + szIn);

                }
            }
            else
            {
                ip.SetText("Enrollment not completed - " + szIn);

            }
            return true;

        }



        /// <summary>
        /// Failure callback for enrolment. It leaves direction as it is, so the next photo is sent
        /// for the same angle.
        /// </summary>
        public bool HandleFail(FailData fd)
        {
            ip.DisplayAlert("Communications Problem", "Server not found", "Close");
            ip.SetText("Enrollment not completed");
            return true;
        }

        public void Enrol(byte[] bts)
        {
            // The photo bytes are sent as Base64 text, which is then encrypted together with the
            // employee ID and the angle number.
            string szWord = Convert.ToBase64String(bts);
            // The photo for direction 19 goes to a different service call that ends the enrolment.
            // The photo number sent is direction minus 10, so directions 12 to 19 send photo IDs 2
            // to 9.
            if (direction == 19)
            {
                string szString = "CompleteEnrollment?employeeID=" + Encrypt(enrolID) + "&photo=" + Encrypt(szWord) + "&photoID=" + Encrypt((direction - 10).ToString());
                CallServerFunctionRetry(szString, false, HandleReturn, HandleFail, true);

            }
            else
            {
                string szString = "SendEnrollmentImage?employeeID=" + Encrypt(enrolID) + "&photo=" + Encrypt(szWord) + "&photoID=" + Encrypt((direction - 10).ToString());
                CallServerFunctionRetry(szString, false, HandleReturn, HandleFail, true);

            }
        }

        /// <summary>
        /// The method is async void, so ClockIn returns before the PIN prompt and navigation
        /// finish. The photo and the time are stored first, so the next page can read them from
        /// m_Photo and m_dt.
        /// </summary>
        public async void ClockInNow(byte[] bts)
        {
            m_Photo = Convert.ToBase64String(bts);

            m_dt = DateTime.Now;


            string szSavedPIN = "";

            if (Application.Current.Properties.ContainsKey("SavedPIN"))
            {
                szSavedPIN = Application.Current.Properties["SavedPIN"] as string;

            }
            // The prompt appears only when the stored PIN differs from the configured one. After a
            // correct entry is saved, later clock-ins skip the prompt until m_szPIN changes.
            if (szSavedPIN != m_szPIN)
            {


                string szPIN = await ip.DisplayPromptAsync("PIN", "Please enter the customer secure PIN", "OK", "Cancel", null, -1, Keyboard.Numeric);
                // Cancel gives a different value from m_szPIN, so it follows the same "Incorrect
                // PIN" path and does not navigate.
                if (szPIN != m_szPIN)
                {
                    await ip.DisplayAlert("Error", "Incorrect PIN", "Close");
                    return;
                }

                Application.Current.Properties["SavedPIN"] = szPIN;
            
            }

            await ip.Navigation.PushAsync(new selectclockoptions());
        }

        /// <summary>
        /// Replaces the whole main page with two tabs, each wrapped in a NavigationPage so that
        /// pages can be pushed onto it. Device.OnPlatform gives a tab icon only for the first (iOS)
        /// argument, and the other platforms get a null icon.
        /// </summary>
        public static void SetMainPage ()
		{
            var tabbedPage = new Xamarin.Forms.TabbedPage();

            tabbedPage.Children.Add(new NavigationPage(new main()) { Title = "Home", Icon = (FileImageSource)Device.OnPlatform<string>("tab_feed.png", null, null) });
            tabbedPage.Children.Add(new NavigationPage(new AboutPage()) { Title = "About", Icon = (FileImageSource)Device.OnPlatform<string>("tab_about.png", null, null) });
            // Color.FromHex uses mp's colour string, so mp must not be null when this runs.
            tabbedPage.BarBackgroundColor = Color.FromHex(mp.m_szColour);

            Application.Current.MainPage = tabbedPage;
            Application.Current.MainPage.HeightRequest = 10000;

        }
  

        /// <summary>
        /// Decrypts bufferToDecrypt with the given algorithm and key bytes, passing no IV. It
        /// returns null instead of throwing when the cipher fails, and Decrypt turns that null into
        /// an InvalidDataException.
        /// </summary>
        static byte[] decryptDataBuffer(byte[] derivedKeyBuffer, byte[] bufferToDecrypt, PCLCrypto.SymmetricAlgorithm algorithm, int keysize, byte[] ivBuffer)
        {

            byte[] decryptedBuffer = null;
            try
            {
                var buffToDecrypt = PCLCrypto.WinRTCrypto.CryptographicBuffer.CreateFromByteArray(bufferToDecrypt);
                var keyAlgProvider = PCLCrypto.WinRTExtensions.OpenAlgorithm(PCLCrypto.WinRTCrypto.SymmetricKeyAlgorithmProvider, algorithm);
                var key = keyAlgProvider.CreateSymmetricKey(derivedKeyBuffer);


                decryptedBuffer = PCLCrypto.WinRTCrypto.CryptographicEngine.Decrypt(key, buffToDecrypt, null);
            }

            catch (Exception ex)
            {
            }

            return decryptedBuffer;
        }

        /// <summary>
        /// Reverses Encrypt: it reads the input as hex pairs, decrypts them with the same key using
        /// AES-ECB and decodes the result as UTF-8. Any zero padding added by Encrypt stays in the
        /// returned string.
        /// </summary>
        public string Decrypt(string szInput)
        {
            var symAlgorithm = PCLCrypto.SymmetricAlgorithm.AesEcb;
            var strKey = "AES_KEY_PLACEHOLDER_32_CHARS____";

            // Each pair of characters becomes one byte, and an odd last character is ignored. For
            // example, "4F2A" gives 0x4F and 0x2A.
            byte[] toDecrypt = new byte[szInput.Length / 2];
            int i = 0;
            for(i = 0; i < szInput.Length/2; i++)
            {
                uint u = szInput[i*2];
                uint v = szInput[i * 2 + 1];
                uint sh = 0;
                
                // Only "0" to "9" and upper-case "A" to "F" are recognised, which matches the "X2"
                // format that Encrypt produces. A high digit of "4" (code 52) gives (52-48)*16 =
                // 64.
                if (u >= 65 && u <= 70) { sh = (u - 65 + 10) * 16; }
                else if (u >= 48 && u <= 57) { sh = (u - 48) * 16; }
                else {sh = 0; }
                if (v >= 65 && v <= 70) { sh += (v - 65 + 10); }
                else if (v >= 48 && v <= 57) { sh += (v - 48); }
                else { sh = 0; }
                toDecrypt[i] = (byte)sh;

            }

            // The key is the UTF-8 bytes of the same string that Encrypt uses, so the two methods
            // must keep their key strings identical.
            var key = PCLCrypto.WinRTCrypto.CryptographicBuffer.ConvertStringToBinary(
                strKey,
                Encoding.UTF8
                );
            var iv = PCLCrypto.WinRTCrypto.CryptographicBuffer.ConvertStringToBinary(
                "",
                Encoding.UTF8
                );

            var decryptedValue = decryptDataBuffer(key, toDecrypt, symAlgorithm, key.Length, iv);

            if (decryptedValue == null)
            {
                // This exception reaches the general catch in CallServerFunctionRetry, which shows
                // an alert and calls the failure callback.
                throw new InvalidDataException("No return data");
            }

            return PCLCrypto.WinRTCrypto.CryptographicBuffer.ConvertBinaryToString(Encoding.UTF8, decryptedValue);
        }

        /// <summary>
        /// Encrypts the buffer and copies the result into a new array, passing no IV. Any failure
        /// returns null, which makes Encrypt return an empty string.
        /// </summary>
        static private byte[] encryptDataBuffer(byte[] derivedKeyBuffer, byte[] bufferToEncrypt, PCLCrypto.SymmetricAlgorithm algorithm, int keysize, byte[] ivBuffer)
        {
            byte[] encryptedBuffer = null;

            try
            {
                var keyAlgProvider = PCLCrypto.WinRTExtensions.OpenAlgorithm(PCLCrypto.WinRTCrypto.SymmetricKeyAlgorithmProvider, algorithm);

                var computedSymKey = keyAlgProvider.CreateSymmetricKey(derivedKeyBuffer);
                var buffEncrypted = PCLCrypto.WinRTCrypto.CryptographicBuffer.CreateFromByteArray(bufferToEncrypt);
                var outbufEncrypted = PCLCrypto.WinRTCrypto.CryptographicEngine.Encrypt(computedSymKey, buffEncrypted, null);

                PCLCrypto.WinRTCrypto.CryptographicBuffer.CopyToByteArray(outbufEncrypted, out encryptedBuffer);

            }
            catch (Exception ex)
            {
              
            }

            return encryptedBuffer;
        }

 

        /// <summary>
        /// Turns text into upper-case hex of its AES-ECB ciphertext, and it is used for every
        /// request parameter. Any exception, including a null Data or a failed cipher, returns an
        /// empty string.
        /// </summary>
        public static string Encrypt(string  Data)
        {
            string Retval = "";
            try
            {
                // The length is always rounded up to the next multiple of 32, and a full extra
                // block is added when it is already a multiple. For example, 5 characters give 32
                // bytes and 32 characters give 64 bytes, so the input always fits whole AES
                // blocks.
                int size = (Data.Length / 32 * 32 ) + 32;
                int i;
                byte[] input = new byte[size];

                for (i = 0; i < Data.Length; i++)
                {
                    // Each character is cast straight to a byte, so only the low eight bits of
                    // each character are kept.
                    input[i] = (byte)Data[i];
                }
                // Zero bytes fill the rest of the block, and Decrypt does not remove them.
                for (i = Data.Length; i < size; i++)
                {
                    input[i] = 0;
                }

                var symAlgorithm = PCLCrypto.SymmetricAlgorithm.AesEcb;
                var strKey = "AES_KEY_PLACEHOLDER_32_CHARS____";
                var key = PCLCrypto.WinRTCrypto.CryptographicBuffer.ConvertStringToBinary(
                strKey,
                Encoding.UTF8
                );
                var iv = PCLCrypto.WinRTCrypto.CryptographicBuffer.ConvertStringToBinary(
                    "",
                    Encoding.UTF8
                    );

                byte[] bts = encryptDataBuffer(key, input, symAlgorithm, key.Length, iv);
                byte[] b2 = new byte[bts.Length * 2];

               for (i = 0; i < bts.Length; i++)
                {

                    // Each cipher byte becomes two upper-case hex characters, so 32 input bytes
                    // produce 64 characters. For example, the byte 0x0A becomes "0A".
                    var xHex = bts[i].ToString("X2");

                    b2[i * 2] = (byte)xHex[0];
                    b2[i * 2 + 1] = (byte)xHex[1];
                }
                Retval = Encoding.ASCII.GetString(b2);
            }
            catch (Exception ex)
            {
                
            }
            return Retval;
            
        }

        /// <summary>
        /// Builds a request body with exactly one byte per character; any character above 0x7F
        /// becomes "?".
        /// </summary>
        public byte[] StringToAscii(string s)
        {
            byte[] retval = new byte[s.Length];
            for (int ix = 0; ix < s.Length; ++ix)
            {
                char ch = s[ix];
                if (ch <= 0x7f) retval[ix] = (byte)ch;
                else retval[ix] = (byte)'?';
            }
            return retval;
        }

        /// <summary>
        /// Splits a reply into rows ending in ";;;" with fields separated by ":::". For example,
        /// "a:::b;;;c:::d;;;" gives [["a","b"],["c","d"]].
        /// </summary>
        public string[][] getReturnedRows(string szResponse)
        {
            int newIndex = 0;
            int oldIndex = 0;
            int i = 0;
            // The field count is set by the first row only, as one more than its number of ":::"
            // separators. A later row with more separators throws IndexOutOfRange, and a row with
            // fewer leaves the rest of its fields null.
            int nSize = 1;
            while ((newIndex = szResponse.IndexOf(";;;", oldIndex)) != -1)
            {
                string overall = szResponse.Substring(oldIndex, newIndex - oldIndex);
                if (i == 0)
                {
                    int newIndex2 = 0;
                    int oldIndex2 = 0;
                    while ((newIndex2 = overall.IndexOf(":::", oldIndex2)) != -1)
                    {
                        oldIndex2 = newIndex2 + 3;
                        nSize++;
                    }

                }
                oldIndex = newIndex + 3;
                i++;
            }
            // Text after the last ";;;" is not counted as a row and is ignored in the second pass
            // too.
            string[][] rows = new string[i][];

            newIndex = 0;
            oldIndex = 0;
            i = 0;
            while ((newIndex = szResponse.IndexOf(";;;", oldIndex)) != -1)
            {
                string overall = szResponse.Substring(oldIndex, newIndex - oldIndex);
                int newIndex2 = 0;
                int oldIndex2 = 0;
                int j = 0;
                string[] fields = new string[nSize];
                while ((newIndex2 = overall.IndexOf(":::", oldIndex2)) != -1)
                {
                    string singular = overall.Substring(oldIndex2, newIndex2 - oldIndex2);
                    fields[j] = singular;

                    oldIndex2 = newIndex2 + 3;
                    j++;
                }
                // The text after a row's last ":::" is its final field; a row with no ":::"
                // becomes a single field.
                string singular2 = overall.Substring(oldIndex2, overall.Length - oldIndex2);

                if (j < fields.Length)
                {
                    fields[j] = singular2;
                }



                if (i < rows.Length)
                {
                    rows[i] = fields;
                }
                oldIndex = newIndex + 3;
                i++;
            }
            return rows;


        }
        /// <summary>
        /// Closes every open popup, such as the wait popup, on the page's navigation; a null page
        /// does nothing.
        /// </summary>
        private async Task PopAllPopupAsync(Xamarin.Forms.Page pg)
        {

            if (pg != null)
            {
   
                await pg.Navigation.PopAllPopupAsync(true);

            }


        }



        /// <summary>
        /// Posts one service call. Because the method is async void, results come back only through
        /// the callbacks. Every path after the wait popup opens tries to close it, and any
        /// exception while closing is ignored. The bSend flag does not change what this method
        /// does.
        /// </summary>
        public async void CallServerFunctionRetry(string szFunction, bool bSend, Func<string, bool> HandleOutput, Func<FailData, bool> HandleFail, bool bDecrypt)
        {
            
            
            Xamarin.Forms.Page pg = ip;
            if (pg != null)
            {
                // The popup is shown only when the page exists; the close calls on each exit path
                // do nothing when pg is null.
                await pg.Navigation.PushPopupAsync(new WaitPopup(), true);

            }

            WebResponse response = null;
            Stream dataStream = null;
            StreamReader reader = null;
            try
            {
                // The service method name is followed by "IncludeProject", and the project number
                // is added to the form body. For example, "GetSites?a=1" posts "a=1&nProject=1" to
                // ".../GetSitesIncludeProject". A call with no "?" posts only "nProject=1".
                string szFull = "http://" + m_szServer + "/GPSService/Service1.asmx/" + szFunction;
                int nIndex = szFull.IndexOf('?');

                string szRoot = szFull;
                string szPara = "";
                if (nIndex != -1)
                {
                    szRoot = szFull.Substring(0, nIndex) + "IncludeProject";
                    szPara = szFull.Substring(nIndex + 1, szFull.Length - nIndex-1) + "&nProject=" + m_nProject.ToString();
                }
                else
                {
                    szRoot = szFull + "IncludeProject";
                    szPara = "nProject=" + m_nProject.ToString();
                }

                WebRequest request = WebRequest.Create(szRoot);

                request.ContentType = "application/x-www-form-urlencoded";

                request.Method = "POST";

                // Parameters go in the POST body, not in the URL, as ASCII form data.
                byte[] bytes = StringToAscii(szPara);


                Stream os = null;
                try
                {
                    os = await request.GetRequestStreamAsync();
                    if (bytes.Length != 0)
                    {
                        os.Write(bytes, 0, bytes.Length);

                    }
                   
                }
                catch (WebException wex)
                {
                    FailData fd = new FailData();
                    fd.function = szFunction;
                    fd.error = wex.Message;
                    HandleFail(fd);

                    try
                    {
                        await PopAllPopupAsync(pg);
                    }
                    catch
                    {

                    }
                    return;
                }
                finally
                {
                    // The finally block disposes the request stream on every path, which sends the
                    // body before the request waits for a response.
                    if (os != null) os.Dispose();
                }


                response = await request.GetResponseAsync();

                dataStream = response.GetResponseStream();

                reader = new StreamReader(dataStream);

                string readString = reader.ReadToEnd();
                string szString = "";
                // The payload is the text between the first and second ";;;" markers, so anything
                // before or after them is ignored. For example, "x;;;DATA;;;y" gives "DATA". A
                // reply with fewer than two markers is reported as "No return data".
                int nIndex2 = readString.IndexOf(";;;", 0);
                if (nIndex2 != -1)
                {
                    int nIndex3 = readString.IndexOf(";;;", nIndex2 + 3);
                    if (nIndex3 != -1)
                    {
                        szString = readString.Substring(nIndex2 + 3, nIndex3 - nIndex2 - 3);
                    }
                    else
                    {
                        if (dataStream != null) dataStream.Dispose();
                        if (reader != null) reader.Dispose();
                        if (response != null) response.Dispose();

                        FailData fd = new FailData();
                        fd.function = szFunction;
                        fd.error = "No return data";
                        HandleFail(fd);

                        try
                        {
                            await PopAllPopupAsync(pg);
                        }
                        catch
                        {
 
                        }
                        return;
                    }

                }
                else
                {
                    if (dataStream != null) dataStream.Dispose();
                    if (reader != null) reader.Dispose();
                    if (response != null) response.Dispose();

                    FailData fd = new FailData();
                    fd.function = szFunction;
                    fd.error = "No return data";
                    HandleFail(fd);

                    try
                    {
                        await PopAllPopupAsync(pg);
                    }
                    catch
                    {

                    }
                    return;
                }


                string szArray = szString;

                if (bDecrypt)
                {
                    // Decrypt throws on bad input; the outer catch then reports the problem, and
                    // HandleOutput is not called.
                    szArray = Decrypt(szString);
                }

                // The callback runs while the wait popup is still showing, and any exception it
                // throws is handled by the outer catch.
                HandleOutput(szArray);

                if (dataStream != null) dataStream.Dispose();
                if (reader != null) reader.Dispose();
                if (response != null) response.Dispose();


                try
                {
                    await PopAllPopupAsync(pg);
                }
                catch
                {
 
                }




            }
            catch (Exception ex)
            {
                // Unexpected errors show an alert on ip before the failure callback runs, so
                // enrolment failures can show a second alert from HandleFail.
                await ip.DisplayAlert("Communications Problem", ex.Message, "Close");


                if (dataStream != null) dataStream.Dispose();
                if (reader != null) reader.Dispose();
                if (response != null) response.Dispose();

                FailData fd = new FailData();
                fd.function = szFunction;
                fd.error = ex.Message;
                HandleFail(fd);
  

                try
                {
                    await PopAllPopupAsync(pg);
                }
                catch
                {

                }

            }
            return;



        }


    }
}
