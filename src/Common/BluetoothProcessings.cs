/*
 * Turns text notifications from a Bluetooth LE receive characteristic into logged records, and
 * writes command strings to a transmit characteristic. Each notification goes to a set of tag
 * parsers, chosen by the type passed with the last SendCommandToDevice call. Each parser rebuilds
 * "{X...}" records that may be split across notifications, keeping a buffer and an open-record
 * flag per tag. Outgoing commands are logged as "->  " lines and completed records as "<-  " lines
 * in DataPackets. Each item added there is forwarded through the static
 * OnDataPacketsCollectionChanged callback. The characteristics, the function selector and the
 * A-record state are static, so every instance shares them.
 */
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SELTEVIA.RemoteManager.Core.Helpers;
using Xamarin.Forms;
using SELTEVIA.RemoteManager.Core.ViewModels;
using SELTEVIA.RemoteManager.Core.Models;
using Microsoft.AppCenter.Crashes;
using Nito.AsyncEx;

namespace SELTEVIA.RemoteManager.Core.Common
{
    /// <summary>
    /// View model that owns the packet log and the per-tag reassembly state. Parsing depends on the
    /// constructor having hooked the receive characteristic, and on SendCommandToDevice having set
    /// FunctionsToLoad.
    /// </summary>
    public class BluetoothProcessings : BaseViewModel
    {
        #region Variables
        public StringBuilder sb = new StringBuilder();
        /// <summary>
        /// One buffer per tag letter holds the text of a record that is still open: Limit is G,
        /// Statistics is H, Unfiltered is C, Full is A, Buffered is J, MessageCounter is F,
        /// StationSettingD is D, Average is B and SensorStation is E. Each buffer is cleared as
        /// soon as its record has been logged.
        /// </summary>
        public readonly StringBuilder LimitSensorValue = new StringBuilder("");
        public readonly StringBuilder StatisticsSensorValue = new StringBuilder("");
        public readonly StringBuilder UnfilteredSensorValue = new StringBuilder("");
        public static readonly StringBuilder FullSensorValue = new StringBuilder("");
        public readonly StringBuilder BufferedSensorValue = new StringBuilder("");
        public readonly StringBuilder MessageCounterValue = new StringBuilder("");
        public readonly StringBuilder StationSettingDValue = new StringBuilder("");
        public readonly StringBuilder AverageSensorValue = new StringBuilder("");
        public readonly StringBuilder SensorStationValue = new StringBuilder();
        /// <summary>
        /// Each flag is true while its tag's record has been opened by "{X" but has not yet been
        /// closed by "}". It decides whether the next fragment is appended to the buffer or
        /// searched for a new opening tag.
        /// </summary>
        public bool StartSensorStatisticsValueRecord { get; set; }
        public bool StartSensorBufferedValueRecord { get; set; }
        public bool StartSensorLimitValueRecord { get; set; }
        public bool StartMessageCounterValueRecord { get; set; }
        public bool StartSensorStationValueRecord { get; set; }
        public bool StartSensorStationDValueRecord { get; set; }
        public static bool StartFullSensorValueRecord { get; set; } = false;
        public bool StartAverageSensorValueRecord { get; set; }
        public bool StartUnfilteredSensorValueRecord { get; set; }
        public bool IsSavingData { get; set; }
        public static string BaseTimeStamp;
        /// <summary>
        /// Set by SendCommandToDevice and read by the notification handler to choose the parsers.
        /// Only "A" and "J" select any parsing; any other value leaves notifications unparsed.
        /// </summary>
        public static string FunctionsToLoad;
        public static bool SendYCommand = false;

        /// <summary>
        /// Receives the text of each item added to DataPackets. Both the "-&gt;" command lines and
        /// the "&lt;-" record lines pass through it.
        /// </summary>
        public static Action<string> OnDataPacketsCollectionChanged;

        string _sensorCharacteristicValue = string.Empty;
        string _sensorCharacteristicValuePlot = string.Empty;

        #endregion

        #region Properties
        public static string CharacteristicValue
        {
            // Decodes the receive characteristic's current bytes on every read, and yields null
            // when no receive characteristic has been set. The handler reads it again for each
            // parser call.
            get { return RxCharacteristic?.Value.BytesToStringConverted(); }
        }
        public static ICharacteristic TxCharacteristic { get; private set; }

        public IDevice _device;
        IService _service;
        public bool UpdatesStarted { get; private set; }
        /// <summary>
        /// Static and overwritten by each constructor call, so every instance reads from and writes
        /// to the most recently supplied pair of characteristics.
        /// </summary>
        public static ICharacteristic RxCharacteristic { get; private set; }


