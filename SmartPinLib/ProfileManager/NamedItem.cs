using System.ComponentModel;

namespace Intel.SmartPinLib.ProfileManager
{
    /// <summary>
    /// A profile or an application item, whose name the lists show and follow when it is renamed.
    /// </summary>
    public abstract class NamedItem : INotifyPropertyChanged
    {
        private string _name;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Name"));
            }
        }
    }
}
