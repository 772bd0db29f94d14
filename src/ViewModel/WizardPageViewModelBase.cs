/*
 * Base class for every wizard page view model, giving each page the shared FirmwareUpdater and a
 * change-notified IsCurrentPage flag. Subclasses supply the title and the validation, enter and
 * exit hooks, which the wizard calls as it moves between pages.
 */
using System.ComponentModel;
using CaldeNex.Model;

namespace CaldeNex.ViewModel
{
    public abstract class WizardPageViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// All pages get the same updater instance through the constructor, so state set on one
        /// page is seen by the others.
        /// </summary>
        private readonly FirmwareUpdater _firmwareUpdater;
        // ReSharper disable once InconsistentNaming
        private bool _isCurrentPage;

        /// <summary>
        /// UpdateTitle raises the change for this title, for use when its text depends on something
        /// such as the language.
        /// </summary>
        public abstract string PageTitle { get; }

        internal abstract bool IsValidPage();
        internal abstract void OnPageEnter();
        internal abstract void OnPageExit();

        protected WizardPageViewModelBase(FirmwareUpdater firmwareUpdater)
        {
            _firmwareUpdater = firmwareUpdater;
        }

        public FirmwareUpdater FirmwareUpdater
        {
            get
            {
                return _firmwareUpdater;
            }
        }

        /// <summary>
        /// Virtual so a page can react when it becomes current; the event is raised only on a real
        /// change.
        /// </summary>
        public virtual bool IsCurrentPage
        {
            get
            {
                return _isCurrentPage;
            }
            set
            {
                if (value != _isCurrentPage)
                {
                    _isCurrentPage = value;
                    OnPropertyChanged("IsCurrentPage");
                }
            }
        }

        public void UpdateTitle()
        {
            OnPropertyChanged("PageTitle");
        }

        #region INotifyPropertyChanged Members

        ///<summary>
        ///Occurs when a property value changes.
        ///</summary>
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
