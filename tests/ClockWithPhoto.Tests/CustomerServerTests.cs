/*
 * Drives the tablet app through the console host against the local customer server, checking both
 * what the screen shows and the rows the server writes to its database. Each test that clocks
 * first reads the highest clocking ID, then compares only rows added after it, so rows left by
 * earlier tests don't matter. The tests share one server and database, and some stop the server to
 * produce the app's offline and not-found paths. Customer.Start only creates a server when none is
 * running, so each test can call it again after another test has stopped it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace ClockWithPhoto.Tests
{
    public class CustomerServerTests
    {
        /// <summary>
        /// Query returns every cell as a string, so IDs are parsed and filtered here; the ID column
        /// is then dropped, leaving EmployeeID, Unit, Direction, Latitude, Longitude, Division in
        /// that order.
        /// </summary>
        static string[][] ClockingsAfter(int id) =>
            Customer.Query("select ID, EmployeeID, Unit, Direction, Latitude, Longitude, Division from Clockings").Where(r => int.Parse(r[0]) > id).Select(r => r.Skip(1).ToArray()).ToArray();

        /// <summary>
        /// An empty cell, as from a table with no clockings, counts as 0, so ClockingsAfter(0) then
        /// returns every row.
        /// </summary>
        static int LastClocking() => Customer.Query("select max(ID) from Clockings").Select(r => r[0] == "" ? 0 : int.Parse(r[0])).Single();

        [Fact]
        public void ImportAppliesAKnownCustomerAndRefusesAnUnknownOne()
        {
            Customer.Start();
            Tablet.Start();

            // Without a refresh the app stays on the About tab, which is redrawn in the imported
            // colour.
            string screen = Tablet.Run("tab 1\ntap btnImport\ntype tbID 1001\ntap btnSave");
            Assert.Contains("Alert: Customer ID: Customer settings imported successfully [Close]", screen);
            Assert.Contains("=== About tab #FF336699: AboutPage ===\n  label lblVer \"2.29\"\n  label lblCompany \"Evretor\"", screen.Replace("\r", ""));
            Assert.Equal(new object[] { Customer.Address, "Evretor", "#336699", "1234", "1", "1" },
                new[] { "IPAddress", "Name", "Colour", "PIN", "DirectionCheck", "ClockMethod" }.Select(k => Application.Current.Properties[k]));

            // Submitting with enter on tbID covers the second way of saving besides btnSave.
            Assert.Contains("Alert: Customer ID: This customer ID is not recognised [Close]", Tablet.Run("tap btnImport\ntype tbID 9999\nenter tbID"));
            Customer.Stop();
            // With the server stopped, a failed import must leave the previously imported
            // customer's settings in place.
            Assert.Contains("Alert: Communications Problem: Customer server not found [Close]", Tablet.Run("tap btnImport\ntype tbID 1002\ntap btnSave"));
            Assert.Equal("Evretor", Application.Current.Properties["Name"]);
        }

        [Fact]
        public void RefreshSavesSitesEmployeesAndDivisionsOrSaysTheServerIsMissing()
        {
            // Customer.Import returns the output of its final refresh, so the reload alert is
            // found there.
            Assert.Contains("Alert: Refresh: Sites and employees have been reloaded [Close]", Customer.Import("1001"));
            var saved = Application.Current.Properties;
            Assert.StartsWith("Harbour House - Kitchen:::102;;;Harbour House - Reception:::101;;;", (string)saved["Sites"]);
            // Records end with ";;;" and fields are split by ":::"; StartsWith ignores whatever
            // follows the NUL character.
            Assert.StartsWith("21:::Jones, Alice:::Care:::5001:::Alice Jones;;;22:::Smith, Bob:::Care:::5002:::Bob Smith;;;23:::Brown, Carol:::Catering:::5003:::Carol Brown;;;\0", (string)saved["Employees"]);
            Assert.StartsWith("North:::31;;;South:::32;;;", (string)saved["Divisions"]);

            Customer.Stop();
            Assert.Contains("Alert: Communications Problem: Server not found [Close]", Tablet.Run("tab 1\ntap btnRefresh"));
        }

        [Fact]
        public void ClockInIsRecordedOnTheServerWithToastAndSound()
        {
            // The Latitude and Longitude asserted on the new row below come from this value.
            Environment.SetEnvironmentVariable("CLOCK_POSITION", "51.5,-0.12");
            Customer.Import("1003");
            int last = LastClocking();

            // The second argument answers the PIN prompt; each missing choice is reported in turn,
            // and each later Run supplies one more.
            Assert.Contains("Alert: Clocking: Please select a site [Close]", Tablet.Run("tap btnIn\ntap btnLogin", "1357"));
            Assert.Contains("Alert: Clocking: Please select a department [Close]", Tablet.Run("pick cbClients 2\ntap btnLogin"));
            Assert.Contains("Alert: Clocking: Please select an employee [Close]", Tablet.Run("pick cbDepartments 1\ntap btnLogin"));
            string screen = Tablet.Run("pick cbEmployees 1\ntap btnLogin");

            Assert.Contains("Sound: played 844 bytes", screen);
            Assert.Contains("Toast: Clocking for Alice Jones sent successfully", screen);
            // Division is empty for a customer with no divisions.
            Assert.Equal(new[] { "21", "101", "In", "51.5", "-0.12", "" }, Assert.Single(ClockingsAfter(last)));
        }

        [Fact]
        public void StaffIdClockingFindsTheEmployeeByNumberAndUsesTheUnitSetting()
        {
            Customer.Import("1002");
            int last = LastClocking();

            // An unknown staff number is rejected on the tablet, before anything reaches the
            // server.
            Assert.Contains("Alert: Clocking: Employee has not been found. Please refresh employee records [Close]", Tablet.Run("tap btnIn\ntype tbStaff 5999\ntap btnLogin", "2468"));
            Assert.Contains("Toast: Clocking for Carol Brown sent successfully", Tablet.Run("type tbStaff 5003\ntap btnLogin"));
            // Only the first three columns are checked; with this customer the unit comes out as
            // "1".
            Assert.Equal(new[] { "23", "1", "In" }, Assert.Single(ClockingsAfter(last)).Take(3));

            // A division company clocking by staff ID, with Ned Nobody gone from the server since the last refresh.
            Tablet.Start(new Dictionary<string, string>
            {
                ["IPAddress"] = Customer.Address, ["Name"] = "Evretor", ["ClockMethod"] = "0", ["Client"] = "0", ["Divisions"] = "North:::31;;;",
                ["Employees"] = "21:::Jones, Alice:::Care:::5001:::Alice Jones;;;99:::Nobody, Ned:::Care:::5099:::Ned Nobody;;;",
            });
            // A fresh baseline, because this device starts with saved properties instead of an
            // import; employee 99 exists in them but not on the server.
            last = LastClocking();
            // Saved divisions make a division choice mandatory.
            Assert.Contains("Alert: Clocking: Please select a division [Close]", Tablet.Run("tap btnIn\ntype tbStaff 5001\ntap btnLogin", "0000"));
            Assert.Contains("Alert: Clocking: Clocking for Ned Nobody not completed - Employee not found", Tablet.Run("type tbStaff 5099\npick cbDivisions 1\ntap btnLogin"));
            // The server's refusal must leave no clocking behind.
            Assert.Empty(ClockingsAfter(last));
        }

        [Fact]
        public void DirectionCheckShowsTheServersMessageAndAllowsOnlyTheNextDirection()
        {
            Customer.Import("1001");
            // Reused twice, so both rounds pick the same employee and division.
            const string choose = "tap btnOut\npick cbClients 1\npick cbDepartments 1\npick cbEmployees 2\npick cbDivisions 2\ntap btnLogin";

            string screen = Tablet.Run(choose, "1234");
            Assert.Contains("label lblMessage \"No clockings yet for Bob Smith\"", screen);
            Assert.Contains("button btnLogin \"Clock In\" #FF00AA00 (disabled)", screen);
            Assert.Contains("button btnOut \"Clock Out\" #FFAA0000\n", screen.Replace("\r", ""));

            Tablet.Run("tap btnOut");
            screen = Tablet.Run(choose);
            Assert.Matches("label lblMessage \"Warning: Bob Smith already clocked Out at [-0-9: ]+\"", screen);
            Assert.Contains("Sound: played 844 bytes", screen);
            // Only the last page dump, after the final "=== " header, must have no disabled
            // control.
            Assert.DoesNotContain("(disabled)", screen.Substring(screen.LastIndexOf("=== ")));
        }

        [Fact]
        public void OfflineClockingsAreQueuedAndResentInOrderByTheNextClocking()
        {
            Customer.Import("1003");
            const string choose = "pick cbClients 1\npick cbDepartments 2\npick cbEmployees 1\ntap btnLogin";
            // Stopping the server before clocking forces the clocking into the offline queue.
            Customer.Stop();

            Assert.Contains("Toast: Off-line clocking for Carol Brown saved", Tablet.Run("tap btnIn\n" + choose, "1357"));
            // Restarting on the same device must reload the queued clocking from the saved
            // properties.
            Tablet.Restart();
            Assert.StartsWith("LocateWithPhotoVerify?phonetime=", Assert.Single(App.fds).function);

            Customer.Start();
            int last = LastClocking();
            Assert.Contains("Toast: Clocking for Carol Brown sent successfully", Tablet.Run("tap btnOut\n" + choose));
            // The new Out clocking is stored before the resent In, and afterwards both the queue
            // and FailData are empty.
            Assert.Equal(new[] { "Out", "In" }, ClockingsAfter(last).Select(r => r[2]));
            Assert.Empty(App.fds);
            Assert.Equal("", Application.Current.Properties["FailData"]);
        }

        [Fact]
        public void EnrolSendsNinePhotosOrEndsWithClose()
        {
            Customer.Import("1003");
            // Enrollment rows accumulate across tests, so only rows beyond this count are
            // compared.
            int before = Customer.Query("select ID from EnrollmentPhotos").Count;

            Tablet.Run("tap btnEnrol\npick cbDepartments 1\npick cbEmployees 2\ntap btnLogin", "1357");
            // Each OK sends one photo; the ninth is the only one marked Complete.
            string screen = Tablet.Run(string.Join("\n", Enumerable.Repeat("tap btnOK", 9)));

            Assert.Contains("label lblInfo \"Enrollment complete.\"", screen);
            var photos = Customer.Query("select EmployeeID, PhotoID, Complete from EnrollmentPhotos").Skip(before).Select(r => string.Join(" ", r));
            Assert.Equal(Enumerable.Range(1, 9).Select(n => "22 " + n + (n == 9 ? " 1" : " 0")), photos);

            // Cancelling a second enrollment before any photo ends with the not-completed message.
            Tablet.Run("tap btnCancel\ntap btnEnrol\npick cbDepartments 1\npick cbEmployees 1\ntap btnLogin\ntap btnCancel");
            Assert.Equal("Enrollment not completed", App.ip.FindByName<Label>("lblInfo").Text);
        }
    }
}
