using System.Windows.Controls;
using CaldeNex.Properties;

namespace CaldeNex.View
{
    /// <summary>
    /// Logica di interazione per DriverInstallPageView.xaml
    /// </summary>
    public partial class DriverInstallPageView : UserControl
    {
        /// <summary>
        /// InitializeComponent builds the XAML layout and must run before controls are used.
        /// </summary>
        public DriverInstallPageView()
        {
            InitializeComponent();
        }
    }
}
