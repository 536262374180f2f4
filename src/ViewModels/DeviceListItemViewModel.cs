using System;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;

namespace SELTEVIA.RemoteManager.Core.ViewModels
{
    /// <summary>
    /// One row of the device list.
    /// </summary>
    public class DeviceListItemViewModel : BaseViewModel
    {
        public DeviceListItemViewModel(IDevice device)
        {
            Device = device;
        }

        public IDevice Device { get; }

        public Guid Id
        {
            get { return Device.Id; }
        }

        public string Name
        {
            get { return Device.Name; }
        }

        public int Rssi
        {
            get { return Device.Rssi; }
        }

        public bool IsConnected
        {
            get { return Device.State == DeviceState.Connected; }
        }

        /// <summary>
        /// Tells the row that the device was connected or disconnected.
        /// </summary>
        public void Update()
        {
            RaisePropertyChanged(() => IsConnected);
        }
    }
}
