/*
 * Keeps one Slack sign-in for the app: an OIDC client signs the user in through a browser, and the
 * resulting token is cached in memory and written to protected storage on disk. Initialize loads
 * the stored token, refreshes it if Expired(0.95) reports it expired, and then switches on message
 * handling. After that, RequestSignIn and RequestSignOut messages start a sign-in or clear the
 * token. Every change between signed-in and signed-out is announced with AuthStateChangedMessage.
 * A single-slot semaphore serialises access to the token between sign-in, refresh and readers.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Duende.IdentityModel.Client;
using Duende.IdentityModel.OidcClient;
using Duende.IdentityModel.OidcClient.Results;
using Alvonix.Security.Auth;
using Alvonix.Security.Messages;
using Alvonix.Security.Storage;
using LanguageExt;
using QuaveBex.utils;
using PluginSlack.Resources;
using Environment = System.Environment;

namespace PluginSlack.Auth;

public partial class SlackTokenCache : ObservableRecipient, 
    IRecipient<RequestSignIn>,
    IRecipient<RequestSignOut>
{
    private const string SlackAuthority = "https://slack.com";
    private const string AuthorizeEndpoint = "https://slack.com/openid/connect/authorize";
    private const string UserInfoEndpoint = "https://slack.com/api/openid.connect.userInfo";
    private const string ClientId = "YOUR_SLACK_CLIENT_ID";
    private const string Scope = "openid profile email";
    /// <summary>
    /// Token exchange and redirect go through the app's own server host, while authorize and
    /// user-info requests go straight to Slack.
    /// </summary>
    private static readonly string ServerBaseUrl = $"https://{Variables.ServerHost}";
    private static readonly string TokenEndpoint = ServerBaseUrl + "/slack/gateway/v1/oauth/token";
    private static readonly string RedirectEndpoint = ServerBaseUrl + "/slack/gateway/v1/oauth/redirect";
    private const string CacheFileName = "SlackAuthCache";
    private static readonly string ApplicationDataPath =
       Path.Combine(
           Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
           @"Ralvinix\Alvonix");

    /// <summary>
    /// Built once in the constructor and shared by sign-in and refresh.
    /// </summary>
    private readonly OidcClient _client;
    private readonly ProtectedDataStorage _dataStorage =
        new ProtectedDataStorage("YOUR_STORAGE_ENTROPY"u8.ToArray());
    /// <summary>
    /// Holds one caller at a time, so a sign-in and a refresh never overwrite _token at the same
    /// moment.
    /// </summary>
    private readonly SemaphoreSlim _authSemaphore = new (1);

    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext("Tag", "SlackTokenCache");

    /// <summary>
    /// None means signed out. Sign-in, refresh and Initialize only set it while holding
    /// _authSemaphore.
    /// </summary>
    private Option<CachedToken> _token = Option<CachedToken>.None;

    /// <summary>
    /// Generates an observable IsAuthenticating property that is true while a sign-in or refresh is
    /// running.
    /// </summary>
    [ObservableProperty] private bool _isAuthenticating;

    public SlackTokenCache() {
        // Endpoints are given directly in ProviderInformation, so the client uses them without
        // loading a discovery document. RequireKeySet = false lets it go on without a signing key
        // set.
        var options = new OidcClientOptions {
            Authority = SlackAuthority,
            ClientId = ClientId,
            Scope = Scope,
            RefreshDiscoveryDocumentForLogin = false,
            RedirectUri = RedirectEndpoint,
            Browser = new OAuthBrowser("Authenticating..."),
            ProviderInformation = new ProviderInformation {
                IssuerName = SlackAuthority,
                TokenEndpoint = TokenEndpoint,
                AuthorizeEndpoint = AuthorizeEndpoint,
                UserInfoEndpoint = UserInfoEndpoint
            },
            Policy = new Policy {
                Discovery = new DiscoveryPolicy {
                    RequireKeySet = false
                }
            }
        };

        _client = new OidcClient(options);
    }

    /// <summary>
    /// Returns None when there is no token or when an expired token cannot be refreshed.
    /// </summary>
    public Option<string> GetAccessToken() {
        Option<CachedToken> token;
        // The semaphore is released before validating, because a refresh takes it again and would
        // wait forever if it were still held.
        using (_authSemaphore.Guard()) {
            token = _token;
        }

        // Blocks on .Result until any refresh finishes. With no cached token, Match yields false
        // and None is returned.
        if (!token.Match(t => ValidateOrRefresh(t).Result, () => false)) {
            return Option<string>.None;
        }

        // Reads _token again, since a refresh may have replaced it with a new access token.
        using (_authSemaphore.Guard()) {
            return _token.Map(t => t.AccessToken);
        }
    }

    public Option<string> GetEmail() {
        using (_authSemaphore.Guard()) {
            return _token.Map(t => t.Email);
        }
    }

    public async Task Initialize() {
        var token = LoadToken();
        // A load failure is only logged and then becomes None below, so startup continues signed
        // out.
        token.IfFail(f => Log.Warning("{@MESSAGE}", f.Message));
        var success = await token.ToOptionAsync().MatchAsync(
                async t => await ValidateOrRefresh(t), 
                () => false);
        // Activating the recipient registers it for RequestSignIn and RequestSignOut, so these
        // requests are only handled from this point on.
        IsActive = true;
        if (!success) {
            // Deletes the cache file when the stored token was missing, unreadable or could not be
            // refreshed.
            ClearToken();
            return;
        }
            
        using (await _authSemaphore.GuardAsync()) {
            if (token.ToOption().IsNone) {
                return;
            }
                
            // If a refresh already stored a fresh token, that token is kept. Otherwise the loaded
            // token, which was still valid, is adopted.
            _token.IfNone(() => _token = token.ToOption());
        }

        WeakReferenceMessenger.Default.Send(new AuthStateChangedMessage(true));
    }

    private async Task<bool> ValidateOrRefresh(CachedToken token) {
        if (!token.Expired(0.95)) {
            return true;
        }

        try {
            return await RefreshToken(token);
        } catch {
            return false;
        }
    }

    /// <summary>
    /// Runs on the thread pool via Receive. Errors reach the UI as LoginErrorMessage, and the state
    /// message is sent only after the semaphore is released.
    /// </summary>
    private async Task<bool> SignIn() {
        bool success;
        using (await _authSemaphore.GuardAsync()) {
            IsAuthenticating = true;
            try {
                var result = await ExecuteSignIn(_client);
                result.Match(
                    t => {
                        _token = t;
                        SaveToken(t);
                    }, f => {
                        Log.Warning("{@MESSAGE}", f.Message);
                        WeakReferenceMessenger.Default.Send(new LoginErrorMessage(f.Message));
                    });
                success = result.IsSucc;
            } catch (Exception e) {
                WeakReferenceMessenger.Default.Send(new LoginErrorMessage(e.Message));
                success = false;
            } finally {
                IsAuthenticating = false;
            }
        }
            
        if (success) WeakReferenceMessenger.Default.Send(new AuthStateChangedMessage(success));
        return success;
    }

    private static async Task<Fin<CachedToken>> ExecuteSignIn(OidcClient client) {
        // The browser login is started on the WPF UI thread through the dispatcher, and the task
        // it returns is awaited here.
        var result = await System.Windows.Application.Current.Dispatcher.Invoke(
            async () => await client.LoginAsync());

        if (result is null || result.IsError) {
            return Fin<CachedToken>.Fail("Failed to authenticate");
        }
            
        // Get user email
        UserInfoResult infoResult = await client.GetUserInfoAsync(result.AccessToken);
        // The e-mail is taken from the first "email" claim in the user info. Without it, the
        // sign-in fails even though login succeeded.
        var email = infoResult.Claims.FirstOrDefault(c => c.Type == "email")?.Value;
        if (email is null) {
            return Fin<CachedToken>.Fail("Incorrect data provided by Slack.");
        }

        return new CachedToken(
            result.AccessToken,
            result.RefreshToken,
            result.AuthenticationTime ?? DateTimeOffset.Now,
            result.AccessTokenExpiration,
            email);
    }

    private async Task<bool> RefreshToken(CachedToken token) {
        bool stateChanged = false;
        bool success;
        using (await _authSemaphore.GuardAsync()) {
            IsAuthenticating = true;
            try {
                var result = await ExecuteTokenRefresh(token, _client);
                result.Match(
                    t => {
                        // A successful refresh counts as a state change only when no token was
                        // held before, as during Initialize, where the token is still only loaded.
                        stateChanged = _token.IsNone;
                        _token = t;
                        SaveToken(t);
                    }, f => {
                        stateChanged = _token.IsSome;
                        // Inside the semaphore, a failed refresh drops the in-memory token and
                        // deletes the cache file.
                        ClearToken();
                        Log.Warning("{@MESSAGE}", f.Message);
                    });
                success = result.IsSucc;
            } finally {
                IsAuthenticating = false;
            }
        }
            
        // A failed refresh was already announced by ClearToken.
        if (stateChanged && success) WeakReferenceMessenger.Default.Send(new AuthStateChangedMessage(success));
        return success;
    }

    private static async Task<Fin<CachedToken>> ExecuteTokenRefresh(
        CachedToken token,
        OidcClient client) {
            
        // Runs on the thread pool, so the refresh does not depend on the caller's synchronisation
        // context.
        var result = await Task.Run(async () => await client.RefreshTokenAsync(token.RefreshToken));
        if (result is null) {
            return Fin<CachedToken>.Fail(new ArgumentException("Couldn't acquire refresh result"));
        }

        if (result.IsError) {
            return Fin<CachedToken>.Fail("Failed to refresh token");
        }

        return new CachedToken(
            result.AccessToken,
            result.RefreshToken,
            DateTimeOffset.Now,
            result.AccessTokenExpiration,
            token.Email);
    }

    private void SaveToken(CachedToken token) {
        // Overwrites any earlier cache file, so only the latest token is kept on disk.
        _dataStorage.WriteBson(
            token, 
            Path.Combine(ApplicationDataPath, CacheFileName));
    }
    private Fin<CachedToken> LoadToken() {
        return _dataStorage.ReadBson<CachedToken>(
            Path.Combine(ApplicationDataPath, CacheFileName));
    }

    private void ClearToken() {
        // File.Delete throws when the folder is absent, so sign-out with no cache on disk skips it.
        if (File.Exists(Path.Combine(ApplicationDataPath, CacheFileName))) {
            File.Delete(Path.Combine(ApplicationDataPath, CacheFileName));
        }

        if (_token.IsNone) {
            return; // No need to signal.
        }
            
        // Because this only runs when a token was held, repeated sign-outs send a single false
        // message.
        _token = Option<CachedToken>.None;
        WeakReferenceMessenger.Default.Send(new AuthStateChangedMessage(false));
    }

    #region Messages

    public void Receive(RequestSignIn message) {
        // Not awaited: the handler returns at once, and the outcome arrives later as messages.
        Task.Run(SignIn);
    }

    public void Receive(RequestSignOut message) {
        ClearToken();
    }

    #endregion
}
