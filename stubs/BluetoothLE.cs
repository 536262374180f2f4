// Stand-in for the Bluetooth LE plugin (Plugin.BLE) and the phone's radio: the members this project
// calls, and behind them a radio whose devices in range the host or a test adds. A StandInStation is
// a SELTEVIAScan station with the standard BLE UART service: it records each packet written to Tx and
// notifies on Rx only the fragments it is handed, while notifications are started.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE.Abstractions
{
    public enum BluetoothState { Unknown, Unavailable, Unauthorized, TurningOn, On, TurningOff, Off }

    /// <summary>
    /// This stub has only two states. Plugin.BLE's DeviceState also has Connecting and Limited,
    /// which this stub never reports.
    /// </summary>
    public enum DeviceState { Disconnected, Connected }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    /// <summary>
    /// Empty in this stub; Plugin.BLE's version carries the updated Characteristic.
    /// </summary>
    public class CharacteristicUpdatedEventArgs : System.EventArgs
    {
    }

    public class DeviceEventArgs : System.EventArgs
    {
        public IDevice Device { get; set; }
    }

    /// <summary>
    /// Empty in this stub; Plugin.BLE's version carries the old and the new state.
    /// </summary>
    public class BluetoothStateChangedArgs : System.EventArgs
    {
    }
}

namespace Plugin.BLE.Abstractions.Contracts
{
    public interface IBluetoothLE
    {
        BluetoothState State { get; }
        bool IsOn { get; }
        IAdapter Adapter { get; }
        event EventHandler<BluetoothStateChangedArgs> StateChanged;
    }

    public interface IAdapter
    {
        event EventHandler<DeviceEventArgs> DeviceDiscovered;
        Task StartScanningForDevicesAsync();
        Task StopScanningForDevicesAsync();
        Task ConnectToDeviceAsync(IDevice device);
        Task DisconnectDeviceAsync(IDevice device);
    }

    public interface IDevice
    {
        Guid Id { get; }
        string Name { get; }
        int Rssi { get; }
        DeviceState State { get; }
        Task<IService> GetServiceAsync(Guid id);
    }

    public interface IService
    {
        Task<ICharacteristic> GetCharacteristicAsync(Guid id);
    }

    public interface ICharacteristic
    {
        byte[] Value { get; }
        event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;
        Task<bool> WriteAsync(byte[] data);
        Task StartUpdatesAsync();
        Task StopUpdatesAsync();
    }
}

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current { get; } = new StandInRadio();
    }

    /// <summary>The phone's radio and its adapter. A scan discovers each device in range once, then ends.</summary>
    public class StandInRadio : IBluetoothLE, IAdapter
    {
        BluetoothState _state = BluetoothState.On;
        bool _scanning;

        public List<StandInDevice> InRange { get; } = new List<StandInDevice>();
        public bool IsOn => State == BluetoothState.On;
        public IAdapter Adapter => this;
        public event EventHandler<BluetoothStateChangedArgs> StateChanged;
        public event EventHandler<DeviceEventArgs> DeviceDiscovered;

        public BluetoothState State
        {
            get { return _state; }
            set
            {
                _state = value;
                StateChanged?.Invoke(this, new BluetoothStateChangedArgs());
            }
        }

        /// <summary>
        /// Runs synchronously in a single pass. Plugin.BLE's scan runs until the adapter's scan
        /// timeout or until it is stopped.
        /// </summary>
        public Task StartScanningForDevicesAsync()
        {
            _scanning = true;
            foreach (var device in InRange.ToList())
            {
                if (!_scanning) break;
                DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = device });
            }
            _scanning = false;
            return Task.CompletedTask;
        }

        public Task StopScanningForDevicesAsync()
        {
            _scanning = false;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only sets State and never fails; Plugin.BLE connects over the radio and throws when the
        /// connection cannot be made.
        /// </summary>
        public Task ConnectToDeviceAsync(IDevice device)
        {
            ((StandInDevice)device).State = DeviceState.Connected;
            return Task.CompletedTask;
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            ((StandInDevice)device).State = DeviceState.Disconnected;
            return Task.CompletedTask;
        }
    }

    /// <summary>A device in range with no UART service.</summary>
    public class StandInDevice : IDevice
    {
        public StandInDevice(string name, int rssi) { Name = name; Rssi = rssi; }
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; }
        public int Rssi { get; }
        public DeviceState State { get; set; }
        public virtual Task<IService> GetServiceAsync(Guid id) => Task.FromResult<IService>(null);
    }

    /// <summary>A SELTEVIAScan station: the UART service, Tx written by the phone, Rx notified by the station.</summary>
    public class StandInStation : StandInDevice, IService
    {
        public static readonly Guid UartServiceId = Guid.Parse("6E400001-B5A3-F393-E0A9-E50E24DCCA9E");
        public static readonly Guid UartTxId = Guid.Parse("6E400002-B5A3-F393-E0A9-E50E24DCCA9E");
        public static readonly Guid UartRxId = Guid.Parse("6E400003-B5A3-F393-E0A9-E50E24DCCA9E");

        public StandInStation(string name, int rssi) : base(name, rssi)
        {
            Tx = new StandInCharacteristic(this);
            Rx = new StandInCharacteristic(this);
        }

        public StandInCharacteristic Tx { get; }
        public StandInCharacteristic Rx { get; }

        public override Task<IService> GetServiceAsync(Guid id) => Task.FromResult<IService>(id == UartServiceId ? this : null);

        public Task<ICharacteristic> GetCharacteristicAsync(Guid id) =>
            Task.FromResult<ICharacteristic>(id == UartTxId ? Tx : id == UartRxId ? Rx : null);

        /// <summary>The station sends one fragment on Rx.</summary>
        public void Notify(string fragment) => Rx.Notify(fragment);
    }

    public class StandInCharacteristic : ICharacteristic
    {
        readonly StandInDevice _device;
        bool _updating;

        public StandInCharacteristic(StandInDevice device) { _device = device; }

        public byte[] Value { get; private set; } = new byte[0];
        /// <summary>Every packet written, as text.</summary>
        public List<string> Written { get; } = new List<string>();
        public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        public Task<bool> WriteAsync(byte[] data)
        {
            if (_device.State != DeviceState.Connected)
                throw new InvalidOperationException($"{_device.Name} is not connected");
            Written.Add(Encoding.UTF8.GetString(data));
            return Task.FromResult(true);
        }

        /// <summary>
        /// Only sets a flag; Plugin.BLE turns on notifications at the device.
        /// </summary>
        public Task StartUpdatesAsync()
        {
            _updating = true;
            return Task.CompletedTask;
        }

        public Task StopUpdatesAsync()
        {
            _updating = false;
            return Task.CompletedTask;
        }

        public void Notify(string fragment)
        {
            if (!_updating) return;
            Value = Encoding.UTF8.GetBytes(fragment);
            ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs());
        }
    }
}
