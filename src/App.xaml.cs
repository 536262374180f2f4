using Plugin.BLE;
using SELTEVIA.RemoteManager.Core.Pages;
using SELTEVIA.RemoteManager.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SELTEVIA.RemoteManager.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        /// <summary>
        /// Starts on the device list; connecting to a station pushes its sensor list.
        /// </summary>
        public App()
        {
            InitializeComponent();

            MainPage = new NavigationPage(new DeviceListPage
            {
                BindingContext = new DeviceListViewModel(CrossBluetoothLE.Current)
            });
        }
    }
}
