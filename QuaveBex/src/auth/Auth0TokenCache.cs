/*
 * Keeps the current access and refresh tokens in memory as either CachedAuthTokens or None, and
 * mirrors them to a file through EncryptionUtils. The constructor loads the file. Each login or
 * refresh result replaces the tokens and rewrites the file, and ClearTokens deletes the file and
 * resets to None.
 */
using System;
using System.IO;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Results;
using QuaveBex.settings.utils;
using Newtonsoft.Json;
using OneOf;
using OneOf.Types;
using Serilog;

namespace QuaveBex.auth;

public class Auth0TokenCache
{
    /// <summary>
    /// A fixed subfolder of the current user's local application data folder that holds the cache
    /// file.
    /// </summary>
    private static readonly string ApplicationDataPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Ralvinix\Luxafor");
    private const string CacheFileName = "LuxaforAuthCache";

    public OneOf<CachedAuthTokens, None> Tokens { get; private set; } = new None();
    public bool HasTokens => Tokens.IsT0;

    public Auth0TokenCache()
    {
        LoadTokens();
    }

    public void ProcessTokenResult(LoginResult result) =>
        ProcessTokenResult(result.AccessToken, result.RefreshToken, result.AccessTokenExpiration);
    public void ProcessTokenResult(RefreshTokenResult result) => 
        ProcessTokenResult(result.AccessToken, result.RefreshToken, result.AccessTokenExpiration);

    private void ProcessTokenResult(string accessToken, string refreshToken, DateTimeOffset expiresAt)
    {
        // IssuedAt is the local time of processing, not a value taken from the result.
        Tokens = new CachedAuthTokens(accessToken, refreshToken, DateTimeOffset.Now, expiresAt);
        SaveTokens();
    }

    private void SaveTokens()
    {
        // TryPickT1 succeeds when Tokens holds None, so nothing is written then.
        if (Tokens.TryPickT1(out _, out var tokens))
            return;
        var json = JsonConvert.SerializeObject(tokens);
        EncryptionUtils.WriteToDisk(json, CacheFileName, ApplicationDataPath);
    }

    private void LoadTokens()
    {
        var filePath = Path.Combine(ApplicationDataPath, CacheFileName);
        if (!File.Exists(filePath))
            return;

        string json;
        CachedAuthTokens? tokens;
        try
        {
            json = EncryptionUtils.ReadFromDisk(CacheFileName, ApplicationDataPath);
            // A file that decrypts but lacks a required field (a provider that gives no refresh
            // token saves it as null) is unreadable too.
            tokens = JsonConvert.DeserializeObject<CachedAuthTokens>(json);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to read cached tokens");
            return;
        }
        
        // JSON that deserializes to null, such as a literal null, also leaves Tokens as None.
        if (tokens == null)
            return;
        Tokens = tokens;
    }

    public void ClearTokens()
    {
        var filePath = Path.Combine(ApplicationDataPath, CacheFileName);
        // The file is deleted before the in-memory tokens are reset, so if deletion throws, the
        // old tokens stay in place.
        File.Delete(filePath);
        Tokens = new None();
    }
}
