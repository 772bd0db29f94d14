using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CaldeNex.Command;
using CaldeNex.Model;

namespace CaldeNex.ViewModel
{
    /// <summary>
    /// Wizard page that checks for the USB virtual COM port driver and installs it on a thread-pool
    /// thread when it is missing.
    /// </summary>
    public class DriverInstallPageViewModel : WizardPageViewModelBase
    {
        private RelayCommand _installCommand;
        private string _installMessage = String.Empty;
        private string _installNote = String.Empty;
        private Visibility _installProgressVisibility = Visibility.Hidden;

        /// <summary>
        /// Captured at construction so the worker thread can post command requery back to the UI
        /// thread; the view model must therefore be created on the UI thread.
        /// </summary>
        private Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        public DriverInstallPageViewModel(FirmwareUpdater firmwareUpdater) : base(firmwareUpdater)
        {
        }

        public override string PageTitle
        {
            get { return CaldeNex.Translations.Strings.DriverInstallationPage_Title; }
        }

        /// <summary>
        /// In progress, completed or failed; empty before an installation.
        /// </summary>
        public string InstallMessage
        {
            get { return _installMessage; }
            private set
            {
                if (value == _installMessage)
                {
                    return;
                }

                _installMessage = value;
                OnPropertyChanged("InstallMessage");
            }
        }

        /// <summary>
        /// The note while the driver is missing, the warning after a failed installation.
        /// </summary>
        public string InstallNote
        {
            get { return _installNote; }
            private set
            {
                if (value == _installNote)
                {
                    return;
                }

                _installNote = value;
                OnPropertyChanged("InstallNote");
            }
        }

        public Visibility InstallProgressVisibility
        {
            get { return _installProgressVisibility; }
            private set
            {
                if (value == _installProgressVisibility)
                {
                    return;
                }

                _installProgressVisibility = value;
                OnPropertyChanged("InstallProgressVisibility");
            }
        }

        public ICommand InstallCommand
        {
            get
            {
                if (_installCommand == null)
                {
                    _installCommand = new RelayCommand(() => InstallDriver(), () => !FirmwareUpdater.DriverInstalled && !FirmwareUpdater.Busy);
                }
                return _installCommand;
            }
        }

        private void InstallDriver()
        {
            // Set before the worker starts, so that the command refuses a second click at once.
            FirmwareUpdater.Busy = true;
            System.Threading.ThreadPool.QueueUserWorkItem(installDriverCallBack);
        }

        private void installDriverCallBack(object obj)
        {
            InstallProgressVisibility = Visibility.Visible;
            InstallMessage = Translations.Strings.DriverInstallationPage_Msg_InstallationInProgress;
            InstallNote = String.Empty;
            _dispatcher.BeginInvoke(new Action(CommandManager.InvalidateRequerySuggested));

            bool installed = FirmwareUpdater.InstallCommunicationDriver();
            FirmwareUpdater.DriverInstalled = installed;
            FirmwareUpdater.Log(installed ? "Driver installation completed" : "Driver installation failed");

            InstallProgressVisibility = Visibility.Hidden;
            InstallMessage = installed ? Translations.Strings.DriverInstallationPage_Msg_InstallationCompleted : Translations.Strings.DriverInstallationPage_Msg_InstallationFailed;
            InstallNote = installed ? String.Empty : Translations.Strings.DriverInstallationPage_Warning;
            FirmwareUpdater.Busy = false;
            _dispatcher.BeginInvoke(new Action(CommandManager.InvalidateRequerySuggested));
        }

        internal override void OnPageEnter()
        {
            // An installation already under way is left to finish.
            if (!FirmwareUpdater.Busy)
            {
                FirmwareUpdater.DriverInstalled = FirmwareUpdater.CheckCommunicationDriver();
                InstallMessage = FirmwareUpdater.DriverInstalled ? Translations.Strings.DriverInstallationPage_Msg_InstallationCompleted : String.Empty;
                InstallNote = FirmwareUpdater.DriverInstalled ? String.Empty : Translations.Strings.DriverInstallationPage_Note;
            }
        }

        internal override void OnPageExit()
        {
        }

        /// <summary>
        /// The wizard can advance past this page only with the driver installed.
        /// </summary>
        internal override bool IsValidPage()
        {
            return FirmwareUpdater.DriverInstalled;
        }
    }
}
