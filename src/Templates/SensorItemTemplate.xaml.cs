/*
 * Code-behind for a Xamarin.Forms view whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SELTEVIA.RemoteManager.Core.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SensorItemTemplate : ContentView
    {
        public SensorItemTemplate()
        {
            // Builds the XAML-declared child elements; they are unavailable before this runs.
            InitializeComponent();
        }
    }
}
