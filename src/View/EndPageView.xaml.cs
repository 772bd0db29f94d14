using System.Windows.Controls;

namespace CaldeNex.View
{
    /// <summary>
    /// Logica di interazione per EndPageView.xaml
    /// </summary>
    public partial class EndPageView : UserControl
    {
        /// <summary>
        /// Loads the XAML layout; the bindings there resolve against EndPageViewModel when it
        /// is the DataContext.
        /// </summary>
        public EndPageView()
        {
            InitializeComponent();
        }
    }
}
