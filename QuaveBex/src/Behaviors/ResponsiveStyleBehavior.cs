/*
 * Applies SmallStyle or LargeStyle to the attached element depending on whether MonitoredSize is
 * below Breakpoint, choosing when attached and again on every MonitoredSize change. Changing
 * Breakpoint or either style reapplies nothing until MonitoredSize changes again.
 */
using System.Windows;
using Microsoft.Xaml.Behaviors;

namespace QuaveBex.Behaviors;

public class ResponsiveStyleBehavior : Behavior<FrameworkElement>
{
    public static readonly DependencyProperty BreakpointProperty =
        DependencyProperty.Register(nameof(Breakpoint), 
            typeof(double), 
            typeof(ResponsiveStyleBehavior),
            new UIPropertyMetadata(0.0));
    public static readonly DependencyProperty SmallStyleProperty =
        DependencyProperty.Register(nameof(SmallStyle), 
            typeof(Style), 
            typeof(ResponsiveStyleBehavior),
            new PropertyMetadata(null));
    public static readonly DependencyProperty LargeStyleProperty =
        DependencyProperty.Register(nameof(LargeStyle), 
            typeof(Style), 
            typeof(ResponsiveStyleBehavior),
            new PropertyMetadata(null));
    /// <summary>
    /// The change callback on this property is the only trigger for a style update after attach.
    /// </summary>
    public static readonly DependencyProperty MonitoredSizeProperty =
        DependencyProperty.Register(nameof(MonitoredSize), 
            typeof(double), 
            typeof(ResponsiveStyleBehavior),
            new UIPropertyMetadata(0.0, OnMonitoredSizeChanged));

    public double Breakpoint
    {
        get => (double)GetValue(BreakpointProperty);
        set => SetValue(BreakpointProperty, value);
    }
    public Style SmallStyle
    {
        get => (Style)GetValue(SmallStyleProperty);
        set => SetValue(SmallStyleProperty, value);
    }
    public Style LargeStyle
    {
        get => (Style)GetValue(LargeStyleProperty);
        set => SetValue(LargeStyleProperty, value);
    }
    public double MonitoredSize
    {
        get => (double)GetValue(MonitoredSizeProperty);
        set => SetValue(MonitoredSizeProperty, value);
    }

    protected override void OnAttached()
    {
        base.OnAttached();
        
        if (AssociatedObject == null)
            return;
        
        // A MonitoredSize set before attach was ignored by UpdateStyle, so the style is chosen
        // here.
        UpdateStyle();
    }

    private static void OnMonitoredSizeChanged(DependencyObject d, 
        DependencyPropertyChangedEventArgs e)
    {
        if (d is not ResponsiveStyleBehavior behavior)
            return;
        behavior.UpdateStyle();
    }

    private void UpdateStyle()
    {
        if (AssociatedObject == null)
            return;

        // Equal values count as large: with Breakpoint 720, a size of 719.5 gives SmallStyle and
        // 720 gives LargeStyle.
        if (MonitoredSize < Breakpoint)
        {
            // Skips reassigning the same Style object, so the element's style is not reapplied on
            // every size change.
            if (AssociatedObject.Style == SmallStyle)
                return;
            // A null SmallStyle or LargeStyle clears the element's Style, including one set in
            // markup.
            AssociatedObject.Style = SmallStyle;
        }
        else
        {
            if (AssociatedObject.Style == LargeStyle)
                return;
            AssociatedObject.Style = LargeStyle;
        }
    }
}
