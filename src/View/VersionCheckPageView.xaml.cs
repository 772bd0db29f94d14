using System.Windows.Controls;

namespace CaldeNex.View
{
    /// <summary>
    /// Logica di interazione per VersionCheckPageView.xaml
    /// </summary>
    public partial class VersionCheckPageView : UserControl
    {
        /// <summary>
        /// Loads the XAML layout; the bindings there resolve against VersionCheckPageViewModel when it
        /// is the DataContext.
        /// </summary>
        public VersionCheckPageView()
        {
            InitializeComponent();
        }
    }
}
