/*
 * User control exposing a Connected flag that raises PropertyChanged, so XAML bindings on the
 * panel can follow the connection state.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace PluginSmartButton
{
    /// <summary>
    /// Логика взаимодействия для SmartButtonPanel.xaml
    /// </summary>
    public partial class SmartButtonPanel : UserControl, INotifyPropertyChanged
    {
        private bool _connected;
        public bool Connected
        {
            get { return _connected; }
            set
            {
                // The notice is raised on every set, even when the value is unchanged, and its
                // name must match the property for bindings to refresh.
                _connected = value;
                OnPropertyChanged("Connected");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public SmartButtonPanel()
        {
            InitializeComponent();
        }

        private void OnPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
