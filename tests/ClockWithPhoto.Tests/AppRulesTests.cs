/*
 * Tests the static helpers of App on a started app. They check three things: that server replies
 * split into rows, that Encrypt gives upper-case hex of whole blocks which Decrypt turns back, and
 * that queued FailData is saved to Application.Current.Properties and loaded back in order.
 */
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace ClockWithPhoto.Tests
{
    public class AppRulesTests
    {
        public AppRulesTests()
        {
            // xUnit builds a new instance of this class for each test, so this start runs before
            // every test.
            Tablet.Start();
        }

        [Fact]
        public void ReturnedRowsSplitOnMarkersWithTheFirstRowsWidth()
        {
            // Rows end at each ";;;", and text after the last marker is dropped. Every row has the
            // width of the first row, so "Ward B" gets null for its missing second field.
            string[][] rows = App.mp.getReturnedRows("Ward A:::12;;;Ward B;;;ignored after the last marker");
            Assert.Equal(2, rows.Length);
            Assert.Equal(new[] { "Ward A", "12" }, rows[0]);
            Assert.Equal(new[] { "Ward B", null }, rows[1]);

            Assert.Empty(App.mp.getReturnedRows("no marker"));
            Assert.Equal(new[] { "" }, Assert.Single(App.mp.getReturnedRows(";;;")));
        }

        [Fact]
        public void EncryptGivesUpperHexWholeBlocksThatDecryptBack()
        {
            string shortText = App.Encrypt("select 1");
            string blockText = App.Encrypt(new string('x', 32));

            Assert.Matches("^[0-9A-F]{64}$", shortText);
            // 32 bytes of text still gain a full block of zeros: 64 bytes give 128 hex digits,
            // where the 8 bytes of "select 1" give 32 bytes and 64 digits.
            Assert.Equal(128, blockText.Length);
            Assert.NotEqual(App.Encrypt("select 2"), shortText);
            Assert.Equal("select 1", App.mp.Decrypt(shortText).TrimEnd('\0'));
            Assert.Equal(new string('x', 32), App.mp.Decrypt(blockText).TrimEnd('\0'));
        }

        [Fact]
        public void FailDataIsSavedInOrderAndLoadedBack()
        {
            App.fds.Add(new FailData { function = "LocateWithPhotoVerify?employeeID=0A" });
            App.fds.Add(new FailData { function = "LocateWithPhotoVerify?employeeID=0B" });
            App.mp.SaveFailData();
            // Each entry's function is followed by "+++", the last one too.
            Assert.Equal("LocateWithPhotoVerify?employeeID=0A+++LocateWithPhotoVerify?employeeID=0B+++", Application.Current.Properties["FailData"]);

            // The list is emptied first, so what is loaded comes only from the saved property.
            App.fds.Clear();
            App.mp.LoadFailData();
            Assert.Equal(new[] { "LocateWithPhotoVerify?employeeID=0A", "LocateWithPhotoVerify?employeeID=0B" }, App.fds.Select(f => f.function));
        }
    }
}
