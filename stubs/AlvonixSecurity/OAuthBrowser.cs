// Stand-in for Alvonix.Security's OAuthBrowser (the Alvonix.Security library is served by no
// registry). The OidcClient browser: shows the sign-in page in a window with WebView2 and returns
// once the redirect address is reached, or a cancel when the user closes the window.
using System.Windows;
using Duende.IdentityModel.OidcClient.Browser;
using Microsoft.Web.WebView2.Wpf;

namespace Alvonix.Security.Auth;

public class OAuthBrowser(string title) : IBrowser
{
    public Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
    {
        var completion = new TaskCompletionSource<BrowserResult>();
        var webView = new WebView2();
        var window = new Window { Title = title, Width = 600, Height = 800, Content = webView };

        webView.NavigationStarting += (_, e) =>
        {
            if (!e.Uri.StartsWith(options.EndUrl, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            e.Cancel = true;
            completion.TrySetResult(new BrowserResult { ResultType = BrowserResultType.Success, Response = e.Uri });
            window.Close();
        };
        window.Closed += (_, _) =>
        {
            webView.Dispose();
            completion.TrySetResult(new BrowserResult { ResultType = BrowserResultType.UserCancel, Error = "The sign-in window was closed." });
        };

        webView.Source = new Uri(options.StartUrl);
        window.Show();
        return completion.Task;
    }
}
