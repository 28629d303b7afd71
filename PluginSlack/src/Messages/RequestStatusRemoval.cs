/*
 * Immutable message carrying a status text and its emoji as hex code points.
 */
namespace PluginSlack.Messages;

public class RequestStatusRemoval(string text, string emojiUnicode)
{
    public string Text { get; } = text;
    public string EmojiUnicode { get; } = emojiUnicode;
}
