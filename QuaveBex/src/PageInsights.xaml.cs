using System.Windows.Controls;
using QuaveBex.insights;

namespace QuaveBex
{
    /// <summary>
    /// Shows what InsightsClient holds: the current presence, activity and the alerts raised.
    /// </summary>
    public partial class PageInsights : UserControl
    {
        public PageInsights()
        {
            InitializeComponent();
            DataContext = InsightsClient.Instance;
        }
    }
}
