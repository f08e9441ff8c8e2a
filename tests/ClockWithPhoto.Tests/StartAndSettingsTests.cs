/*
 * Covers startup and the About tab: saved Name and Colour brand the pages and queued clockings
 * load from FailData, settings open only with the right PIN and are saved only by Back, and the
 * About buttons open the browser.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace ClockWithPhoto.Tests
{
    public class StartAndSettingsTests
    {
        [Fact]
        public void StartBrandsThePagesAndLoadsTheQueuedClockings()
        {
            // FailData entries each end with "+++"; the trailing separator yields no empty third
            // entry, as the assertion below requires.
            string screen = Tablet.Start(new Dictionary<string, string>
            {
                ["Name"] = "Acme Care",
                ["Colour"] = "#336699",
                ["FailData"] = "LocateWithPhotoVerify?employeeID=A1+++LocateWithPhotoVerify?employeeID=B2+++",
            });

            // The saved "#336699" appears with an opaque alpha prefix as "#FF336699".
            Assert.Contains("=== Home tab #FF336699: main ===", screen);
            Assert.Contains("button btnIn \"Clock In\" #FF336699", screen);
            Assert.Equal(new[] { "LocateWithPhotoVerify?employeeID=A1", "LocateWithPhotoVerify?employeeID=B2" }, App.fds.Select(f => f.function));
            Assert.Contains("label lblCompany \"Acme Care\"", Tablet.Run("tab 1"));
        }

        [Fact]
        public void SettingsAskThePinAndSaveOnOkOnly()
        {
            Tablet.Start();
            // A new device rejects 1234 and stays on the grey About tab, while 0000 is accepted
            // below.
            string screen = Tablet.Run("tab 1\ntap btnSetting\ntype tbPIN 1234\ntap btnLogin");
            Assert.Contains("Alert: PIN Authority: PIN incorrect [OK]", screen);
            Assert.StartsWith("=== About tab #FFCCCCCC: AboutPage ===", screen.Substring(screen.LastIndexOf("=== ")));

            Tablet.Run("tap btnSetting\ntype tbPIN 0000\ntap btnLogin\ntype tbIP server.test:8080\ntype tbProduct 7\ntype tbUnit 3\ntype tbPIN 4321\npick cbCamera 0\ntap btnBack");
            // Restarting rereads the same properties file, so the values saved on Back must
            // survive it.
            Tablet.Restart();
            var saved = Application.Current.Properties;
            Assert.Equal(new object[] { "server.test:8080", "7", "3", "4321", "1" }, new[] { "IPAddress", "Project", "Unit", "PIN", "FrontBack" }.Select(k => saved[k]));
            Assert.Equal(("server.test:8080", 7, "4321"), (App.mp.m_szServer, App.mp.m_nProject, App.mp.m_szPIN));

            // The changed PIN is now needed, and Cancel must discard the new address.
            Tablet.Run("tab 1\ntap btnSetting\ntype tbPIN 4321\ntap btnLogin\ntype tbIP other.test\ntap btnCancel");
            Assert.Equal("server.test:8080", Application.Current.Properties["IPAddress"]);
        }

        [Fact]
        public void AboutLinksOpenTheWebsiteAndPrivacyPages()
        {
            Tablet.Start();
            string screen = Tablet.Run("tab 1\ntap btnWeb\ntap btnPrivacy");
            Assert.Contains("Browser: http://vendor.example", screen);
            Assert.Contains("Browser: https://www.vendor.example/termsandconditions.html", screen);
        }
    }
}
