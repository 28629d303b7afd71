/*
 * Builds one HTML page of release notes from appcast items by filling embedded HTML templates with
 * string.Format. DownloadAllReleaseNotes renders the latest item as a card and the items after the
 * first as an accordion. It then wraps both, together with the style, the version strings and the
 * code snippet, in the page template. Each item's notes come through GetReleaseNotes, which drops
 * empty or signature-rejected text and turns Markdown links into HTML. The templates are read once
 * in the constructor and shared by every builder method.
 */
using LanguageExt;
using QuaveBex.utils;
using Markdig;
using NetSparkleUpdater;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Interfaces;
using System.IO;
using System.Reflection;
using System.Text;

namespace QuaveBex.Updates;

public class ReleaseNotesGrabber : NetSparkleUpdater.ReleaseNotesGrabber
{
    private readonly string _pageHtml;
    private readonly string _accordionHtml;
    private readonly string _styleHtml;
    private readonly string _codeHtml;
    private readonly string _latestVersionHtml;
    private readonly string _olderVersionHtml;

    public ReleaseNotesGrabber(ISignatureVerifier? signatureVerifier) : base("", "", signatureVerifier)
    {
        // Each read rethrows its failure, so a resource that cannot be read stops the grabber from
        // being constructed.
        _pageHtml           = new ResourceReader("pack://application:,,,/QuaveBex;component/Updates/UI/Universal/Page.html"          ).GetString().IfFail(e => throw e);
        _accordionHtml      = new ResourceReader("pack://application:,,,/QuaveBex;component/Updates/UI/Universal/Accordion.html"     ).GetString().IfFail(e => throw e);
        _styleHtml          = new ResourceReader("pack://application:,,,/QuaveBex;component/Updates/UI/Universal/Style.html"         ).GetString().IfFail(e => throw e);
        _codeHtml           = new ResourceReader("pack://application:,,,/QuaveBex;component/Updates/UI/Universal/Code.html"          ).GetString().IfFail(e => throw e);
        _latestVersionHtml  = new ResourceReader("pack://application:,,,/QuaveBex;component/Updates/UI/Universal/LatestVersion.html" ).GetString().IfFail(e => throw e);
        _olderVersionHtml   = new ResourceReader("pack://application:,,,/QuaveBex;component/Updates/UI/Universal/OlderVersion.html"  ).GetString().IfFail(e => throw e);
    }
    
    /// <summary>Download release notes from all appcast items</summary>
    /// <param name="items">All of the appcast items to download release notes from.</param>
    /// <param name="latestVersion">The latest version from the appcast</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>A string containing the HTML for all of the release notes</returns>
    public override async Task<string> DownloadAllReleaseNotes(List<AppCastItem> items, AppCastItem latestVersion, CancellationToken cancellationToken)
    {
        _logger?.PrintMessage("Preparing to initialize release notes...");
        // The latest card is built before the accordion, and each item's notes are awaited in
        // turn, so downloads run one after another.
        var latestCard = await BuildLatestVersion(latestVersion, cancellationToken);

        // More than one item is needed because the accordion skips the first item; a single item
        // yields an empty accordion string.
        var accordion = await BuildAccordion(items.Count > 1, items, cancellationToken);
        _logger?.PrintMessage("Done initializing release notes!");

        // The current version is the running assembly's version; either version falls back to a
        // placeholder when it is missing.
        return BuildPage(latestVersion.Version ?? "[Missing Version]", Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "[Missing Version]", latestCard, accordion);
    }

