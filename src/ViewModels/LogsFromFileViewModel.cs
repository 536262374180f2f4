/*
 * Declares an MvvmCross view model that adds no state or behavior of its own.
 */
using MvvmCross.Core.ViewModels;

namespace SELTEVIA.RemoteManager.Core.ViewModels
{
    public class LogsFromFileViewModel : MvxViewModel
	{
        public LogsFromFileViewModel ()
        {
          
        }

    }
}
