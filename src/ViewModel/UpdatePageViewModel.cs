/*
 * Runs a device firmware update from a wizard page. A one-second timer checks whether the selected
 * target port is present and in boot mode, and sets DeviceConnected, which chooses between the
 * instruction and warning messages. The Update command is enabled only while a device is connected
 * and the state is Idle or Failed. Running it marks the state InProgress and queues the work on
 * the thread pool. There the image is decoded from a file or an embedded resource, sent to the
 * device record by record with progress updates, and ended with a reset or an abort. UpdateState
 * drives the progress visibility and text, and the page counts as valid only once the state is
 * Completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CaldeNex.Command;
using CaldeNex.Model;

namespace CaldeNex.ViewModel
{
    public class UpdatePageViewModel : WizardPageViewModelBase
    {
        private RelayCommand _updateCommand;
        private Visibility _warningMessageVisibility = Visibility.Hidden;
        /// <summary>
        /// Left at the enum default, Visibility.Visible, so the instruction shows until a
        /// connection is first seen.
        /// </summary>
        private Visibility _instructionMessageVisibility;
        private bool _deviceConnected;
        private double _updateProgressValue;
        private string _updateProgressText = String.Empty;
        private Visibility _updateProgressVisibility = Visibility.Hidden;
        /// <summary>
        /// Raises Elapsed on thread pool threads and starts disabled. OnPageEnter and the failure
        /// path enable it.
        /// </summary>
        private System.Timers.Timer _timer;

        /// <summary>
        /// Starts as Idle, the first enum member.
        /// </summary>
        private UpdateStates _updateState;

        /// <summary>
        /// Captured on the constructing thread. The worker and the timer post
        /// CommandManager.InvalidateRequerySuggested through it so the command's enabled state is
        /// asked for again on that thread.
        /// </summary>
        private Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        public UpdatePageViewModel(FirmwareUpdater firmwareUpdater) : base(firmwareUpdater)
        {
            // The interval is 1000 ms. Polling begins only when Enabled is set to true.
            _timer = new System.Timers.Timer(1000);
            _timer.Elapsed += new System.Timers.ElapsedEventHandler(onTimedEvent);
        }

        public override string PageTitle
        {
            get { return CaldeNex.Translations.Strings.UpdatePage_Title; }
        }

        public Visibility InstructionMessageVisibility
        {
            get { return _instructionMessageVisibility; }
            private set
            {
                if (value == _instructionMessageVisibility)
                {
                    return;
                }

                _instructionMessageVisibility = value;
                OnPropertyChanged("InstructionMessageVisibility");
            }
        }

        public Visibility WarningMessageVisibility
        {
            get { return _warningMessageVisibility; }
            private set
            {
                if (value == _warningMessageVisibility)
                {
                    return;
                }

                _warningMessageVisibility = value;
                OnPropertyChanged("WarningMessageVisibility");
            }
        }


        public bool DeviceConnected
        {
            get
            {
                return _deviceConnected;
            }
            private set
            {
                if (value == _deviceConnected)
                {
                    return;
                }
                _deviceConnected = value;
                // The two messages never show together. A connection hides the instruction and
                // shows the warning.
                if (_deviceConnected)
                {
                    InstructionMessageVisibility = Visibility.Hidden;
                    WarningMessageVisibility = Visibility.Visible;
                }
                else
                {
                    InstructionMessageVisibility = Visibility.Visible;
                    WarningMessageVisibility = Visibility.Hidden;
                }

                OnPropertyChanged("DeviceConnected");
            }
        }

        public double UpdateProgressValue
        {
            get
            {
                return _updateProgressValue;
            }
            private set
            {
                if (value == _updateProgressValue)
                {
                    return;
                }

                _updateProgressValue = value;
                // The text follows the value only during a transfer. For example, a value of 42.7
                // gives the in-progress text followed by "42%", because the cast to int truncates.
                if (_updateState == UpdateStates.InProgress)
                {
                    UpdateProgressText = Translations.Strings.UpdatePage_Text_DataTransferInProgress + " " + ((int)UpdateProgressValue).ToString() + "%";
                }
                OnPropertyChanged("UpdateProgressValue"); 
            }
        }

        public string UpdateProgressText
        {
            get
            {
                return _updateProgressText;
            }
            private set
            {
                if (value == _updateProgressText)
                {
                    return;
                }

                _updateProgressText = value;
                OnPropertyChanged("UpdateProgressText");
            }
        }

        public Visibility UpdateProgressVisibility
        {
            get
            {
                return _updateProgressVisibility;
            }
            private set
            {
                if (value == _updateProgressVisibility)
                {
                    return;
                }

                _updateProgressVisibility = value;
                OnPropertyChanged("UpdateProgressVisibility");
            }
        }

        public UpdateStates UpdateState
        {
            get { return _updateState; }
            private set
            {
                // Assigning the same state again is skipped only for InProgress, which
                // UpdateFirmware and the worker both set. Any other state runs its switch case
                // again, even when it is unchanged.
                if ((value == _updateState)&&(_updateState == UpdateStates.InProgress))
                {
                    return;
                }

                _updateState = value;
                switch (_updateState)
                {
                    case UpdateStates.Idle:
                        UpdateProgressVisibility = Visibility.Hidden;
                        // The value is reset while the state is already Idle, so its setter does
                        // not rebuild the text, and the text is then cleared.
                        UpdateProgressValue = 0;
                        UpdateProgressText = String.Empty;
                        break;
                    case UpdateStates.InProgress:
                        UpdateProgressVisibility = Visibility.Visible;
                        UpdateProgressText = Translations.Strings.UpdatePage_Text_DataTransferInProgress + " "+ ((int)UpdateProgressValue).ToString() + "%";
                        break;
                    case UpdateStates.Completed:
                        UpdateProgressVisibility = Visibility.Visible;
                        UpdateProgressText = Translations.Strings.UpdatePage_Text_UpdateCompleted;
                        break;
                    case UpdateStates.Failed:
                        UpdateProgressVisibility = Visibility.Visible;
                        UpdateProgressText = Translations.Strings.UpdatePage_Text_UpdateFailed;
                        break;
                }
            }
        }

        public ICommand UpdateCommand
        {
            get
            {
                if (_updateCommand == null)
                {
                    // The CanExecute delegate reads CanUpdate, which depends on DeviceConnected
                    // and UpdateState. This is why changes to those values are followed by posting
                    // InvalidateRequerySuggested.
                    _updateCommand = new RelayCommand(() => UpdateFirmware(), () => CanUpdate);
                }
                return _updateCommand;
            }
        }

        public enum UpdateStates
        {
            Idle,
            InProgress,
            Completed,
            Failed
        }

        private bool CanUpdate
        {
            get
            {
                // Failed allows a retry, while InProgress and Completed both block a new run. For
                // example, connected and Failed gives true.
                return ((DeviceConnected)&&((UpdateState == UpdateStates.Idle)||(UpdateState == UpdateStates.Failed)));
            }
        }

        

        private void UpdateFirmware()
        {
            // Set before the worker starts, so that CanUpdate refuses a second click at once.
            UpdateState = UpdateStates.InProgress;
            // The transfer, with its sleeps and device calls, runs off the calling thread.
            System.Threading.ThreadPool.QueueUserWorkItem(updateFirmwareCallBack);
        }

        private void updateFirmwareCallBack(object obj)
        {
            // Polling is paused during the transfer. It is enabled again only after a failure, so
            // after Completed the connection is no longer checked.
            _timer.Enabled = false;
            UpdateProgressValue = 0;
            FirmwareUpdater.Log("Firmware update started");
            UpdateState = UpdateStates.InProgress;
            FirmwareUpdater.Busy = true;
            // Posted to the dispatcher because this code runs on a thread pool thread.
            _dispatcher.BeginInvoke(new Action(CommandManager.InvalidateRequerySuggested));
            if (updateFirmwareProcedure())
            {
                UpdateState = UpdateStates.Completed;
                FirmwareUpdater.Log("Firmware update completed");
            }
            else
            {
                UpdateState = UpdateStates.Failed;
                FirmwareUpdater.Log("Firmware update failed");
                // Re-reads the connection at once and resumes polling. Once a device appears
                // connected after having been disconnected, the timer handler returns the state
                // from Failed to Idle.
                DeviceConnected = checkConnection();
                _timer.Enabled = true;
            }
            FirmwareUpdater.Busy = false;
            _dispatcher.BeginInvoke(new Action(CommandManager.InvalidateRequerySuggested));
        }

        private bool updateFirmwareProcedure()
        {
            bool result = false;
            // An empty update source name selects the embedded firmware resource instead of a
            // file.
            string firmwareFileName = FirmwareUpdater.SelectedUpdate.SourceName;
            string portName = FirmwareUpdater.SelectedTarget.SourceName;
            // The using block disposes the device on every path, including a decode failure before
            // the port is opened.
            using (Quarevik device = new Quarevik(portName))
            {
                // Empty defaults, which are replaced by FirmwareFile.Read.
                byte[] data = new byte[0];
                FirmwareInfo info = new FirmwareInfo();
                if (firmwareFileName.Length > 0)
                {
                    result = FirmwareFile.Read(firmwareFileName, out info, out data);
                }
                else
                {
                    byte[] binData = CaldeNex.Properties.Resources.QuarevikFirmware;
                    result = FirmwareFile.Read(binData, out info, out data);
                }
                if (result)
                {
                    // The decode result is reused. It is reset here so that only a successful
                    // reset at the end returns true.
                    result = false;
                    int RecordPointer = 0;
                    int RecordLength = 0;
                    if (device.Open())
                    {
                        if (device.SendBootProgramCommand())
                        {
                            System.Threading.Thread.Sleep(100);
                            // The data is split into records, each ending with and including the
                            // byte 10 (line feed). For example, "AB\nCD\n" is six bytes and sends
                            // two records of length 3: pointer 0 then pointer 3, with progress 50
                            // then 100. The loop ends when the pointer reaches 6.
                            while (RecordPointer + RecordLength < data.Length)
                            {
                                while (data[RecordPointer + RecordLength] != 10)
                                {
                                    RecordLength++;
                                }
                                RecordLength++;
                                if (device.SendBootDataRecord(data, RecordPointer, RecordLength))
                                {
                                    // Integer arithmetic is done before the value is stored as a
                                    // double, so progress moves in whole percents. For example, 3
                                    // * 100 / 7 gives 42.
                                    UpdateProgressValue = (RecordPointer + RecordLength) * 100 / data.Length;
                                    RecordPointer += RecordLength;
                                    RecordLength = 0;
                                }
                                else
                                {
                                    // Stops at the first record the device refuses, leaving
                                    // RecordPointer at that record's start.
                                    break;
                                }
                            }
                            // This holds only when every record was accepted: a rejected record
                            // leaves RecordPointer at its start.
                            if (RecordPointer >= data.Length)
                            {
                                // Another 100 ms pause before the reset command, matching the
                                // pause after the boot command.
                                System.Threading.Thread.Sleep(100);
                                if (device.SendBootResetCommand())
                                {
                                    result = true;
                                }
                                else
                                {
                                    FirmwareUpdater.Log("UpdateFirmware(): error resetting the device");
                                }
                            }
                            else
                            {
                                // Abort is sent when the transfer stopped early, but not when the
                                // device reset failed.
                                device.SendBootAbortCommand();
                                FirmwareUpdater.Log("UpdateFirmware(): error transfering data");
                            }
                        }
                        else
                        {
                            // Abort is also sent when the device refuses to enter the boot
                            // procedure.
                            device.SendBootAbortCommand();
                            FirmwareUpdater.Log("UpdateFirmware(): error starting the procedure");
                        }
                    }
                    else
                    {
                        // Nothing is sent to the device when its port could not be opened.
                        FirmwareUpdater.Log("UpdateFirmware(): error opening communication port");
                    }
                }
                else
                {
                    FirmwareUpdater.Log("UpdateFirmware(): error decoding source file");
                }
            }
            return result;
        }

        internal override void OnPageEnter()
        {
            // Polling starts only when no update is running or finished. After Completed,
            // re-entering the page leaves the timer off.
            if ((UpdateState != UpdateStates.InProgress)&&(UpdateState != UpdateStates.Completed))
            {
                DeviceConnected = checkConnection();
                _timer.Enabled = true;
            }
        }

        internal override void OnPageExit()
        {
            // Only polling stops here. A transfer already queued keeps running after the page is
            // left.
            _timer.Enabled = false;
        }

        internal override bool IsValidPage()
        {
            // The wizard can move past this page only after a successful update.
            return (UpdateState == UpdateStates.Completed);
        }

        /// <summary>
        /// Acts only when the connection state flips. Reconnecting after a failure returns the
        /// state to Idle, which hides the progress and clears its text.
        /// </summary>
        private void onTimedEvent(Object source, ElapsedEventArgs e)
        {
            bool connect = checkConnection();
            if (connect != DeviceConnected)
            {
                DeviceConnected = connect;
                if ((DeviceConnected)&&(UpdateState == UpdateStates.Failed))
                {
                    UpdateState = UpdateStates.Idle;
                }
                _dispatcher.BeginInvoke(new Action(CommandManager.InvalidateRequerySuggested));
            }
        }

        private bool checkConnection()
        {
            bool connected = false;
            string portName = FirmwareUpdater.SelectedTarget.SourceName;
            IList<string> portNames = Quarevik.GetConnectedPortNames();
            // All three checks must pass. Because && short-circuits, the device status is queried
            // only when the port is listed and the target is defined.
            if ((portNames.Contains<string>(portName))
                && (FirmwareUpdater.SelectedTarget.IsDefined()) 
                && (Quarevik.CheckStatus(FirmwareUpdater.SelectedTarget.SourceName) == Quarevik.States.BootMode ))
            {
                connected = true;
            }
            return connected;
        }
    }
}
