/*
 * Code-behind that only loads the XAML. It sets no data context, so the page binds to whatever
 * context it inherits or its markup sets.
 */
using CommunityToolkit.Mvvm.Messaging;
using PluginGoogleCalendar.Messages;
using PluginGoogleCalendar.Models;
using PluginGoogleCalendar.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace PluginGoogleCalendar.UI
{
    /// <summary>
    /// Interaction logic for ContentPage.xaml
    /// </summary>
    public partial class ContentPage : UserControl
    {
        public ContentPage()
        {
            InitializeComponent();
        }
    }
}
