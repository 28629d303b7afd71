/*
 * Reads WPF application resources by URI. GetStream wraps the lookup in a LanguageExt Try, and
 * GetString runs it and returns the text, or the failure message, as a Fin.
 */
using LanguageExt;
using System.IO;
using System.Windows;

namespace QuaveBex.utils;

public class ResourceReader
{
    public ResourceReader(Uri uri)
    {
        ResourceUri = uri;
    }

    private Uri ResourceUri { get; }

    public ResourceReader(string uri)
        : this(new Uri(uri))
    {
    }

    /// <summary>
    /// Nothing is looked up until the Try is evaluated. A null stream info becomes a failed Try
    /// through ResourceMissingException.
    /// </summary>
    public Try<Stream> GetStream()
    {
        return new Try<Stream>(() =>
        {
            var streamInfo = Application.GetResourceStream(ResourceUri);
            if (streamInfo == null)
            {
                throw new ResourceMissingException("Stream info null");
            }

            return streamInfo.Stream;
        });
    }

    public Fin<string> GetString()
    {
        // Match runs the Try, and a failure keeps only the exception's message.
        return GetStream().Match(
            Succ: s =>
            {
                // Disposing the reader disposes the resource stream as well.
                using var reader = new StreamReader(s);
                return (Fin<string>)reader.ReadToEnd();
            },
            Fail: e => Fin<string>.Fail(e.Message)
        );
    }
}

internal class ResourceMissingException : Exception
{
    public ResourceMissingException(string message) : base(message)
    {
    }
}
