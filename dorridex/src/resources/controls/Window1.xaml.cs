using System.Windows;
using System.Windows.Controls;
namespace dorridex.resources.controls
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        /// <summary>
        /// Only loads the XAML; no slider handler is wired here.
        /// </summary>
        public Window1()
        {
            InitializeComponent();
        }
    }
}
