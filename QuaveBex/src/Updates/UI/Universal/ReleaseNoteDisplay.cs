/*
 * A WPF WebView2 control shows a prepared HTML string of release notes with browser features
 * turned off, and it opens clicked links in the system's default handler. The constructor stores
 * the HTML, hooks navigation and mouse events, sets the creation properties and then starts
 * asynchronous setup. That setup waits for the WebView2 core, applies the settings and loads the
 * string. Setup failures are reported to Sentry as warnings and leave the control without content.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Sentry;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using QuaveBex.Sentry;
using Serilog;
using Color = System.Drawing.Color;

namespace QuaveBex.Updates.UI.Universal;

public class ReleaseNoteDisplay : WebView2CompositionControl
{
    /// <summary>
    /// Every instance uses the same user data folder under local application data.
    /// </summary>
    private static readonly string UserDataPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), 
            @"Ralvinix\Luxafor");

    private readonly string _releaseNotes;
    public ReleaseNoteDisplay(string releaseNotes)
    {
        Log.Debug("Creating new ReleaseNoteDisplay");
        _releaseNotes = releaseNotes;

        NavigationStarting += OnNavigationStarting!;
        PreviewMouseDown += WebViewOnPreviewMouseDown!;
        
        // Creation properties must be set before the core is created, so this runs before
        // InitializeWebView.
        SetupWebView();
        
        // The task is not awaited, so the constructor returns before the page is loaded.
        InitializeWebView();
    }

    private void SetupWebView()
    {
        DefaultBackgroundColor = Color.Transparent;
        
        Log.Debug("ReleaseNoteDisplay - Setting UserDataFolder to {@FOLDER}", UserDataPath);
        CreationProperties = new CoreWebView2CreationProperties
        {
            UserDataFolder = UserDataPath
        };
    }
    
    private async Task InitializeWebView()
    {
        Log.Debug("ReleaseNoteDisplay - Waiting for ensure");
        try
        {
            await EnsureCoreWebView2Async();
        }
        catch (Exception e)
        {
            // Without a core there are no settings to change or page to load, so setup stops here.
            e.CaptureException(SentryLevel.Warning);
            return;
        }
        
        Log.Debug("ReleaseNoteDisplay - Creating settings");
        var settings = CoreWebView2.Settings;
        settings.AreDevToolsEnabled = false;
        settings.IsZoomControlEnabled = false;
        settings.IsPinchZoomEnabled = false;
        settings.IsBuiltInErrorPageEnabled = false;
        settings.AreDefaultContextMenusEnabled = false;
        settings.IsGeneralAutofillEnabled = false;
        settings.IsSwipeNavigationEnabled = false;
        settings.AreBrowserAcceleratorKeysEnabled = false;
        settings.IsReputationCheckingRequired = false;
        
        Log.Debug("ReleaseNoteDisplay - Navigating to release note html");
        try
        {
            NavigateToString(_releaseNotes);
        }
        catch (Exception e)
        {
            e.CaptureException(SentryLevel.Warning);
        }
    }

    private static void OnNavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
    {
        // Navigations not started by the user, such as loading the release notes string, proceed
        // untouched.
        if (!e.IsUserInitiated)
        {
            return;
        } 
        
        Log.Debug("ReleaseNoteDisplay - User started navigation");
        // Only absolute http, https and mailto links are opened; every other link is simply
        // cancelled.
        if (!Uri.TryCreate(e.Uri, UriKind.Absolute, out var uri) ||
            (uri.Scheme != Uri.UriSchemeHttp &&
             uri.Scheme != Uri.UriSchemeHttps &&
             uri.Scheme != Uri.UriSchemeMailto))
        {
            e.Cancel = true;
            return;
        }

        Process.Start(new ProcessStartInfo(e.Uri)
        {
            UseShellExecute = true
        });
        // After handing the link to the shell, the navigation is cancelled so the control keeps
        // showing the notes.
        e.Cancel = true;
    }

    private static void WebViewOnPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton != MouseButton.Middle)
        {
            return;
        }

        // Handling the middle button at the preview stage keeps it from reaching the web view,
        // while other buttons pass through.
        e.Handled=true;
    }
}
