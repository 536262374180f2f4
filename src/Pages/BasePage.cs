using Xamarin.Forms;

namespace SELTEVIA.RemoteManager.Core.Pages
{
    /// <summary>
    /// The base of the app's content pages and tabs.
    /// </summary>
    public class BasePage : ContentPage
    {
    }
}
