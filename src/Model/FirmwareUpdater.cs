/*
 * Holds the firmware updater's shared state for the wizard pages and raises PropertyChanged so
 * bindings follow Busy, DriverInstalled and the two selections. Setting Language switches the
 * current thread's culture and refreshes the cached "Strings" resource provider, so bound texts
 * re-read their translations. Driver setup writes embedded driver files under .\inf and hands them
 * to the driver manager. The firmware list is built lazily from .\firmware or from an embedded
 * image. Log gathers timestamped lines in a locked buffer, and SaveReport appends that buffer to
 * .\Report.txt.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using CaldeNex.Properties;
using CaldeNex.Translations;

namespace CaldeNex.Model
{
    /// <summary>
    /// Defines the <see cref="FirmwareUpdater" />
    /// </summary>
    public class FirmwareUpdater : INotifyPropertyChanged
    {
        #region Fields
        #region Local variable

        private Language _language = Language.English;
        private bool _driverInstalled = false;
        private bool _busy = false;
        private List<FirmwareInfo> _availableUpdates = null;
        private FirmwareInfo _selectedUpdate = new FirmwareInfo();
        private FirmwareInfo _selectedTarget = new FirmwareInfo();
        /// <summary>
        /// Single driver manager used by both CheckCommunicationDriver and
        /// InstallCommunicationDriver, so a failed install leaves its GetLastError text here for
        /// Log to pick up.
        /// </summary>
        private UsbVirtualPortDriverManager _driverManager = new UsbVirtualPortDriverManager(7284, 200);
        /// <summary>
        /// Log buffer for the session; every access is locked on this instance because Log can be
        /// called from worker threads.
        /// </summary>
        private StringBuilder _report = new StringBuilder();
        private static ObjectDataProvider _resourceProvider;
        /// <summary>
        /// Log always uses this Italian culture for timestamps, whatever Language is set.
        /// </summary>
        private CultureInfo _it_IT = new CultureInfo("it-IT");
        #endregion
        #endregion



        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="FirmwareUpdater"/> class.
        /// </summary>
        public FirmwareUpdater()
        {
        }
        #endregion

        #region Method
        #region Public Method

        /// <summary>
        /// The GetStringInstance
        /// </summary>
        /// <returns>The <see cref="Strings"/></returns>
        public Strings GetStringInstance()
        {
            return new Strings();
        }

        /// <summary>
        /// Gets the ResourceProvider
        /// </summary>
        public static ObjectDataProvider ResourceProvider
        {
            // Cached in a static field, so the first call must run after the WPF Application
            // exists and has a "Strings" resource; FindResource throws if the key is missing.
            get
            {
                if (_resourceProvider == null)
                {
                    _resourceProvider = (ObjectDataProvider)Application.Current.FindResource("Strings");
                }
                return _resourceProvider;
            }
        }

        /// <summary>
        /// Gets or sets the Language
        /// </summary>
        public Language Language
        {
            get
            {
                return _language;
            }
            // Only the three listed languages change the culture; any other enum value leaves
            // culture null, so just the field is updated.
            set
            {
                _language = value;
                CultureInfo culture = null;
                switch (_language)
                {
                    case Language.English:
                        {
                            culture = new CultureInfo("en-US");
                            break;
                        }
                    case Language.French:
                        {
                            culture = new CultureInfo("fr-FR");
                            break;
                        }
                    case Language.Italian:
                        {
                            culture = new CultureInfo("it-IT");
                            break;
                        }
                }
                // The culture is set only on the calling thread; Refresh makes the
                // ObjectDataProvider rebuild its object, so bound strings are looked up again in
                // the new culture.
                if (culture != null)
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                    Thread.CurrentThread.CurrentUICulture = culture;
                    Strings.Culture = culture;
                    ResourceProvider.Refresh();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether DriverInstalled
        /// </summary>
        public bool DriverInstalled
        {
            get
            {
                return _driverInstalled;
            }

            // Raises PropertyChanged on every set, even when the value is unchanged, unlike Busy.
            set
            {
                _driverInstalled = value;
                OnPropertyChanged("DriverInstalled");
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether Busy
        /// </summary>
        public bool Busy
        {
            get
            {
                return _busy;
            }
            set
            {
                if (value != _busy)
                {
                    _busy = value;
                    OnPropertyChanged("Busy");
                }
            }
        }

        public List<FirmwareInfo> AvailableUpdates
        {
            // Built on the first read and then kept, so firmware files added to the folder later
            // are not seen.
            get
            {
                if (_availableUpdates == null)
                    createAvailableUpdate();
                return _availableUpdates;
            }
        }


        public FirmwareInfo SelectedUpdate
        {
            get
            {
                return _selectedUpdate;
            }
            // The check uses ==, so assigning the same instance again raises no event.
            set
            {
                if (value == _selectedUpdate)
                    return;
                _selectedUpdate = value;
                OnPropertyChanged("SelectedUpdate");
            }
        }

        public FirmwareInfo SelectedTarget
        {
            get
            {
                return _selectedTarget;
            }
            set
            {
                if (value == _selectedTarget)
                    return;
                _selectedTarget = value;
                OnPropertyChanged("SelectedTarget");
            }
        }


        /// <summary>
        /// The SetDefaultLanguage
        /// </summary>
        /// <param name="language">The language<see cref="Language"/></param>
        public void SetDefaultLanguage(Language language)
        {
            // Stores the value without going through the Language setter, so the thread culture
            // and Strings.Culture are left as they are.
            _language = language;
        }

        /// <summary>
        /// The CheckCommunicationDriver
        /// </summary>
        /// <returns>The <see cref="bool"/></returns>
        public bool CheckCommunicationDriver()
        {
            return _driverManager.CheckDriver();
        }

        /// <summary>
        /// The InstallCommunicationDriver
        /// </summary>
        /// <returns>The <see cref="bool"/></returns>
        public bool InstallCommunicationDriver()
        {
            // Returns true at once when the driver is already there, without writing any file.
            bool installed = _driverManager.IsDriverInstalled();
            if (!installed)
            {
                byte[] infdata = Resources.Quarevik_inf;
                byte[] catdata = Resources.Quarevik_cat;
                // Paths are relative to the working directory; existing .inf or .cat files are
                // kept and not overwritten.
                if (Directory.Exists(@".\inf"))
                {
                    if (!File.Exists(@".\inf\Quarevik.inf"))
                        File.WriteAllBytes(@".\inf\Quarevik.inf", infdata);
                    if (!File.Exists(@".\inf\Quarevik.cat"))
                        File.WriteAllBytes(@".\inf\Quarevik.cat", catdata);


                }
                else
                {
                    Directory.CreateDirectory(@".\inf");
                    File.WriteAllBytes(@".\inf\Quarevik.inf", infdata);
                    File.WriteAllBytes(@".\inf\Quarevik.cat", catdata);
                }
                // A successful InstallDriver is confirmed with a fresh CheckDriver, so installed
                // stays false unless the check also passes.
                if (_driverManager.InstallDriver(@".\inf\Quarevik.inf"))
                {
                    installed = _driverManager.CheckDriver();
                }
                // The manager's last error is logged only when the install ended without a working
                // driver and the manager gave an error text.
                if (!installed&&!string.IsNullOrEmpty(_driverManager.GetLastError()))
                {
                    Log(_driverManager.GetLastError());
                }
            }
            return installed;
        }

        public void Log(string s)
        {
            lock (_report)
            {
                _report.AppendLine(DateTime.Now.ToString(_it_IT) + " - " + s);
            }
        }

        public void SaveReport()
        {
            string strReport = string.Empty;
            // The header goes in only when the report file is missing or has zero length, so
            // sessions appended later share a single header.
            bool write_header = false;
            if (!File.Exists(@".\Report.txt"))
                write_header = true;
            else
            {
                FileInfo fi = new FileInfo(".\\Report.txt");
                if (fi.Length == 0)
                    write_header = true;
            }
            if (write_header)
            {
                StringBuilder sbh = new StringBuilder();
                sbh.AppendLine("; CaldeNex - Report file");
                sbh.AppendLine();
                sbh.AppendLine("[Application Info]");
                sbh.AppendLine();
                sbh.AppendLine("AppName=\"CaldeNex\"");
                sbh.AppendLine("AppVersion=\"01.00.00\"");
                sbh.AppendLine("AppPublisher=\"Pelravex s.r.l.\"");
                sbh.AppendLine();
                sbh.AppendLine("[System info]");
                sbh.AppendLine();
                sbh.AppendLine("OperatingSystem=\"" + Environment.OSVersion.ToString() + "\"");
                sbh.AppendLine("CommonLanguageRuntime=\".NET Framework " + Environment.Version.ToString() + "\"");
                strReport = sbh.ToString();
            }
            // Every call appends a new session block, even when the log buffer is empty.
            strReport += "\r\n[Log session]\r\n\r\n";
            lock (_report)
            {
                strReport += _report.ToString();
            }
            if (strReport.Length > 0)
            {
                // FileMode.Append creates the file when it is missing and otherwise writes after
                // its existing content.
                using (StreamWriter sw = new StreamWriter(File.Open(@".\Report.txt", FileMode.Append)))
                {
                    sw.Write(strReport);
                }
            }
        }

        #endregion
        #region Private Method

        /// <summary>
        /// The installDriverCallBack
        /// </summary>
        /// <param name="obj">The obj<see cref="object"/></param>
        private void installDriverCallBack(object obj)
        {
            // obj must be a Thread that owns a Dispatcher; after a fixed 3 second wait, the flag
            // updates are queued on that thread so bindings see them on their own thread.
            Thread.Sleep(3000);
            Action markInstalled = new Action(() =>
            {
                Console.WriteLine("Installazione completata");
                this.Busy = false;
                this.DriverInstalled = true;
            });
            Thread t = obj as Thread;
            Dispatcher d = System.Windows.Threading.Dispatcher.FromThread(t);
            // ApplicationIdle makes the flags change only after the dispatcher has handled its
            // more urgent work.
            d.BeginInvoke(markInstalled, DispatcherPriority.ApplicationIdle);

        }

        /// <summary>
        /// The createAvailableUpdate
        /// </summary>
        private void createAvailableUpdate()
        {
            // Only .pvf files whose header FirmwareFile.ReadInfo reads and whose product name
            // contains one of three spellings of the device name are listed.
            _availableUpdates = new List<FirmwareInfo>();
            if (Directory.Exists(@".\firmware"))
            {
                string[] fwFiles = Directory.GetFiles(@".\firmware", "*.pvf");
                foreach (string fwFile in fwFiles)
                {
                    FirmwareInfo info;
                    if (FirmwareFile.ReadInfo(fwFile, out info))
                    {
                        if (info.ProductName.Contains("Quarevik") ||
                            info.ProductName.Contains("QUAREVIK") ||
                            info.ProductName.Contains("quarevik"))
                        {
                            _availableUpdates.Add(info);
                        }
                    }
                }
            }
            // The embedded firmware image is parsed and used only when the folder is missing or
            // gives no match.
            if (_availableUpdates.Count == 0)
            {
                FirmwareInfo info;
                byte[] fwdata = Resources.QuarevikFirmware;
                if (FirmwareFile.TryParseHeader(fwdata, out info, ""))
                {
                    _availableUpdates.Add(info);
                }
            }
            // Sorts with FirmwareInfo's own comparison and then reverses, so the list ends up in
            // descending order; for example, if that comparison orders by version, the newest is
            // first.
            _availableUpdates.Sort();
            _availableUpdates.Reverse();
            if (_availableUpdates.Count == 0)
                Console.WriteLine(" Non ci sono elementi nella lista");
            foreach(FirmwareInfo item in _availableUpdates)
            {
                Console.WriteLine(item.ToString());
            }
        }

        #endregion

        #endregion

        #region INotifyPropertyChanged
        /// <summary>
        /// The PropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The OnPropertyChanged
        /// </summary>
        /// <param name="propertyName">The propertyName<see cref="string"/></param>
        private void OnPropertyChanged(string propertyName)
        {
            // Copied to a local so a handler removed on another thread between the check and the
            // call cannot leave a null delegate.
            var eh = this.PropertyChanged;
            if (eh != null)
            {
                eh(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
