/*
 * Tabbed page whose constructor loads its XAML layout and adds a primary toolbar button that runs
 * the bound view model's refresh command.
 */
namespace SELTEVIA.RemoteManager.Core.Pages
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;


    public partial class DeviceListPage : BaseTabbedPage
    {
        public static bool shouldLoadSensorsAgain = true;

        /// <summary>
        /// The toolbar action casts BindingContext only when tapped, so by then it must be a
        /// DeviceListViewModel or the cast throws.
        /// </summary>
        public DeviceListPage()
        {
            this.InitializeComponent();

            // Refresh Devices
            this.ToolbarItems.Add(new ToolbarItem(
                "Refresh Devices",
                "nav_RefreshDevices.png",
                () =>
                {
                    ((ViewModels.DeviceListViewModel)this.BindingContext).RefreshCommand.Execute();
                },
                ToolbarItemOrder.Primary,
                0));
        }
    }
}
