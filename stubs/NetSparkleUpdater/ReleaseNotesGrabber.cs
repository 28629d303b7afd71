// Stand-in for NetSparkleUpdater's ReleaseNotesGrabber (the NetSparkleUpdater library is served by
// no registry): downloads the release notes of appcast items over HTTP; the program's own
// grabber builds the page.
using System.Net.Http;
using NetSparkleUpdater.Interfaces;

namespace NetSparkleUpdater;

public abstract class ReleaseNotesGrabber
{
    private static readonly HttpClient Client = new();

    protected ILogger? _logger = new LogWriter();
    protected ISignatureVerifier? _signatureVerifier;

    /// <summary>The two template strings shape the base page, which this stand-in does not build.</summary>
    public ReleaseNotesGrabber(string releaseNotesTemplate, string additionalReleaseNotesHeaderHtml, ISignatureVerifier? signatureVerifier)
    {
        _signatureVerifier = signatureVerifier;
    }

    public bool ChecksReleaseNotesSignature { get; }
    public string DateFormat { get; set; } = "D";
    public List<string> MarkdownExtensions { get; } = [".md", ".mkdn", ".mkd", ".markdown"];

    /// <summary>The page of release notes; the program's own grabber builds it.</summary>
    public abstract Task<string> DownloadAllReleaseNotes(List<AppCastItem> items, AppCastItem latestVersion, CancellationToken cancellationToken);

    protected abstract Task<string?> GetReleaseNotes(AppCastItem item, CancellationToken cancellationToken);

    /// <summary>The text at the link, or "" when it cannot be fetched.</summary>
    protected async Task<string> DownloadReleaseNotes(string link, CancellationToken cancellationToken)
    {
        try
        {
            return await Client.GetStringAsync(link, cancellationToken);
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException or InvalidOperationException)
        {
            _logger?.PrintMessage("Cannot download release notes from {0}: {1}", link, e.Message);
            return "";
        }
    }
}
