using System;
using System.Windows.Threading;

namespace QuaveBex;

internal class LuxDeviceMonitor
{
    private Dispatcher? dispatcher;
    private DispatcherTimer? dispatcherTimer;

    public LuxDeviceMonitor(Dispatcher dispatcher)
    {
        Dispatcher = dispatcher;
        LuxControl.Instance.PatternEnded += PatternEnded;
        LuxControl.Instance.DeviceDisconnected += DeviceDisconnected;
        // create dispatcher timer used to monitor connection and scan for devices every n seconds
        dispatcherTimer = new DispatcherTimer();
        dispatcherTimer.Tick += dispatcherTimer_Tick;
        // Starts at the frequent two-second interval; the two interval setters below only ever
        // move it between two and five seconds.
        dispatcherTimer.Interval = new TimeSpan(0,0,2);
        dispatcherTimer.Start();
    }

    private void dispatcherTimer_Tick(object? sender, EventArgs e)
    {
        LuxControl.Instance.Scan();
    }

    private void DeviceDisconnected()
    {
        // Disconnect events may arrive off the UI thread, so the rescan is marshalled onto the
        // dispatcher the monitor was given.
        Dispatcher!.Invoke(() =>
        {
            LuxControl.Instance.Scan();
        });
    }

    private void PatternEnded()
    {
        Dispatcher!.Invoke(() =>
        {
            LuxLight.LightToDevice(affectBusyTag: false);
            // As Synthetic sequence sends messages to the luxafor device and also to the busy tag, some messages get lost.
            // We need to wait a bit and send the color again after the pattern has ended.
            System.Threading.Tasks.Task.Delay(1000).ContinueWith((t) =>
            {
                // Skips the resend if another pattern started during the one-second wait, so that
                // pattern is not overwritten.
                if (!LuxControl.Instance.IsPlayingPattern)
                {
                    LuxLight.LightToDevice(affectBusyTag: false);
                }
            });
        });
    }

    public void SetScanIntervalFrequent()
    {
        // Only shortens the interval, so a caller that already set something faster than two
        // seconds keeps it.
        if (ScanInterval.TotalSeconds > 2)
        {
            ScanInterval = new TimeSpan(0,0,2);
        }
    }

    public void SetScanIntervalInfrequent()
    {
        // Only lengthens the interval, so a caller that already set something slower than five
        // seconds keeps it.
        if (ScanInterval.TotalSeconds < 5)
        {
            ScanInterval = new TimeSpan(0, 0, 5);
        }
    }

    public Dispatcher? Dispatcher
    {
        get { return dispatcher; }
        set { dispatcher = value; }
    }

    public TimeSpan ScanInterval
    {
        get { return dispatcherTimer!.Interval; }
        set { dispatcherTimer!.Interval = value; }
    }
}
