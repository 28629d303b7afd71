using HtmlAgilityPack;
using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;

namespace QuaveBex.utils;

/// <summary>
/// Turns a small HTML subset into a FlowDocument. Convert, ConvertCompact and ConvertNested
/// differ only in paragraph spacing and in how they nest content.
/// </summary>
public static class HtmlToFlowDocumentConverter
{
    public static FlowDocument ConvertCompact(string html)
    {
        var flowDocument = new FlowDocument();

        // Null, empty or whitespace-only input returns an empty document and never reaches the
        // parser.
        if (string.IsNullOrWhiteSpace(html))
        {
            return flowDocument;
        }

        var htmlDocument = new HtmlDocument();
        htmlDocument.LoadHtml(html);
        // Bare fragments with no <body> are read from the document root, so "<b>x</b>" works as
        // well.
        var bodyNode = htmlDocument.DocumentNode
                           .SelectSingleNode("//body")
                       ?? htmlDocument.DocumentNode; // fallback if no body

        Paragraph? currentParagraph = null;

        foreach (var node in bodyNode.ChildNodes)
        {
            // If we don't currently have a paragraph, start one (unless it's a "block" like <ul>).
            if (currentParagraph == null)
            {
                // Zero padding and margin keep these paragraphs as tight as the surrounding text.
                currentParagraph = new Paragraph
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                };
            }

            // First, see if this is an inline-level node (#text, <b>, <strong>, <em>, <i>, <a>, <br>, <u>, etc.)
            var maybeInline = ParseInline(node);
            // Inline is tried before block. ParseInline returns null for ul/ol, so lists still
            // fall through to ParseBlock.
            if (maybeInline is not null)
            {
                currentParagraph.Inlines.Add(maybeInline);
                continue;
            }

            // If not an inline node, check if it's a block-level node (<ul>, <ol>)
            var block = ParseBlock(node);
            // A paragraph is only closed if it has content. An empty one stays open and is reused
            // after the list.
            if (block != null)
            {
                // If there's currently an open paragraph with inlines, add it before the block
                if (currentParagraph != null && currentParagraph.Inlines?.Count > 0)
                {
                    flowDocument.Blocks.Add(currentParagraph);
                    currentParagraph = null;
                }

                flowDocument.Blocks.Add(block);
                continue;
            }

            // Otherwise, it might be a "container" element (e.g. <p> or <div>).
            // We'll treat it as inlines from the child nodes, adding them to currentParagraph.
            ParseChildren(currentParagraph.Inlines, node);
        }

        // If we still have an open paragraph at the end, add it as a final block
        if (currentParagraph?.Inlines is not null && currentParagraph.Inlines.Count > 0)
        {
            flowDocument.Blocks.Add(currentParagraph);
        }

