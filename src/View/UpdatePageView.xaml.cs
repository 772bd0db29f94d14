using System.Windows;
using System.Windows.Controls;

namespace CaldeNex.View
{
    /// <summary>
    /// Logica di interazione per UpdatePageView.xaml
    /// </summary>
    public partial class UpdatePageView : UserControl
    {
        /// <summary>
        /// Loads the XAML layout; the bindings there resolve against UpdatePageViewModel when it is
        /// the DataContext.
        /// </summary>
        public UpdatePageView()
        {
            InitializeComponent();
        }
    }
}