        ObservableCollection<string> dataPackets = new ObservableCollection<string>();
        public ObservableCollection<string> DataPackets
        {
            get { return dataPackets; }
            set
            {
                // A new collection is taken only while the static shouldAdd is true; otherwise the
                // assignment is silently ignored. The CollectionChanged handler stays on the
                // previous collection until ReloadCommunications is called.
                if (shouldAdd)
                {
                    try
                    {
                        dataPackets = value;
                    }
                    catch (Exception ex)
                    {

                        var properties = new Dictionary<string, string> {
                                    { "Message", ex.Message },
                                    { "Source", ex.Source }
                                };

                        Crashes.TrackError(ex, properties);
                    }
                }
            }
        }
        #endregion


        #region Methods
        /// <summary>
        /// Attaches the forwarding handler to the collection DataPackets currently returns, for
        /// instance after a new one was assigned. Removing before adding keeps at most one
        /// subscription of this handler on that collection.
        /// </summary>
        public void ReloadCommunications()
        {
            DataPackets.CollectionChanged -= DataPackets_CollectionChanged;
            DataPackets.CollectionChanged += DataPackets_CollectionChanged;
        }
        /// <summary>
        /// Stores both characteristics statically and wires three inputs: notifications from the
        /// receive characteristic, additions to the log, and "Outgoing" messages. Updates only
        /// begin after a later StartUpdatesAsync in SendCommandToDevice.
        /// </summary>
        public BluetoothProcessings(ICharacteristic Tx, ICharacteristic Rx)
        {
            TxCharacteristic = Tx;
            RxCharacteristic = Rx;
            // Removing the handler before adding it means a repeated wiring does not make each
            // notification parse twice.
            RxCharacteristic.ValueUpdated -= RxCharacteristic_ValueUpdated;
            RxCharacteristic.ValueUpdated += RxCharacteristic_ValueUpdated;
            DataPackets.CollectionChanged -= DataPackets_CollectionChanged;
            DataPackets.CollectionChanged += DataPackets_CollectionChanged;
            // Text sent by a SensorDetailsViewModel under "Outgoing" is only logged as an outgoing
            // line here. Nothing is written to the device.
            MessagingCenter.Subscribe<SensorDetailsViewModel, string>(this, "Outgoing", (ss, y) => { AddPacket(y); }, null);
        }

        private void DataPackets_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Only additions carry a valid NewStartingIndex. For Remove or Reset events it is
                // -1, the indexer throws, and the empty catch ends the call, so only added items
                // reach the callback.
                string LastPacketReceived = DataPackets[e.NewStartingIndex];

