/*
 * Shows the Content string in the attached RichTextBox by converting it to a FlowDocument through
 * HtmlToFlowDocumentConverter.ConvertNested. The whole document is replaced whenever Content
 * changes or the box is resized.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using QuaveBex.utils;
using Microsoft.Xaml.Behaviors;

namespace QuaveBex.Behaviors;

public class RtfBoxBindingBehavior : Behavior<RichTextBox>
{
    public static readonly DependencyProperty ContentProperty =
        DependencyProperty.Register(nameof(Content), 
            typeof(string), 
            typeof(RtfBoxBindingBehavior),
            new UIPropertyMetadata("", OnContentChanged));

    public string Content
    {
        get => (string)GetValue(ContentProperty);
        set => SetValue(ContentProperty, value);
    }

    private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not RtfBoxBindingBehavior behavior)
            return;
        behavior.UpdateContent();
    }

    protected override void OnAttached()
    {
        base.OnAttached();
        
        if (AssociatedObject == null)
            return;
        
        // No document is built on attach; the first one comes from the first size change or
        // Content change after attaching.
        AssociatedObject.SizeChanged += OnSizeChanged;
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        
        if (AssociatedObject == null)
            return;
        
        AssociatedObject.SizeChanged -= OnSizeChanged;
    }

    private void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        UpdateContent();
    }

    private FlowDocument ContentToFlowDocument()
    {
        // Null, empty or whitespace-only content gives an empty document without calling the
        // converter.
        if (string.IsNullOrWhiteSpace(Content))
            return new FlowDocument();

        return HtmlToFlowDocumentConverter.ConvertNested(Content);
    }

    private void UpdateContent()
    {
        if (AssociatedObject == null)
            return;
        
        var document = ContentToFlowDocument();
        // Each rebuild sets the page width to the box's current width, which is why a resize
        // rebuilds the document.
        document.PageWidth = AssociatedObject.ActualWidth;
        AssociatedObject.Document = document;
    }
}
