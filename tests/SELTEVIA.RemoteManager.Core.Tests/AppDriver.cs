using Plugin.BLE;
using Plugin.BLE.Abstractions;
using SELTEVIA.RemoteManager.Core;
using SELTEVIA.RemoteManager.Core.Common;
using SELTEVIA.RemoteManager.Core.Models;
using SELTEVIA.RemoteManager.Core.Pages;
using SELTEVIA.RemoteManager.Core.ViewModels;
using Xamarin.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SELTEVIA.RemoteManager.Core.Tests
{
    /// <summary>
    /// Starts the App on the phone stand-in as the host does, then taps as a user would.
    /// </summary>
    public class AppDriver
    {
        /// <summary>
        /// Static initializers run in textual order, so the phone is installed before the radio is
        /// read and before any App is built.
        /// </summary>
        public static readonly StandIn.Phone Phone = StandIn.Phone.Install();
        public static readonly StandInRadio Radio = (StandInRadio)CrossBluetoothLE.Current;

        public AppDriver(params StandInDevice[] inRange)
        {
            // The radio is shared, so devices from an earlier test are cleared before this test's
            // devices are added.
            Radio.InRange.Clear();
            Radio.InRange.AddRange(inRange);
            Radio.State = BluetoothState.On;
            // These statics survive across App instances, so they are reset here to stop one
            // test's connection data or sensor state from leaking into the next.
            CachingEntity.cache = new CachingEntity();
            BluetoothProcessings.FunctionsToLoad = null;
            BluetoothProcessings.StartFullSensorValueRecord = false;
            BluetoothProcessings.FullSensorValue.Clear();
            Sensor.shouldUpdate = true;
            // The cast throws if the App's main page is not a NavigationPage.
            Navigation = (NavigationPage)new App().MainPage;
        }

        public NavigationPage Navigation { get; }
        public DeviceListPage DeviceList => (DeviceListPage)Navigation.RootPage;
        public DeviceListViewModel ViewModel => (DeviceListViewModel)DeviceList.BindingContext;

        /// <summary>
        /// Single throws unless exactly one toolbar item has this text. Activate runs the item as a
        /// tap would.
        /// </summary>
        public void Refresh() =>
            ((IMenuItemController)DeviceList.ToolbarItems.Single(t => t.Text == "Refresh Devices")).Activate();

        /// <summary>Refreshes, taps the station's row and returns the page that opens.</summary>
        public SensorListPage Connect(StandInStation station)
        {
            Refresh();
            // The first tab holds the stations, so the station's row is looked for there. The tap
            // pushes the sensor page, which is then read back as the current page.
            TapRow(List(DeviceList.Children[0]), station.Name);
            return (SensorListPage)Navigation.CurrentPage;
        }

        public static void TapRow(ListView list, string text) =>
            list.SelectedItem = Rows(list).First(row => Texts(row).Contains(text)).BindingContext;

        public static ListView List(Element page) => Descendants(page).OfType<ListView>().First();

        public static List<Cell> Rows(ListView list) =>
            Enumerable.Range(0, list.TemplatedItems.Count).Select(i => list.TemplatedItems[i]).ToList();

        public static IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Descendants));

        /// <summary>What a row or view shows as text.</summary>
        public static List<string> Texts(Element element) => element is TextCell cell
            ? new List<string> { cell.Text }
            : Descendants(element is ViewCell viewCell ? viewCell.View : element).OfType<Label>().Select(l => l.Text?.Trim()).ToList();

        /// <summary>Runs the action with the console's output captured, and returns that output.</summary>
        public static string Console(Action action, bool error = false)
        {
            var writer = new StringWriter();
            var old = error ? System.Console.Error : System.Console.Out;
            // The flag picks whether the error stream or the output stream is swapped.
            if (error) System.Console.SetError(writer); else System.Console.SetOut(writer);
            // The finally block puts the old writer back even if the action throws. In that case
            // the exception propagates and no output is returned.
            try { action(); }
            finally { if (error) System.Console.SetError(old); else System.Console.SetOut(old); }
            return writer.ToString();
        }
    }
}
