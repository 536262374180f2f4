/*
 * Holds two bindable flags, a busy state and a first-run state, each kept in a private field and
 * written only through the base class's SetProperty.
 */
using Acr.UserDialogs;
using MvvmCross.Core.ViewModels;
using SELTEVIA.RemoteManager.Core.Models;
using Xamarin.Forms;

namespace SELTEVIA.RemoteManager.Core.ViewModels
{
    public class SettingsViewModel : BindableBase
    {
        private bool _isBusy;
        private bool _isFirstRun;

        public SettingsViewModel()
        {
        }

        public bool IsFirstRun
        {
            get { return _isFirstRun; }
            // The property name is passed as a string literal, so renaming the property means
            // changing this string too.
            set { SetProperty(ref _isFirstRun, value, "IsFirstRun"); }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value, "IsBusy"); }
        }
    }
}
