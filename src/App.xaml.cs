using System.Windows;

namespace CaldeNex
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Constructor does no work; the base Application setup runs unchanged.
        /// </summary>
        public App()
        { 

        }
    }
}
