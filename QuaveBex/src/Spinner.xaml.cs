using System.Windows.Controls;

/// <summary>
/// Interaction logic for Spinner.xaml
/// </summary>
namespace QuaveBex
{
    public partial class Spinner : UserControl
    {
        /// <summary>
        /// Visuals and animation are defined entirely in the XAML.
        /// </summary>
        public Spinner()
        {
            InitializeComponent();
        }
    }
}
