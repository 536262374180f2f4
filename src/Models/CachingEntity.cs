/*
 * Holds one in-memory snapshot of a station's settings, traffic counters, clock and sensor data so
 * that listeners can observe changes to it. Most properties store into a private field through
 * BindableBase.SetProperty, which raises PropertyChanged only when the new value differs, while
 * the auto-properties and computed properties raise nothing. The static cache field holds an
 * instance created here, and per-sensor limits, statistics and special values live in int-keyed
 * dictionaries on that object. Two timestamp pairs turn stored Unix seconds into DateTime values
 * on every read. SensorPlot does the same for its own timestamp and scales its stored value down
 * by ten, and the remaining types are a messenger payload, an index-carrying change argument and
 * plain data holders.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using SELTEVIA.RemoteManager.Core.Helpers;
using SELTEVIA.RemoteManager.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using static SELTEVIA.RemoteManager.Core.ViewModels.SensorListViewModel;






namespace SELTEVIA.RemoteManager.Core.Models
{
    /// <summary>
    /// Derives from BindableBase so each wrapped property can notify listeners; the class keeps its
    /// public default constructor, so instances other than the static cache can also be created.
    /// </summary>
    public class CachingEntity : BindableBase
    {
	
        /// <summary>
        /// Starts as an empty collection, so SensorCollection is non-null until a caller assigns
        /// null; replacing it through the setter notifies only when SetProperty's object.Equals
        /// check finds the new collection different.
        /// </summary>
        private FullyObservableCollection<Sensor> _sensorCollection = new FullyObservableCollection<Sensor>();

        #region GlobalParameters
        /// <summary>
        /// A public field, not a property, so adding, removing or replacing entries raises no
        /// change notification; nothing in this class fills it.
        /// </summary>
        public Dictionary<int, SpecialValue> SpecialValuesDictionary = new Dictionary<int, SpecialValue>();

        public class SpecialValue
        {
            /// <summary>
            /// Initialized inline so each SpecialValue starts with an empty map ready for entries.
            /// </summary>
            public Dictionary<int?, double> SpecialCalculationValue { get; set; } = new Dictionary<int?, double>();
        }
        #endregion


        #region cache

        /// <summary>
        /// Created when the type is initialized; as a public static field any caller can reassign
        /// it, after which handlers attached to the previous instance see no further changes.
        /// </summary>
        public static CachingEntity cache = new CachingEntity();
        /// <summary>
        /// Static flag starting false and shared by all code that reaches the type; this class
        /// itself never reads or changes it.
        /// </summary>
        public static bool shouldRead = false;

		#endregion

		#region GlobalParameters
		
		private string _stationName;
        /// <summary>
        /// This and the following wrapped properties share one pattern: the setter hands the
        /// backing field to SetProperty, which stores the value and raises PropertyChanged with the
        /// property's name only when it differs, so assigning the same value twice notifies once.
        /// </summary>
        public string StationName
        {
            get
            {
                return _stationName;
            }
            set
            {
                SetProperty(ref _stationName, value);
            }
        }

        private int _commMode;
        public int CommMode
        {
            get
            {
                return _commMode;
            }

            set
            {
                SetProperty(ref _commMode, value);
            }
        }

        private int _sensorMode;
        public int SensorMode
        {
            get
            {
                return _sensorMode;
            }

            set
            {
                SetProperty(ref _sensorMode, value);
            }
        }

        private int _acquireSensor;
        public int AcquireSensor
        {
            get
            {
                return _acquireSensor;
            }

            set
            {
                SetProperty(ref _acquireSensor, value);
            }
        }

        private string _macAddress;
        public string MacAddress
        {
            get
            {
                return _macAddress;

            }

            set
            {
                SetProperty(ref _macAddress, value);
            }
        }

        private int _updateInterval;
        public int UpdateInterval
        {
            get
            {
                return _updateInterval;
            }

            set
            {
                SetProperty(ref _updateInterval, value);
            }
        }

        private int _reportingInterval;
        public int ReportingInterval
        {
            get
            {
                return _reportingInterval;
            }

            set
            {
                SetProperty(ref _reportingInterval, value);
            }
        }

        private int _commLossTimeout;
        public int CommLossTimeout
        {
            get
            {
                return _commLossTimeout;
            }

            set
            {
                SetProperty(ref _commLossTimeout, value);
            }
        }

        private int _sensorTimeOut;
        public int SensorTimeout
        {
            get
            {
                return _sensorTimeOut;
            }

            set
            {
                SetProperty(ref _sensorTimeOut, value);
            }
        }

        private int _doAlarms;
        public int DoAlarms
        {
            get
            {
                return _doAlarms;
            }

            set
            {
                SetProperty(ref _doAlarms, value);
            }
        }

        /// <summary>
        /// Ports, addresses, sizes and flags from here on are held as strings, so no range or
        /// format check happens here and any text, including null, is stored as given.
        /// </summary>
        private string _ServerPortNumber;
        public string ServerPortNumber
        {
            get
            {
                return _ServerPortNumber;
            }

            set
            {
                SetProperty(ref _ServerPortNumber, value);
            }
        }

        private string _ServerIpAddress;
        public string ServerIpAddress
        {
            get
            {
                return _ServerIpAddress;
            }

            set
            {
                SetProperty(ref _ServerIpAddress, value);
            }
        }

        private string _LocalPortNumber;
        public string LocalPortNumber
        {
            get
            {
                return _LocalPortNumber;
            }

            set
            {
                SetProperty(ref _LocalPortNumber, value);
            }
        }

        private string _LocalIpAddress;
        public string LocalIpAddress
        {
            get
            {
                return _LocalIpAddress;
            }

            set
            {
                SetProperty(ref _LocalIpAddress, value);
            }
        }

        private string _SubnetBits;
        public string SubnetBits
        {
            get
            {
                return _SubnetBits;
            }

            set
            {
                SetProperty(ref _SubnetBits, value);
            }
        }

        private string _GatewayIpAddress;
        public string GatewayIpAddress
        {
            get
            {
                return _GatewayIpAddress;
            }

            set
            {
                SetProperty(ref _GatewayIpAddress, value);
            }
        }

        private string _BootFlags;
        public string BootFlags
        {
            get
            {
                return _BootFlags;
            }

            set
            {
                SetProperty(ref _BootFlags, value);
            }
        }

        private string _NVRamBufferSize;
        public string NVRamBufferSize
        {
            get
            {
                return _NVRamBufferSize;
            }

            set
            {
                SetProperty(ref _NVRamBufferSize, value);
            }
        }

        private string _Ssid;
        public string Ssid
        {
            get
            {
                return _Ssid;
            }

            set
            {
                SetProperty(ref _Ssid, value);
            }
        }

        private string _SecurityMode;
        public string SecurityMode
        {
            get
            {
                return _SecurityMode;
            }

            set
            {
                SetProperty(ref _SecurityMode, value);
            }
        }

        private string _PassPhrase;
        public string PassPhrase
        {
            get
            {
                return _PassPhrase;
            }

            set
            {
                SetProperty(ref _PassPhrase, value);
            }
        }

        private string _WifiVersion;
        public string WifiVersion
        {
            get
            {
                return _WifiVersion;
            }

            set
            {
                SetProperty(ref _WifiVersion, value);
            }
        }

        private string _PowerSavingMode;
        public string PowerSavingMode
        {
            get
            {
                return _PowerSavingMode;
            }

            set
            {
                SetProperty(ref _PowerSavingMode, value);
            }
        }

        private string _ReportingMode;
        public string ReportingMode
        {
            get
            {
                return _ReportingMode;
            }

            set
            {
                SetProperty(ref _ReportingMode, value);
            }
        }

        private string _Beeper;
        public string Beeper
        {
            get
            {
                return _Beeper;
            }

            set
            {
                SetProperty(ref _Beeper, value);
            }
        }

        private string _BeeperTimeout;
        public string BeeperTimeout
        {
            get
            {
                return _BeeperTimeout;
            }

            set
            {
                SetProperty(ref _BeeperTimeout, value);
            }
        }

        private string _MaxAllowedButtonCommand;
        public string MaxAllowedButtonCommand
        {
            get
            {
                return _MaxAllowedButtonCommand;
            }

            set
            {
                SetProperty(ref _MaxAllowedButtonCommand, value);
            }
        }

        private string _OP05Mode;
        public string OP05Mode
        {
            get
            {
                return _OP05Mode;
            }

            set
            {
                SetProperty(ref _OP05Mode, value);
            }
        }


        private string _OP05BeeperTimeout;
        public string OP05BeeperTimeout
        {
            get
            {
                return _OP05BeeperTimeout;
            }

            set
            {
                SetProperty(ref _OP05BeeperTimeout, value);
            }
        }

        private string _OP05Strobe;
        public string OP05Strobe
        {
            get
            {
                return _OP05Strobe;
            }

            set
            {
                SetProperty(ref _OP05Strobe, value);
            }
        }

        private string _FlyerClipPoint;
        public string FlyerClipPoint
        {
            get
            {
                return _FlyerClipPoint;
            }

            set
            {
        
            SetProperty(ref _FlyerClipPoint, value);
			}
        }

        private string _FilterSize;
        public string FilterSize
        {
            get
            {
                return _FilterSize;
            }

            set
            {
                SetProperty(ref _FilterSize, value);
            }
        }

        private string _FirmwareVersion;
        public string FirmwareVersion
        {
            get
            {
                return _FirmwareVersion;
            }

            set
            {
                SetProperty(ref _FirmwareVersion, value);
            }
        }

        private string _BatteryRuntime;
        public string BatteryRuntime
        {
            get
            {
                return _BatteryRuntime;
            }

            set
            {
                SetProperty(ref _BatteryRuntime, value);
            }
        }

        private string _DisableFlags;
        public string DisableFlags
        {
            get
            {
                return _DisableFlags;
            }

            set
            {
                SetProperty(ref _DisableFlags, value);
            }
        }

        private string _ServiceToolMode;
        public string ServiceToolMode
        {
            get
            {
                return _ServiceToolMode;
            }

            set
            {
                SetProperty(ref _ServiceToolMode, value);
            }
        }

        private string _RemoteServiceToolIpAddress;
        public string RemoteServiceToolIpAddress
        {
            get
            {
                return _RemoteServiceToolIpAddress;
            }

            set
            {
                SetProperty(ref _RemoteServiceToolIpAddress, value);
            }
        }

        private string _RemoteServiceToolPortNumber;
        public string RemoteServiceToolPortNumber
        {
            get
            {
                return _RemoteServiceToolPortNumber;
            }

            set
            {
                SetProperty(ref _RemoteServiceToolPortNumber, value);
            }
        }

        private string _PinCode;
        public string PinCode
        {
            get { return _PinCode; }
            set
            {
                SetProperty(ref _PinCode, value);
            }
        }

        /// <summary>
        /// The traffic counters are plain ints set by callers; no method here increments them, and
        /// an assigned value is stored as is.
        /// </summary>
        private int _totalOutgoingMessages;
        public int TotalOutgoingMessages
        {
            get
            {
                return _totalOutgoingMessages;
            }

            set
            {
                SetProperty(ref _totalOutgoingMessages, value);
            }
        }
        
        private int _totalOutgoingRetries;
        public int TotalOutgoingRetries
        {
            get
            {
                return _totalOutgoingRetries;
            }

            set
            {
                SetProperty(ref _totalOutgoingRetries, value);
            }
        }

        private int _totalOutgoingValues;
        public int TotalOutgoingValues
        {
            get
            {
                return _totalOutgoingValues;
            }

            set
            {
                SetProperty(ref _totalOutgoingValues, value);
            }
        }

        private int _totalIncomingMessages;
        public int TotalIncomingMessages
        {
            get
            {
                return _totalIncomingMessages;
            }

            set
            {
                SetProperty(ref _totalIncomingMessages, value);
            }
        }

        private int _totalIncomingErrors;
        public int TotalIncomingErrors
        {
            get
            {
                return _totalIncomingErrors;
            }

            set
            {
                SetProperty(ref _totalIncomingErrors, value);
            }
        }

        private int _lastServerMessageReceived;
        public int LastServerMessageReceived
        {
            get
            {
                return _lastServerMessageReceived;
            }

            set
            {
                SetProperty(ref _lastServerMessageReceived, value);
            }
        }

        /// <summary>
        /// BufferedMeasurement, BufferedMeasurementFour and CharactersReceivedOnRadio are
        /// auto-properties, so unlike their neighbours they never raise PropertyChanged when set.
        /// </summary>
        public int BufferedMeasurement { get; set; }

        public int BufferedMeasurementFour { get; set; }
        public int CharactersReceivedOnRadio { get; set; }


        private int _totalActiveSensors;
        public int TotalActiveSensors
        {
            get
            {
                return _totalActiveSensors;
            }

            set
            {
                SetProperty(ref _totalActiveSensors, value);
            }
        }

        private int _totalRecordsInHistoryBuffer;
        public int TotalRecordsInHistoryBuffer
        {
            get
            {
                // An int's own text parses back, so the getter takes the first branch and returns
                // the stored value divided by 256 with integer division: 1024 gives 4, 300 gives 1
                // and 255 gives 0.
                int result;
                if (Int32.TryParse(_totalRecordsInHistoryBuffer.ToString() , out result))
                {
                    return result / 256;
                }
                else
                {
                    return _totalRecordsInHistoryBuffer;
                }
            }

            // The setter compares and notifies on the raw stored value, so moving from 512 to 513
            // raises PropertyChanged even though the getter reports 2 both times.
            set
            {
                SetProperty(ref _totalRecordsInHistoryBuffer, value);
            }
        }

        private int _currentDateTime;
        public int CurrentDateTime
        {
            get
            {
                return _currentDateTime;
            }

            // SetProperty must run before the conversion because the conversion reads
            // _currentDateTime; the CurrentDateTimeStamp assignment runs even when the seconds
            // were unchanged, but it then notifies only if the converted value differs from the
            // one stored last time.
            set
            {
                // Set the current date time unix time stamp
                SetProperty(ref _currentDateTime, value);

                // Convert unix time stamp to date time
                CurrentDateTimeStamp = DateTimeHelper.UnixTimeStampToDateTime(_currentDateTime);
            }
        }

        DateTime? _currentDateTimeStamp;
        public DateTime? CurrentDateTimeStamp
        {
            // The getter ignores _currentDateTimeStamp and rebuilds the value from
            // _currentDateTime on each read: it converts the seconds, writes them as invariant
            // text with milliseconds and AM/PM, and parses that text back, so the stored field
            // only decides when PropertyChanged fires.
            get
            {
                int result;
                if (Int32.TryParse(_currentDateTime.ToString(), out result))
                {
                    return Convert.ToDateTime(DateTimeHelper.UnixTimeStampToDateTime(result).ToString("MM/dd/yyyy hh:mm:ss.fff tt", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                }
                else
                {
                    return null;
                }
            }

            set
            {
                SetProperty(ref _currentDateTimeStamp, value);
            }
        }

        public FullyObservableCollection<Sensor> SensorCollection
        {
            get
            {
                return _sensorCollection;
            }

            set
            {
                SetProperty(ref _sensorCollection, value);
            }
        }

        /// <summary>
        /// SensorName, SensorSerialNumber and SensorType are auto-properties, so setting them
        /// raises no notification.
        /// </summary>
        public string SensorName { get; set; }

        public string SensorSerialNumber { get; set; }

        public string SensorType { get; set; }

        /// <summary>
        /// Computed on each read with no setter and no notification of its own, so listeners are
        /// not told when the unit changes because SensorType changed.
        /// </summary>
        public string SensorUnitType
        {
            get
            {
                // A null or empty SensorType gives an empty string without calling the lookup.
                if(!String.IsNullOrEmpty(this.SensorType))
                {
                    // The full namespace is needed because inside this class the name SensorType
                    // binds to the string property, not to the type that owns GetSensorTypeResult.
                    return SELTEVIA.RemoteManager.Core.Models.SensorType.GetSensorTypeResult(this.SensorType).SensorUnitType;
                }
                else
                {
                    return "";
                }              
            }
        }

        /// <summary>
        /// Its backing field _statisticsCalcSettings is declared further down, after
        /// SinceDateTimeStamp; field order in a class does not affect access.
        /// </summary>
        public string StatisticsCalcSettings
        {
            get
            {
                return _statisticsCalcSettings;
            }

            set
            {
                SetProperty(ref _statisticsCalcSettings, value);
            }
        }


        private int _sinceTimeStamp;
        public int SinceTimeStamp
        {
            get
            {
                return _sinceTimeStamp;
            }

            // Same order as CurrentDateTime: the seconds are stored first because the conversion
            // reads the updated field.
            set
            {
                // Set the current date time unix time stamp
                SetProperty(ref _sinceTimeStamp, value);

                // Convert unix time stamp to date time
                SinceDateTimeStamp = DateTimeHelper.UnixTimeStampToDateTime(_sinceTimeStamp);
            }
        }

        DateTime? _sinceDateTimeStamp;
        public DateTime? SinceDateTimeStamp
        {
            // Unlike CurrentDateTimeStamp, this getter reads through the SinceTimeStamp property
            // rather than its field, which yields the same value; the round trip through invariant
            // text and the stored field's role in notification are the same.
            get
            {
                int result;
                if (Int32.TryParse(SinceTimeStamp.ToString(), out result))
                {                  
                    return Convert.ToDateTime(DateTimeHelper.UnixTimeStampToDateTime(result).ToString("MM/dd/yyyy hh:mm:ss.fff tt", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                }
                else
                {
                    return null;
                }
            }

            set
            {
                SetProperty(ref _sinceDateTimeStamp, value);
            }
        }

        

        private string _statisticsCalcSettings;

        #endregion
		#region Sensor Detail Screens
		/// <summary>
		/// Public int-keyed maps filled and read by callers; changes to their entries raise no
		/// notification.
		/// </summary>
		public Dictionary<int, Limits> limitsDictionary = new Dictionary<int, Limits>();
		/// <summary>
		/// Values are Statistics records, one per int key, read and written by callers like
		/// limitsDictionary.
		/// </summary>
		public Dictionary<int, Statistics> sensorsDictionary = new Dictionary<int, Statistics>();
		#endregion
	}
	
	
	
	/// <summary>
	/// The limit and delay values are nullable, so an unset limit stays null and is distinct from a
	/// limit of zero; AlarmStatus is a plain int defaulting to 0.
	/// </summary>
	public class Limits
    {
        public int AlarmStatus { get; set; }
        public double? AlarmDelay { get; set; }
        public double? LowAlarmLimit { get; set; }
        public double? LowWarningLimit { get; set; }
        public double? HighAlarmLimit { get; set; }
        public double? HighWarningLimit { get; set; }
    }		
	
	/// <summary>
	/// Plain data holder with no notification; the occurrence timestamps are ints and nothing in
	/// this type converts them to DateTime.
	/// </summary>
	public class Statistics
    {
        public double MinimumValue { get; set; }
        public int MinimumOccuranceTimeStamp { get; set; }
        public double MaximumValue { get; set; }
        public int MaximumOccuranceTimeStamp { get; set; }
        public double AverageValue { get; set; }
        public double HourlyTotal { get; set; }
    }
	
	/// <summary>
	/// A name and height pair with no change notification.
	/// </summary>
	public class ChartDummyData
    {
        public string Name { get; set; }
        public double Height { get; set; }
    }

    /// <summary>
    /// Adds an item index to the usual property-changed arguments, so a handler can tell which
    /// element of a collection raised the change.
    /// </summary>
    public class ItemPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        public int CollectionIndex { get; }

        public ItemPropertyChangedEventArgs(int index, string name) : base(name)
        {
            CollectionIndex = index;
        }

        /// <summary>
        /// Copies only PropertyName from the inner arguments; passing null args throws when its
        /// PropertyName is read.
        /// </summary>
        public ItemPropertyChangedEventArgs(int index, PropertyChangedEventArgs args) : this(index, args.PropertyName)
        {
        }
    }
	
	/// <summary>
	/// Base for the observable types here; derived setters route through SetProperty so that the
	/// comparison, the store and the notification happen in that order.
	/// </summary>
	public abstract class BindableBase : INotifyPropertyChanged
    {
        protected BindableBase() { }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling member's name when the argument is omitted, and
        /// with no subscribers the null-conditional call does nothing.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Checks if a property already matches a desired value.  Sets the property and
        /// notifies listeners only when necessary.
        /// </summary>
        /// <typeparam name="T">Type of the property.</typeparam>
        /// <param name="field">Reference to a property with both getter and setter.</param>
        /// <param name="value">Desired value for the property.</param>
        /// <param name="propertyName">Name of the property used to notify listeners.  This
        /// value is optional and can be provided automatically when invoked from compilers that
        /// support CallerMemberName.</param>
        /// <returns>True if the value was changed, false if the existing value matched the
        /// desired value.</returns>
        protected virtual bool SetProperty<T>(ref T field, T value,
            [CallerMemberName] string propertyName = null)
        {
            // object.Equals treats two nulls as equal and a null against a non-null as different,
            // so clearing an already-null string raises nothing; value types are boxed for the
            // comparison.
            if (object.Equals(field, value)) return false;
            // The field is written before the event is raised, so handlers that read the property
            // see the new value.
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
	
	/// <summary>
	/// MvvmCross messenger message carrying a SensorDetailsViewModel.SensorCommand alongside the
	/// sender passed to the MvxMessage base.
	/// </summary>
	public class SensorMessage : MvxMessage
    {
        /// <summary>
        /// Readonly, so it is set once in the constructor and cannot change afterwards.
        /// </summary>
        public readonly SensorDetailsViewModel.SensorCommand SensorCommand;
        public SensorMessage(object sender, SensorDetailsViewModel.SensorCommand sensorCommand)
            : base(sender)
        {
            SensorCommand = sensorCommand;
        }
    }
	
	/// <summary>
	/// Observable holder for one sample; all its settable properties notify through SetProperty,
	/// while DateTimeStamp is computed.
	/// </summary>
	public class SensorPlot : BindableBase
    {
        private int _points;
        public int Points
        {
            get
            {
                return _points;
            }

            set
            {
                SetProperty(ref _points, value);
            }
        }

        private int _unixTimeStamp;
        public int UnixTimeStamp
        {
            get
            {
                return _unixTimeStamp;
            }

            set
            {
                SetProperty(ref _unixTimeStamp, value);
            }
        }

        private DateTime _timeStamp;
        public DateTime TimeStamp
        {
            get
            {
                return _timeStamp;
            }

            set
            {
                SetProperty(ref _timeStamp, value);
            }
        }

        /// <summary>
        /// Computed from _unixTimeStamp on every read with no notification of its own; TimeStamp is
        /// stored independently and is not kept in step with UnixTimeStamp.
        /// </summary>
        public DateTime? DateTimeStamp
        {
            get
            {
                return DateTimeHelper.UnixTimeStampToDateTime(_unixTimeStamp);
            }
        }

        private double _currentValue;
        public double CurrentValue
        {
            get
            {
                // The stored value is read back through its own text and divided by ten, so a
                // stored 235 is returned as 23.5; if that parse fails the getter returns 0.
                double result;
                if (double.TryParse(_currentValue.ToString(), out result))
                {
                    return result / 10.000;
                }
                else
                {
                    return 0.000;
                }
            }

            // The setter stores the value unscaled, so assigning the getter's result back divides
            // it again on the next read: 23.5 would then read as 2.35.
            set
            {
                SetProperty(ref _currentValue, value);
            }
        }
    }
}
