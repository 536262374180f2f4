namespace SELTEVIA.RemoteManager.Core.ViewModels
{
    /// <summary>
    /// The sender of the commands published under "Outgoing", which BluetoothProcessings logs.
    /// </summary>
    public class SensorDetailsViewModel : BaseViewModel
    {
        /// <summary>
        /// The sensor-detail requests that the "J" records answer.
        /// </summary>
        public enum SensorCommand
        {
            Plot,
            Statistics,
            Limits
        }
    }
}
