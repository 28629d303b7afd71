/*
 * Brings a newly connected device up to date and loads its default images.
 * CheckForUpdateAndPrepare compares the device firmware with the latest published version and runs
 * UpdateFirmware when the device is older. If no update is needed, or an update fails, it uploads
 * missing default images through PrepareDevice and then redraws the current color. The static file
 * helpers copy embedded images to the data folder and upload them, showing a placeholder temp.png
 * while the image on screen is being replaced. Progress is broadcast through the messenger as
 * DeviceStatusMessage and UpdateStateMessage.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using BusyTag.Lib;
using BusyTag.Lib.Util;
using BusyTag.Lib.Util.DevEventArgs;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Serilog;

namespace QuaveBex.BusyTagBridge.Helpers;

using Messages;

public class DeviceStateManager : ObservableRecipient
{
    /// <summary>
    /// Names the same folder BusyTagImages copies into, since Windows compares paths without regard
    /// to case.
    /// </summary>
    private static readonly string ApplicationDataPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Ralvinix\\Luxafor\\BusyTag");

    private static readonly ILogger Log = Serilog.Log.ForContext("Tag", "BusyTagBridge:DeviceFiles");

    private readonly BusyTagAdapter _adapter;

    public DeviceStateManager(BusyTagAdapter adapter)
    {
        _adapter = adapter;
        IsActive = true;
    }

    private void SetStatusMessage(string message)
    {
        Log.Debug("{@MESSAGE}", message);
        Messenger.Send(new DeviceStatusMessage(message));
    }
    
    public async Task CheckForUpdateAndPrepare(BusyTagDevice device, CancellationToken cancellationToken)
    {
        // Only OperationCanceledException is caught here, so cancellation at any step ends the
        // method quietly.
        try
        {
            // If the device version does not parse or the latest version cannot be fetched, the
            // update branch is skipped and only preparation runs.
            var versionParsed = Version.TryParse(device.FirmwareVersion, out Version? deviceVersion);
            Version? latestFirmwareVersion =
                await FirmwareVersionClient.GetLatestFirmwareVersion(cancellationToken: cancellationToken);
            if (versionParsed
                && latestFirmwareVersion != null
                && deviceVersion! < latestFirmwareVersion)
            {
                if (device.FirmwareVersionFloat < 0.8)
                {
                    await device.SendCustomCommandAsync("AT+SAD=1", 1000);
                }
                SetStatusMessage("Waiting for device initialization");
                await Task.Delay(4000, cancellationToken: cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();
                // A successful update returns at once without preparing files. A failed one
                // reports the failure, clears the update state and falls through to normal
                // preparation.
                if (await UpdateFirmware(device, latestFirmwareVersion, cancellationToken: cancellationToken))
                {
                    return;
                }

                cancellationToken.ThrowIfCancellationRequested();
                SetStatusMessage("Update failed, returning to initialization");
                await Task.Delay(1000, cancellationToken: cancellationToken);

                Messenger.Send(new UpdateStateMessage(false));
            }

            cancellationToken.ThrowIfCancellationRequested();
            SetStatusMessage(string.Empty);
            if (!await PrepareDevice(device, cancellationToken))
            {
                return;
            }

            cancellationToken.ThrowIfCancellationRequested();
            SetStatusMessage("Waiting for device preparation");
            // Firmware 2.0 or newer, with a 0.005 tolerance for the float, gets an extra
            // four-second wait; 1.9 skips it.
            if (Math.Abs(device.FirmwareVersionFloat - 2.0) < 0.005 || device.FirmwareVersionFloat > 2.0)
            {
                await Task.Delay(4000, cancellationToken: cancellationToken);
            }
            SetStatusMessage(string.Empty);

            // Force redraw of current color
            await _adapter.SetColor(LuxLight.BrightenColor(LuxLight.LastColor));
            await Task.Delay(200, cancellationToken);
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Returns false at the first image that fails to upload, leaving later images unsent. An image
    /// already on the device as either .gif or .png is skipped.
    /// </summary>
    private async Task<bool> PrepareDevice(BusyTagDevice device, CancellationToken cancellationToken)
    {
        // Upload files
        foreach (BusyTagImageName fileName in BusyTagImageName.List)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The update image is uploaded only by UpdateFirmware, so it is left out of the
            // default set.
            if (fileName == BusyTagImageName.Update)
            {
                continue;
            }
            var pngName = fileName.Value + ".png";
            var gifName = fileName.Value + ".gif";
            var exists = device.FileExistsInDeviceStorage(gifName);
            if (!exists)
            {
                cancellationToken.ThrowIfCancellationRequested();
                exists = device.FileExistsInDeviceStorage(pngName);
            }
            if (exists)
            {
                continue;
            }

            cancellationToken.ThrowIfCancellationRequested();
            SetStatusMessage("Sending file " + pngName + " to device");
            if (!await SendDefaultFile(device, pngName, showAfter: false, cancellationToken))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Shows update.png, downloads the firmware and uploads it, returning true once the upload call
    /// finishes; installation then continues in the progress handler. Cancellation is rethrown,
    /// while every other exception becomes false.
    /// </summary>
    private async Task<bool> UpdateFirmware(BusyTagDevice device, Version version, CancellationToken cancellationToken)
    {
        // Only the true state is sent here; on failure, CheckForUpdateAndPrepare sends the false
        // state.
        Messenger.Send(new UpdateStateMessage(true));

        SetStatusMessage("Enabling update warning");

        EventHandler<UploadProgressArgs> onFileUploadProgress =
            CreateUpdateProgressHandler(device);
        try
        {
            if (!await SendDefaultFile(device, "update.png", showAfter: true, cancellationToken))
            {
                return false;
            }

            await Task.Delay(4000, cancellationToken: cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();

            // Force update light
            await device.SendRgbColorAsync(0, 0, 255);
            
            SetStatusMessage("Downloading latest firmware");
            cancellationToken.ThrowIfCancellationRequested();
            var downloaded =
                await FirmwareVersionClient.DownloadFirmware(version, cancellationToken: cancellationToken);
            
            cancellationToken.ThrowIfCancellationRequested();
            // update.png is deleted before the download result is checked, so it is removed
            // whether or not the download worked.
            await device.DeleteFile("update.png");
            
            if (!downloaded)
            {
                return false;
            }

            SetStatusMessage("Sending firmware to device");
            cancellationToken.ThrowIfCancellationRequested();
            // The handler is attached just before the firmware upload, so only that upload drives
            // the status text. The finally block detaches it, which does nothing if it was never
            // attached.
            device.FileUploadProgress += onFileUploadProgress;
            await device.SendNewFile(FirmwareVersionClient.DownloadPath);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception)
        {
            // Failed
            return false;
        }
        finally
        {
            device.FileUploadProgress -= onFileUploadProgress;
        }

        return true;
    }

    /// <summary>
    /// Copies an embedded image to the data folder, uploads it and optionally shows it.
    /// Cancellation and failures give false rather than an exception.
    /// </summary>
    public static async Task<bool> SendDefaultFile(
        BusyTagDevice device,
        string filename,
        bool showAfter,
        CancellationToken cancellationToken
        )
    {
        Directory.CreateDirectory(ApplicationDataPath);

        string filePath = Path.Combine(ApplicationDataPath, filename);

        // A missing resource still copies zero bytes and passes this check, since the copy then
        // returns 0 rather than null.
        if (!BusyTagImages.CopyImageFromResources(filename).HasValue)
        {
            return false;
        }

        if (cancellationToken.IsCancellationRequested) return false;
        if (!await SendFile(device, filePath, cancellationToken: cancellationToken)) return false;

        if (!showAfter)
        {
            return true;
        }

        try
        {
            cancellationToken.ThrowIfCancellationRequested();
            await device.ShowPictureAsync(Path.GetFileName(filePath));
            return true;
        }
        catch (Exception)
        {
            // ignored
        }

        return false;
    }

    /// <summary>
    /// Uploads the off image under the name temp.png, giving SendFile a placeholder to show.
    /// </summary>
    public static async Task<bool> SendTempFile(
        BusyTagDevice device, 
        CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(ApplicationDataPath);

        string tempFilePath = Path.Combine(ApplicationDataPath, "temp.png");

        if (BusyTagImages.CopyImageFromResources("off.png", tempFilePath) == null)
        {
            return false;
        }

        if (cancellationToken.IsCancellationRequested) return false;
        return await SendFile(device, tempFilePath, cancellationToken: cancellationToken);
    }

    public static async Task<bool> SendFile(BusyTagDevice device, string path, CancellationToken cancellationToken)
    {
        try
        {
            var currentImage = await device.GetCurrentImageNameAsync();
            Log.Debug(currentImage);
            var sameName = Path.GetFileNameWithoutExtension(currentImage) == Path.GetFileNameWithoutExtension(path);
            // Replacing the image on screen, such as sending red.png while red.gif is shown, first
            // switches the display to temp.png. The temp.png exception keeps SendTempFile's own
            // call into SendFile from recursing.
            if (sameName && currentImage != "temp.png")
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (!await SendTempFile(device, cancellationToken: cancellationToken))
                {
                    return false;
                }

                cancellationToken.ThrowIfCancellationRequested();
                await device.ShowPictureAsync("temp.png");
            }

            // A PNG upload removes any GIF with the same base name, so only the new PNG remains
            // under it; PrepareDevice counts either file as present.
            if (Path.GetExtension(path) == ".png")
            {
                var gifFilename = Path.GetFileNameWithoutExtension(path) + ".gif";
                cancellationToken.ThrowIfCancellationRequested();
                if (device.GetFileInfo(gifFilename) != null)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    await device.DeleteFile(gifFilename);
                }
            }

            cancellationToken.ThrowIfCancellationRequested();
            await device.SendNewFile(path);

            // After the image on screen is replaced, the new file is displayed and the placeholder
            // deleted. For example, with red.png showing, sending red.png ends with the new
            // red.png on screen and no temp.png left.
            if (!sameName)
            {
                return true;
            }

            cancellationToken.ThrowIfCancellationRequested();
            await device.ShowPictureAsync(Path.GetFileName(path));

            cancellationToken.ThrowIfCancellationRequested();
            await device.DeleteFile("temp.png");
            return true;
        }
        catch (Exception e)
        {
            // Every failure, cancellation included, is logged at debug level and reported as
            // false.
            Log.Debug(e, "Error sending file");
            return false;
        }
    }

    /// <summary>
    /// Builds the firmware-upload progress handler. It ignores other files, reports the percentage
    /// rounded to two places and, at 100%, starts installation on firmware above 0.8.
    /// </summary>
    private EventHandler<UploadProgressArgs> CreateUpdateProgressHandler(BusyTagDevice device)
    {
        return async (_, uploadProgressArgs) =>
        {
            if (uploadProgressArgs.FileName != "file_server.bin") return;
            SetStatusMessage(
                $"Sending firmware to device {Math.Round(uploadProgressArgs.ProgressLevel, 2)}%");
            if (Math.Abs(Math.Round(uploadProgressArgs.ProgressLevel, 2) - 100.0) < 0.005)
            {
                // Firmware 0.8 or older gets only the progress text, and nothing more is sent
                // after the upload.
                if (Math.Abs(device.FirmwareVersionFloat - 0.8) < 0.005 || device.FirmwareVersionFloat < 0.8)
                {
                    return;
                }

                Log.Debug("Device firmware uploaded, attempting to start install");

                // If the device is still writing, this waits until WritingInStorage reports false
                // or 30 seconds pass; either outcome goes on to the scan.
                if (device.IsWritingToStorage)
                {
                    var tcs = new TaskCompletionSource<bool>();

                    void handler(object s, bool isWriting)
                    {
                        if (!isWriting)
                        {
                            tcs.TrySetResult(true);
                        }
                    }

                    device.WritingInStorage += handler;

                    try
                    {
                        using var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
                        await using var registration = timeoutCts.Token.Register(() => tcs.TrySetResult(false));
                        await tcs.Task;
                    }
                    finally
                    {
                        // Always unsubscribe to prevent leaks
                        device.WritingInStorage -= handler;
                    }
                }

                // Rescans storage and then asks the device to show file_server.bin, the step
                // logged above as starting the install.
                await device.ActivateFileStorageScanAsync();
                await device.ShowPictureAsync("file_server.bin");
            }
        };
    }
}
