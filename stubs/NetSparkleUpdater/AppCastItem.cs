// Stand-in for NetSparkleUpdater's AppCastItem (the NetSparkleUpdater library is served by no
// registry): one <item> of a Sparkle appcast.
namespace NetSparkleUpdater;

public class AppCastItem
{
    public string? Title { get; set; }
    public string? Version { get; set; }
    public DateTime PublicationDate { get; set; } = DateTime.MinValue;
    public string? ReleaseNotesLink { get; set; }
    public string? ReleaseNotesSignature { get; set; }
    public string? DownloadLink { get; set; }
}
