using LanguageExt;
using PluginSlack.Utils;

namespace PluginSlack.Models;

/// <summary>
/// A Slack status: its text and its emoji as hex code points. Equal by both, so it can key a
/// dictionary; the empty status is the one the server sends when the status is cleared.
/// </summary>
public sealed record SlackStatus
{
    public string Text { get; }
    public string EmojiUnicode { get; }

    /// <summary>
    /// The emoji itself, for display.
    /// </summary>
    public string Emoji => EmojiConverter.ToEmoji(EmojiUnicode).IfNone(string.Empty);

    private SlackStatus(string text, string emojiUnicode)
    {
        Text = text;
        EmojiUnicode = emojiUnicode;
    }

    public static SlackStatus Empty() => FromUnicode(string.Empty, string.Empty);

    public static SlackStatus FromUnicode(string text, string emojiUnicode) => new(text, emojiUnicode);

    public static SlackStatus FromEmoji(string text, string emoji) =>
        new(text, EmojiConverter.ToUnicode(emoji).IfNone(string.Empty));
}
