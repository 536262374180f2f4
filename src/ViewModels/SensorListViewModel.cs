using SELTEVIA.RemoteManager.Core.Common;
using SELTEVIA.RemoteManager.Core.Helpers;
using SELTEVIA.RemoteManager.Core.Models;

namespace SELTEVIA.RemoteManager.Core.ViewModels
{
    /// <summary>
    /// The sensors of the connected station, as held in the station cache.
    /// </summary>
    public class SensorListViewModel : BaseViewModel
    {
        /// <summary>
        /// The packet processing of the connected station: set by the connect, read by LogsPage.
        /// </summary>
        public static BluetoothProcessings _bluetoothProcessing;

        public FullyObservableCollection<Sensor> Sensors
        {
            get { return CachingEntity.cache.SensorCollection; }
        }
    }
}
