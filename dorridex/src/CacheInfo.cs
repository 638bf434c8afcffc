/*
 * Holds a cache fullness percentage for binding and raises PropertyChanged only when the value
 * really changes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace dorridex
{
    public class CacheInfo : INotifyPropertyChanged
    {
        private int _percentFull = 0;

        public CacheInfo()
        {
            _percentFull = 0;
        }

        public CacheInfo(int percentFull)
        {
            _percentFull = percentFull;
        }

        public int PercentFull
        {
            get
            {
                return _percentFull;
            }

            set
            {
                // Assigning the current value raises nothing, and no range check is made, so any
                // int is accepted.
                if (!_percentFull.Equals(value))
                {
                    _percentFull = value;
                    OnPropertyChanged("PercentFull");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // The handler is copied to a local, so a subscriber leaving between the null check and
            // the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;

            if(null != handler)
                handler(this, new PropertyChangedEventArgs(name));
            else
                System.Diagnostics.Debug.WriteLine("CacheInfo PropertyChangedEventHander is null!");
        }
    }
}
