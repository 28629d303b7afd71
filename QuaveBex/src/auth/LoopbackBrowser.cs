using System.Diagnostics;
using System.Net;
using System.Text;
using IdentityModel.OidcClient.Browser;

namespace QuaveBex.auth;

/// <summary>
/// Opens the sign-in page in the default browser and waits for the redirect on a local address
/// (the options' end address, http://127.0.0.1:port/).
/// </summary>
public class LoopbackBrowser : IBrowser
{
    public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
    {
        using var listener = new HttpListener();
        // HttpListener only accepts prefixes ending in '/', so EndUrl must end with one or Add
        // throws.
        listener.Prefixes.Add(options.EndUrl);
        // Started before the browser opens, so a fast redirect cannot arrive before the listener
        // is ready.
        listener.Start();

        Process.Start(new ProcessStartInfo(options.StartUrl) { UseShellExecute = true });

        HttpListenerContext context;
        try
        {
            // A timeout raises TimeoutException and cancellation raises
            // OperationCanceledException. Either way the pending wait is abandoned, and disposing
            // the listener stops it.
            context = await listener.GetContextAsync().WaitAsync(options.Timeout, cancellationToken);
        }
        catch (TimeoutException)
        {
            return new BrowserResult { ResultType = BrowserResultType.Timeout, Error = "Sign-in timed out." };
        }
        catch (OperationCanceledException)
        {
            return new BrowserResult { ResultType = BrowserResultType.UserCancel, Error = "Sign-in cancelled." };
        }

        var page = Encoding.UTF8.GetBytes("<html><body>You can close this page and return to QuaveBex.</body></html>");
        context.Response.ContentType = "text/html";
        // Cancellation here throws rather than returning a UserCancel result.
        await context.Response.OutputStream.WriteAsync(page, cancellationToken);
        context.Response.Close();

        // The full redirect URL, including its query, is handed back for the OIDC client to parse.
        return new BrowserResult { ResultType = BrowserResultType.Success, Response = context.Request.Url!.ToString() };
    }
}
