/*
 * A clickable, focusable light that animates hover and selection with the hover_on, hover_off,
 * turn_on and turn_off storyboards from its resources. FSelected and FHovered hold its state:
 * pointer enter and leave animate hover only while the light is unselected, and a click or
 * Space/Enter sets Selected. The Selected setter plays the turn animations, clears hover and
 * raises WasSelected when it becomes true. The brush and Status dependency properties also raise
 * PropertyChanged when set through their CLR setters.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using QuaveBex.insights;

/// <summary>
/// Interaction logic for SelectableLight.xaml
/// </summary>
namespace QuaveBex
{
    public partial class SelectableLight : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler WasSelected;
        /// <summary>
        /// Backing state for Selected. FHovered stays false while this is true, because the setter
        /// clears it and MouseEnter skips Hover for a selected light.
        /// </summary>
        private bool FSelected = false;
        private bool FHovered = false;

        /// <summary>
        /// The default Lime brush is one instance, shared as the default by every SelectableLight.
        /// </summary>
        public static readonly DependencyProperty FillBrushProperty =
            DependencyProperty.Register("FillBrush", typeof(Brush),
            typeof(SelectableLight),
            new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Lime)));

        public static readonly DependencyProperty SendBrushProperty =
            DependencyProperty.Register("SendBrush", typeof(Brush),
            typeof(SelectableLight),
            new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty StatusProperty =
            DependencyProperty.Register("Status", typeof(InsightsStatus),
            typeof(SelectableLight),
            new FrameworkPropertyMetadata(InsightsStatus.Offline));

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }
        private void RaiseWasSelected()
        {
            if (WasSelected != null)
                WasSelected(this, EventArgs.Empty);
        }

        private void Ellipse_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!FSelected)
            {
                Hover();
            }
        }

        private void Ellipse_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!FSelected)
            {
                UnHover();
            }
        }

        private void Ellipse_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Selected raises WasSelected when it changes; the extra call raises it for a light
            // that was already selected, so clicking a selected light still reports the selection.
            var wasSelected = FSelected;
            Selected = true;
            if (wasSelected) SelectionChanged();
        }

        /// <summary>
        /// Raises WasSelected only for a selected light, so deselecting fires nothing.
        /// </summary>
        private void SelectionChanged()
        {
            if (FSelected)
            {
                RaiseWasSelected();
            }
        }

        /// <summary>
        /// FHovered guards against restarting hover_on, and the inner ellipse is made visible
        /// before the animation runs on it.
        /// </summary>
        private void Hover()
        {
            if (FHovered)
                return;

            FHovered = true;
            InnerEllipse.Visibility = Visibility.Visible;
            ((Storyboard)TryFindResource("hover_on")).Begin(InnerEllipse);
        }

        /// <summary>
        /// The inner ellipse is not hidden here; hover_off runs only for an unselected light, so a
        /// selected light keeps its highlight.
        /// </summary>
        private void UnHover()
        {
            if (!FHovered)
                return;

            FHovered = false;
            if (!FSelected)
            {
                ((Storyboard)TryFindResource("hover_off")).Begin(InnerEllipse);
            }
        }

        public SelectableLight()
        {
            InitializeComponent();
            // Lets the light take keyboard focus and be tabbed to, so the Space and Enter handling
            // in KeyUp can reach it.
            Focusable = true;
            IsTabStop = true;
        }
        public bool Selected
        {
            set
            {
                bool changed = false;

                if (FSelected != value)
                {
                    changed = true;

                    if (value)
                    {
                        ((Storyboard)TryFindResource("turn_on")).Begin(Icon);

                        // A hovered light has already run hover_on, so it is started here only
                        // when the light is not hovered.
                        if (!FHovered)
                        {
                            ((Storyboard)TryFindResource("hover_on")).Begin(InnerEllipse);
                        }
                    }
                    else
                    {
                        ((Storyboard)TryFindResource("turn_off")).Begin(Icon);
                        ((Storyboard)TryFindResource("hover_off")).Begin(InnerEllipse);
                    }
                }

                // FSelected is set before UnHover so that a newly selected light skips hover_off.
                // Example: clicking a hovered, unselected light plays turn_on, skips hover_on,
                // clears FHovered without hover_off, then raises WasSelected once. Setting false
                // on an already unselected, hovered light changes nothing above but still ends the
                // hover here.
                FSelected = value;
                UnHover();
                if (changed)
                    SelectionChanged();
                // Raised even when the value did not change.
                NotifyPropertyChanged("Selected");
            }
            get { return FSelected; }
        }
        public Brush FillBrush
        {
            get { return (Brush)GetValue(FillBrushProperty); }
            set
            {
                SetValue(FillBrushProperty, value);
                NotifyPropertyChanged("FillBrush");
            }
        }
        public Brush SendBrush
        {
            get { return (Brush)GetValue(SendBrushProperty); }
            set
            {
                SetValue(SendBrushProperty, value);
                NotifyPropertyChanged("SendBrush");
            }
        }
        public InsightsStatus Status
        {
            get { return (InsightsStatus)GetValue(StatusProperty); }
            set
            {
                SetValue(StatusProperty, value);
                NotifyPropertyChanged("Status");
            }
        }

        private void SelectableLight_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space || e.Key == Key.Enter)
            {
                // Space and Enter select the same way as a mouse click, firing WasSelected once,
                // even when already selected.
                var wasSelected = FSelected;
                Selected = true;
                if (wasSelected) SelectionChanged();
            }
        }
    }
}
