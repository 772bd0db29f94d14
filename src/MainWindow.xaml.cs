/*
 * Hosts the firmware-update wizard. One FirmwareUpdater is created first and shared with the
 * WizardViewModel, which becomes the data context and can ask the window to close. Closing is
 * refused while the updater is busy; otherwise the outcome is logged and the report saved.
 */
using CaldeNex.Model;
using CaldeNex.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace CaldeNex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly WizardViewModel _wizardViewModel;
        /// <summary>
        /// Created in the constructor and used again when the window closes, for the final log
        /// entries and the report.
        /// </summary>
        private FirmwareUpdater _firmwareUpdater;

        public MainWindow()
        {
            InitializeComponent();

            _firmwareUpdater = new FirmwareUpdater();

            _firmwareUpdater.Log("Application started");

            _wizardViewModel = new WizardViewModel(_firmwareUpdater);

            _wizardViewModel.RequestClose += OnViewModelRequestClose;

            this.DataContext = _wizardViewModel;
        }

        void OnViewModelRequestClose(object sender, EventArgs e)
        {
            this.Close();
        }
        
        /// <summary>
        /// Setting e.Cancel while Busy keeps the window open, and nothing is logged or saved until
        /// the updater is idle. This applies to closes requested by the view model and by the user
        /// alike.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_firmwareUpdater.Busy)
            {
                e.Cancel = true;
                return;
            }

            // Reaching the last page counts as completion; closing from any other page is logged
            // as a cancel.
            if (_wizardViewModel.IsOnLastPage)
            {
                _firmwareUpdater.Log("Procedure completed");
            }
            else
            {
                _firmwareUpdater.Log("Procedure canceled");
            }


            _firmwareUpdater.Log("Application closed");
            _firmwareUpdater.SaveReport();
        }
    }
}
