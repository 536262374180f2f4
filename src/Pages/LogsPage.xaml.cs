/*
 * Lists the shared Bluetooth processor's data packets and, on a button press, copies them as
 * newline-separated text to the clipboard, then opens a mail composer with a timestamped subject.
 */
using System;
using System.Text;
using SELTEVIA.RemoteManager.Core.ViewModels;
using Plugin.Clipboard;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SELTEVIA.RemoteManager.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogsPage : ContentPage
    {
        StringBuilder sb = new StringBuilder();

        public LogsPage()
        {
            InitializeComponent();

            lst.ItemsSource = SensorListViewModel._bluetoothProcessing.DataPackets;
        }

        protected override void OnDisappearing()
        {
            
        }

        void Button_Clicked(object sender, EventArgs e)
        {
            // The builder is a reused field, so clearing it keeps text from earlier presses out of
            // the copy.
            sb.Clear();
            foreach (var x in SensorListViewModel._bluetoothProcessing.DataPackets)
            {
                sb.Append(x);
                sb.Append("\n");
            }

            CrossClipboard.Current.SetText(sb.ToString());

            // The recipient and body are empty strings, so the logs reach only the clipboard and
            // not the message.
            Device.OpenUri(new Uri(string.Format("mailto:{0}?subject={1}&body={2}", "", " Logs Summary    " + DateTime.Now.ToString(), "")));

        }
    }
}
