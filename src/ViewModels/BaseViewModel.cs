using MvvmCross.Core.ViewModels;

namespace SELTEVIA.RemoteManager.Core.ViewModels
{
    /// <summary>
    /// The base of the app's view models.
    /// </summary>
    public class BaseViewModel : MvxViewModel
    {
        public BaseViewModel()
        {
        }
    }
}
