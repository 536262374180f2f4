/*
 * Code-behind for a Xamarin.Forms content page whose constructor only loads its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace SELTEVIA.RemoteManager.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class testPage : ContentPage
    {
        public testPage()
        {
            InitializeComponent();
        }
    }
}
