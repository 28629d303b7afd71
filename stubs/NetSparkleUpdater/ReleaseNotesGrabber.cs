// Stand-in for NetSparkleUpdater's ReleaseNotesGrabber (the NetSparkleUpdater library is served by
// no registry): downloads the release notes of appcast items over HTTP.
using System.Net.Http;
using System.Text;
using NetSparkleUpdater.Interfaces;

namespace NetSparkleUpdater;

public class ReleaseNotesGrabber
{
    private static readonly HttpClient Client = new();

    protected ILogger? _logger = new LogWriter();
    protected ISignatureVerifier? _signatureVerifier;

    /// <summary>The two template strings shape the base page, which this stand-in does not build.</summary>
    public ReleaseNotesGrabber(string releaseNotesTemplate, string additionalReleaseNotesHeaderHtml, ISignatureVerifier? signatureVerifier)
    {
        _signatureVerifier = signatureVerifier;
    }

    public bool ChecksReleaseNotesSignature { get; set; }
    public string DateFormat { get; set; } = "D";
    public List<string> MarkdownExtensions { get; } = [".md", ".mkdn", ".mkd", ".markdown"];

    /// <summary>The notes of every item, one after another.</summary>
    public virtual async Task<string> DownloadAllReleaseNotes(List<AppCastItem> items, AppCastItem latestVersion, CancellationToken cancellationToken)
    {
        var builder = new StringBuilder();
        foreach (var item in items)
        {
            builder.Append(await GetReleaseNotes(item, cancellationToken));
        }
        return builder.ToString();
    }

    protected virtual async Task<string?> GetReleaseNotes(AppCastItem item, CancellationToken cancellationToken) =>
        string.IsNullOrWhiteSpace(item.ReleaseNotesLink) ? null : await DownloadReleaseNotes(item.ReleaseNotesLink, cancellationToken);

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
