using LanguageExt;
using QuaveBex.errors.utils;
using QuaveBex.utils;
using OneOf;
using System;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace PluginGoogleCalendar.Models;

public class UserInfo
{
    public UserInfo(string email, Uri? pictureUri)
    {
        Email = email;
        PictureUri = pictureUri;
    }
    
    public string Email { get; }
    public Uri? PictureUri { get; }

    /// <summary>
    /// A missing address or a failed download is reduced to None, so the error detail is dropped
    /// and callers only see whether a picture exists.
    /// </summary>
    public async Task<Option<BitmapImage>> GetPicture()
    {
        OneOf<BitmapImage, ImageDownloadError> image = PictureUri is null ? new ImageDownloadError() : await ImageUtilities.DownloadImage(PictureUri);
        return image.Match(bmp => Option<BitmapImage>.Some(bmp), err => Option<BitmapImage>.None);
    }
}
