using System;
using System.Globalization;
using SELTEVIA.RemoteManager.Core.Converters;
using SELTEVIA.RemoteManager.Core.Helpers;

namespace SELTEVIA.RemoteManager.Core.Models
{
    /// <summary>
    /// One sensor of a station, as the sensor list shows it. A computed property notifies when the
    /// property it is computed from changes.
    /// </summary>
    public class Sensor : BindableBase
    {
        /// <summary>
        /// Set false when a station's "{G" limits record arrives.
        /// </summary>
        public static bool shouldUpdate = true;

        private int _sensorIndex;
        public int SensorIndex
        {
            get { return _sensorIndex; }
            set
            {
                if (SetProperty(ref _sensorIndex, value))
                    OnPropertyChanged(nameof(SensorIndexPlusStatus));
            }
        }

        private string _serialNumber;
        public string SerialNumber
        {
            get { return _serialNumber; }
            set { SetProperty(ref _serialNumber, value); }
        }

        private string _name;
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        private string _sensorLabel;
        public string SensorLabel
        {
            get { return _sensorLabel; }
            set { SetProperty(ref _sensorLabel, value); }
        }

        private string _sensorImage;
        public string SensorImage
        {
            get { return _sensorImage; }
            set { SetProperty(ref _sensorImage, value); }
        }

        private string _sensorType;
        public string SensorType
        {
            get { return _sensorType; }
            set
            {
                if (SetProperty(ref _sensorType, value))
                    OnPropertyChanged(nameof(SensorUnitType));
            }
        }

        /// <summary>
        /// The codes AlarmStatusConverter and AlarmStatusLabelConverter read.
        /// </summary>
        private int _alarmStatus;
        public int AlarmStatus
        {
            get { return _alarmStatus; }
            set
            {
                if (SetProperty(ref _alarmStatus, value))
                    OnPropertyChanged(nameof(SensorIndexPlusStatus));
            }
        }

        private double _averageValue;
        public double AverageValue
        {
            get { return _averageValue; }
            set { SetProperty(ref _averageValue, value); }
        }

        /// <summary>
        /// Unix seconds; DateTimeStamp is the same time in local time.
        /// </summary>
        private int _timeStamp;
        public int TimeStamp
        {
            get { return _timeStamp; }
            set
            {
                if (SetProperty(ref _timeStamp, value))
                    OnPropertyChanged(nameof(DateTimeStamp));
            }
        }

        public DateTime DateTimeStamp
        {
            get { return DateTimeHelper.UnixTimeStampToDateTime(_timeStamp); }
        }

        /// <summary>
        /// As CachingEntity's: from SensorType, and empty when there is none.
        /// </summary>
        public string SensorUnitType
        {
            get
            {
                if (String.IsNullOrEmpty(_sensorType))
                    return "";
                return Models.SensorType.GetSensorTypeResult(_sensorType).SensorUnitType;
            }
        }

        /// <summary>
        /// The index and the alarm label, e.g. "3 High Alarm".
        /// </summary>
        public string SensorIndexPlusStatus
        {
            get { return $"{_sensorIndex} {new AlarmStatusLabelConverter().Convert(_alarmStatus, typeof(string), null, CultureInfo.InvariantCulture)}"; }
        }
    }
}