                OnDataPacketsCollectionChanged?.Invoke(LastPacketReceived);
            }
            catch (Exception)
            {
            }            
        }

        public void AddPacket(string TxPacket)
        {
            // The "->  " prefix marks a line as sent by the app, while parsed replies are logged
            // with "<-  ".
            DataPackets.Add($"->  {TxPacket}");
        }

        /// <summary>
        /// Logs the command, writes it as bytes, then turns on notifications so the device's reply
        /// reaches RxCharacteristic_ValueUpdated. A failing write or start is reported to App
        /// Center and not rethrown, so the caller cannot tell that it failed.
        /// </summary>
        public async Task SendCommandToDevice(string TxPacket, string type)
        {
            // Set before the write, so the reply is parsed by the parser set matching this command
            // type. For example, "J" selects the J, H, G and C parsers.
            FunctionsToLoad = type;
            DataPackets.Add($"->  {TxPacket}");
            try
            {
                await TxCharacteristic.WriteAsync(TxPacket.StrToByteArray()).ConfigureAwait(true);
                // Called after every command, not once, so notifications are on even if they were
                // stopped by StopUpdatesFromBluetooth in between.
                await RxCharacteristic.StartUpdatesAsync().ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string> {
                                    { "Message", ex.Message },
                                    { "Source", ex.Source }
                                };

                Crashes.TrackError(ex, properties);
            }
        }

        /// <summary>
        /// Writes without setting FunctionsToLoad and without starting updates. Any reply is
        /// therefore parsed, if at all, by the parser set of the last SendCommandToDevice call.
        /// </summary>
        public async Task SendCommandToSaveConfig(string TxPacket)
        {
            DataPackets.Add($"->  {TxPacket}");
            try
            {
                await TxCharacteristic.WriteAsync(TxPacket.StrToByteArray()).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string> {
                                    { "Message", ex.Message },
                                    { "Source", ex.Source }
                                };

                Crashes.TrackError(ex, properties);
            }
        }

        /// <summary>
        /// Dispatches each notification to the tag parsers chosen by FunctionsToLoad. The handler
        /// is async void, so the try block is the only place its exceptions are caught. They are
        /// reported to App Center and the notification is lost.
        /// </summary>
        private async void RxCharacteristic_ValueUpdated(object sender, CharacteristicUpdatedEventArgs e)
        {
            try
            {
                // A notification whose decoded text equals the stored field value is skipped, so
                // no parser sees it.
                if (_sensorCharacteristicValue != CharacteristicValue)
                {
                    // Every parser in a case gets the whole notification text. Each one searches
                    // it for its own tag and ignores text belonging to other tags, so one
                    // notification can complete records of several tags.
                    switch (FunctionsToLoad)
                    {
                        case "A":
                            // AsyncContext.Run blocks until the parser's task has finished on its
                            // own single-threaded context, and it rethrows any exception into the
                            // surrounding try. So each parser finishes before the next starts,
                            // giving the order A, F, C, B, E, D.
                            AsyncContext.Run(() => GetFullSensorValues(CharacteristicValue));

                            // The F and B parsers are awaited directly rather than run through
                            // AsyncContext. They have their own catch blocks, so their failures go
                            // to HockeyApp and not to the catch below.
                            await GetMessageCounterValues(CharacteristicValue);
                            AsyncContext.Run(() => GetUnfilteredSensorValuesAsync(CharacteristicValue));
                            await GetAverageSensorValues(CharacteristicValue);
                            AsyncContext.Run(() => GetSensorStationValues(CharacteristicValue));
                            AsyncContext.Run(() => GetStationSettingDValues(CharacteristicValue));

                            // Raised once per handled notification after all parsers of the case
                            // have run, so bindings to CharacteristicValue see the latest decoded
                            // text.
                            RaisePropertyChanged(() => CharacteristicValue);
                            break;
                        // C records are parsed in both cases, so a C record opened during an "A"
                        // exchange can be completed by a "J" exchange through the shared buffer
                        // and flag.
                        case "J":
                            AsyncContext.Run(() => GetSensorPlotValuesAsync(CharacteristicValue));
                            AsyncContext.Run(() => GetSensorStatisticsValuesAsync(CharacteristicValue));
                            AsyncContext.Run(() => GetSensorLimitsValuesAsync(CharacteristicValue));
                            AsyncContext.Run(() => GetUnfilteredSensorValuesAsync(CharacteristicValue));

                            RaisePropertyChanged(() => CharacteristicValue);
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string> {
                                { "Message", ex.Message },
                                { "Source", ex.Source }
                            };

                Crashes.TrackError(ex, properties);
            }
        }

        /// <summary>
        /// Reassembles "{J" records that may be split across notifications. Rule: while no record
        /// is open, text before "{J" is dropped, and a fragment with no "}" after it starts a
        /// record and sets the flag; later fragments are appended until one containing "}" closes
        /// it. The record is then logged as "&lt;- {...}". Example: fragment "{J1,2" stores "J1,2"
        /// with the flag set. Fragment "3,4}" appends the text GetUntilOrEmpty returns for "}",
        /// then logs the record. The tag letter stays in the logged packet.
        /// </summary>
        public async Task GetSensorPlotValuesAsync(string characteristicValue)
        {
            // Empty or null text changes no state, so an open J record stays open.
            if (string.IsNullOrEmpty(characteristicValue)) return;

            // While no record is open, a fragment without "{J" is dropped entirely.
            if (StartSensorBufferedValueRecord == false && characteristicValue.Contains("{J"))
            {
                // Cuts off everything before the first "{J". For example, "x{J5}" becomes "{J5}".
                characteristicValue = characteristicValue.Substring(characteristicValue.IndexOf("{J", StringComparison.Ordinal));
                if (characteristicValue.Contains("}"))
                {
                    BufferedSensorValue.Append(characteristicValue.Replace("{", "").GetUntilOrEmpty("}"));
                    var bufferedValue = BufferedSensorValue.ToString();
                    // The buffer is copied to a local before Clear runs. BeginInvokeOnMainThread
                    // runs the lambda later, and it would otherwise read an emptied buffer.
                    // Because the J line is queued while the H, G and C parsers add theirs
                    // directly, it may appear after their lines from the same notification.
                    Device.BeginInvokeOnMainThread(() => { DataPackets.Add($"<-  {"{" + bufferedValue + "}"}"); });
                    BufferedSensorValue.Clear();
                    StartSensorBufferedValueRecord = false;

                    // Trailing text after the closing brace is parsed again, so that a second
                    // record in the same notification is not lost.
                    if (!string.IsNullOrWhiteSpace(characteristicValue.GetAfterOrEmpty("}")))
                    {
                        await GetSensorPlotValuesAsync(characteristicValue.GetAfterOrEmpty("}")).ConfigureAwait(true);
                    }
                }
                else
                {
                    // Trim('{') strips braces from both ends, so "{J1,2{" is stored as "J1,2" and
                    // the logged record gets exactly one opening brace back.
                    BufferedSensorValue.Append(characteristicValue.Trim('{'));
                    StartSensorBufferedValueRecord = true;
                }
            }
            else
            {
                // Reached when a record is already open, or when no record is open and the
                // fragment lacks "{J". In the second case nothing happens.
                if (StartSensorBufferedValueRecord)
                {
                    if (characteristicValue.Contains("}"))
                    {
                        BufferedSensorValue.Append(characteristicValue.GetUntilOrEmpty("}"));
                        var bufferedValue = BufferedSensorValue.ToString();
                        Device.BeginInvokeOnMainThread(() => { DataPackets.Add($"<-  {"{" + bufferedValue + "}"}"); });
                        BufferedSensorValue.Clear();
                        StartSensorBufferedValueRecord = false;
                        if (!string.IsNullOrWhiteSpace(characteristicValue.GetAfterOrEmpty("}")))
                        {
                            await GetSensorPlotValuesAsync(characteristicValue.GetAfterOrEmpty("}")).ConfigureAwait(true);
                        }
                    }
                    else
                    {
                        // A middle fragment is appended unchanged, including any "{" it contains,
                        // since only the opening fragment is cleaned.
                        BufferedSensorValue.Append(characteristicValue);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds "{H" records in the same way as the J parser, but it adds lines to DataPackets
        /// directly and carries two extra clean-ups, for carriage returns and doubled braces.
        /// </summary>
        private async Task GetSensorStatisticsValuesAsync(string characteristicValue)
        {
            if (string.IsNullOrEmpty(characteristicValue)) return;
            // Carriage returns are removed only when the fragment starts with one. Then every "\r"
            // in it is removed, so "\r{H1}" becomes "{H1}", while "{H1\r}" keeps its "\r".
            if (characteristicValue.StartsWith("\r")) characteristicValue = characteristicValue.Replace("\r", "");
            if (StartSensorStatisticsValueRecord == false && characteristicValue.Contains("{H"))
            {
                characteristicValue = characteristicValue.Substring(characteristicValue.IndexOf("{H", StringComparison.Ordinal));
                if (characteristicValue.Contains("}"))
                {
                    if (characteristicValue.Contains("{") && characteristicValue.Contains("}"))
                    {
                        // Every opening brace is removed before cutting at "}", as in the B
                        // parser.
                        StatisticsSensorValue.Append(characteristicValue.Replace("{", "").GetUntilOrEmpty("}"));
                    }
                    // If the buffer contains "{{" anywhere, only its first character is removed,
                    // wherever the pair sits. For example, "{{H1" becomes "{H1".
                    if (StatisticsSensorValue.ToString().Contains("{{"))
                        StatisticsSensorValue.Remove(0, 1);
                    // The record is wrapped in one pair of braces and logged as "<-  {H...}", then
                    // the buffer and the flag are reset for the next record.
                    DataPackets.Add($"<-  {"{" + StatisticsSensorValue.ToString() + "}"}");
                    StatisticsSensorValue.Clear();
                    StartSensorStatisticsValueRecord = false;
                    if (!string.IsNullOrWhiteSpace(characteristicValue.GetAfterOrEmpty("}")))
                    {
                        await GetSensorStatisticsValuesAsync(characteristicValue.GetAfterOrEmpty("}")).ConfigureAwait(true);
                    }
                }
                else
                {
                    StatisticsSensorValue.Append(characteristicValue.Trim('{'));
                    StartSensorStatisticsValueRecord = true;
                }
            }
            else
            {
                // With no open record and no "{H" in the fragment, the fragment is dropped.
                if (StartSensorStatisticsValueRecord)
                {
                    if (characteristicValue.Contains("}"))
                    {
                        StatisticsSensorValue.Append(characteristicValue.GetUntilOrEmpty("}"));
                        if (StatisticsSensorValue.ToString().Contains("{{"))
                            StatisticsSensorValue.Remove(0, 1);
                        DataPackets.Add($"<-  {"{" + StatisticsSensorValue.ToString() + "}"}");
                        StatisticsSensorValue.Clear();
                        StartSensorStatisticsValueRecord = false;
                        if (!string.IsNullOrWhiteSpace(characteristicValue.GetAfterOrEmpty("}")))
                        {
                            await GetSensorStatisticsValuesAsync(characteristicValue.GetAfterOrEmpty("}")).ConfigureAwait(true);
                        }
                    }
                    else
                    {
                        StatisticsSensorValue.Append(characteristicValue);
                    }
                }

            }
        }

        /// <summary>
        /// Rebuilds "{G" records like the other parsers. In addition, it clears the static
        /// Models.Sensor.shouldUpdate whenever a G record opens, continues or completes. A
        /// notification with no G text and no open G record leaves that flag unchanged.
        /// </summary>
        private async Task GetSensorLimitsValuesAsync(string characteristicValue)
        {
            if (string.IsNullOrEmpty(characteristicValue)) return;
            if (StartSensorLimitValueRecord == false && characteristicValue.Contains("{G"))
            {
                characteristicValue = characteristicValue.Substring(characteristicValue.IndexOf("{G", StringComparison.Ordinal));
                if (characteristicValue.Contains("}"))
                {
                    LimitSensorValue.Append(characteristicValue.Replace("{", "").GetUntilOrEmpty("}"));
                    DataPackets.Add($"<-  {"{" + LimitSensorValue.ToString() + "}"}");
                    LimitSensorValue.Clear();
                    StartSensorLimitValueRecord = false;
                    if (!string.IsNullOrWhiteSpace(characteristicValue.GetAfterOrEmpty("}")))
                    {
                        // The recursive call starts with the flag already reset, so trailing text
                        // such as "{G9}" after the first "}" is parsed as a new record. Trailing
                        // text of other tags is ignored here.
                        await GetSensorLimitsValuesAsync(characteristicValue.GetAfterOrEmpty("}")).ConfigureAwait(true);
                    }

                    // Cleared after the recursion, so the flag is false even when the trailing
                    // text opened or completed another G record.
                    Models.Sensor.shouldUpdate = false;
                }
                else
                {
                    Models.Sensor.shouldUpdate = false;
                    LimitSensorValue.Append(characteristicValue.Trim('{'));
                    StartSensorLimitValueRecord = true;
                }
            }
            else
            {
                if (StartSensorLimitValueRecord)
                {
                    Models.Sensor.shouldUpdate = false;
                    if (characteristicValue.Contains("}"))
                    {
                        Models.Sensor.shouldUpdate = false;
                        LimitSensorValue.Append(characteristicValue.GetUntilOrEmpty("}"));
                        DataPackets.Add($"<-  {"{" + LimitSensorValue.ToString() + "}"}");
                        LimitSensorValue.Clear();
                        StartSensorLimitValueRecord = false;
                        if (!string.IsNullOrWhiteSpace(characteristicValue.GetAfterOrEmpty("}")))
                        {
                            await GetSensorLimitsValuesAsync(characteristicValue.GetAfterOrEmpty("}")).ConfigureAwait(true);
                        }
                    }
                    else
                    {
                        Models.Sensor.shouldUpdate = false;
                        LimitSensorValue.Append(characteristicValue);
                    }
                }

            }
        }

        /// <summary>
        /// Rebuilds "{F" records. Unlike the J, H, G and C parsers, it catches its own exceptions
        /// and reports them to HockeyApp, so a failure here does not stop the parsers that follow
        /// it.
        /// </summary>
        private async Task GetMessageCounterValues(string characteristicValue)
        {
            try
            {
                if (string.IsNullOrEmpty(characteristicValue)) return;
                if (StartMessageCounterValueRecord == false && characteristicValue.Contains("{F"))
                {
                    characteristicValue = characteristicValue.Substring(characteristicValue.IndexOf("{F", StringComparison.Ordinal));
                    if (characteristicValue.Contains("}"))
                    {
                        // Example: for "{F7,3}{F8}", all braces are removed before the cut, so the
                        // first record is the text GetUntilOrEmpty takes up to "}". That is logged
                        // as "<-  {F7,3}", and the "{F8}" after the brace is handled by the
                        // recursive call below.
                        MessageCounterValue.Append(characteristicValue.Replace("{", "").GetUntilOrEmpty("}"));
                        DataPackets.Add($"<-  {"{" + MessageCounterValue.ToString() + "}"}");
                        MessageCounterValue.Clear();
                        StartMessageCounterValueRecord = false;
                        if (!string.IsNullOrWhiteSpace(characteristicValue.GetAfterOrEmpty("}")))
                        {
                            await GetMessageCounterValues(characteristicValue.GetAfterOrEmpty("}")).ConfigureAwait(true);
                        }
                    }
                    else
                    {
                        // An opening fragment such as "{F12" is stored as "F12" and the flag is
                        // set. A later "5}" then completes it as "<-  {F125}".
                        MessageCounterValue.Append(characteristicValue.Trim('{'));
                        StartMessageCounterValueRecord = true;
                    }
                }
                else if (StartMessageCounterValueRecord)
                {
                    // A record that never receives "}" keeps the flag set. Every following
                    // fragment is then appended to it, and any "{F" in those fragments does not
                    // start a new record.
                    if (characteristicValue.Contains("}"))
                    {
                        MessageCounterValue.Append(characteristicValue.GetUntilOrEmpty("}"));
                        DataPackets.Add($"<-  {"{" + MessageCounterValue.ToString() + "}"}");
                        MessageCounterValue.Clear();
                        StartMessageCounterValueRecord = false;
                        if (!string.IsNullOrWhiteSpace(characteristicValue.GetAfterOrEmpty("}")))
                        {
                            await GetMessageCounterValues(characteristicValue.GetAfterOrEmpty("}")).ConfigureAwait(true);
                        }
                    }
                    else
                    {
                        MessageCounterValue.Append(characteristicValue);
                    }
                }
            }
            catch (Exception ex)
            {
                #region Analytics
                // Only the message and the stack trace are sent. The exception is not rethrown, so
                // the handler goes on with the next parser.
                HockeyApp.MetricsManager.TrackEvent($"(MessageCounterValues) Message: {ex.Message}; StackTrace: {ex.StackTrace}");
                #endregion
            }
        }

        /// <summary>
        /// Rebuilds "{B" records with the same carriage-return rule as the H parser. Unlike the
        /// other parsers, it also strips "{" from middle fragments.
        /// </summary>
        private async Task GetAverageSensorValues(string characteristicValue)
        {
            try
            {
                if (string.IsNullOrEmpty(characteristicValue)) return;
                // As with H, carriage returns are removed only when the fragment starts with "\r",
                // and then every "\r" in it goes.
                if (characteristicValue.StartsWith("\r")) characteristicValue = characteristicValue.Replace("\r", "");
                if (StartAverageSensorValueRecord == false && characteristicValue.Contains("{B"))
                {
                    characteristicValue = characteristicValue.Substring(characteristicValue.IndexOf("{B", StringComparison.Ordinal));
                    if (characteristicValue.Contains("}"))
                    {
                        AverageSensorValue.Append(characteristicValue.Replace("{", "").GetUntilOrEmpty("}"));
                        DataPackets.Add($"<-  {"{" + AverageSensorValue.ToString() + "}"}");

                        AverageSensorValue.Clear();
                        StartAverageSensorValueRecord = false;
                        if (!string.IsNullOrWhiteSpace(characteristicValue.GetAfterOrEmpty("}")))
                        {
                            await GetAverageSensorValues(characteristicValue.GetAfterOrEmpty("}")).ConfigureAwait(true);
                        }
                    }
                    else
                    {
                        AverageSensorValue.Append(characteristicValue.Trim('{'));
                        StartAverageSensorValueRecord = true;
                    }
                }
                else if (StartAverageSensorValueRecord)
                {
                    if (characteristicValue.Contains("}"))
                    {
                        AverageSensorValue.Append(characteristicValue.GetUntilOrEmpty("}"));
                        DataPackets.Add($"<-  {"{" + AverageSensorValue.ToString() + "}"}");

                        AverageSensorValue.Clear();
                        StartAverageSensorValueRecord = false;
                        if (!string.IsNullOrWhiteSpace(characteristicValue.GetAfterOrEmpty("}")))
                        {
                            await GetAverageSensorValues(characteristicValue.GetAfterOrEmpty("}")).ConfigureAwait(true);
                        }
                    }
                    else
                    {
                        // Opening braces are removed from middle fragments here, so a stray "{"
                        // inside a split B record does not reach the logged line. For example,
                        // "{B1" followed by "2{3" and then "4}" is logged as "<-  {B1234}".
                        AverageSensorValue.Append((characteristicValue.Replace("{","")));
                    }
                }
            }
            catch (Exception ex)
            {
                #region Analytics
                HockeyApp.MetricsManager.TrackEvent($"(AveraeSensorValues) Message: {ex.Message}; StackTrace: {ex.StackTrace}");
                #endregion
            }
        }
        /// <summary>
        /// Static switch read by the DataPackets setter. While false, assigning a new collection to
        /// any instance has no effect.
        /// </summary>
        public static bool shouldAdd = true;

        /// <summary>
        /// Rebuilds "{A" records in the static FullSensorValue buffer. Because its flag and buffer
        /// are static, a record started by one instance can be completed by another that receives
        /// the next fragment.
        /// </summary>
        public async Task GetFullSensorValues(string characteristicValue)
        {
            try
            {
                if (string.IsNullOrEmpty(characteristicValue)) return;
                if (StartFullSensorValueRecord == false && characteristicValue.Contains("{A"))
                {
                    // Text before the first "{A" is discarded, so a notification holding the end
                    // of another tag's record followed by "{A" starts a new A record here.
                    characteristicValue = characteristicValue.Substring(characteristicValue.IndexOf("{A", StringComparison.Ordinal));
                    if (characteristicValue.Contains("}"))
                    {
                        FullSensorValue.Append(characteristicValue.Replace("{", "").GetUntilOrEmpty("}"));
                        DataPackets.Add($"<-  {"{" + FullSensorValue.ToString() + "}"}");

                        FullSensorValue.Clear();
                        StartFullSensorValueRecord = false;
                        if (!string.IsNullOrWhiteSpace(characteristicValue.GetAfterOrEmpty("}")))
                        {
                            await GetFullSensorValues(characteristicValue.GetAfterOrEmpty("}")).ConfigureAwait(true);
                        }
                    }
                    else
                    {
                        // The opening fragment keeps its tag letter, so "{A3,4" is stored as
                        // "A3,4" and the logged record reads "{A3,4...}".
                        FullSensorValue.Append(characteristicValue.Trim('{'));
                        StartFullSensorValueRecord = true;
                    }
                }
                else if (StartFullSensorValueRecord)
                {
                    if (characteristicValue.Contains("}"))
                    {
                        FullSensorValue.Append(characteristicValue.GetUntilOrEmpty("}"));
                        DataPackets.Add($"<-  {"{" + FullSensorValue.ToString() + "}"}");

                        FullSensorValue.Clear();
                        StartFullSensorValueRecord = false;
                        if (!string.IsNullOrWhiteSpace(characteristicValue.GetAfterOrEmpty("}")))
                        {
                            await GetFullSensorValues(characteristicValue.GetAfterOrEmpty("}")).ConfigureAwait(true);
                        }
                    }
                    else
                    {
                        FullSensorValue.Append(characteristicValue);
                    }
                }
            }
            catch (Exception ex)
            {
                #region Analytics
                HockeyApp.MetricsManager.TrackEvent($"(GetFullSensorValues) Message: {ex.Message}; StackTrace: {ex.StackTrace}");
                #endregion
            }
        }

        /// <summary>
        /// Rebuilds "{E" records with the same open, continue and close steps as the F parser, in
        /// its own buffer and flag.
        /// </summary>
        private async Task GetSensorStationValues(string characteristicValue)
        {
            try
            {
                if (string.IsNullOrEmpty(characteristicValue)) return;
                if (StartSensorStationValueRecord == false && characteristicValue.Contains("{E"))
                {
                    characteristicValue = characteristicValue.Substring(characteristicValue.IndexOf("{E", StringComparison.Ordinal));
                    if (characteristicValue.Contains("}"))
                    {
                        SensorStationValue.Append(characteristicValue.Replace("{", "").GetUntilOrEmpty("}"));
                        DataPackets.Add($"<-  {"{" + SensorStationValue.ToString() + "}"}");

                        SensorStationValue.Clear();
                        StartSensorStationValueRecord = false;
                        if (!string.IsNullOrWhiteSpace(characteristicValue.GetAfterOrEmpty("}")))
                        {
                            // Nothing follows this await except the end of the try, so
                            // ConfigureAwait(false) only affects where this call completes, not
                            // what it produces.
                            await GetSensorStationValues(characteristicValue.GetAfterOrEmpty("}")).ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        SensorStationValue.Append(characteristicValue.Trim('{'));
                        StartSensorStationValueRecord = true;
                    }
                }
                else if (StartSensorStationValueRecord)
                {
                    if (characteristicValue.Contains("}"))
                    {
                        SensorStationValue.Append(characteristicValue.GetUntilOrEmpty("}"));
                        DataPackets.Add($"<-  {"{" + SensorStationValue.ToString() + "}"}");

                        SensorStationValue.Clear();
                        StartSensorStationValueRecord = false;
                        if (!string.IsNullOrWhiteSpace(characteristicValue.GetAfterOrEmpty("}")))
                        {
                            await GetSensorStationValues(characteristicValue.GetAfterOrEmpty("}")).ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        SensorStationValue.Append(characteristicValue);
                    }
                }
            }
            catch (Exception ex)
            {
                #region Analytics
                HockeyApp.MetricsManager.TrackEvent($"(MessageCounterValues) Message: {ex.Message}; StackTrace: {ex.StackTrace}");
                #endregion
            }
        }

        /// <summary>
        /// Rebuilds "{D" records in StationSettingDValue, in the same way as the E parser. Its
        /// failures are also caught locally and reported to HockeyApp.
        /// </summary>
        private async Task GetStationSettingDValues(string characteristicValue)
        {
            try
            {
                if (string.IsNullOrEmpty(characteristicValue)) return;
                if (StartSensorStationDValueRecord == false && characteristicValue.Contains("{D"))
                {
                    // Only the first "{D" in the fragment counts. Any later D record in the same
                    // text is reached through the recursion on the text after "}".
                    characteristicValue = characteristicValue.Substring(characteristicValue.IndexOf("{D", StringComparison.Ordinal));
                    if (characteristicValue.Contains("}"))
                    {
                        StationSettingDValue.Append(characteristicValue.Replace("{", "").GetUntilOrEmpty("}"));
                        DataPackets.Add($"<-  {"{" + StationSettingDValue.ToString() + "}"}");

                        StationSettingDValue.Clear();
                        StartSensorStationDValueRecord = false;
                        if (!string.IsNullOrWhiteSpace(characteristicValue.GetAfterOrEmpty("}")))
                        {
                            await GetStationSettingDValues(characteristicValue.GetAfterOrEmpty("}")).ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        StationSettingDValue.Append(characteristicValue.Trim('{'));
                        StartSensorStationDValueRecord = true;
                    }
                }
                else if (StartSensorStationDValueRecord)
                {
                    if (characteristicValue.Contains("}"))
                    {
                        StationSettingDValue.Append(characteristicValue.GetUntilOrEmpty("}"));
                        DataPackets.Add($"<-  {"{" + StationSettingDValue.ToString() + "}"}");
                        StationSettingDValue.Clear();
                        StartSensorStationDValueRecord = false;
                        if (!string.IsNullOrWhiteSpace(characteristicValue.GetAfterOrEmpty("}")))
                        {
                            await GetStationSettingDValues(characteristicValue.GetAfterOrEmpty("}")).ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        StationSettingDValue.Append(characteristicValue);
                    }
                }
            }
            catch (Exception ex)
            {
                #region Analytics
                HockeyApp.MetricsManager.TrackEvent($"(MessageCounterValues) Message: {ex.Message}; StackTrace: {ex.StackTrace}");
                #endregion
            }
        }

        /// <summary>
        /// Reassembles "{C" records. When the text from "{C" on already contains "}", the record is
        /// completed in one step. As in the H parser, every opening brace is removed before cutting
        /// at "}".
        /// </summary>
        private async Task GetUnfilteredSensorValuesAsync(string characteristicValue)
        {
            if (string.IsNullOrEmpty(characteristicValue)) return;
            // The C parser has no catch of its own, so an exception here ends the current
            // notification's dispatch in the handler's try block.
            if (StartUnfilteredSensorValueRecord == false && characteristicValue.Contains("{C"))
            {
                characteristicValue = characteristicValue.Substring(characteristicValue.IndexOf("{C", StringComparison.Ordinal));
                if (characteristicValue.Contains("}"))
                {
                    if (characteristicValue.Contains("{") && characteristicValue.Contains("}"))
                    {
                        UnfilteredSensorValue.Append(characteristicValue.Replace("{", "").GetUntilOrEmpty("}"));
                    }

                    DataPackets.Add($"<-  {"{" + UnfilteredSensorValue.ToString() + "}"}");
                    UnfilteredSensorValue.Clear();
                    StartUnfilteredSensorValueRecord = false;
                    if (!string.IsNullOrWhiteSpace(characteristicValue.GetAfterOrEmpty("}")))
                    {
                        await GetUnfilteredSensorValuesAsync(characteristicValue.GetAfterOrEmpty("}")).ConfigureAwait(true);
                    }
                }
                else
                {
                    // "{C" without "}" opens a record. Example: "{C4" stores "C4", and a later
                    // "2}" logs "<-  {C42}".
                    UnfilteredSensorValue.Append(characteristicValue.Trim('{'));
                    StartUnfilteredSensorValueRecord = true;
                }
            }
            else if (StartUnfilteredSensorValueRecord)
            {
                if (characteristicValue.Contains("}"))
                {
                    UnfilteredSensorValue.Append(characteristicValue.GetUntilOrEmpty("}"));
                    DataPackets.Add($"<-  {"{" + UnfilteredSensorValue.ToString() + "}"}");
                    UnfilteredSensorValue.Clear();
                    StartUnfilteredSensorValueRecord = false;
                    if (!string.IsNullOrWhiteSpace(characteristicValue.GetAfterOrEmpty("}")))
                    {
                        await GetUnfilteredSensorValuesAsync(characteristicValue.GetAfterOrEmpty("}")).ConfigureAwait(true);
                    }
                }
                else
                {
                    UnfilteredSensorValue.Append(characteristicValue);
                }
            }
        }

        /// <summary>
        /// Returns true for text with no braces, or for exactly one "{" followed later by a "}". It
        /// returns false for more than two braces in total, for a "}" with no "{" before it, and
        /// for a "{" that is never closed. Any exception, including one from null input, also gives
        /// false.
        /// </summary>
        public static bool IsBalanced(string input)
        {
            var brackets = new Dictionary<char, char>
    {
        { '{','}' }
    };

            var stack = new Stack<char>();

            try
            {
                // Splitting on a character yields one piece more than the number of times it
                // occurs, so this adds up the "{" and "}" counts. For "{A1}" the total is 2, and
                // for "{{}}" it is 4, which is rejected at once.
                var bracketsCount = input.Split('{').Length - 1 + (input.Split('}').Length - 1);
                if (bracketsCount > 2)
                    return false;

                foreach (var symbol in input)
                {
                    if (brackets.Keys.Contains(symbol))
                    {
                        stack.Push(symbol);
                    }
                    else if (brackets.Values.Contains(symbol))
                    {
                        // With only one bracket pair, this comparison holds whenever the stack is
                        // non-empty. On an empty stack First throws, which the catch turns into
                        // false, as in "}{".
                        if (symbol == brackets[stack.First()])
                        {
                            stack.Pop();
                            // The method returns at the first matched "}", so text after it is not
                            // examined. Given the brace-count limit above, that text holds at most
                            // one further brace, as in "{A}{", which returns true.
                            return true;
                        }
                        return false;
                    }
                }

            }
            catch
            {
                return false;
            }

            // Reached only when no "}" was seen. One unclosed "{", as in "{A", leaves the stack
            // non-empty and gives false, while text with no braces gives true.
            if (stack.Count() != 0)
            {
                return false;
            }

            return true;
        }



        /// <summary>
        /// Stops notifications from the receive characteristic, so the handler gets no further text
        /// until the next SendCommandToDevice. Open records and their flags are kept, and a failure
        /// is only reported to App Center.
        /// </summary>
        public async Task StopUpdatesFromBluetooth()
        {
            try
            {
                await RxCharacteristic.StopUpdatesAsync().ConfigureAwait(true);

            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string> {
                                { "Message", ex.Message },
                                { "Source", ex.Source }
                            };

                Crashes.TrackError(ex, properties);
            }
        }

        #endregion
    }
}
