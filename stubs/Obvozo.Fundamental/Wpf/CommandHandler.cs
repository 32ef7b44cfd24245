// Stand-in for Obvozo.Fundamental (no registry serves it): commands for bindings.
using System.Windows.Input;

namespace Obvozo.Fundamental.Wpf
{
    public class CommandHandler<T>(Action<T> execute, Func<bool> canExecute = null) : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => canExecute?.Invoke() ?? true;

        public void Execute(object parameter) => execute((T)parameter);

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public class CommandHandler(Action execute, Func<bool> canExecute = null) : CommandHandler<object>(p => execute(), canExecute)
    {
    }
}
