/*
 * Converts between emoji text and hyphen-separated hexadecimal code points. Both directions return
 * a LanguageExt Option, which is None for blank input, for a segment that is not hexadecimal, or
 * for a blank result.
 */
using System.Globalization;
using System.Text;
using LanguageExt;

namespace PluginSlack.Utils;

/// <summary>
/// Converts Emojis to Unicode and vice versa.
/// </summary>
public static class EmojiConverter
{
    /// <summary>
    /// Converts a unicode string to an emoji.
    /// </summary>
    /// <param name="unicode">The Unicode "code-point" of an emoji</param>
    /// <returns>An option containing an emoji if possible, otherwise None.</returns>
    public static Option<string> ToEmoji(string? unicode)
    {
        if (string.IsNullOrWhiteSpace(unicode))
        {
            return Option<string>.None;
        }
        
        var sb = new StringBuilder();
        // Each hyphen separates one code point, so "41-42" parses to 65 and 66 and yields "AB".
        var segments = unicode.Split('-');
        foreach (var segment in segments)
        {
            int codePoint;
            try
            {
                codePoint = Convert.ToInt32(segment, 16);
            }
            catch
            {
                return Option<string>.None;
            }
            
            sb.Append(char.ConvertFromUtf32(codePoint));
        }

        var emoji = sb.ToString();
        // Code points that decode to whitespace only, such as "20", also give None.
        return string.IsNullOrWhiteSpace(emoji) ? Option<string>.None : emoji;
    }

    public static Option<string> ToUnicode(string? emoji)
    {
        if (string.IsNullOrWhiteSpace(emoji))
        {
            return Option<string>.None;
        }
        
        var sb = new StringBuilder();
        // Text elements keep a multi-code-point emoji together, but every code point inside one is
        // still written out separately.
        var enumerator = StringInfo.GetTextElementEnumerator(emoji);
        while (enumerator.MoveNext())
        {
            var element = enumerator.GetTextElement();
            for (var i = 0; i < element.Length; i++)
            {
                var codePoint = char.ConvertToUtf32(element, i);
                if (sb.Length > 0)
                {
                    sb.Append('-');
                }
                
                // X4 pads to at least four digits: "A" becomes "0041", and a value above FFFF
                // keeps all its digits.
                sb.Append(codePoint.ToString("X4"));
                // ConvertToUtf32 already combined the surrogate pair into one code point, so the
                // low surrogate is skipped.
                if (char.IsSurrogatePair(element, i))
                {
                    i++;
                }
            }
        }
        
        var unicode = sb.ToString();
        return string.IsNullOrWhiteSpace(unicode) ? Option<string>.None : unicode;
    }
}
