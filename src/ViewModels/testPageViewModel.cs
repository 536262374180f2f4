/*
 * An empty MvvmCross view model with only a parameterless constructor and no state or commands.
 */
using MvvmCross.Core.ViewModels;
using Xamarin.Forms;
using SELTEVIA.RemoteManager.Core.Models;

namespace SELTEVIA.RemoteManager.Core.ViewModels
{
    public class testPageViewModel : MvxViewModel
    {
		
        public testPageViewModel()
        {
        }
    }
}
