namespace QuaveBex.errors.utils
{
    /// <summary>
    /// The failure side of ImageUtilities.DownloadImage; it carries no detail.
    /// </summary>
    public class ImageDownloadError
    {
    }
}