    protected override async Task<string?> GetReleaseNotes(AppCastItem item, CancellationToken cancellationToken)
    {
        // A null result reaches the templates through string.Format, which renders a null argument
        // as empty text.
        if (item.ReleaseNotesLink == null || string.IsNullOrWhiteSpace(item.ReleaseNotesLink)) return null;

        _logger?.PrintMessage("Downloading release notes for {0} at {1}", item.Version ?? "[Unknown version]", item.ReleaseNotesLink ?? "[Unknown release notes link]");
        var result = await DownloadReleaseNotes(item.ReleaseNotesLink, cancellationToken);
        _logger?.PrintMessage("Done downloading release notes for {0}", item.Version ?? "[Unknown version]");

        // A download that is only whitespace counts as having no notes.
        if (string.IsNullOrWhiteSpace(result)) return null;

        // confirm string's signature
        if(ChecksReleaseNotesSignature && _signatureVerifier != null && Utilities.IsSignatureNeeded(_signatureVerifier.SecurityMode, _signatureVerifier.HasValidKeyInformation()))
        {
            // A missing signature is checked as an empty string; only an Invalid result discards
            // the notes, and any other result keeps them.
            var verifyResult = _signatureVerifier.VerifySignatureOfString(item.ReleaseNotesSignature ?? "", result);
            if (verifyResult == ValidationResult.Invalid) return null;
        }

        // convert using Markdown if needed
        var extension = Path.GetExtension(item.ReleaseNotesLink);
        if(extension != null)
        {
            if(MarkdownExtensions.Contains(extension.ToLower()))
            {
                // convert from markdown to HTML
                var pipeline = new MarkdownPipelineBuilder().UseAdvancedExtensions().Build();
                result = Markdown.ToHtml(result, pipeline);
            }
        }
        return result;
    }

    /// <summary>
    /// Build the page containing release notes.
    /// </summary>
    private string BuildPage(string latestVersion, string currentVersion, string latestCard, string accordion)
    {
        // Placeholders are {0} style, {1} latest version, {2} current version, {3} latest card,
        // {4} accordion and {5} code, so literal braces in the page template must be doubled or
        // Format throws.
        return string.Format(_pageHtml, _styleHtml, latestVersion, currentVersion, latestCard, accordion, _codeHtml);
    }

    /// <summary>
    /// Builds the accordion for each of the versions behind the current
    /// version.
    /// </summary>
    /// <returns>The accordion</returns>
    private async Task<string> BuildAccordion(bool hasOlderVersions, List<AppCastItem> appCastItems, CancellationToken cancellationToken)
    {
        if (!hasOlderVersions) return "";

        StringBuilder builder = new StringBuilder("");
        // Indices restart at 0 after the skip, so items [v3, v2, v1] yield (v2, 0) and (v1, 1).
        var enumerable = appCastItems
            .Skip(1) // skip the 1st as it is the latest version
            .Select((appCastItem, i) => (appCastItem, i));

        foreach (var (appCastItem, i) in enumerable)
        {
            builder.Append(await BuildOlderVersion(appCastItem, i, cancellationToken));
        }

        // The builder's text fills {0} of the accordion template.
        return string.Format(_accordionHtml, builder);
    }

    private async Task<string> BuildLatestVersion(AppCastItem appCastItem, CancellationToken cancellationToken)
    {
        _logger?.PrintMessage("Initializing release notes for latest version ({0})", appCastItem.Version ?? "[Unknown version]");
        // DateTime.MinValue and DateTime.MaxValue are treated as no date, and any other date is
        // formatted with DateFormat.
        string publicationDate = appCastItem.PublicationDate != DateTime.MinValue &&
                                 appCastItem.PublicationDate != DateTime.MaxValue ? 
                                 appCastItem.PublicationDate.ToString(DateFormat) :
                                 "at unspecified";
        var markdown = await GetReleaseNotes(appCastItem, cancellationToken);

        // Placeholders are {0} title, {1} date and {2} notes.
        return string.Format(_latestVersionHtml, appCastItem.Title, publicationDate, markdown);
    }

    private async Task<string> BuildOlderVersion(AppCastItem appCastItem, int index, CancellationToken cancellationToken)
    {
        _logger?.PrintMessage("Initializing release notes for older version ({0})", appCastItem.Version ?? "[Unknown version]");
        var version = appCastItem.Version ?? "[Unknown version]";
        string publicationDate = appCastItem.PublicationDate != DateTime.MinValue && 
                                 appCastItem.PublicationDate != DateTime.MaxValue ? 
                                 appCastItem.PublicationDate.ToString(DateFormat) :
                                 "at unspecified";

        var markdown = await GetReleaseNotes(appCastItem, cancellationToken);

        // Placeholders are {0} index, {1} title, {2} version, {3} date and {4} notes; the index
        // lets each accordion entry be told apart.
        return string.Format(_olderVersionHtml, index, appCastItem.Title, version, publicationDate, markdown);
    }
}
