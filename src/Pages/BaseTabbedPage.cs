using Xamarin.Forms;

namespace SELTEVIA.RemoteManager.Core.Pages
{
    /// <summary>
    /// The base of the app's tabbed pages.
    /// </summary>
    public class BaseTabbedPage : TabbedPage
    {
    }
}
