using System.Net;
using System.Net.Sockets;
using IdentityModel.OidcClient;
using QuaveBex.utils;
using Serilog;

namespace QuaveBex.auth;

/// <summary>
/// Signs the user in through OpenID Connect and keeps the session in <see cref="Auth0TokenCache"/>.
/// The code names no identity provider: the authority and client id come from the settings
/// QUAVEBEX_AUTH_AUTHORITY and QUAVEBEX_AUTH_CLIENT_ID, and sign-in is off while either is unset.
/// </summary>
public class Authentication
{
    private static readonly Lazy<Authentication> Lazy = new(() => new Authentication());
    public static Authentication Instance => Lazy.Value;

    private readonly Auth0TokenCache _tokenCache = new();
    private readonly string? _authority = Environment.GetEnvironmentVariable("QUAVEBEX_AUTH_AUTHORITY");
    private readonly string? _clientId = Environment.GetEnvironmentVariable("QUAVEBEX_AUTH_CLIENT_ID");

    /// <summary>Raised after a sign-in, refresh or sign-out.</summary>
    public event EventHandler? Changed;

    public bool IsConfigured => !string.IsNullOrWhiteSpace(_authority) && !string.IsNullOrWhiteSpace(_clientId);
    public bool IsSignedIn => _tokenCache.HasTokens;

    /// <summary>The signed-in user's name or e-mail, once the provider has told it.</summary>
    public string? UserName { get; private set; }

    private Authentication()
    {
        if (IsSignedIn && IsConfigured)
        {
            RestoreSessionAsync().Forget();
        }
    }

    private OidcClient CreateClient()
    {
        // A free loopback port for the redirect.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        return new OidcClient(new OidcClientOptions
        {
            Authority = _authority,
            ClientId = _clientId,
            Scope = "openid profile email offline_access",
            RedirectUri = $"http://127.0.0.1:{port}/",
            Browser = new LoopbackBrowser(),
        });
    }

    public async Task<bool> SignInAsync()
    {
        if (!IsConfigured) return false;
        try
        {
            var result = await CreateClient().LoginAsync(new LoginRequest());
            if (result.IsError)
            {
                Log.Warning("Sign-in failed: {Error}", result.Error);
                return false;
            }

            _tokenCache.ProcessTokenResult(result);
            UserName = result.User?.FindFirst("name")?.Value ?? result.User?.FindFirst("email")?.Value;
        }
        catch (Exception e)
        {
            Log.Error(e, "Sign-in failed");
            return false;
        }

        Changed?.Invoke(this, EventArgs.Empty);
        return true;
    }

    /// <summary>Exchanges the cached refresh token for new tokens.</summary>
    private async Task<bool> RefreshAsync()
    {
        if (!IsConfigured || !_tokenCache.Tokens.TryPickT0(out var tokens, out _)) return false;
        try
        {
            var result = await CreateClient().RefreshTokenAsync(tokens.RefreshToken);
            if (result.IsError)
            {
                Log.Warning("Token refresh failed: {Error}", result.Error);
                return false;
            }

            _tokenCache.ProcessTokenResult(result);
        }
        catch (Exception e)
        {
            Log.Error(e, "Token refresh failed");
            return false;
        }

        Changed?.Invoke(this, EventArgs.Empty);
        return true;
    }

    public void SignOut()
    {
        _tokenCache.ClearTokens();
        UserName = null;
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// A session cached from an earlier run: refresh it when it has expired, then ask the
    /// provider who it belongs to.
    /// </summary>
    private async Task RestoreSessionAsync()
    {
        if (_tokenCache.Tokens.TryPickT0(out var tokens, out _) && tokens.ExpiresAt <= DateTimeOffset.Now
            && !await RefreshAsync())
        {
            return;
        }

        try
        {
            var info = await CreateClient().GetUserInfoAsync(_tokenCache.Tokens.AsT0.AccessToken);
            if (info.IsError) return;
            UserName = info.Claims.FirstOrDefault(c => c.Type == "name")?.Value
                       ?? info.Claims.FirstOrDefault(c => c.Type == "email")?.Value;
            Changed?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception e)
        {
            Log.Error(e, "Cannot read the signed-in user");
        }
    }
}
