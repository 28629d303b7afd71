namespace QuaveBex.Models
{
    /// <summary>An image's size in pixels.</summary>
    public readonly record struct PixelSize(int Width, int Height);
}
