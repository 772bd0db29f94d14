using System.ComponentModel;

namespace CaldeNex.ViewModel
{
    /// <summary>
    /// One choice among several, shown by its name and selected through IsSelected.
    /// </summary>
    public class OptionViewModel<T> : INotifyPropertyChanged
    {
        private readonly string _displayName;
        private readonly T _value;
        private bool _isSelected;

        public OptionViewModel(string displayName, T value)
        {
            _displayName = displayName;
            _value = value;
        }

        public string DisplayName
        {
            get { return _displayName; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value == _isSelected)
                {
                    return;
                }

                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public T GetValue()
        {
            return _value;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
