// Stand-in for MvvmCross: the view model base, its commands and the messenger's message base, with
// the members this project calls.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace MvvmCross.Core.ViewModels
{
    public abstract class MvxViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged<T>(Expression<Func<T>> property) =>
            RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);

        public void RaisePropertyChanged([CallerMemberName] string whichProperty = "") =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(whichProperty));
    }

    public interface IMvxCommand : ICommand
    {
        void Execute();
    }

    public class MvxCommand : IMvxCommand
    {
        readonly Action _execute;

        public MvxCommand(Action execute) { _execute = execute; }

        /// <summary>
        /// The stub drops every handler added here and has no way to raise the event, so nothing is
        /// ever told that CanExecute changed; MvvmCross's own MvxCommand keeps the handlers and
        /// raises the event when asked.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object parameter) => true;
        public void Execute(object parameter) => _execute();
        public void Execute() => _execute();
    }

    public class MvxCommand<T> : IMvxCommand
    {
        readonly Action<T> _execute;

        public MvxCommand(Action<T> execute) { _execute = execute; }

        public event EventHandler CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object parameter) => true;
        public void Execute(object parameter) => _execute((T)parameter);
        public void Execute() => _execute(default(T));
    }
}

namespace MvvmCross.Plugins.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender) { }
    }
}
