/*
 * Sets a UniformGrid's column count from its current width, using the thresholds in
 * ColumnDefinitions. The count is set when attached and again whenever the width changes, until
 * detached.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Xaml.Behaviors;

namespace QuaveBex.Behaviors;

/// <summary>
/// One threshold: a grid wider than MinWidth gets ColumnCount columns, unless a larger threshold
/// also matches.
/// </summary>
public class ResponsiveColumnDefinition
{
    public int MinWidth { get; set; }
    public int ColumnCount { get; set; } = 1;
}

public class ResponsiveColumnBehavior : Behavior<UniformGrid>
{
    /// <summary>
    /// Each behavior gets its own list in its constructor, so entries added in markup stay with
    /// their grid.
    /// </summary>
    public static readonly DependencyProperty ColumnDefinitionsProperty =
        DependencyProperty.Register(nameof(ColumnDefinitions), 
            typeof(List<ResponsiveColumnDefinition>), 
            typeof(ResponsiveColumnBehavior),
            new PropertyMetadata(new List<ResponsiveColumnDefinition>()));
    public List<ResponsiveColumnDefinition> ColumnDefinitions
    {
        get => (List<ResponsiveColumnDefinition>)GetValue(ColumnDefinitionsProperty);
        set => SetValue(ColumnDefinitionsProperty, value);
    }

    public ResponsiveColumnBehavior()
    {
        SetValue(ColumnDefinitionsProperty, new List<ResponsiveColumnDefinition>());
    }

    protected override void OnAttached()
    {
        base.OnAttached();
        
        if (AssociatedObject == null)
            return;
        
        AssociatedObject.SizeChanged += OnSizeChanged;
        UpdateGridColumns(AssociatedObject);
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        
        if (AssociatedObject == null)
            return;
        
        AssociatedObject.SizeChanged -= OnSizeChanged;
    }

    private void OnSizeChanged(object? sender, SizeChangedEventArgs e)
    {
        // Height-only changes are ignored because only the width selects the column count.
        if (!e.WidthChanged || sender is not UniformGrid associatedObject)
            return;
        
        UpdateGridColumns(associatedObject);
    }

    private void UpdateGridColumns(UniformGrid grid)
    {
        var width = grid.ActualWidth;
        // Picks the entry with the largest MinWidth strictly below the width. For example, entries
        // 0→1, 600→2 and 900→3 give 2 columns at 750, but 1 column at exactly 600, since 600 is
        // not above 600. Among equal MinWidth values, the earlier entry wins.
        var column = ColumnDefinitions
            .OrderByDescending(column => column.MinWidth)
            .FirstOrDefault(column => width > column.MinWidth);
        
        // An empty list, or a width that no threshold lies below, falls back to a single column.
        if (column == null)
        {
            grid.Columns = 1;
            return;
        }

        grid.Columns = column.ColumnCount;
    }
}
