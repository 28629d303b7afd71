// ReSharper disable InconsistentNaming

using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Calendar.v3;
using Google.Apis.Http;
using Google.Apis.Oauth2.v2;
using LanguageExt;
using PluginGoogleCalendar.Messages;
using PluginGoogleCalendar.Models;
using Serilog;
using static LanguageExt.Prelude;

namespace PluginGoogleCalendar.Auth;

public partial class UserAuthorization : ObservableRecipient
{
    private const string ClientId = "YOUR_CLIENT_ID.apps.googleusercontent.com";
    private const string ClientSecret = "YOUR_CLIENT_SECRET";
    /// <summary>
    /// Holds the credential for this instance. SignIn fills it, SignOut clears it, and
    /// GetCredential and GetAccessToken read it.
    /// </summary>
    private Option<UserCredential> _credential;
    
    /// <summary>
    /// UserExists, SignIn and SignOut all keep tokens in this folder under the "user" key, so a
    /// token saved at sign-in can later be found or deleted.
    /// </summary>
    private static readonly string ApplicationDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Ralvinix\Luxafor\Google");
    /// <summary>
    /// SignIn checks each of these against the scopes actually granted, and signs out if any one is
    /// missing.
    /// </summary>
    private static readonly string[] Scopes = {CalendarService.Scope.CalendarEventsReadonly, CalendarService.Scope.CalendarCalendarlistReadonly, Oauth2Service.Scope.UserinfoEmail};

    /// <summary>
    /// The generated property raises change notifications. It is set after a sign-in that passes
    /// the scope check, and reset to None on sign-out.
    /// </summary>
    [ObservableProperty]
    private Option<UserInfo> _userInfo;

    public UserAuthorization()
    {
        // Activating the recipient lets the base class register its message handlers.
        IsActive = true;
    }
    
    private static GoogleAuthorizationCodeFlow.Initializer GetInitializer()
    {
        var secrets = new ClientSecrets
        {
            ClientId = ClientId,
            ClientSecret = ClientSecret
        };

        return new GoogleAuthorizationCodeFlow.Initializer
        {
            ClientSecrets = secrets,
            Scopes = Scopes,
            DataStore = new EncryptedFileDataStore(ApplicationDataPath),
        };
    }
    
    /// <summary>
    /// Only looks for a stored token under "user". It does not check whether the token has expired
    /// or which scopes it holds.
    /// </summary>
    public static async Task<bool> UserExists()
    {
        using var flow = new PkceGoogleAuthorizationCodeFlow(GetInitializer());
        var token = await flow.LoadTokenAsync("user", CancellationToken.None).ConfigureAwait(false);
        return token is not null;
    }
    
    public async Task<bool> SignIn()
    {
        // A credential already held is reused with no new prompt and no messages sent.
        if (_credential.IsSome)
        {
            return true;
        }
        
        // Limits the browser sign-in to ten minutes. When it is cancelled, AuthorizeAsync throws,
        // and the catch returns false.
        using var authTimeout = new CancellationTokenSource(TimeSpan.FromMinutes(10));
        
        UserCredential? credential;
        
        try 
        {
            credential = await GoogleWebAuthorizationBroker.AuthorizeAsync(GetInitializer(),
                    Scopes,
                    "user",
                    true,
                    authTimeout.Token,
                    new EncryptedFileDataStore(ApplicationDataPath),
                    new LocalServerCodeReceiver());
        }
        catch(Exception)
        {
            return false;
        }
        
        _credential = credential is not null ? Some(credential) : None;

        // Token.Scope is one string of granted scopes, so Contains works as a substring test. If
        // any required scope is absent, the user is shown the requirements and SignOut deletes the
        // partial grant.
        if (Scopes.Any(scope => !credential.Token.Scope.Contains(scope)))
        {
            Messenger.Send(new DisplayScopeRequirementsMessage());
            await SignOut();
            
            return false;
        }
        
        // Loads the email and picture only when a credential was obtained.
        await _credential.IfSomeAsync(async c =>
        {
            UserInfo = await GetUserInfo(c);
        });

        var returnValue = credential is not null;

        Messenger.Send(new AuthorizationStateChangedMessage(returnValue));

        Log.Debug("{USER}", credential?.UserId);
        return returnValue;
    }

    public async Task SignOut()
    {
        using var flow = new PkceGoogleAuthorizationCodeFlow(GetInitializer());
        // The stored token is deleted only when a credential is held in memory. Otherwise the file
        // store is left as it is.
        await _credential.IfSomeAsync(async c =>
        {
            await flow.DeleteTokenAsync(c.UserId, CancellationToken.None);
        });
        
        // * Instruct the auth websocket to shutdown
        Messenger.Send(new CloseWebsocketMessage());
        
        // * Clear the credentials and user state
        _credential = None;
        UserInfo = None;

        Messenger.Send(new AuthorizationStateChangedMessage(false));
    }
        
    private static async Task<UserInfo> GetUserInfo(IConfigurableHttpClientInitializer userCredential)
    {
        // Requests are sent through the user's credential, which attaches its access token to each
        // call.
        var service = new Oauth2Service(new Google.Apis.Services.BaseClientService.Initializer
        {
            HttpClientInitializer = userCredential,
            ApplicationName = "Luxafor"
        });

        var request = service.Userinfo.Get();

        var userprofile = await request.ExecuteAsync();

        // With the email scope alone the profile carries no picture, so there is no address for it.
        return new UserInfo(userprofile.Email, string.IsNullOrEmpty(userprofile.Picture) ? null : new Uri(userprofile.Picture));
    }

    public Option<UserCredential> GetCredential()
    {
        // Returns the held credential unchanged, or None when no one is signed in.
        return _credential.Match<Option<UserCredential>>(credential => credential,
            () => Option<UserCredential>.None);
    }

    public async Task<Option<string>> GetAccessToken()
    {
        return await _credential.Match<Task<Option<string>>>(async credential => 
        {
            // The library returns the current access token and may refresh it first if it has
            // expired.
            var accessToken = await credential.GetAccessTokenForRequestAsync();
            return Some(accessToken);
        }, () => {
            // With no credential this gives None without any network call.
            return Task.FromResult(Option<string>.None);
        });
    }
}
