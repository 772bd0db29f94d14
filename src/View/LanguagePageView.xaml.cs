using System.Windows.Controls;

namespace CaldeNex.View
{
    /// <summary>
    /// Logica di interazione per LanguagePageView.xaml
    /// </summary>
    public partial class LanguagePageView : UserControl
    {
        /// <summary>
        /// Loads the XAML layout; the bindings there resolve against LanguagePageViewModel when it
        /// is the DataContext.
        /// </summary>
        public LanguagePageView()
        {
            InitializeComponent();
        }
    }
}
