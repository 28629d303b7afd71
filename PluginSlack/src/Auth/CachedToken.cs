namespace PluginSlack.Auth;

/// <summary>
/// The signed-in user's tokens as stored (BSON) by SlackTokenCache.
/// </summary>
public class CachedToken(string accessToken, string refreshToken, DateTimeOffset issuedAt, DateTimeOffset expiresAt, string email)
{
    public string AccessToken { get; } = accessToken;
    public string RefreshToken { get; } = refreshToken;
    public DateTimeOffset IssuedAt { get; } = issuedAt;
    public DateTimeOffset ExpiresAt { get; } = expiresAt;
    public string Email { get; } = email;

    /// <summary>
    /// True once the given fraction of the token's lifetime (issue to expiry) has passed.
    /// </summary>
    public bool Expired(double fraction) => DateTimeOffset.Now >= IssuedAt + (ExpiresAt - IssuedAt) * fraction;
}
