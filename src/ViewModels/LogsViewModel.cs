/*
 * Declares a view model deriving from BaseViewModel whose only added member is an empty
 * parameterless constructor.
 */
namespace SELTEVIA.RemoteManager.Core.ViewModels
{
    public class LogsViewModel : BaseViewModel
    {
        public LogsViewModel()
		{
           
        }

      }
}
