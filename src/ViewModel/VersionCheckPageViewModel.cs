using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CaldeNex.Model;

namespace CaldeNex.ViewModel
{
    /// <summary>
    /// Wizard page that lists the connected devices, polled once a second, and the available
    /// firmware packages, and lets the user pick one of each.
    /// </summary>
    public class VersionCheckPageViewModel : WizardPageViewModelBase
    {
        private List<string> _portNames = new List<string>();
        private List<FirmwareInfo> _connectedDevices = new List<FirmwareInfo>();
        private Visibility _connectMessageVisibility = Visibility.Visible;
        private string _versionWarning = String.Empty;
        private System.Timers.Timer _timer;

        /// <summary>
        /// Captured at construction so the timer thread can post command requery back to the UI
        /// thread; the view model must therefore be created on the UI thread.
        /// </summary>
        private Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        public VersionCheckPageViewModel(FirmwareUpdater firmwareUpdater) : base(firmwareUpdater)
        {
            _timer = new System.Timers.Timer(1000);
            _timer.Elapsed += new System.Timers.ElapsedEventHandler(onTimedEvent);
        }

        public override string PageTitle
        {
            get { return CaldeNex.Translations.Strings.VersionCheck_Title; }
        }

        public List<FirmwareInfo> ConnectedDevices
        {
            get { return _connectedDevices; }
        }

        public List<FirmwareInfo> AvailableUpdates
        {
            get { return FirmwareUpdater.AvailableUpdates; }
        }

        public FirmwareInfo SelectedTarget
        {
            get { return FirmwareUpdater.SelectedTarget; }
            set
            {
                FirmwareUpdater.SelectedTarget = value ?? new FirmwareInfo();
                OnPropertyChanged("SelectedTarget");
                updateVersionWarning();
            }
        }

        public FirmwareInfo SelectedUpdate
        {
            get { return FirmwareUpdater.SelectedUpdate; }
            set
            {
                FirmwareUpdater.SelectedUpdate = value ?? new FirmwareInfo();
                OnPropertyChanged("SelectedUpdate");
                updateVersionWarning();
            }
        }

        /// <summary>
        /// Visible while no device is connected.
        /// </summary>
        public Visibility ConnectMessageVisibility
        {
            get { return _connectMessageVisibility; }
            private set
            {
                if (value == _connectMessageVisibility)
                {
                    return;
                }

                _connectMessageVisibility = value;
                OnPropertyChanged("ConnectMessageVisibility");
            }
        }

        /// <summary>
        /// Warns when the selected package has the device's version or an older one.
        /// </summary>
        public string VersionWarning
        {
            get { return _versionWarning; }
            private set
            {
                if (value == _versionWarning)
                {
                    return;
                }

                _versionWarning = value;
                OnPropertyChanged("VersionWarning");
            }
        }

        internal override void OnPageEnter()
        {
            if (!AvailableUpdates.Contains(SelectedUpdate))
            {
                SelectedUpdate = AvailableUpdates.FirstOrDefault();
            }
            refreshConnectedDevices();
            _timer.Enabled = true;
        }

        internal override void OnPageExit()
        {
            _timer.Enabled = false;
            FirmwareUpdater.Log("Selected device: " + SelectedTarget + " on " + SelectedTarget.SourceName);
            FirmwareUpdater.Log("Selected update: " + SelectedUpdate);
        }

        /// <summary>
        /// The wizard can advance only with a device and a package selected.
        /// </summary>
        internal override bool IsValidPage()
        {
            return SelectedTarget.IsDefined() && SelectedUpdate.IsDefined();
        }

        private void onTimedEvent(Object source, ElapsedEventArgs e)
        {
            if (refreshConnectedDevices())
            {
                _dispatcher.BeginInvoke(new Action(CommandManager.InvalidateRequerySuggested));
            }
        }

        /// <summary>
        /// Reads the devices again only when the connected ports change, and then selects the
        /// first. Ticks that overlap wait for each other.
        /// </summary>
        private bool refreshConnectedDevices()
        {
            lock (_timer)
            {
                List<string> portNames = Quarevik.GetConnectedPortNames();
                if (portNames.SequenceEqual(_portNames))
                {
                    return false;
                }

                List<FirmwareInfo> devices = new List<FirmwareInfo>();
                foreach (string portName in portNames)
                {
                    FirmwareInfo info;
                    Quarevik.ReadInfo(portName, out info);
                    devices.Add(info);
                }

                _portNames = portNames;
                _connectedDevices = devices;
                OnPropertyChanged("ConnectedDevices");
                ConnectMessageVisibility = (devices.Count == 0) ? Visibility.Visible : Visibility.Hidden;
                SelectedTarget = devices.FirstOrDefault();
                return true;
            }
        }

        private void updateVersionWarning()
        {
            string warning = String.Empty;
            if (SelectedTarget.IsDefined() && SelectedUpdate.IsDefined())
            {
                if (SelectedUpdate.Version == SelectedTarget.Version)
                {
                    warning = Translations.Strings.VersionCheck_Warning_SameVersion;
                }
                else if (SelectedUpdate.CompareTo(SelectedTarget) < 0)
                {
                    warning = Translations.Strings.VersionCheck_Warning_OldVesion;
                }
            }
            VersionWarning = warning;
        }
    }
}
