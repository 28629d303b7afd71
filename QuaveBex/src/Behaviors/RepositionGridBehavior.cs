/*
 * Switches a Grid between placing its children side by side and stacking them top to bottom,
 * depending on whether MonitoredSize is below Breakpoint. On the first MonitoredSize change that
 * finds children, one column and one row track is built and cached per FrameworkElement child.
 * Each later switch clears the grid's tracks, adds one star track across the other axis, and
 * re-adds the cached tracks in child order while setting each child's Grid.Row and Grid.Column.
 * Only MonitoredSize changes trigger this; changing Breakpoint alone leaves the layout as it is
 * until the next size change.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace QuaveBex.Behaviors;

/// <summary>
/// Sizing for one child's track, matched to it by Index, the child's position among the grid's
/// FrameworkElement children.
/// </summary>
public class CustomDefinition
{
    public int Index { get; init; }
    public GridLength Size { get; init; }
    /// <summary>
    /// The converter lets markup give MinSize and MaxSize in the same length syntax WPF uses for
    /// Width and Height.
    /// </summary>
    [TypeConverter(typeof(LengthConverter))]
    public double MinSize { get; init; }
    /// <summary>
    /// Infinity by default, so the track has no upper limit unless one is given.
    /// </summary>
    [TypeConverter(typeof(LengthConverter))]
    public double MaxSize { get; init; } = double.PositiveInfinity;

    public ColumnDefinition ToColumn() => new()
    {
        Width = Size,
        MinWidth = MinSize,
        MaxWidth = MaxSize
    };
    public RowDefinition ToRow() => new()
    {
        Height = Size, 
        MinHeight = MinSize,
        MaxHeight = MaxSize
    };
}

public class RepositionGridBehavior : Behavior<Grid>
{
    /// <summary>
    /// MonitoredSize strictly below this stacks the children; equal or above places them side by
    /// side. With the default of 0, any non-negative size gives the side-by-side layout.
    /// </summary>
    public static readonly DependencyProperty BreakpointProperty =
        DependencyProperty.Register(nameof(Breakpoint), 
            typeof(double), 
            typeof(RepositionGridBehavior),
            new UIPropertyMetadata(0.0));

    public static readonly DependencyProperty MonitoredSizeProperty =
        DependencyProperty.Register(nameof(MonitoredSize), 
            typeof(double), 
            typeof(RepositionGridBehavior),
            new UIPropertyMetadata(0.0, OnMonitoredSizeChanged));

    public static readonly DependencyProperty HorizontalDefinitionsProperty =
        DependencyProperty.Register(nameof(HorizontalDefinitions), 
            typeof(ObservableCollection<CustomDefinition>), 
            typeof(RepositionGridBehavior),
            new PropertyMetadata(null));

    public static readonly DependencyProperty VerticalDefinitionsProperty =
        DependencyProperty.Register(nameof(VerticalDefinitions), 
            typeof(ObservableCollection<CustomDefinition>), 
            typeof(RepositionGridBehavior),
            new PropertyMetadata(null));

    public double Breakpoint
    {
        get => (double)GetValue(BreakpointProperty);
        set => SetValue(BreakpointProperty, value);
    }
    public double MonitoredSize
    {
        get => (double)GetValue(MonitoredSizeProperty);
        set => SetValue(MonitoredSizeProperty, value);
    }
    
    /// <summary>
    /// Read-only wrappers, so markup adds items to the collection the constructor creates instead
    /// of replacing it.
    /// </summary>
    public ObservableCollection<CustomDefinition> HorizontalDefinitions =>
        (ObservableCollection<CustomDefinition>)GetValue(HorizontalDefinitionsProperty);
    
    public ObservableCollection<CustomDefinition> VerticalDefinitions =>
        (ObservableCollection<CustomDefinition>)GetValue(VerticalDefinitionsProperty);

    private static void OnMonitoredSizeChanged(DependencyObject d, 
        DependencyPropertyChangedEventArgs e)
    {
        if (d is not RepositionGridBehavior behavior)
            return;
        behavior.UpdateRepositionState();
    }

    /// <summary>
    /// Null until a layout is first applied, so the first check always lays out; afterwards work is
    /// skipped while the size stays on the same side of the breakpoint.
    /// </summary>
    private Orientation? _orientation;
    /// <summary>
    /// One cached track per FrameworkElement child at build time, reused on every switch; once
    /// filled, these lists are never rebuilt.
    /// </summary>
    private readonly List<ColumnDefinition> _initializedColumnDefinitions = new();
    private readonly List<RowDefinition> _initializedRowDefinitions = new();

    public RepositionGridBehavior()
    {
        // The registered default is null, so each instance creates its own collections here
        // instead of sharing one object.
        SetValue(HorizontalDefinitionsProperty, new ObservableCollection<CustomDefinition>());
        SetValue(VerticalDefinitionsProperty, new ObservableCollection<CustomDefinition>());
    }

    private void InitializeDefinitions()
    {
        // Tracks written in markup on the grid are discarded; only HorizontalDefinitions and
        // VerticalDefinitions shape the layout.
        AssociatedObject.ColumnDefinitions.Clear();
        AssociatedObject.RowDefinitions.Clear();
        
        var childIndex = 0;
        foreach (var child in AssociatedObject.Children)
        {
            // Other children are skipped without advancing childIndex, so Index counts
            // FrameworkElement children only.
            if(child is not FrameworkElement _) continue;
            
            // With several entries sharing an Index the first one wins; a child without an entry
            // gets an Auto track.
            var columnDefinition = HorizontalDefinitions.FirstOrDefault(d => d.Index == childIndex)
                ?.ToColumn() ?? new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) };
            var rowDefinition = VerticalDefinitions.FirstOrDefault(d => d.Index == childIndex)
                ?.ToRow() ?? new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) };
            
            _initializedColumnDefinitions.Add(columnDefinition);
            _initializedRowDefinitions.Add(rowDefinition);
            
            childIndex++;
        }
    }
    
    private void UpdateRepositionState()
    {
        if(AssociatedObject is null) return;

        // Tracks are built lazily on the first size change that finds children, not on attach;
        // with no children nothing is built and no layout is applied.
        if (_initializedColumnDefinitions.Count == 0 || _initializedRowDefinitions.Count == 0)
        {
            if (AssociatedObject.Children.Count == 0) return;
            InitializeDefinitions();
        }

        // Example: with Breakpoint 600, a MonitoredSize of 480 gives the stacked layout, while 600
        // or 720 gives the side-by-side one.
        if (MonitoredSize < Breakpoint)
        {
            if (_orientation == Orientation.Vertical) return;
            SetVertical();
        }
        else
        {
            if (_orientation == Orientation.Horizontal) return;
            SetHorizontal();
        }
    }

    private void SetHorizontal()
    {
        if(_initializedColumnDefinitions.Count == 0) return;
        
        _orientation = Orientation.Horizontal;
        
        AssociatedObject.ColumnDefinitions.Clear();
        AssociatedObject.RowDefinitions.Clear();
        
        var definition = new RowDefinition { Height = new GridLength(1, GridUnitType.Star) };
        AssociatedObject.RowDefinitions.Add(definition);
        
        var childIndex = 0;
        foreach (var child in AssociatedObject.Children)
        {
            // A child added after the tracks were built has no track and keeps its place.
            if (child is FrameworkElement element && childIndex < _initializedColumnDefinitions.Count)
            {
                AssociatedObject.ColumnDefinitions.Add(_initializedColumnDefinitions[childIndex]);
                Grid.SetColumn(element, childIndex);
                Grid.SetRow(element, 0);
                childIndex++;
            }
        }
    }
    
    private void SetVertical()
    {
        if (_initializedRowDefinitions.Count == 0) return;
        
        _orientation = Orientation.Vertical;
        
        AssociatedObject.ColumnDefinitions.Clear();
        AssociatedObject.RowDefinitions.Clear();
        
        // Mirrors SetHorizontal: one star column spans the width and each child gets the cached
        // row at its own index.
        var definition = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
        AssociatedObject.ColumnDefinitions.Add(definition);
        
        var childIndex = 0;
        foreach (var child in AssociatedObject.Children)
        {
            if (child is FrameworkElement element && childIndex < _initializedRowDefinitions.Count)
            {
                AssociatedObject.RowDefinitions.Add(_initializedRowDefinitions[childIndex]);
                Grid.SetColumn(element, 0);
                Grid.SetRow(element, childIndex);
                childIndex++;
            }
        }
    }
}
