/*
 * Scans with the Bluetooth adapter, puts each discovered device into one of two lists by its name,
 * and connects to the device whose row is selected. A refresh clears both lists, and the adapter's
 * DeviceDiscovered event fills them until the scan ends. Selecting a row starts ConnectAsync
 * without waiting for it. ConnectAsync looks up the UART service, stores a BluetoothProcessings
 * for the station in SensorListViewModel's static field, pushes the sensor list and then clears
 * the selection. IsStateOn and StateText are read live from the radio.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Core.ViewModels;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using SELTEVIA.RemoteManager.Core.Common;
using SELTEVIA.RemoteManager.Core.Extensions;
using SELTEVIA.RemoteManager.Core.Pages;
using Xamarin.Forms;

namespace SELTEVIA.RemoteManager.Core.ViewModels
{
    /// <summary>
    /// Scans for devices, lists SELTEVIAScan stations apart from every other device, and connects
    /// to the one the user taps.
    /// </summary>
    public class DeviceListViewModel : BaseViewModel
    {
        // The standard BLE UART service of a station: the phone writes to Tx, the station notifies on Rx.
        private static readonly Guid UartServiceId = Guid.Parse("6E400001-B5A3-F393-E0A9-E50E24DCCA9E");
        private static readonly Guid UartTxId = Guid.Parse("6E400002-B5A3-F393-E0A9-E50E24DCCA9E");
        private static readonly Guid UartRxId = Guid.Parse("6E400003-B5A3-F393-E0A9-E50E24DCCA9E");

        private readonly IBluetoothLE _bluetoothLe;
        private readonly IAdapter _adapter;
        private bool _isRefreshing;
        private DeviceListItemViewModel _selectedDevice;

        public DeviceListViewModel(IBluetoothLE bluetoothLe)
        {
            _bluetoothLe = bluetoothLe;
            _adapter = bluetoothLe.Adapter;
            // IsStateOn and StateText hold no value of their own, so both must be announced for
            // their bindings to read the new radio state.
            _bluetoothLe.StateChanged += (sender, e) =>
            {
                RaisePropertyChanged(() => IsStateOn);
                RaisePropertyChanged(() => StateText);
            };
            // Scan results arrive only through this handler, one device per event.
            _adapter.DeviceDiscovered += Adapter_DeviceDiscovered;

            RefreshCommand = new MvxCommand(async () => await ScanForDevicesAsync());
            StopScanCommand = new MvxCommand(async () =>
            {
                // Ends the scan early; ScanForDevicesAsync also clears IsRefreshing when its own
                // await returns.
                await _adapter.StopScanningForDevicesAsync();
                IsRefreshing = false;
            });
            DisconnectCommand = new MvxCommand<DeviceListItemViewModel>(async device =>
            {
                // Update re-announces IsConnected after the adapter call, so the row shows the new
                // state.
                await _adapter.DisconnectDeviceAsync(device.Device);
                device.Update();
            });
        }

        /// <summary>
        /// The stations, on the "SELTEVIAScan Devices" tab.
        /// </summary>
        public ObservableCollection<DeviceListItemViewModel> SystemDevices { get; } = new ObservableCollection<DeviceListItemViewModel>();

        /// <summary>
        /// Every other device, on the "All Other Devices" tab.
        /// </summary>
        public ObservableCollection<DeviceListItemViewModel> Devices { get; } = new ObservableCollection<DeviceListItemViewModel>();

        public IMvxCommand RefreshCommand { get; }
        public IMvxCommand StopScanCommand { get; }
        public IMvxCommand DisconnectCommand { get; }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                // Announced on every set, even when the value has not changed.
                _isRefreshing = value;
                RaisePropertyChanged(() => IsRefreshing);
            }
        }

        public bool IsStateOn
        {
            get { return _bluetoothLe.IsOn; }
        }

        public string StateText
        {
            get
            {
                // BluetoothState.Unknown and any value not listed fall through to the last return.
                switch (_bluetoothLe.State)
                {
                    case BluetoothState.Unavailable:
                        return "Bluetooth is not available on this phone.";
                    case BluetoothState.Unauthorized:
                        return "The app may not use Bluetooth.";
                    case BluetoothState.TurningOn:
                        return "Bluetooth is turning on...";
                    case BluetoothState.On:
                        return "Bluetooth is on.";
                    case BluetoothState.TurningOff:
                        return "Bluetooth is turning off...";
                    case BluetoothState.Off:
                        return "Bluetooth is off. Turn it on to find stations.";
                }
                return "Bluetooth state unknown.";
            }
        }

        /// <summary>
        /// Setting a row connects to its device.
        /// </summary>
        public DeviceListItemViewModel SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                // Both tabs' lists are bound to this; each passes the other's choice back.
                if (_selectedDevice == value) return;
                _selectedDevice = value;
                RaisePropertyChanged(() => SelectedDevice);
                // ConnectAsync's finally block sets null here, and clearing the selection must not
                // start a connect.
                if (value != null)
                {
                    // Not awaited, so the setter returns at once; ConnectAsync catches its own
                    // failures.
                    _ = ConnectAsync(value);
                }
            }
        }

        private async Task ScanForDevicesAsync()
        {
            // Does nothing while the radio is off or a scan is still running, so a second refresh
            // cannot clear the lists in the middle of a scan.
            if (!IsStateOn || IsRefreshing) return;

            // Each scan starts empty, so a device that has left range since the last scan drops
            // off the lists.
            SystemDevices.Clear();
            Devices.Clear();
            IsRefreshing = true;
            await _adapter.StartScanningForDevicesAsync();
            IsRefreshing = false;
        }

        private void Adapter_DeviceDiscovered(object sender, DeviceEventArgs e)
        {
            var device = new DeviceListItemViewModel(e.Device);
            // The name is matched anywhere in it and in any case: "seltevIAscan 01" goes to
            // SystemDevices. A device with no name counts as "" and goes to Devices.
            if ((e.Device.Name ?? "").IndexOf("SELTEVIAScan", StringComparison.OrdinalIgnoreCase) >= 0)
                SystemDevices.Add(device);
            else
                Devices.Add(device);
        }

        /// <summary>
        /// Opens the station's sensor list on its UART service. A device that cannot be used as a
        /// station is disconnected again and the user is told why.
        /// </summary>
        private async Task ConnectAsync(DeviceListItemViewModel device)
        {
            try
            {
                await _adapter.ConnectToDeviceAsync(device.Device);
                var service = await device.Device.GetServiceAsync(UartServiceId);
                // A device without the UART service is not a station. Throwing sends it to the
                // catch block, which disconnects it and shows this message.
                if (service == null)
                    throw new InvalidOperationException($"{device.Name} is not a SELTEVIAScan station.");

                var tx = await service.GetCharacteristicAsync(UartTxId);
                var rx = await service.GetCharacteristicAsync(UartRxId);
                // Stored before the push because the station's link is taken from this static
                // field; a later connect replaces it.
                SensorListViewModel._bluetoothProcessing = new BluetoothProcessings(tx, rx) { _device = device.Device };
                device.Update();
                await Application.Current.MainPage.Navigation.PushAsync(new SensorListPage());
            }
            catch (Exception ex)
            {
                // Any exception from the connect, the lookups or the navigation lands here, and
                // the device is disconnected whichever step failed.
                await _adapter.DisconnectDeviceAsync(device.Device);
                device.Update();
                UserDialogs.Instance.ErrorToast("Connection failed", ex.Message, TimeSpan.FromSeconds(5));
            }
            finally
            {
                // Runs after success and failure alike. Without it, the equality check in the
                // setter would ignore a second selection of the same row.
                SelectedDevice = null;
            }
        }
    }
}
