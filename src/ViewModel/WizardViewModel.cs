using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using CaldeNex.Command;
using CaldeNex.Model;

namespace CaldeNex.ViewModel
{
    /// <summary>
    /// The wizard: its pages in order, the current one, and the commands that move on or close.
    /// </summary>
    public class WizardViewModel : INotifyPropertyChanged
    {
        private readonly FirmwareUpdater _firmwareUpdater;
        private readonly ReadOnlyCollection<WizardPageViewModelBase> _pages;
        private WizardPageViewModelBase _currentPage;
        private RelayCommand _moveNextCommand;
        private RelayCommand _cancelCommand;

        public WizardViewModel(FirmwareUpdater firmwareUpdater)
        {
            _firmwareUpdater = firmwareUpdater;

            List<WizardPageViewModelBase> pages = new List<WizardPageViewModelBase>();
            pages.Add(new LanguagePageViewModel(firmwareUpdater, this));
            pages.Add(new DriverInstallPageViewModel(firmwareUpdater));
            pages.Add(new VersionCheckPageViewModel(firmwareUpdater));
            pages.Add(new UpdatePageViewModel(firmwareUpdater));
            pages.Add(new EndPageViewModel(firmwareUpdater));
            _pages = new ReadOnlyCollection<WizardPageViewModelBase>(pages);

            CurrentPage = _pages[0];
        }

        /// <summary>
        /// Raised by Finish on the last page and by Cancel.
        /// </summary>
        public event EventHandler RequestClose;

        public ReadOnlyCollection<WizardPageViewModelBase> Pages
        {
            get { return _pages; }
        }

        public WizardPageViewModelBase CurrentPage
        {
            get { return _currentPage; }
            private set
            {
                if (value == _currentPage)
                {
                    return;
                }

                if (_currentPage != null)
                {
                    _currentPage.OnPageExit();
                    _currentPage.IsCurrentPage = false;
                }

                _currentPage = value;
                _currentPage.IsCurrentPage = true;
                _currentPage.OnPageEnter();

                OnPropertyChanged("CurrentPage");
                OnPropertyChanged("IsOnLastPage");
            }
        }

        public bool IsOnLastPage
        {
            get { return _pages.IndexOf(_currentPage) == _pages.Count - 1; }
        }

        public ICommand MoveNextCommand
        {
            get
            {
                if (_moveNextCommand == null)
                {
                    _moveNextCommand = new RelayCommand(() => MoveToNextPage(), () => CanMoveToNextPage);
                }
                return _moveNextCommand;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new RelayCommand(() => OnRequestClose(), () => true);
                }
                return _cancelCommand;
            }
        }

        /// <summary>
        /// Page titles come from the translated strings, so they are read again after a language
        /// change.
        /// </summary>
        public void UpdatePageTitles()
        {
            foreach (WizardPageViewModelBase page in _pages)
            {
                page.UpdateTitle();
            }
        }

        private bool CanMoveToNextPage
        {
            get { return _currentPage.IsValidPage() && !_firmwareUpdater.Busy; }
        }

        private void MoveToNextPage()
        {
            if (IsOnLastPage)
            {
                OnRequestClose();
            }
            else
            {
                CurrentPage = _pages[_pages.IndexOf(_currentPage) + 1];
            }
        }

        private void OnRequestClose()
        {
            EventHandler handler = RequestClose;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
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
