/*
 * Builds the XAML-defined page and binds it to a new LogsFromFileViewModel, which supplies
 * whatever the page displays.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SELTEVIA.RemoteManager.Core.ViewModels;

namespace SELTEVIA.RemoteManager.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogsFromFile : ContentPage
    {
        public LogsFromFile()
        {
            InitializeComponent();
            this.BindingContext = new LogsFromFileViewModel();
        }
    }
}
