/*
 * Drives BluetoothProcessings through a connected StandInStation: each test sends a command with a
 * type, feeds notification fragments with Receive, then checks the DataPackets log ("->  " for a
 * sent command, "<-  " for a received record), what was written to station.Tx, or a side effect.
 * The command must go first, because its type decides which received records are kept. Skip(1)
 * drops the logged command so only received records are compared.
 */
using Plugin.BLE;
using SELTEVIA.RemoteManager.Core.Common;
using SELTEVIA.RemoteManager.Core.Models;
using SELTEVIA.RemoteManager.Core.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace SELTEVIA.RemoteManager.Core.Tests
{
    public class BluetoothProcessingsTests
    {
        private readonly StandInStation station = new StandInStation("SELTEVIAScan 01", -55);
        private readonly BluetoothProcessings processing;

        /// <summary>
        /// xUnit builds a new instance per test, so each test connects afresh; the processing is
        /// read from the static field only after Connect has run.
        /// </summary>
        public BluetoothProcessingsTests()
        {
            new AppDriver(station).Connect(station);
            processing = SensorListViewModel._bluetoothProcessing;
        }

        /// <summary>
        /// Each fragment is delivered as its own notification, in order, so a record split across
        /// fragments has to be put back together by the processing.
        /// </summary>
        private void Receive(params string[] fragments)
        {
            foreach (var fragment in fragments) station.Notify(fragment);
        }

        [Fact]
        public async Task ACommandIsWrittenAndLoggedAndASplitRecordIsLoggedOnceWhole()
        {
            var newest = new List<string>();
            // The static callback gets each new log line as it is added, so newest must end up
            // equal to DataPackets.
            BluetoothProcessings.OnDataPacketsCollectionChanged = newest.Add;

            await processing.SendCommandToDevice("{A}", "A");
            // The three fragments are joined into the single entry "{A12,34,56}", logged once and
            // only when the closing brace arrives.
            Receive("{A12,", "34,", "56}");
            await processing.StopUpdatesFromBluetooth();
            // Sent after StopUpdatesFromBluetooth, so "{A9}" never reaches the log, while the save
            // command below is still written and logged.
            Receive("{A9}");
            await processing.SendCommandToSaveConfig("{S1}");

            Assert.Equal(new[] { "{A}", "{S1}" }, station.Tx.Written);
            Assert.Equal(new[] { "->  {A}", "<-  {A12,34,56}", "->  {S1}" }, processing.DataPackets);
            Assert.Equal(processing.DataPackets, newest);
        }

        /// <summary>
        /// Type "A" keeps F and B records, "J" keeps H and G records, and "X" keeps none, so only
        /// the command is logged.
        /// </summary>
        [Theory]
        [InlineData("A", "<-  {F1,2}", "<-  {B3}")]
        [InlineData("J", "<-  {H4,5}", "<-  {G6}")]
        [InlineData("X")]
        public async Task TheCommandTypeRoutesRecordsToItsGroupOfParsers(string type, params string[] logged)
        {
            await processing.SendCommandToDevice("{Q}", type);

            Receive("{F1,", "2}", "{H4,", "5}", "{B3}", "{G6", "}");

            Assert.Equal(logged, processing.DataPackets.Skip(1));
        }

        /// <summary>
        /// Carriage returns are stripped wherever they fall, and a stray second open brace is
        /// dropped, as in "{B1,{2}" logged as "{B1,2}".
        /// </summary>
        [Theory]
        [InlineData("J", "{H1,2}", "<-  {H1,2}")]
        [InlineData("J", "{C3}", "<-  {C3}")]
        [InlineData("A", "{C3}", "<-  {C3}")]
        [InlineData("A", "{E1,2}", "<-  {E1,2}")]
        [InlineData("J", "{G5,6}", "<-  {G5,6}")]
        [InlineData("J", "\r{H1\r,2}", "<-  {H1,2}")]
        [InlineData("A", "\r{B5\r}", "<-  {B5}")]
        [InlineData("A", "{B1,{2}", "<-  {B1,2}")]
        public async Task AWholeRecordInOneNotificationIsLoggedWithItsBracesAndNoCarriageReturns(string type, string fragment, string logged)
        {
            await processing.SendCommandToDevice("{Q}", type);

            Receive(fragment);

            Assert.Equal(new[] { logged }, processing.DataPackets.Skip(1));
        }

        /// <summary>
        /// "{H1}" is logged at once, while the open "{H2," is held and completed by the next
        /// notification.
        /// </summary>
        [Fact]
        public async Task ASecondRecordStartedInTheSameNotificationIsCompletedByTheNext()
        {
            await processing.SendCommandToDevice("{Q}", "J");

            Receive("{H1}{H2,", "3}");

            Assert.Equal(new[] { "<-  {H1}", "<-  {H2,3}" }, processing.DataPackets.Skip(1));
        }

        /// <summary>
        /// "}{C1" closes A1 and opens C in one fragment; "2}" is appended directly, giving "{C12}"
        /// with no separator added.
        /// </summary>
        [Fact]
        public async Task ARecordOpenedAfterTheCloseOfAnotherIsCompletedByTheNext()
        {
            await processing.SendCommandToDevice("{Q}", "A");

            Receive("{A1", "}{C1", "2}");

            Assert.Equal(new[] { "<-  {A1}", "<-  {C12}" }, processing.DataPackets.Skip(1));
        }

        [Theory]
        [InlineData("J", "{J1}{J2}", "<-  {J1}", "<-  {J2}")]
        [InlineData("A", "{F1}{F2}", "<-  {F1}", "<-  {F2}")]
        [InlineData("A", "{A1}{A2}", "<-  {A1}", "<-  {A2}")]
        public async Task EveryWholeRecordInOneNotificationIsLogged(string type, string fragment, params string[] logged)
        {
            await processing.SendCommandToDevice("{Q}", type);

            Receive(fragment);

            Assert.Equal(logged, processing.DataPackets.Skip(1));
        }

        /// <summary>
        /// Sensor.shouldUpdate is static; a G record turns it off as soon as it opens and again
        /// when it completes, which is why it is set back to true in between.
        /// </summary>
        [Fact]
        public async Task ALimitsRecordHoldsSensorUpdatesOff()
        {
            await processing.SendCommandToDevice("{Q}", "J");

            Receive("{G1,");
            Assert.False(Sensor.shouldUpdate);
            Sensor.shouldUpdate = true;
            Receive("2}");

            Assert.False(Sensor.shouldUpdate);
            Assert.Equal("<-  {G1,2}", processing.DataPackets.Last());
        }

        /// <summary>
        /// After the disconnect the write fails, but the error only reaches the error console with
        /// a "crash:" prefix; the command was already logged and no bytes were written.
        /// </summary>
        [Fact]
        public async Task AFailedWriteIsReportedNotThrown()
        {
            await CrossBluetoothLE.Current.Adapter.DisconnectDeviceAsync(station);

            var errors = AppDriver.Console(() => processing.SendCommandToDevice("{A}", "A").Wait(), error: true);

            Assert.Contains("crash: InvalidOperationException: SELTEVIAScan 01 is not connected", errors);
            Assert.Equal(new[] { "->  {A}" }, processing.DataPackets);
            Assert.Empty(station.Tx.Written);
        }

        /// <summary>
        /// Both this processing and other get the "Outgoing" message, and each logs the command
        /// exactly once.
        /// </summary>
        [Fact]
        public void AnOutgoingCommandIsLoggedOnceByEachProcessing()
        {
            var other = new BluetoothProcessings(station.Tx, station.Rx);

            MessagingCenter.Send(new SensorDetailsViewModel(), "Outgoing", "{P1}");

            Assert.Equal(new[] { "->  {P1}" }, processing.DataPackets);
            Assert.Equal(new[] { "->  {P1}" }, other.DataPackets);
        }

        /// <summary>
        /// True for exactly one open and closed pair, or for no braces at all; a second pair, an
        /// unclosed open or a lone close gives false.
        /// </summary>
        [Theory]
        [InlineData("{a}", true)]
        [InlineData("{a}{b}", false)]
        [InlineData("{a", false)]
        [InlineData("}", false)]
        [InlineData("abc", true)]
        public void IsBalancedAcceptsAtMostOneClosedPair(string input, bool balanced)
        {
            Assert.Equal(balanced, BluetoothProcessings.IsBalanced(input));
        }
    }
}
