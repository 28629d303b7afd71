/*
 * Tests the BusyTag bridge. A fake connected device records the colour of each pattern set and
 * played, and drives the pattern updater. The tests also check the pattern helpers' JSON field
 * names, speeds and repeat counts. The firmware client runs against a loopback HttpListener that
 * its test class shares. The updater tests do not assume the device has been driven once
 * UpdatePattern's task completes, so they poll with WaitFor before asserting.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using BusyTag.Lib;
using BusyTag.Lib.Util;
using LuxaforSharp;
using QuaveBex.BusyTagBridge.Helpers;
using Xunit;

namespace QuaveBex.Tests;

public class BusyTagPatternUpdaterTests
{
    /// <summary>A connected tag that records the patterns played and can fail the first one.</summary>
    private class RecordingDevice(bool failFirst) : BusyTagDevice("test")
    {
        /// <summary>
        /// Set from the constructor argument and cleared on first use, so at most one
        /// SetNewCustomPattern call throws.
        /// </summary>
        private bool _failNext = failFirst;
        /// <summary>
        /// Colour and repeat count of each pattern actually played, added under a lock on the list
        /// while the tests poll its Count.
        /// </summary>
        public readonly List<(string Color, int Repeat)> Played = [];
        /// <summary>
        /// Colour of every pattern set, including one that then fails, so a test can see that a
        /// request reached the device even when nothing plays.
        /// </summary>
        public readonly List<string> Attempted = [];
        /// <summary>
        /// Colour of the last set that succeeded; PlayPatternAsync records this value, not the
        /// colour passed with the play.
        /// </summary>
        private string _pending = "";
        /// <summary>
        /// When given, it is cancelled as soon as a pattern is set, which cancels a request's token
        /// while the updater is handling it.
        /// </summary>
        public CancellationTokenSource? CancelWhenSet;

        public override bool IsConnected => true;

        public override Task SetNewCustomPattern(List<PatternLine> patternLines, bool playAfter, bool playForever)
        {
            // Recorded before the cancel and the throw below, so Attempted counts every request
            // that reached the device.
            lock (Attempted) Attempted.Add(patternLines[0].color);
            CancelWhenSet?.Cancel();
            if (_failNext)
            {
                _failNext = false;
                throw new IOException("port closed");
            }
            // Reached only when the set did not throw, so a failed set never becomes the colour
            // that is played.
            _pending = patternLines[0].color;
            return Task.CompletedTask;
        }

        public override Task PlayPatternAsync(bool play, int repeatCount)
        {
            lock (Played) Played.Add((_pending, repeatCount));
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// One pattern line with led bits 127, the given colour, speed 10 and delay 0; the fake device
    /// looks only at the colour.
    /// </summary>
    private static List<PatternLine> Lines(string color) => [new PatternLine(127, color, 10, 0)];

    private static async Task WaitFor(Func<bool> condition)
    {
        // Polls up to 100 times at 50 ms, about five seconds. The assert after the loop turns a
        // timeout into a failed test instead of a hang.
        for (var i = 0; i < 100 && !condition(); i++) await Task.Delay(50);
        Assert.True(condition());
    }

    [Fact]
    public async Task LatestWaitingRequestReplacesOlderOnes()
    {
        var updater = new BusyTagPatternUpdater();
        var device = new RecordingDevice(failFirst: false);
        await updater.UpdatePattern(device, Lines("FF0000"), 1, CancellationToken.None);
        // Waits until the first request reaches the device, so the next two arrive while it is
        // still being handled.
        await WaitFor(() => device.Attempted.Count == 1);

        // While the first plays, two more arrive: only the later one is played.
        await updater.UpdatePattern(device, Lines("00FF00"), 2, CancellationToken.None);
        await updater.UpdatePattern(device, Lines("0000FF"), 3, CancellationToken.None);
        await WaitFor(() => device.Played.Count == 2);
        // Extra time in which a late play of the replaced green request would still be recorded
        // before the check.
        await Task.Delay(300);

        // Red plays with repeat 1, green is dropped because blue replaced it, and blue plays with
        // repeat 3.
        Assert.Equal(new List<(string, int)> { ("FF0000", 1), ("0000FF", 3) }, device.Played);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task FailedOrCancelledRequestDoesNotStopTheNext(bool cancelledWhilePlaying)
    {
        var updater = new BusyTagPatternUpdater();
        using var cancellation = new CancellationTokenSource();
        // With false, the first set throws IOException; with true, the set cancels the first
        // request's own token. The second request uses no token in either case.
        var device = new RecordingDevice(failFirst: !cancelledWhilePlaying)
            { CancelWhenSet = cancelledWhilePlaying ? cancellation : null };
        await updater.UpdatePattern(device, Lines("FF0000"), 1, cancellation.Token);
        await WaitFor(() => device.Attempted.Count == 1);
        await updater.UpdatePattern(device, Lines("00FF00"), 1, CancellationToken.None);
        await WaitFor(() => device.Played.Count == 1);

        // Red is never played in either case and green plays once, so a failed or cancelled
        // request leaves the updater able to play the next.
        Assert.Equal(new List<(string, int)> { ("00FF00", 1) }, device.Played);
    }

    [Fact]
    public async Task CancelledRequestIsNotPlayed()
    {
        var updater = new BusyTagPatternUpdater();
        var device = new RecordingDevice(failFirst: false);
        await updater.UpdatePattern(device, Lines("FF0000"), 1, CancellationToken.None);
        // Waits until red has been played before the second request is queued.
        await WaitFor(() => device.Played.Count == 1);
        // Queued while the first plays, with a token cancelled before its turn.
        var pending = new CancellationTokenSource();
        await updater.UpdatePattern(device, Lines("00FF00"), 1, pending.Token);
        // Cancelled right after queueing, before the updater turns to the request.
        pending.Cancel();
        // Waits 1.5 seconds so that any play of the cancelled green request would be recorded
        // before the check.
        await Task.Delay(1500);

        Assert.Equal(new List<(string, int)> { ("FF0000", 1) }, device.Played);
    }
}

public class BusyTagPatternsTests
{
    [Fact]
    public void TrafficLightsPatternSerializesWithTheDeviceFieldNames()
    {
        PatternListItem? traffic = BusyTagPatterns.GetPatternByPatternType(PatternType.TrafficLights);
        Assert.NotNull(traffic);

        var json = JsonSerializer.Serialize(traffic.PatternLines[0]);
        // PatternLine must serialize with the device's field names led_bits, color, speed and
        // delay; renaming those JSON names breaks this assertion.
        Assert.Equal("""{"led_bits":28,"color":"FF0000","speed":25,"delay":500}""", json);

        var back = JsonSerializer.Deserialize<PatternLine>(json)!;
        Assert.Equal((28, "FF0000", 25, 500), (back.ledBits, back.color, back.speed, back.delay));
    }

    [Fact]
    public void FlashSpeedIsDoubledAndCappedAtByteRange()
    {
        // Speed is doubled: 100 gives 200, and 200 would give 400 but is capped at 255, the top of
        // a byte; index 1 checks the second line of the flash.
        Assert.Equal(200, BusyTagPatterns.GenerateFlashPattern("FF0000", 100)[0].speed);
        Assert.Equal(255, BusyTagPatterns.GenerateFlashPattern("FF0000", 200)[1].speed);
    }

    [Fact]
    public void PatternTypesWithoutABusyTagPatternGiveNone()
    {
        // Random1 has no BusyTag pattern and gives null; Police repeats 9 times and TrafficLights
        // once.
        Assert.Null(BusyTagPatterns.GetPatternByPatternType(PatternType.Random1));
        Assert.Equal(9, BusyTagPatterns.GetRepeatCountByPatternType(PatternType.Police));
        Assert.Equal(1, BusyTagPatterns.GetRepeatCountByPatternType(PatternType.TrafficLights));
    }
}

/// <summary>
/// The firmware server: a loopback HttpListener that FirmwareVersionClient reaches through
/// QUAVEBEX_FIRMWARE_API_URL (read once, when the client is first used), stopped after the class.
/// </summary>
public sealed class FirmwareServer : IDisposable
{
    private readonly HttpListener _listener = new();
    /// <summary>
    /// Public fields that the listener loop reads for each request; Serve sets them before the call
    /// under test.
    /// </summary>
    public int Status = 200;
    public byte[] Body = [];
    public string LastPath = "";

    public FirmwareServer()
    {
        // Binding port 0 lets the system choose a free port, which is then released and handed to
        // HttpListener.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        _listener.Start();
        // Only the base path is set; the client adds api and download paths below /versioning, as
        // the LastPath checks show.
        Environment.SetEnvironmentVariable("QUAVEBEX_FIRMWARE_API_URL", $"http://127.0.0.1:{port}/versioning");
        // Answers one request at a time. Stop in Dispose makes GetContextAsync throw, which ends
        // the loop.
        _ = Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                // Kept so tests can check which path the client asked for.
                LastPath = context.Request.Url!.AbsolutePath;
                context.Response.StatusCode = Status;
                await context.Response.OutputStream.WriteAsync(Body);
                context.Response.Close();
            }
        });
    }

    public void Serve(int status, string body)
    {
        Status = status;
        Body = Encoding.UTF8.GetBytes(body);
    }

    public void Dispose() => _listener.Stop();
}

/// <summary>
/// xUnit creates one FirmwareServer for the whole class and injects it, so every test here calls
/// Serve first to set its own answer.
/// </summary>
public class FirmwareVersionClientTests(FirmwareServer server) : IClassFixture<FirmwareServer>
{
    [Fact]
    public async Task LatestVersionIsReadFromTheServer()
    {
        server.Serve(200, """{"message":"Successfully got latest version","version":"2.1.0"}""");
        var version = await FirmwareVersionClient.GetLatestFirmwareVersion(CancellationToken.None);
        Assert.Equal(new Version(2, 1, 0), version);
        Assert.Equal("/versioning/api/YOUR_PRODUCT_ID/latest", server.LastPath);
    }

    [Theory]
    [InlineData(200, """{"message":"No version","version":"2.1.0"}""")]
    [InlineData(500, """{"message":"Successfully got latest version","version":"2.1.0"}""")]
    [InlineData(200, "not json")]
    public async Task AnyOtherAnswerGivesNoVersion(int status, string body)
    {
        server.Serve(status, body);
        Assert.Null(await FirmwareVersionClient.GetLatestFirmwareVersion(CancellationToken.None));
    }

    [Fact]
    public async Task FirmwareIsDownloadedToThePathTheDeviceUploadsFrom()
    {
        server.Serve(200, "firmware-bytes");
        Assert.True(await FirmwareVersionClient.DownloadFirmware(new Version(2, 1, 0), CancellationToken.None));
        Assert.Equal("/versioning/download/YOUR_PRODUCT_ID/2.1.0/file_server.bin", server.LastPath);
        // A 200 answer returns true and writes the body to DownloadPath; the 404 below returns
        // false.
        Assert.Equal("firmware-bytes", await File.ReadAllTextAsync(FirmwareVersionClient.DownloadPath));

        server.Serve(404, "");
        Assert.False(await FirmwareVersionClient.DownloadFirmware(new Version(2, 1, 0), CancellationToken.None));
    }
}
