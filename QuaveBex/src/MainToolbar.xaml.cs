/*
 * Tracks which toolbar tab button is active, restyles buttons on hover, leave and click, and
 * raises SelectionChanged with the UserControl stored in the clicked button's Tag. After raising
 * the event, it reports the chosen page to the insights and analytics clients. For the general
 * page, the name comes from the last active plugin setting. It switches the bound button
 * orientation by width and opens a user popup when the profile picture is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using QuaveBex.analytics;
using QuaveBex.auth.ui;
using QuaveBex.insights;
using QuaveBex.utils;

namespace QuaveBex {

    [ObservableObject]
    public partial class MainToolbar : UserControl {

        /// <summary>
        /// The hover and leave handlers skip this button, so its active style is not overwritten.
        /// </summary>
        private Grid _activeButton;
        private readonly UserPopup _userPopup = new UserPopup();

        /// <summary>
        /// The generated ButtonOrientation property raises change notification for bindings to it.
        /// </summary>
        [ObservableProperty]
        private Orientation _buttonOrientation;
        
        public MainWindow Window { get; }

        public event EventHandler<UserControl> SelectionChanged;
        
        public MainToolbar(MainWindow window) {
            Window = window;
            SizeChanged += OnSizeChanged;
            InitializeComponent();
            // This must run after InitializeComponent, which creates btnGeneral.
            _activeButton = btnGeneral;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e) {
            // At a width of 1000 this gives Vertical and at 1200 Horizontal. The check below
            // avoids redundant change notifications.
            var buttonOrientation = ActualWidth < 1050 ? Orientation.Vertical : Orientation.Horizontal;
            if (ButtonOrientation == buttonOrientation) return;
            ButtonOrientation = buttonOrientation;
        }

        private void ToolbarButton_MouseEnter(object sender, MouseEventArgs e) {
            var button = sender as Grid;

            if (button == null) return;
            if (button == _activeButton) return;

            button.Style = FindResource("HoverToolbarBtn") as Style;
        }

        private void ToolbarButton_MouseLeave(object sender, MouseEventArgs e) {
            var button = sender as Grid;

            if (button == null) return;
            if (button == _activeButton) return;

            button.Style = FindResource("ToolbarBtn") as Style;
        }

        private void ToolbarButton_MouseUp(object sender, MouseButtonEventArgs e) {
            var button = sender as Grid;

            if (button == null) return;

            SelectTabButton(button);
        }

        public void SelectTabButton(Grid button) {
            // A button without a UserControl in its Tag is ignored, leaving the current active
            // button and styles as they are.
            var content = button.Tag as UserControl;
            if (content == null) return;

            // If the same button is clicked again, it is reset to the normal style, then set
            // active again, and SelectionChanged still fires.
            _activeButton.Style = FindResource("ToolbarBtn") as Style;
            _activeButton = button;
            button.Style = FindResource("ActiveToolbarBtn") as Style;

            SelectionChanged?.Invoke(this, content);

            if (content == Window.PageGeneral) {
                // A plugin named "Rune Pages" becomes "rune-pages", which is used for both the
                // activity name and the route.
                InsightsClient.Instance.ChangeActivity(LuxSettings.LastActivePlugin.ToLowerInvariant().Replace(" ", "-"), InsightsActivityType.Integration);
                AnalyticsClient.Instance.VisitRoute("/general/" + LuxSettings.LastActivePlugin.ToLowerInvariant().Replace(" ", "-")).Forget();
            }
            else if (content == Window.PageNotifications) {
                InsightsClient.Instance.ChangeActivity("notifications", InsightsActivityType.Section);
                AnalyticsClient.Instance.VisitRoute("/notifications").Forget();
            }
            else if (content == Window.PageInsights) {
                InsightsClient.Instance.ChangeActivity("insights", InsightsActivityType.Section);
                AnalyticsClient.Instance.VisitRoute("/insights").Forget();
            }
            else if (content == Window.PageSettings) {
                InsightsClient.Instance.ChangeActivity("settings", InsightsActivityType.Section);
                AnalyticsClient.Instance.VisitRoute("/settings").Forget();
            }
            else if (content == Window.PageHelp) {
                InsightsClient.Instance.ChangeActivity("help", InsightsActivityType.Section);
                AnalyticsClient.Instance.VisitRoute("/help").Forget();
            }
        }

        private void UserPictureClicked(object sender, RoutedEventArgs routedEventArgs) {
            AnalyticsClient.Instance.SendEvent("/", "app-user-icon-click", null).Forget();
            
            // open popup
            _userPopup.PlacementTarget = this;
            // With a toolbar 1200 wide and a popup 300 wide, the horizontal offset is 900.
            _userPopup.HorizontalOffset = this.ActualWidth - _userPopup.Width;
            _userPopup.VerticalOffset = this.ActualHeight;
            
            _userPopup.IsOpen = true;
            
            // Marking the event handled stops it from routing further up the element tree.
            routedEventArgs.Handled = true;
        }
    }
}
