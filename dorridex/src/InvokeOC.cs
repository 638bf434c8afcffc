using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Threading;

namespace dorridex
{
    /// <summary>
    /// An ObservableCollection that raises its changes on the thread of the dispatcher it was
    /// made on, so that a list bound to it may be changed from a background thread.
    /// </summary>
    public class InvokeOC<T> : ObservableCollection<T>
    {
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_dispatcher.CheckAccess())
                base.OnCollectionChanged(e);
            else
                _dispatcher.Invoke(DispatcherPriority.Normal, new Action<NotifyCollectionChangedEventArgs>(base.OnCollectionChanged), e);
        }
    }
}
