// Stand-in for BusyTag.Lib's BusyTagDevice and BusyTagManager, the BusyTag serial device library
// (not served by any registry here). Only the members the host calls. The stand-in has no serial
// driver: the manager finds no device and a device never connects, so every device command fails.
// The pattern members are virtual so that tests can stand a connected device in.
using BusyTag.Lib.Util;
using BusyTag.Lib.Util.DevEventArgs;

namespace BusyTag.Lib
{
    public class BusyTagManager
    {
        /// <summary>The serial ports a BusyTag answers on; the stand-in finds none.</summary>
        public Task<string[]> FindBusyTagDevice() => Task.FromResult(Array.Empty<string>());
    }

    public class BusyTagDevice(string portName)
    {
        public string PortName { get; } = portName;
        public virtual bool IsConnected { get; protected set; }
        public string FirmwareVersion { get; private set; } = "";
        public double FirmwareVersionFloat { get; private set; }
        public bool IsWritingToStorage { get; private set; }

        public event EventHandler<UploadProgressArgs>? FileUploadProgress;
        public event EventHandler<bool>? WritingInStorage;

        /// <summary>Opens the port; returns whether the device answered.</summary>
        public Task<bool> Connect() => Task.FromResult(IsConnected);

        public void Disconnect() => IsConnected = false;

        private InvalidOperationException NotConnected() => new($"BusyTag on {PortName} is not connected");

        public Task SendCustomCommandAsync(string command, int timeoutMs) => throw NotConnected();
        public Task SendRgbColorAsync(int red, int green, int blue) => throw NotConnected();
        public virtual Task SetNewCustomPattern(List<PatternLine> patternLines, bool playAfter, bool playForever) => throw NotConnected();
        public virtual Task PlayPatternAsync(bool play, int repeatCount) => throw NotConnected();
        public bool FileExistsInDeviceStorage(string fileName) => throw NotConnected();
        public FileStruct? GetFileInfo(string fileName) => throw NotConnected();
        public Task SendNewFile(string path) => throw NotConnected();
        public Task DeleteFile(string fileName) => throw NotConnected();
        public Task ShowPictureAsync(string fileName) => throw NotConnected();
        public Task<string> GetCurrentImageNameAsync() => throw NotConnected();
        public Task ActivateFileStorageScanAsync() => throw NotConnected();
        public Task FormatDiskAsync() => throw NotConnected();
        public Task SetDisplayBrightnessAsync(int brightness) => throw NotConnected();
    }
}

namespace BusyTag.Lib.Util.DevEventArgs
{
    public class UploadProgressArgs(string fileName, double progressLevel) : EventArgs
    {
        public string FileName { get; } = fileName;
        public double ProgressLevel { get; } = progressLevel;
    }
}
