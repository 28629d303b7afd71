// Stand-in for NetSparkleUpdater's SparkleUpdater (the NetSparkleUpdater library is served by no
// registry): fetches a Sparkle appcast and lists the items newer than the installed version.
// Downloading and installing an update is not part of this stand-in.
using System.Globalization;
using System.Net.Http;
using System.Xml.Linq;
using NetSparkleUpdater.Configurations;
using NetSparkleUpdater.Enums;

namespace NetSparkleUpdater;

/// <summary>The outcome of a check, and the newer items, newest first.</summary>
public record UpdateInfo(UpdateStatus Status, List<AppCastItem> Updates);

public class SparkleUpdater(string appcastUrl)
{
    private static readonly HttpClient Client = new();
    private static readonly XNamespace Sparkle = "http://www.andymatuschak.org/xml-namespaces/sparkle";

    public JSONConfiguration? Configuration { get; set; }

    public async Task<UpdateInfo> CheckForUpdatesQuietly()
    {
        XDocument appcast;
        try
        {
            appcast = XDocument.Parse(await Client.GetStringAsync(appcastUrl));
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException or System.Xml.XmlException)
        {
            return new UpdateInfo(UpdateStatus.CouldNotDetermine, []);
        }

        var installed = Version.TryParse(Configuration?.InstalledVersion, out var v) ? v : new Version(0, 0);
        var updates = appcast.Descendants("item")
            .Select(ReadItem)
            .Where(item => Version.TryParse(item.Version, out var version) && version > installed)
            .OrderByDescending(item => Version.Parse(item.Version!))
            .ToList();
        return new UpdateInfo(updates.Count > 0 ? UpdateStatus.UpdateAvailable : UpdateStatus.UpdateNotAvailable, updates);
    }

    private static AppCastItem ReadItem(XElement item)
    {
        var enclosure = item.Element("enclosure");
        var notes = item.Element(Sparkle + "releaseNotesLink");
        return new AppCastItem
        {
            Title = (string?)item.Element("title"),
            Version = (string?)enclosure?.Attribute(Sparkle + "version") ?? (string?)item.Element(Sparkle + "version"),
            PublicationDate = DateTime.TryParse((string?)item.Element("pubDate"), CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : DateTime.MinValue,
            ReleaseNotesLink = notes?.Value.Trim(),
            ReleaseNotesSignature = (string?)notes?.Attribute(Sparkle + "signature"),
            DownloadLink = (string?)enclosure?.Attribute("url"),
        };
    }
}
