using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.EventArgs;
using SELTEVIA.RemoteManager.Core.Pages;
using SELTEVIA.RemoteManager.Core.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace SELTEVIA.RemoteManager.Core.Tests
{
    public class DeviceListTests
    {
        [Fact]
        public void RefreshListsEachDeviceOnItsTabAndTappingAStationConnectsToIt()
        {
            var station = new StandInStation("SELTEVIAScan 01", -55);
            var app = new AppDriver(station, new StandInDevice("Kitchen speaker", -90));
            var refreshing = new List<bool>();
            // Records each value of IsRefreshing as it changes, so the test can check that the
            // refresh turned on once and then off once.
            app.ViewModel.PropertyChanged += (s, e) => { if (e.PropertyName == "IsRefreshing") refreshing.Add(app.ViewModel.IsRefreshing); };

            app.Refresh();

            Assert.Equal(new[] { true, false }, refreshing);
            Assert.Equal("Discover Devices", app.DeviceList.Title);
            var stations = AppDriver.List(app.DeviceList.Children[0]);
            var others = AppDriver.List(app.DeviceList.Children[1]);
            Assert.Equal("SELTEVIAScan Devices", app.DeviceList.Children[0].Title);
            // A station's row shows two labels: the name, then the device Id as text.
            Assert.Equal(new[] { "SELTEVIAScan 01", station.Id.ToString() }, AppDriver.Texts(AppDriver.Rows(stations).Single()));
            Assert.Equal("Kitchen speaker", AppDriver.Texts(AppDriver.Rows(others).Single())[0]);

            AppDriver.TapRow(stations, "SELTEVIAScan 01");

            var sensorPage = Assert.IsType<SensorListPage>(app.Navigation.CurrentPage);
            // A depth of two means the device list with the sensor page pushed on top.
            Assert.Equal(2, app.Navigation.StackDepth);
            Assert.Equal(new[] { "Sensors", "Logs" }, sensorPage.Children.Select(t => t.Title));
            // Connecting hands the station's transmit and receive characteristics to the shared
            // BluetoothProcessings statics, and it hands the station itself to the view model's
            // processing object.
            var processing = SensorListViewModel._bluetoothProcessing;
            Assert.Same(station.Tx, Common.BluetoothProcessings.TxCharacteristic);
            Assert.Same(station.Rx, Common.BluetoothProcessings.RxCharacteristic);
            Assert.Same(station, processing._device);
            var row = (DeviceListItemViewModel)AppDriver.Rows(stations).Single().BindingContext;
            Assert.True(row.IsConnected);

            // Returns to the list so that the row's context action can be reached.
            app.Navigation.PopAsync();
            var disconnect = AppDriver.Rows(stations).Single().ContextActions.Single(a => a.Text == "Disconnect");
            ((IMenuItemController)disconnect).Activate();

            Assert.False(row.IsConnected);
            Assert.Equal(DeviceState.Disconnected, station.State);
        }

        [Fact]
        public void StopSearchingShowsWhileAScanRunsAndEndsIt()
        {
            var app = new AppDriver(new StandInDevice("Kitchen speaker", -70), new StandInDevice("Car", -80));
            var stop = AppDriver.Descendants(app.DeviceList.Children[1]).OfType<Button>().Single(b => b.Text == "Stop Searching");
            var shown = false;
            // This handler runs on every discovery. It notes whether the stop button's container
            // is visible while the scan is going and then clicks stop.
            EventHandler<DeviceEventArgs> clickStop = (s, e) =>
            {
                shown = ((VisualElement)stop.Parent).IsVisible;
                ((IButtonController)stop).SendClicked();
            };
            AppDriver.Radio.DeviceDiscovered += clickStop;

            app.Refresh();
            // The radio is static, so the handler is removed to keep it out of later tests.
            AppDriver.Radio.DeviceDiscovered -= clickStop;

            Assert.True(shown);
            Assert.False(((VisualElement)stop.Parent).IsVisible);
            // Stop was clicked during the first discovery, so only the speaker is listed and the
            // second device never is.
            Assert.Equal("Kitchen speaker", AppDriver.Texts(AppDriver.Rows(AppDriver.List(app.DeviceList.Children[1])).Single())[0]);
        }

        [Fact]
        public void WithBluetoothOffTheBannerShowsTheStateAndNoScanStarts()
        {
            var app = new AppDriver(new StandInStation("SELTEVIAScan 01", -55));
            // The banner has no name, so it is found as the first StackLayout with a left padding
            // of 10.
            var banner = AppDriver.Descendants(app.DeviceList.Children[0]).OfType<StackLayout>().First(s => s.Padding.Left == 10);
            Assert.False(banner.IsVisible);

            AppDriver.Radio.State = BluetoothState.Off;
            app.Refresh();

            Assert.True(banner.IsVisible);
            Assert.Contains("Bluetooth is off", AppDriver.Texts(banner).Single());
            // With the radio off, no scan starts, so IsRefreshing never turns on and the list
            // stays empty.
            Assert.False(app.ViewModel.IsRefreshing);
            Assert.Empty(AppDriver.Rows(AppDriver.List(app.DeviceList.Children[0])));
        }

        [Fact]
        public void TappingADeviceThatIsNoStationToastsTheReasonAndOpensNothing()
        {
            var speaker = new StandInDevice("Kitchen speaker", -70);
            var app = new AppDriver(speaker);
            app.Refresh();

            // The toast stub writes its message to the console, so capturing the output shows
            // which toast was raised.
            var output = AppDriver.Console(() => AppDriver.TapRow(AppDriver.List(app.DeviceList.Children[1]), "Kitchen speaker"));

            Assert.Contains("Kitchen speaker is not a SELTEVIAScan station.", output);
            // The list page stays current, and the speaker is never connected.
            Assert.Same(app.DeviceList, app.Navigation.CurrentPage);
            Assert.Equal(DeviceState.Disconnected, speaker.State);
        }
    }
}
