/*
 * Serialises pattern uploads to a device through a one-slot channel, so only the newest waiting
 * request is played. UpdatePattern enqueues a request, and a background loop started by the
 * constructor takes requests one at a time. For each one it uploads the pattern lines, starts
 * playback and then pauses before reading the next.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using BusyTag.Lib;
using BusyTag.Lib.Util;
using Serilog;

namespace QuaveBex.BusyTagBridge.Helpers;

/// <summary>
/// Carries one request through the channel; the token is the caller's and lets a queued request be
/// skipped once it has been cancelled.
/// </summary>
internal class PatternUpdateData(
    BusyTagDevice device,
    List<PatternLine> patternLines,
    int repeatCount,
    CancellationToken cancellationToken)
{
    public BusyTagDevice Device { get; } = device;
    public List<PatternLine> PatternLines { get; } = patternLines;
    public int RepeatCount { get; } = repeatCount;
    public CancellationToken DeviceCancellationToken { get; } = cancellationToken;
}

public class BusyTagPatternUpdater
{
    private readonly CancellationTokenSource _cancellationTokenSource = new();

    private readonly Channel<PatternUpdateData> _dataChannel;

    public BusyTagPatternUpdater()
    {
        // Capacity 1 with DropOldest means writing never waits: a new request replaces one that is
        // still waiting, while the request being played is not interrupted.
        _dataChannel = Channel.CreateBounded<PatternUpdateData>(new BoundedChannelOptions(1)
            { FullMode = BoundedChannelFullMode.DropOldest });

        Task.Run(() => ConsumeUpdates(_cancellationTokenSource.Token));
    }

    public async Task UpdatePattern(BusyTagDevice device, List<PatternLine> patternLines, int repeatCount,
        CancellationToken cancellationToken)
    {
        await _dataChannel.Writer.WriteAsync(
            new PatternUpdateData(device, patternLines, repeatCount, cancellationToken), cancellationToken);
    }

    private async Task ConsumeUpdates(CancellationToken cancellationToken)
    {
        await foreach (PatternUpdateData data in _dataChannel.Reader.ReadAllAsync(cancellationToken))
        {
            BusyTagDevice device = data.Device;
            List<PatternLine> patternLines = data.PatternLines;
            var repeatCount = data.RepeatCount;
            CancellationToken deviceCancellationToken = data.DeviceCancellationToken;
            // Requests for a disconnected device, or whose token is already cancelled, are dropped
            // without any log entry.
            if (device.IsConnected && !deviceCancellationToken.IsCancellationRequested)
            {
                try
                {
                    await device.SetNewCustomPattern(patternLines, false, false);
                    // The short pause between upload and playback can be cut short by the
                    // request's own token, while the later one-second pause uses only the
                    // updater's token.
                    await Task.Delay(50, deviceCancellationToken);

                    await device.PlayPatternAsync(true, repeatCount);

                    // This is just some magic to make the queue form up correctly
                    await Task.Delay(1000, cancellationToken);
                }
                catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                {
                    // Upstream cancellation, break while loop
                    break;
                }
                catch (Exception e)
                {
                    // Any other failure, a request's own cancellation included, is logged and the
                    // loop goes on to the next request.
                    Log.Error(e, "Error while updating pattern");
                }
            }
        }
    }
}
