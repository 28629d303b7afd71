/*
 * Immutable message carrying a status text, its emoji code points and a colour as hex text.
 */
namespace PluginSlack.Messages;

public class SlackStatusAdded(string text, string emojiUnicode, string colorHex)
{
    public string Text { get; } = text;
    public string EmojiUnicode { get; } = emojiUnicode;
    public string ColorHex { get; } = colorHex;
}
