/*
 * Clips the attached element to an ellipse inscribed in its current bounds, recalculating the clip
 * when attached and after every size change until detached.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Xaml.Behaviors;

namespace QuaveBex.Behaviors;

public class EllipseClipBehavior : Behavior<FrameworkElement>
{
    protected override void OnAttached()
    {
        base.OnAttached();

        if (AssociatedObject == null)
            return;

        AssociatedObject.SizeChanged += OnSizeChanged;
        UpdateClip(AssociatedObject);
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
        if (AssociatedObject == null)
            return;

        UpdateClip(AssociatedObject);
    }

    private static void UpdateClip(FrameworkElement element)
    {
        var width = element.ActualWidth;
        var height = element.ActualHeight;

        // A zero width or height sets an empty clip, which hides the element rather than leaving
        // it unclipped.
        if (width < double.Epsilon || height < double.Epsilon)
        {
            element.Clip = Geometry.Empty;
            return;
        }

        // For a 200 by 80 element the ellipse is centred at (100, 40) with radii 100 and 40,
        // touching all four edges.
        var geometry = new EllipseGeometry(
            center: new Point(width / 2d, height / 2d),
            radiusX: width / 2d,
            radiusY: height / 2d);

        geometry.Freeze();
        element.Clip = geometry;
    }
}
