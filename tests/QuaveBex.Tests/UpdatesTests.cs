/*
 * Runs UpdateUriResolver against an HttpListener on a loopback port picked for each test instance.
 * The constructor points QUAVEBEX_UPDATE_API_URL at it and starts a background loop. The loop
 * records each request path and replies from a queue of status and body pairs that each test fills
 * before calling the resolver. Dispose closes the listener, which ends the loop, and clears the
 * variable.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using QuaveBex.Updates;
using Xunit;

namespace QuaveBex.Tests;

/// <summary>
/// UpdateUriResolver against a versioning server of its own on 127.0.0.1, reached through
/// QUAVEBEX_UPDATE_API_URL.
/// </summary>
public class UpdatesTests : IDisposable
{
    private const string Success = """{"message":"Successfully got latest version","version":"1.2.3"}""";

    private readonly HttpListener _listener = new();
    private readonly Queue<(int Status, string Body)> _answers = new();
    private readonly string _baseUrl;
    private readonly List<string> Requests = [];

    public UpdatesTests()
    {
        // Binding port 0 lets the OS choose a free port, which is read and then released for the
        // listener.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _baseUrl = $"http://127.0.0.1:{port}";
        _listener.Prefixes.Add(_baseUrl + "/");
        _listener.Start();
        _ = Serve();
        Environment.SetEnvironmentVariable("QUAVEBEX_UPDATE_API_URL", _baseUrl);
    }

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            Requests.Add(context.Request.Url!.AbsolutePath);
            // The last queued answer is never dequeued, so it repeats. With 500 then 200 queued,
            // the first request takes the 500 and every later one gets the 200.
            var (status, body) = _answers.Count > 1 ? _answers.Dequeue() : _answers.Peek();
            context.Response.StatusCode = status;
            var bytes = Encoding.UTF8.GetBytes(body);
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
    }

    public void Dispose()
    {
        _listener.Close();
        Environment.SetEnvironmentVariable("QUAVEBEX_UPDATE_API_URL", null);
    }

    [Fact]
    public async Task LatestVersionGivesItsAppCastAddress()
    {
        _answers.Enqueue((200, Success));

        var uri = await new UpdateUriResolver().GetLatestAppCastUri();

        // The appcast address combines the base URL, the YOUR_APP_ID segment and the version from
        // the body.
        Assert.Equal($"{_baseUrl}/versioning/download/YOUR_APP_ID/1.2.3/appcast.xml", uri.Map(u => u.ToString()).IfNone(""));
        Assert.Equal(["/versioning/api/YOUR_APP_ID/latest"], Requests);
    }

    [Theory]
    [InlineData(500, Success)]
    [InlineData(200, """{"message":"Not found","version":"1.2.3"}""")]
    [InlineData(200, """{"message":"Successfully got latest version","version":"abc"}""")]
    public async Task BadAnswerGivesNoAddress(int status, string body)
    {
        _answers.Enqueue((status, body));

        // A 500 status, a message other than the success one, or a version such as abc each give
        // None.
        Assert.True((await new UpdateUriResolver().GetLatestAppCastUri()).IsNone);
    }

    [Fact]
    public async Task ServerDownGivesNoAddress()
    {
        _listener.Close();

        Assert.True((await new UpdateUriResolver().GetLatestAppCastUri()).IsNone);
    }

    [Fact]
    public async Task SuccessIsCachedButFailureIsRetried()
    {
        _answers.Enqueue((500, ""));
        _answers.Enqueue((200, Success));
        var resolver = new UpdateUriResolver();

        Assert.True((await resolver.GetLatestAppCastUri()).IsNone);
        Assert.True((await resolver.GetLatestAppCastUri()).IsSome);
        Assert.True((await resolver.GetLatestAppCastUri()).IsSome);
        // The third call is served from the cached success and sends no request.
        Assert.Equal(2, Requests.Count);
    }
}
