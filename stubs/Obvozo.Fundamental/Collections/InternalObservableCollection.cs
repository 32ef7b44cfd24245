// Stand-in for Obvozo.Fundamental (no registry serves it): an observable collection that also
// reports the property changes of its items.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Obvozo.Fundamental.Collections
{
    public class ItemChangedEventArgs(object item, string propertyName) : PropertyChangedEventArgs(propertyName)
    {
        public object Item { get; } = item;
    }

    public class InternalObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Raised for every change: with NotifyCollectionChangedEventArgs for adds and removes, and
        /// with ItemChangedEventArgs for a property change of an item.
        /// </summary>
        public event EventHandler Changed;

        public event EventHandler<ItemChangedEventArgs> ItemChanged;

        public InternalObservableCollection()
        {
        }

        public InternalObservableCollection(IEnumerable<T> items) : base(items)
        {
            this.ForEach(Subscribe);
        }

        protected override void InsertItem(int index, T item)
        {
            Subscribe(item);
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, T item)
        {
            Unsubscribe(this[index]);
            Subscribe(item);
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            Unsubscribe(this[index]);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            this.ForEach(Unsubscribe);
            base.ClearItems();
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            Changed?.Invoke(this, e);
        }

        private void Subscribe(T item)
        {
            if (item is INotifyPropertyChanged notifying)
            {
                notifying.PropertyChanged += Item_PropertyChanged;
            }
        }

        private void Unsubscribe(T item)
        {
            if (item is INotifyPropertyChanged notifying)
            {
                notifying.PropertyChanged -= Item_PropertyChanged;
            }
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var args = new ItemChangedEventArgs(sender, e.PropertyName);
            ItemChanged?.Invoke(this, args);
            Changed?.Invoke(this, args);
        }
    }
}