        return flowDocument;
    }

    public static FlowDocument ConvertNested(string html)
    {
        var flowDocument = new FlowDocument();

        if (string.IsNullOrWhiteSpace(html))
        {
            return flowDocument;
        }

        var htmlDocument = new HtmlDocument();
        htmlDocument.LoadHtml(html);
        var bodyNode = htmlDocument.DocumentNode.SelectSingleNode("//body")
                       ?? htmlDocument.DocumentNode; // fallback if no body

        // Uses the same splitting as list items, so top-level content and <li> content behave
        // alike.
        PopulateBlockCollection(flowDocument.Blocks, bodyNode);

        return flowDocument;
    }

    /// <summary>
    /// Here block detection runs first, and paragraphs are created on demand with default WPF
    /// margins.
    /// </summary>
    public static FlowDocument Convert(string html)
    {
        var flowDocument = new FlowDocument();

        if (string.IsNullOrWhiteSpace(html))
        {
            return flowDocument;
        }

        var htmlDocument = new HtmlDocument();
        htmlDocument.LoadHtml(html);
        var bodyNode = htmlDocument.DocumentNode
                           .SelectSingleNode("//body")
                       ?? htmlDocument.DocumentNode; // fallback if <body> not found

        Paragraph? currentParagraph = null;
        foreach (var node in bodyNode.ChildNodes)
        {
            // 1) Check if node is a "block" (e.g. ul, ol) => direct block
            var block = ParseBlock(node);
            if (block != null)
            {
                // If we have an open paragraph with inlines, close it first
                if (currentParagraph != null)
                {
                    if (currentParagraph.Inlines != null && currentParagraph.Inlines.Count > 0)
                    {
                        flowDocument.Blocks.Add(currentParagraph);
                        currentParagraph = null;
                    }
                }

                flowDocument.Blocks.Add(block);
                continue;
            }

            // 2) If it's text/inline or a container, add to the current paragraph
            if (currentParagraph == null)
            {
                currentParagraph = new Paragraph();
            }

            var inline = ParseInline(node);
            if (inline != null)
            {
                currentParagraph.Inlines.Add(inline);
            }
            else
            {
                // If it's something we don't handle directly,
                // we parse its children as inlines inside the same paragraph
                ParseChildren(currentParagraph.Inlines, node);
            }
        }

        // Final paragraph if any inlines remain
        if (currentParagraph?.Inlines is not null && currentParagraph.Inlines.Count > 0)
        {
            flowDocument.Blocks.Add(currentParagraph);
        }

        return flowDocument;
    }

    /// <summary>
    /// Shared by ConvertNested and by every &lt;li&gt;, so a list inside a list item becomes a nested
    /// List.
    /// </summary>
    private static void PopulateBlockCollection(BlockCollection blocks, HtmlNode parentNode)
    {
        Paragraph? currentParagraph = null;

        foreach (var node in parentNode.ChildNodes)
        {
            // If we don't currently have a paragraph, start one (unless it's a "block" like <ul>).
            if (currentParagraph == null)
            {
                currentParagraph = new Paragraph
                {
                    Margin = new Thickness(0)
                };
            }

            // First, see if this is an inline-level node (#text, <b>, <strong>, <em>, <i>, <a>, <br>, <u>, etc.)
            var maybeInline = ParseInline(node);
            if (maybeInline is not null)
            {
                currentParagraph.Inlines.Add(maybeInline);
                continue;
            }

            // If not an inline node, check if it's a block-level node (<ul>, <ol>)
            var block = ParseBlock(node);
            if (block != null)
            {
                // If there's currently an open paragraph with inlines, add it before the block
                if (currentParagraph is { Inlines.Count: > 0 })
                {
                    blocks.Add(currentParagraph);
                    currentParagraph = null;
                }

                blocks.Add(block);
                continue;
            }

            // Otherwise, it might be a "container" element (e.g. <p> or <div>).
            // We'll treat it as inlines from the child nodes, adding them to currentParagraph.
            ParseChildren(currentParagraph.Inlines, node);
        }

        // If we still have an open paragraph at the end, add it as a final block
        if (currentParagraph?.Inlines is not null && currentParagraph.Inlines.Count > 0)
        {
            blocks.Add(currentParagraph);
        }
    }

    /// <summary>
    /// Block-level handling for <ul>, <ol>, (and we omit <p> here because we fold it into containers).
    /// </summary>
    private static List? ParseBlock(HtmlNode node)
    {
        // Tag names are compared lowercased, so <UL> and <ul> are treated the same.
        var name = node.Name.ToLowerInvariant();
        if (name is not ("ol" or "ul"))
            return null; // if not a block we handle, return null

        // <ol> gets decimal markers and <ul> gets discs. The 25-unit left padding makes room for
        // the marker, and MarkerOffset sets the gap to the text.
        var list = new List
        {
            MarkerStyle = node.Name.Equals("ol", StringComparison.OrdinalIgnoreCase)
                ? TextMarkerStyle.Decimal
                : TextMarkerStyle.Disc,
            Padding = new Thickness(25, 0, 0, 0),
            Margin = new Thickness(0),
            MarkerOffset = 5
        };

        // Each <li> => a ListItem, parse its children as inlines
        var liNodes = node.SelectNodes("li");
        if (liNodes == null)
            return list;

        foreach (var li in liNodes)
        {
            var listItem = new ListItem();
            PopulateBlockCollection(listItem.Blocks, li);
            list.ListItems.Add(listItem);
        }

        return list;
    }

    /// <summary>
    /// Inline-level handling for #text, <b>, <strong>, <em>, <i>, <u>, <a>, <br>, etc.
    /// Returns null if it's not recognized as inline or it's whitespace-only text.
    /// </summary>
    private static Inline? ParseInline(HtmlNode node)
    {
        switch (node.Name.ToLowerInvariant())
        {
            // Entities are decoded ("&amp;" becomes "&"). Whitespace-only nodes are dropped, so
            // "<b>a</b> <i>b</i>" renders as "ab".
            case "#text":
            {
                // If purely whitespace, skip it
                var text = HtmlEntity.DeEntitize(node.InnerText);
                if (!string.IsNullOrWhiteSpace(text))
                    return new Run(text);

                return null;
            }
            case "br":
                return new LineBreak();
            case "strong":
            case "b":
            {
                var bold = new Bold();
                ParseChildren(bold.Inlines, node);
                return bold;
            }
            case "em":
            case "i":
            {
                var italic = new Italic();
                ParseChildren(italic.Inlines, node);
                return italic;
            }
            case "u":
            {
                var underline = new Underline();
                ParseChildren(underline.Inlines, node);
                return underline;
            }
            // Only absolute web (http, https) URIs become clickable. Any other href keeps the link
            // text but gets no NavigateUri or handler.
            case "a":
            {
                var hyperlink = new Hyperlink();
                ParseChildren(hyperlink.Inlines, node);
                var href = node.GetAttributeValue("href", "");
                if (!string.IsNullOrWhiteSpace(href) && Uri.TryCreate(href, UriKind.Absolute, out var uri)
                    && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                {
                    hyperlink.NavigateUri = uri;
                    hyperlink.RequestNavigate += OnHyperlinkNavigate;
                }

                return hyperlink;
            }
            default:
                return null;
        }
    }

    /// <summary>
    /// Parse child nodes as inlines into the given InlineCollection (e.g. for <p>, <div>, or any
    /// “container” we don’t treat as a block).
    /// Whitespace-only text nodes are automatically skipped by ParseInline returning null.
    /// </summary>
    private static void ParseChildren(InlineCollection inlines, HtmlNode parentNode)
    {
        foreach (var child in parentNode.ChildNodes)
        {
            var inlineForChild = ParseInline(child);
            if (inlineForChild != null)
            {
                inlines.Add(inlineForChild);
            }
            else
            {
                // Unrecognised elements such as <p>, <div> or <span> are flattened: their children
                // join the same inline collection, with no break added.
                ParseChildren(inlines, child);
            }
        }
    }

    /// <summary>
    /// For external links in the Hyperlink.
    /// </summary>
    private static void OnHyperlinkNavigate(object? sender, System.Windows.Navigation.RequestNavigateEventArgs e)
    {
        // UseShellExecute hands the URI to the shell's default handler. Handled stops the
        // Hyperlink from trying its own navigation.
        Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri)
        {
            UseShellExecute = true
        });
        e.Handled = true;
    }
}
