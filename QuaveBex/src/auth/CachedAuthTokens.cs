/*
 * Token set stored in the cache file as JSON with camel-case property names.
 */
using System;
using Newtonsoft.Json;

namespace QuaveBex.auth;

public class CachedAuthTokens(string accessToken, string refreshToken, DateTimeOffset issuedAt, DateTimeOffset expiresAt)
{
    /// <summary>
    /// Required.Always makes Json.NET reject a file where any of these four is missing or null;
    /// LoadTokens catches that and treats it as no tokens.
    /// </summary>
    [JsonProperty("accessToken", Required = Required.Always)]
    public string AccessToken { get; set; } = accessToken;
    [JsonProperty("refreshToken", Required = Required.Always)]
    public string RefreshToken { get; set; } = refreshToken;
    [JsonProperty("issuedAt", Required = Required.Always)]
    public DateTimeOffset IssuedAt { get; set; } = issuedAt;
    [JsonProperty("expiresAt", Required = Required.Always)]
    public DateTimeOffset ExpiresAt { get; set; } = expiresAt;
}
