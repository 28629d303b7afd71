/*
 * Plays queued notification patterns one at a time. AddNotification enqueues up to 20 items and
 * starts playback when nothing is running. Playing dequeues one item, starts its pattern without
 * awaiting it, and arms a 10-second timer. Each tick clears the in-progress flag and plays the
 * next item. A device "pattern ended" signal cuts the remaining wait to 200 ms, so the next item
 * follows soon after the current one finishes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Windows;
using Serilog;
using QuaveBex.trace;

namespace QuaveBex;

public class LuxNotificationQueue : Queue<LuxNotificationQueueItem>
{
    DispatcherTimer dispatcherTimer;

    /// <summary>
    /// This flag is static, so it is shared by every queue instance, not just this one.
    /// </summary>
    private static bool NotificationInProgress = false;

    public LuxNotificationQueue()
    {
        dispatcherTimer = new();
        dispatcherTimer.Interval = new TimeSpan(0, 0, 10);
        dispatcherTimer.Tick += dispatcherTimer_Tick;

        LuxControl.Instance.PatternEnded += OnPatternEnded;
    }

    private void OnPatternEnded()
    {
        if (Application.Current != null)
        {
            // The flag and the timer are handled inside a Dispatcher.Invoke on the application's
            // dispatcher, because the event may arrive on another thread.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (NotificationInProgress)
                {
                    if (dispatcherTimer != null)
                    {
                        // acces DispatcherTimer only from Application's Dispatcher
                        dispatcherTimer.IsEnabled = false;
                        dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
                        dispatcherTimer.IsEnabled = true;
                    }
                }
            }));
        }
    }

    private void dispatcherTimer_Tick(object? sender, EventArgs e)
    {
        // The flag is cleared whether the wait ended through the 10 s timeout or the shortened 200
        // ms one.
        NotificationInProgress = false;
        dispatcherTimer.IsEnabled = false;
        if (Count > 0)
        {
            PlayNotification();
        }
    }

    public void AddNotification(LuxPattern pattern, byte times)
    {
        // At 20 queued items a new one is dropped and an error is logged and traced under a fresh
        // GUID, so the log entry and the trace can be matched.
        if (Count < 20)
        {
            // do not queue more than 20 notifications - want to keep queue short
            Enqueue(new LuxNotificationQueueItem { Pattern = pattern, Times = times});
        }
        else
        {
            Guid guid = Guid.NewGuid();
            Log.Error(string.Format("DEVELOPER MESSAGE - NOTIFICATION QUEUE IS FULL! ({0}) Clear notifications that are not so important or find logical errors.",
                guid));
            new LogTrace("Custom.Notification", "Busytag notification queue full",
                LogTrace.Level.Error, string.Format("The busy tag notification queue is full, new notifications canot be added. ({0}) See ID and find out if there is an endless recursion of state change messages. Only clear notification queue if you find the error", guid)).Send();
            return;
        }
        PlayNotification();
    }

    private void PlayNotification()
    {
        if (!NotificationInProgress)
        {
            NotificationInProgress = true;

            LuxNotificationQueueItem item = Dequeue()!;
            // The task is not awaited, so its result and any failure are not observed here; the
            // timer alone drives what plays next.
            LuxLight.PlayPattern(item.Pattern, item.Times).ConfigureAwait(false);

            // Wait for max 10s. Usually patterns have a faster timeout.
            dispatcherTimer.Interval = new TimeSpan(0, 0, 10);
            dispatcherTimer.IsEnabled = true;
        }
    }
}
