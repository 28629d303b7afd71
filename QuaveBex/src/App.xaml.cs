/*
 * Starts the program as a single WPF instance, sets up crash reporting and file logging, and on
 * exit records session statistics and switches the light off. The constructor configures Sentry
 * and Serilog before any window exists. OnStartup then uses the named mutex to detect a second
 * copy, which signals the running one through LuxSingleInstance's pipe and shuts down. A Sentry
 * hook logs each error event, flushes the log and asks the user through CrashReportWindow whether
 * to send it. OnExit and OnSessionEnding share the same shutdown steps, and the latter unhooks the
 * former so the steps run once.
 */
using QuaveBex.analytics;
using QuaveBex.forms;
using QuaveBex.Sentry;
using QuaveBex.utils;
using Sentry;
using Serilog;
using Serilog.Events;
using Serilog.Templates;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace QuaveBex
{
    public partial class App : Application
    {
        /// <summary>
        /// Created with initial ownership, so the first process to build it holds it for its
        /// lifetime. In any later process the name already exists, ownership is not granted, and
        /// CheckForInstance's zero-timeout wait fails.
        /// </summary>
        private static readonly Mutex SingleInstanceMutex = new Mutex(true, "{F74F1EB8-7CDA-4789-A7B1-74E0FF93E3D4}");
        /// <summary>
        /// Root for per-user data under the local application data folder. Logs live in its logs
        /// subfolder, and the crash dialog is pointed at that folder.
        /// </summary>
        private static readonly string ApplicationDataPath =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ralvinix\\Luxafor");
        private static readonly string LogDirectoryPath = Path.Combine(ApplicationDataPath, "logs");
        private static readonly string LogPath = Path.Combine(LogDirectoryPath, "luxafor.log");
        /// <summary>
        /// Set only by OnStartup in the first instance. It stays null in a duplicate, which is how
        /// OnExit knows to skip its shutdown work.
        /// </summary>
        public static MainWindow mainForm;
        /// <summary>
        /// Start time of this run, taken at the end of OnStartup. The exit handlers subtract it
        /// from the current time to get the session length in seconds.
        /// </summary>
        private DateTimeOffset _currentSessionStart;

        public App()
        {
            global::Sentry.SentrySdk.Init(options =>
            {
                // QUAVEBEX_SENTRY_DSN unset gives an empty DSN, which leaves Sentry off.
                options.Dsn = Environment.GetEnvironmentVariable("QUAVEBEX_SENTRY_DSN") ?? "";
                options.IsGlobalModeEnabled = true;
                options.StackTraceMode = StackTraceMode.Enhanced;

                // Runs for each captured event before it is sent. Returning null drops the event;
                // returning it lets it go.
                options.SetBeforeSend((sentryEvent) =>
                {
                    // Events without an exception, such as plain messages, are never sent.
                    if (sentryEvent.Exception == null)
                        return null;

                    sentryEvent.Contexts.OperatingSystem.Name = "Windows";
                    sentryEvent.Contexts.OperatingSystem.Version = Environment.OSVersion.VersionString;
                    sentryEvent.Contexts.Device.Model = "Windows";
                    sentryEvent.Environment = "production-store";

                    // The {{ default }} entry keeps Sentry's own grouping, and the exception
                    // entries added below refine it, so events group by both.
                    var defaultFingerprint = new List<string> { "{{ default }}" };
                    var unpackedException = SentryExtension.UnpackException(sentryEvent.Exception);
                    // For an AggregateException each inner exception adds to the fingerprint, so
                    // faults with different causes group apart even though the outer type is the
                    // same.
                    if (unpackedException is AggregateException aggregateException)
                    {
                        foreach (var innerException in aggregateException.InnerExceptions)
                        {
                            SentryExtension.AddExceptionToFingerprint(defaultFingerprint, innerException);
                        }
                    }
                    else
                    {
                        // Otherwise the first reported exception is relabelled with the unpacked
                        // exception's type, assembly and message, so the event shows that
                        // exception rather than the one originally captured.
                        var sentryException = sentryEvent.SentryExceptions?.First();
                        if (sentryException != null)
                        {
                            sentryException.Type = unpackedException.GetType().FullName;
                            sentryException.Module = unpackedException.GetType().Assembly.FullName;
                            sentryException.Value = unpackedException.Message;
                        }
                        SentryExtension.AddExceptionToFingerprint(defaultFingerprint, unpackedException);
                    }

                    sentryEvent.SetFingerprint(defaultFingerprint);

                    // Only fatal and error levels are logged, flushed and shown in the crash
                    // dialog; lower levels pass straight through.
                    if (sentryEvent.Level == SentryLevel.Fatal || sentryEvent.Level == SentryLevel.Error)
                    {
                        Log.Error(sentryEvent.Exception, "Application encountered an unhandled exception");
                        // Flushing here writes the error to the log files before the dialog opens,
                        // since the dialog points the user at the log folder.
                        Log.CloseAndFlush();
                        try
                        {
                            // Dispatcher.Invoke runs the dialog on the UI thread and blocks this
                            // hook until the user closes it, so the send decision is known before
                            // the hook returns.
                            var crashDialog = Current.Dispatcher.Invoke(() =>
                            {
                                var owner = Current.MainWindow;
                                CrashReportWindow dialog;
                                // The main window becomes owner only if it is loaded and visible.
                                // Otherwise the dialog is centred on the screen without an owner.
                                if (owner is { IsLoaded: true, IsVisible: true })
                                {
                                    dialog = new CrashReportWindow(LogDirectoryPath, sentryEvent.EventId.ToString())
                                    {
                                        Owner = owner,
                                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                                    };
                                }
                                else
                                {
                                    dialog = new CrashReportWindow(LogDirectoryPath, sentryEvent.EventId.ToString())
                                    {
                                        WindowStartupLocation = WindowStartupLocation.CenterScreen
                                        // leave Owner null in this case
                                    };
                                }

                                // ShowDialog blocks until the window closes. The dialog object is
                                // then returned so its SendCrash choice can be read.
                                dialog.ShowDialog();
                                return dialog;
                            });


                            // When the user declines, null is returned and the event is not
                            // sent; a choice to send, or a failure of the dialog, lets the event
                            // go through.
                            if (!crashDialog.SendCrash)
                                return null;
                        }
                        catch
                        {
                            // Ignore any dialog display errors - we still want to let the app exit
                        }
                    }

                    return sentryEvent;
                });
            });

            // Each line reads like [14:03:07.125] [INF] [context] - message, followed by any
            // exception. When no SourceContext is set, a prefixed Tag, here Application, fills the
            // context slot.
            var logTemplate = new ExpressionTemplate(
                "[{@t:HH:mm:ss.fff}] [{@l:u3}] [{#if SourceContext is not null}{SourceContext}{#else}Luxafor.{Tag:l}{#end}] - {@m}\n{@x}");

            // Information and above goes both to the debugger output and to a file. The file rolls
            // daily or at 1 GB, Serilog adds the date to its name, and only the newest 31 files
            // are kept.
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Information()
                .Enrich.WithProperty("Tag", "Application")
                .WriteTo.Debug(logTemplate)
                .WriteTo.File(logTemplate, LogPath,
                    rollingInterval: RollingInterval.Day,
                    rollOnFileSizeLimit: true,
                    fileSizeLimitBytes: 1024 * 1024 * 1024, // 1GB
                    retainedFileCountLimit: 31)
                .CreateLogger();


            // UI-thread exceptions are captured explicitly and then end the process. Other
            // unhandled exceptions end it through the AppDomain handler.
            DispatcherUnhandledException += OnDispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += OnAppDomainUnhandledException;
        }
        
        private void OnStartup(object sender, StartupEventArgs e)
        {
            Log.Information("Application starting");
            // A duplicate hands control to the running copy through the pipe and shuts down before
            // any window is made, which leaves mainForm null.
            if (CheckForInstance())
            {
                Log.Information("Duplicate instance found, shutting down and bringing original to front");
                LuxSingleInstance.SendToPipe();
                Current.Shutdown();
                return;
            }
            Log.Information("No duplicate instances found, continuing");

            mainForm = new MainWindow();
            // The first instance listens on the pipe, so later launches can reach this window.
            LuxSingleInstance.ListenToPipe(mainForm);
            new LuxPowerManager();
            _currentSessionStart = DateTimeOffset.Now;
        }

        /// <summary>
        /// True means another process already holds the mutex. The zero timeout keeps the wait from
        /// blocking. Any exception, such as an abandoned mutex left by a crashed run, counts as no
        /// duplicate, and startup continues.
        /// </summary>
        private bool CheckForInstance()
        {
            try
            {
                return !SingleInstanceMutex.WaitOne(TimeSpan.Zero, true);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Capturing runs the before-send hook above, including the crash dialog, before
        /// Environment.Exit ends the process with code 0.
        /// </summary>
        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            global::Sentry.SentrySdk.CaptureException(e.Exception);
            // shutdown the application
            Environment.Exit(0);
        }

        private static void OnAppDomainUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            // shutdown the application
            Environment.Exit(0);
        }

        /// <summary>
        /// Shutdown work for a normal exit: unload plugins, store and report the session, report
        /// the close and switch the light off. Any failure is swallowed so the exit continues.
        /// </summary>
        private void OnExit(object sender, ExitEventArgs e)
        {
            Log.Information("Application closing");
            Log.CloseAndFlush();
            // A duplicate instance never made a window: it records no session, sends nothing and
            // leaves the running instance's light as it is.
            if (mainForm == null)
                return;
            try
            {
                // The plugins are unloaded first, so none drives the light while the program ends.
                mainForm.PageGeneral.Plugins.UnloadPlugins();

                // Whole seconds since startup. Runs of 10 seconds or less are neither saved nor
                // reported.
                var sessionLength = (int) DateTimeOffset.Now.Subtract(_currentSessionStart).TotalSeconds;
                // Trim it to only save sessions longer than 10 seconds.
                if (sessionLength > 10)
                {
                    // Save the session to a log file
                    var configModel = ConfigManager.Instance.ConfigModel;
                    configModel.SessionLengths.Add(sessionLength);
                    // Keeps only the five most recent lengths: adding a sixth drops the oldest at
                    // index 0.
                    if (configModel.SessionLengths.Count > 5)
                        configModel.SessionLengths.RemoveAt(0);
                    ConfigManager.Instance.SaveConfig();

                    // Split up the session, so it clusters more
                    var sessionMinutes = sessionLength / 60;
                    // Integer division floors to a 30-minute bucket. For example, 5000 seconds is
                    // 83 minutes, giving start 60 and end 90, sent as 1h:00m - 1h:30m.
                    var startMinutes = sessionMinutes / 30 * 30;
                    var endMinutes = startMinutes + 30;

                    // Task.Run(...).Wait() blocks the exit until the send completes, so the
                    // process does not end first. A failure arrives as an exception and is
                    // swallowed by the catch.
                    Task.Run(() => AnalyticsClient.Instance.SendProperty("/", new SessionInformationDto()
                    {
                        AverageSessionLength = $"{startMinutes / 60}h:{startMinutes % 60:D2}m - {endMinutes / 60}h:{endMinutes % 60:D2}m"
                    })).Wait();
                }
                // Sent on every exit that reaches this point, whatever the session length.
                Task.Run(() => AnalyticsClient.Instance.SendEvent("/", "application-closed")).Wait();


                // Switch off the light. When the application closes
                LuxLight.SwitchOffTemporary();
                
                // Gives the switch-off 200 ms before the handler returns and the process can end.
                Thread.Sleep(200);
                
            }
            catch
            {
                // Fail silently
            }
        }

        private void OnSessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            // Same steps as OnExit, for Windows logoff or shutdown, when the app may not reach a
            // normal exit; OnExit is then unhooked, so they are not taken twice.
            Log.Information("Application closing");
            Log.CloseAndFlush();
            Exit -= OnExit;
            try
            {
                // The null check lets a duplicate without a window still run the remaining steps,
                // whereas OnExit returns early in that case.
                mainForm?.PageGeneral.Plugins.UnloadPlugins();
                var sessionLength = (int) DateTimeOffset.Now.Subtract(_currentSessionStart).TotalSeconds;
                // Trim it to only save sessions longer than 10 seconds.
                if (sessionLength > 10)
                {
                    // Save the session to a log file
                    var configModel = ConfigManager.Instance.ConfigModel;
                    configModel.SessionLengths.Add(sessionLength);
                    if (configModel.SessionLengths.Count > 5)
                        configModel.SessionLengths.RemoveAt(0);
                    ConfigManager.Instance.SaveConfig();

                    // Split up the session, so it clusters more
                    var sessionMinutes = sessionLength / 60;
                    // The same 30-minute bucketing as in OnExit, so both paths report in the same
                    // format.
                    var startMinutes = sessionMinutes / 30 * 30;
                    var endMinutes = startMinutes + 30;

                    Task.Run(() => AnalyticsClient.Instance.SendProperty("/", new SessionInformationDto()
                    {
                        AverageSessionLength = $"{startMinutes / 60}h:{startMinutes % 60:D2}m - {endMinutes / 60}h:{endMinutes % 60:D2}m"
                    })).Wait();
                }
                Task.Run(() => AnalyticsClient.Instance.SendEvent("/", "application-closed")).Wait();


                // Switch off the light. When the application closes
                LuxLight.SwitchOffTemporary();
                
                Thread.Sleep(200);
                
            }
            catch
            {
                // Fail silently
            }
        }
    }
}
