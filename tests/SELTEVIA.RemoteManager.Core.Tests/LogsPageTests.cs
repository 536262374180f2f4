/*
 * Connects to a station, sends one command and has the station answer in two notifications. The
 * test then checks the Logs tab and the mail sent from it. Outgoing packets are shown with "->"
 * and incoming ones with "<-", and the split reply appears as a single entry. The send button
 * copies the log to the clipboard and opens a mailto uri whose subject carries the time of
 * sending.
 */
using Plugin.BLE;
using Plugin.Clipboard;
using SELTEVIA.RemoteManager.Core.Pages;
using SELTEVIA.RemoteManager.Core.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace SELTEVIA.RemoteManager.Core.Tests
{
    public class LogsPageTests
    {
        [Fact]
        public async Task TheLogTabListsThePacketsAndMailsThemViaTheClipboard()
        {
            var station = new StandInStation("SELTEVIAScan 01", -55);
            // The Logs tab is the second child of the sensor page.
            var logs = (LogsPage)new AppDriver(station).Connect(station).Children[1];
            await SensorListViewModel._bluetoothProcessing.SendCommandToDevice("{A}", "A");
            station.Notify("{F1,");
            station.Notify("2}");
            var list = logs.FindByName<ListView>("lst");
            var send = AppDriver.Descendants(logs).OfType<Button>().Single(b => b.Text == "Send Logs via Email");

            Assert.Equal(new[] { "->  {A}", "<-  {F1,2}" }, AppDriver.Rows(list).Select(row => AppDriver.Texts(row).Single()));

            ((IButtonController)send).SendClicked();
            ((IButtonController)send).SendClicked();

            // The button is clicked twice, yet the clipboard holds the log only once, with one
            // line per entry and a newline after each line.
            Assert.Equal("->  {A}\n<-  {F1,2}\n", CrossClipboard.Current.GetText());
            Assert.Equal("mailto", AppDriver.Phone.OpenedUri.Scheme);
            var query = Uri.UnescapeDataString(AppDriver.Phone.OpenedUri.Query);
            Assert.StartsWith("?subject= Logs Summary    ", query);
            // The prefix "?subject= Logs Summary    " is 26 characters long: 9 for "?subject=",
            // then 13 for " Logs Summary", then 4 spaces. The text from there up to "&body" is the
            // timestamp.
            var sent = DateTime.Parse(query.Substring(26, query.IndexOf("&body") - 26));
            Assert.InRange(DateTime.Now - sent, TimeSpan.Zero, TimeSpan.FromMinutes(1));
        }
    }
}
