/*
 * Counts down a fixed duration measured by a stopwatch and checked once per WPF render frame.
 * Start raises CountdownStarted and hooks the frame handler. Each frame reports the remaining time
 * through CountdownTick until the time runs out. Stop then unhooks the handler and raises
 * CountdownFinished, followed by one last zero tick.
 */
using System.Diagnostics;
using System.Windows.Media;

namespace PluginSlack.Utils;

public class CountdownService
{
    private readonly TimeSpan _defaultDuration;
    private readonly Stopwatch _stopwatch;

    public event EventHandler? CountdownStarted;
    public event EventHandler? CountdownFinished;
    public event EventHandler<TimeSpan>? CountdownTick;

    public bool Running => _stopwatch.IsRunning;

    public CountdownService(TimeSpan duration)
    {
        _defaultDuration = duration;
        _stopwatch = new Stopwatch();
    }

    /// <summary>
    /// CountdownStarted is raised before the stopwatch restarts. Calling Start again while running
    /// restarts the countdown with the rendering handler added once.
    /// </summary>
    public void Start()
    {
        CountdownStarted?.Invoke(this, EventArgs.Empty);
        _stopwatch.Restart();
        CompositionTarget.Rendering -= OnRendering;
        CompositionTarget.Rendering += OnRendering;
    }

    public void Stop()
    {
        // Stop can also be called directly, and it raises CountdownFinished even if no countdown
        // was running.
        CompositionTarget.Rendering -= OnRendering;
        _stopwatch.Stop();
        CountdownFinished?.Invoke(this, EventArgs.Empty);
    }

    private void OnRendering(object sender, EventArgs e)
    {
        // With a five-second duration and 5.02 seconds elapsed, remaining is negative and the
        // countdown ends.
        var remaining = _defaultDuration - _stopwatch.Elapsed;
        if (remaining > TimeSpan.Zero)
        {
            CountdownTick?.Invoke(this, remaining);
            return;
        }

        Stop();
        
        CountdownTick?.Invoke(this, TimeSpan.Zero);
    }
}
