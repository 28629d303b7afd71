/*
 * Tests the host's services. The TOML config manager is tested against its real file in the user's
 * application-data folder. The analytics client posts to a loopback HttpListener whose address
 * comes from an environment variable. The tests also cover the order of the insights client's
 * alerts and the exception unpacking done for Sentry. The config tests delete or overwrite that
 * one shared file to fix their starting state.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Newtonsoft.Json.Linq;
using QuaveBex.analytics;
using QuaveBex.insights;
using QuaveBex.Sentry;
using QuaveBex.utils;
using Tomlyn;
using Xunit;

namespace QuaveBex.Tests;

public class ConfigManagerTests
{
    /// <summary>
    /// The path the manager reads and writes.
    /// </summary>
    private static readonly string ConfigPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Ralvinix\Luxafor", "config.toml");

    [Fact]
    public void MissingFileGivesDefaultsAndWritesThem()
    {
        // Starts with no file, so the manager must create one.
        if (File.Exists(ConfigPath)) File.Delete(ConfigPath);

        var model = new ConfigManager().ConfigModel;

        Assert.True(model.Signal.ControlEnabled);
        Assert.Equal(0.5, model.AppSettings.Brightness);
        Assert.Empty(model.SessionLengths);
        // Reading the file back shows that the defaults were written to disk, not only held in
        // memory.
        var written = Toml.ToModel<ConfigModel>(File.ReadAllText(ConfigPath));
        Assert.True(written.Signal.ControlEnabled);
        Assert.Equal(0.5, written.AppSettings.Brightness);
    }

    [Fact]
    public void BadTomlIsReplacedByDefaults()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath)!);
        // An unclosed table header and a doubled equals sign, so this TOML does not parse.
        File.WriteAllText(ConfigPath, "[signal\ncontrol_enabled = = no");

        var model = new ConfigManager().ConfigModel;

        Assert.True(model.Signal.ControlEnabled);
        // The broken file has been replaced by TOML that parses.
        Assert.True(Toml.TryToModel<ConfigModel>(File.ReadAllText(ConfigPath), out _, out _));
    }

    [Fact]
    public void SaveReloadsEqual()
    {
        if (File.Exists(ConfigPath)) File.Delete(ConfigPath);
        var manager = new ConfigManager();
        var model = manager.ConfigModel;
        model.AppSettings.Brightness = 0.8;
        model.AppSettings.SolidColor = 3;
        model.CustomColor.Hex = "#FF8000";
        // The status is stored as the smart enum's value; after reload it reads back as "busy".
        model.CustomColor.Status = InsightsStatus.Busy.Value;
        model.Bluetooth.Enabled = true;
        model.Bluetooth.KnownDevices.Add(new KnownDevicePair { Id = "AA:BB", Name = "Desk" });
        model.Signal.ControlEnabled = false;
        model.SessionLengths.AddRange([42, 3600]);
        manager.SaveConfig();

        // A fresh manager rereads the file, so each assertion below checks what SaveConfig wrote.
        var reloaded = new ConfigManager().ConfigModel;

        Assert.Equal(0.8, reloaded.AppSettings.Brightness);
        Assert.Equal(3, reloaded.AppSettings.SolidColor);
        Assert.Equal("#FF8000", reloaded.CustomColor.Hex);
        Assert.Equal("busy", reloaded.CustomColor.Status);
        Assert.True(reloaded.Bluetooth.Enabled);
        Assert.Equal(("AA:BB", "Desk"), (reloaded.Bluetooth.KnownDevices.Single().Id, reloaded.Bluetooth.KnownDevices.Single().Name));
        Assert.False(reloaded.Signal.ControlEnabled);
        Assert.Equal([42, 3600], reloaded.SessionLengths);
    }
}

public class AnalyticsClientTests
{
    /// <summary>
    /// Binds port 0 to get a free port and releases it; ServerDownDoesNotThrow relies on nothing
    /// listening there afterwards.
    /// </summary>
    private static int FreePort()
    {
        var tcp = new TcpListener(IPAddress.Loopback, 0);
        tcp.Start();
        var port = ((IPEndPoint)tcp.LocalEndpoint).Port;
        tcp.Stop();
        return port;
    }

    private static HttpListener StartServer(out string url)
    {
        url = $"http://127.0.0.1:{FreePort()}/collect/";
        var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        return listener;
    }

    private static async Task<JObject> ReceiveJson(HttpListener listener)
    {
        // Waits at most ten seconds for the client's request, so a client that sends nothing fails
        // on a timeout instead of hanging.
        var context = await listener.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal("POST", context.Request.HttpMethod);
        Assert.StartsWith("application/json", context.Request.ContentType);
        using var reader = new StreamReader(context.Request.InputStream);
        var json = JObject.Parse(await reader.ReadToEndAsync());
        // Answers 204 and closes the response so the client's send can complete.
        context.Response.StatusCode = 204;
        context.Response.Close();
        return json;
    }

    [Fact]
    public async Task PostsEventsPropertiesAndVisitsAsJson()
    {
        using var listener = StartServer(out var url);
        // The client takes its address from this variable; it is cleared in finally so that later
        // tests find it unset.
        Environment.SetEnvironmentVariable(AnalyticsClient.UrlVariable, url);
        try
        {
            // The receive starts before the send, so the request is awaited alongside it.
            var received = ReceiveJson(listener);
            await AnalyticsClient.Instance.SendEvent("/general", "pattern-played", new PatternPlayedDto { PatternName = "Police" });
            var json = await received;
            Assert.Equal("event", (string?)json["type"]);
            Assert.Equal("/general", (string?)json["route"]);
            Assert.Equal("pattern-played", (string?)json["name"]);
            // Properties are nested under "properties" with camel-case names: PatternName becomes
            // patternName.
            Assert.Equal("Police", (string?)json["properties"]?["patternName"]);

            received = ReceiveJson(listener);
            await AnalyticsClient.Instance.SendProperty("/", new SessionInformationDto { AverageSessionLength = "0h:30m - 1h:00m" });
            json = await received;
            Assert.Equal("property", (string?)json["type"]);
            Assert.Equal("0h:30m - 1h:00m", (string?)json["properties"]?["averageSessionLength"]);

            received = ReceiveJson(listener);
            await AnalyticsClient.Instance.VisitRoute("/settings");
            json = await received;
            Assert.Equal("visit", (string?)json["type"]);
            Assert.Equal("/settings", (string?)json["route"]);
        }
        finally
        {
            Environment.SetEnvironmentVariable(AnalyticsClient.UrlVariable, null);
        }
    }

    [Fact]
    public async Task UnsetAddressSendsNothing()
    {
        using var listener = StartServer(out _);
        Environment.SetEnvironmentVariable(AnalyticsClient.UrlVariable, null);

        await AnalyticsClient.Instance.SendEvent("/", "application-closed");

        var context = listener.GetContextAsync();
        // Nothing arrives within 500 ms, so WhenAny returns the delay and not the listener's
        // context.
        Assert.NotSame(context, await Task.WhenAny(context, Task.Delay(500)));
    }

    [Fact]
    public async Task ServerDownDoesNotThrow()
    {
        // No listener is on this port, so the post fails; the test passes only if the send absorbs
        // that failure.
        Environment.SetEnvironmentVariable(AnalyticsClient.UrlVariable, $"http://127.0.0.1:{FreePort()}/collect/");
        try
        {
            await AnalyticsClient.Instance.SendEvent("/", "application-closed");
        }
        finally
        {
            Environment.SetEnvironmentVariable(AnalyticsClient.UrlVariable, null);
        }
    }
}

public class InsightsTests
{
    [Fact]
    public async Task ClientKeepsNewestAlertFirst()
    {
        var client = InsightsClient.Instance;
        await client.CollectAlert("mail", "pattern-1");
        await client.CollectAlert("slack", "pattern-2");

        // Instance is shared, so only the first two entries are checked: each ends with "source:
        // pattern", and the newest comes first.
        Assert.EndsWith("slack: pattern-2", client.Alerts[0]);
        Assert.EndsWith("mail: pattern-1", client.Alerts[1]);
    }
}

public class SentryExtensionTests
{
    [Fact]
    public void UnpackStripsInvocationAndSingleAggregateWrappers()
    {
        var inner = new InvalidOperationException("real");
        // An invocation wrapper around two single-inner aggregates; all three layers are removed
        // to reach the original exception.
        var wrapped = new TargetInvocationException(new AggregateException(new AggregateException(inner)));

        Assert.Same(inner, SentryExtension.UnpackException(wrapped));
    }

    [Fact]
    public void UnpackKeepsSeveralFailuresAsOneFlatAggregate()
    {
        var first = new InvalidOperationException("a");
        var second = new TimeoutException("b");
        // Two failures, one nested in an inner aggregate, come out as one aggregate that lists
        // both directly and in order.
        var wrapped = new AggregateException(first, new AggregateException(second));

        var unpacked = Assert.IsType<AggregateException>(SentryExtension.UnpackException(wrapped));
        Assert.Equal([first, second], unpacked.InnerExceptions);
    }
}
