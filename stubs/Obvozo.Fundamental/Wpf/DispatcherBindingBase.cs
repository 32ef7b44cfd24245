// Stand-in for Obvozo.Fundamental (no registry serves it): a bindable object that runs work on the
// dispatcher it was created on.
using System.Windows.Threading;

namespace Obvozo.Fundamental.Wpf
{
    public abstract class DispatcherBindingBase : BindingBase
    {
        private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

        protected void InvokeIfRequired(Action action)
        {
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }
    }
}
