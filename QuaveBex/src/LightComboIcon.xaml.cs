/*
 * Shows a color swatch whose context menu, the menuColors resource, offers colors as MenuItems
 * whose Image icons carry IconMetaProperties send and icon colors. A mouse-up on the grid opens
 * the menu, and picking an item runs SetColorCommand, which copies that item's send color into
 * SendBrush. The SendBrush setter raises change notices and redraws every menu icon against the
 * new color. DrawBrush maps the sent color back to the matching item's icon color unless FillBrush
 * overrides it. CustomColor rewrites the colors of the item named miCustom.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using QuaveBex.Devices;
using System.Windows.Input;
using System.ComponentModel;

/// <summary>
/// Interaction logic for LightComboIcon.xaml
/// </summary>
namespace QuaveBex
{
    public partial class LightComboIcon : UserControl, INotifyPropertyChanged
    {

        public static readonly RoutedUICommand SetColorCommand = new RoutedUICommand();

        public static readonly DependencyProperty FillBrushProperty =
            DependencyProperty.Register("FillBrush", typeof(Brush),
            typeof(LightComboIcon),
            new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty SendBrushProperty =
            DependencyProperty.Register("SendBrush", typeof(Brush),
            typeof(LightComboIcon),
            new FrameworkPropertyMetadata(null, SendBrushChanged));

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler WasSelected;

        #region Change events
        /// <summary>
        /// Runs for any SendBrush change, including bindings and SetValue, which skip the CLR
        /// setter; that path only notifies DrawBrush and does not redraw the menu.
        /// </summary>
        private static void SendBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as LightComboIcon).NotifyPropertyChanged("DrawBrush");
        }

        private static void CustomColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is Color) (d as LightComboIcon).SetCustomColor((Color)e.NewValue);
        }
        #endregion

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

        public LightComboIcon()
        {
            InitializeComponent();
            // SendBrush is still null here, so the icons are first drawn against Transparent as
            // the current color.
            RefreshMenu(Colors.Transparent);
        }
        private void RefreshMenu(Color col)
        {
            // The foreach casts each item to MenuItem and each icon to Image, so the menu must
            // contain only MenuItems with Image icons or an InvalidCastException is thrown.
            foreach (MenuItem i in (FindResource("menuColors") as ContextMenu).Items)
                IconMetaProperties.RefreshSolidColorMenuItemIcon(col, (Image)i.Icon, 16, 16);
        }

        #region Command handlers
        private void SetColorCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void SetColorCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Only commands raised from a menu item act: the icon's send color becomes SendBrush,
            // and the icon color is only required to be present.
            if (e.Source is MenuItem)
            {
                MenuItem mi = (MenuItem)e.Source;
                if (mi.Icon != null)
                {
                    DependencyObject image = (Image)mi.Icon;
                    SolidColorBrush sendColor = (SolidColorBrush)image.GetValue(IconMetaProperties.SendColorProperty);
                    SolidColorBrush drawColor = (SolidColorBrush)image.GetValue(IconMetaProperties.IconColorProperty);

                    if ((sendColor != null) && (drawColor != null))
                    {
                        SendBrush = sendColor;
                    }
                }
            }
        }

        /// <summary>
        /// Redraws the sender image at its new size rounded to whole pixels, so 15.6 by 16.4
        /// becomes 16 by 16, marking the current send color, or Transparent when none is set.
        /// </summary>
        private void Image_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            int w = (int)Math.Round(e.NewSize.Width);
            int h = (int)Math.Round(e.NewSize.Height);
            var col = System.Windows.Media.Colors.Transparent;
            if (SendBrush != null)
            {
                // Assumes SendBrush is a SolidColorBrush; any other brush makes the as-cast null
                // and the Color read throws.
                col = (SendBrush as SolidColorBrush).Color;
            }
            IconMetaProperties.RefreshSolidColorMenuItemIcon(col, (Image)sender, w, h);
        }
        #endregion
        /// <summary>
        /// Gives the miCustom item both its icon color and its send color from col, so picking it
        /// sends exactly the custom color. It then redraws that icon against the current SendBrush
        /// color.
        /// </summary>
        public void SetCustomColor(Color col)
        {
            foreach (MenuItem i in (FindResource("menuColors") as ContextMenu).Items)
            {
                if (i.Name == "miCustom")
                {
                    Image image = (Image)i.Icon;
                    SolidColorBrush scb = new SolidColorBrush(col);
                    image.SetValue(IconMetaProperties.IconColorProperty, scb);
                    image.SetValue(IconMetaProperties.SendColorProperty, scb);
                    Color selectedColor = Colors.Transparent;
                    if (SendBrush != null)
                    {
                        selectedColor = (SendBrush as SolidColorBrush).Color;
                    }
                    IconMetaProperties.RefreshSolidColorMenuItemIcon(selectedColor, image, 0, 0);
                }
            }
        }

        public Brush FillBrush
        {
            get { return (Brush)GetValue(FillBrushProperty); }
            set
            {
                SetValue(FillBrushProperty, value);
                // DrawBrush depends on FillBrush, so bindings to it are told to read it again.
                NotifyPropertyChanged("FillBrush");
                NotifyPropertyChanged("DrawBrush");
            }
        }

        public Brush SendBrush
        {
            get { return (Brush)GetValue(SendBrushProperty); }
            set
            {
                SetValue(SendBrushProperty, value);
                NotifyPropertyChanged("SendBrush");
                NotifyPropertyChanged("DrawBrush");

                // A null brush, or one that is not a SolidColorBrush, leaves the menu icons as
                // they were.
                if (value is SolidColorBrush)
                {
                    RefreshMenu((value as SolidColorBrush).Color);
                };
            }
        }

        public Brush DrawBrush
        {
            get
            {
                // returns color brush based on sendbrush
                Brush fillBrush = (Brush)GetValue(FillBrushProperty);
                SolidColorBrush sendBrush = (SolidColorBrush)GetValue(SendBrushProperty);
                // A set FillBrush always wins, and with neither brush set the result is null.
                if (fillBrush != null || sendBrush == null) return fillBrush;

                // Example: SendBrush holds the send color of an item whose icon color differs, so
                // the loop finds that item and returns its icon color, and the swatch shows the
                // display shade rather than the sent value. With no matching item, SendBrush
                // itself is returned.
                foreach (object o in (FindResource("menuColors") as ContextMenu).Items)
                {
                    DependencyObject image = (Image)(o as MenuItem).Icon;
                    // Every item's icon must have SendColor set, or reading sendColor.Color
                    // throws.
                    SolidColorBrush sendColor = (SolidColorBrush)image.GetValue(IconMetaProperties.SendColorProperty);
                    SolidColorBrush iconColor = (SolidColorBrush)image.GetValue(IconMetaProperties.IconColorProperty);
                    if (sendColor.Color == sendBrush.Color) return iconColor;
                }
                return sendBrush;
            }
        }

        public static readonly DependencyProperty CustomColorProperty =
            DependencyProperty.Register("CustomColor", typeof(Color),
            typeof(LightComboIcon), new FrameworkPropertyMetadata(Color.FromArgb(255, 222, 144, 30), CustomColorChanged));

        /// <summary>
        /// The setter calls SetCustomColor directly, and SetValue also triggers CustomColorChanged,
        /// so the item is updated by either route.
        /// </summary>
        public Color CustomColor
        {
            get { return (Color)GetValue(CustomColorProperty); }
            set
            {
                SetValue(CustomColorProperty, value);
                SetCustomColor(value);
                NotifyPropertyChanged("CustomColor");
            }
        }

        /// <summary>
        /// Opens the grid's own context menu, anchored at the grid, when any mouse button is
        /// released.
        /// </summary>
        private void Grid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Grid g = (Grid)sender;
            g.ContextMenu.PlacementTarget = g;
            g.ContextMenu.IsOpen = true;
        }
    }
}
