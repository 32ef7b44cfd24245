// Stand-in for Obvozo.Fundamental (no registry serves it): base class for bindable objects.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Obvozo.Fundamental
{
    public abstract class BindingBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Sets the field and raises PropertyChanged when the value differs; returns whether it did.
        /// </summary>
        protected bool SetAndRaise<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
