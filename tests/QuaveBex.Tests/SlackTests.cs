/*
 * Checks Slack plugin pieces without a running host. It covers emoji conversion between code
 * points and text in both directions, with None on bad input, and a cached token's fractional
 * expiry and BSON round trip. It also covers sign-out on an empty token cache, and that every
 * Presence value survives a protobuf round trip and matches an InsightsStatus field of the same
 * name.
 */
using Alvonix.Security.Messages;
using Google.Protobuf;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using PluginSlack.Auth;
using PluginSlack.Generated;
using PluginSlack.Utils;
using QuaveBex.insights;
using Xunit;

namespace QuaveBex.Tests;

public class SlackModelTests
{
    [Fact]
    public void EmojiConverter_turns_code_points_into_emoji_and_back()
    {
        // Code points are written as uppercase hex joined by hyphens, padded to four digits as
        // 00A9 shows.
        Assert.Equal("🚦", EmojiConverter.ToEmoji("1F6A6"));
        Assert.Equal("🤷\u200D♂", EmojiConverter.ToEmoji("1F937-200D-2642"));
        // ToUnicode keeps every code point of its input, including the trailing FE0F variation
        // selector.
        Assert.Equal("1F937-200D-2642-FE0F", EmojiConverter.ToUnicode("🤷‍♂️"));
        Assert.Equal("00A9", EmojiConverter.ToUnicode("©"));
        Assert.Equal("1F6A6-1F37D", EmojiConverter.ToUnicode(EmojiConverter.ToEmoji("1F6A6-1F37D").IfNone("")));
    }

    [Fact]
    public void EmojiConverter_gives_none_for_bad_input()
    {
        // Null, empty and whitespace input, and a segment that is not hex, each give None instead
        // of throwing.
        Assert.True(EmojiConverter.ToEmoji(null).IsNone);
        Assert.True(EmojiConverter.ToEmoji("").IsNone);
        Assert.True(EmojiConverter.ToEmoji("1F6A6-zz").IsNone);
        Assert.True(EmojiConverter.ToUnicode(null).IsNone);
        Assert.True(EmojiConverter.ToUnicode(" ").IsNone);
    }

    [Fact]
    public void CachedToken_expires_at_the_given_fraction_of_its_life_and_round_trips_through_bson()
    {
        // The token was issued 90 minutes ago with a 100-minute life, so 90% of it has passed.
        // Expired(0.95) waits until minute 95 and is false; Expired(0.5) passed at minute 50 and
        // is true.
        var issued = DateTimeOffset.Now.AddMinutes(-90);
        var token = new CachedToken("access", "refresh", issued, issued.AddMinutes(100), "me@example.com");
        Assert.False(token.Expired(0.95));
        Assert.True(token.Expired(0.5));

        using var stream = new MemoryStream();
        using (var writer = new BsonDataWriter(stream))
        {
            JsonSerializer.CreateDefault().Serialize(writer, token);
        }
        var read = JsonSerializer.CreateDefault().Deserialize<CachedToken>(new BsonDataReader(new MemoryStream(stream.ToArray())))!;

        Assert.Equal(("access", "refresh", "me@example.com"), (read.AccessToken, read.RefreshToken, read.Email));
        // Times are compared as Unix milliseconds because BSON stores dates at millisecond
        // precision, so finer ticks are lost.
        Assert.Equal(token.IssuedAt.ToUnixTimeMilliseconds(), read.IssuedAt.ToUnixTimeMilliseconds());
        Assert.Equal(token.ExpiresAt.ToUnixTimeMilliseconds(), read.ExpiresAt.ToUnixTimeMilliseconds());
    }

    [Fact]
    public void Sign_out_before_anything_was_saved_does_not_throw()
    {
        var tokenCache = new SlackTokenCache();
        tokenCache.Receive(new RequestSignOut());
        Assert.True(tokenCache.GetEmail().IsNone);
    }
}

public class SlackGatewayMessageTests
{
    [Fact]
    public void Every_presence_round_trips_and_names_an_insights_status()
    {
        foreach (var presence in Enum.GetValues<Presence>())
        {
            var bytes = new WebSocketMessage
            {
                PresenceRequest = new PresenceRequest { Presence = presence, Color = "#00FF00" },
            }.ToByteArray();

            var message = WebSocketMessage.Parser.ParseFrom(bytes);

            Assert.Equal(WebSocketMessage.PayloadOneofCase.PresenceRequest, message.PayloadCase);
            Assert.Equal(presence, message.PresenceRequest.Presence);
            Assert.Equal("#00FF00", message.PresenceRequest.Color);
            // SmartEnum's name lookup scans the host assembly's types, which needs WPF: read the member.
            var status = typeof(InsightsStatus).GetField(message.PresenceRequest.Presence.ToString())?.GetValue(null);
            // IsType fails if no static field has the presence's name, since GetValue then yields
            // null.
            Assert.Equal(presence.ToString(), Assert.IsType<InsightsStatus>(status).Name);
        }
    }
}
