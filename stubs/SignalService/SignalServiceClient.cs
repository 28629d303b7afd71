// Stand-in for the client of the vendor's Signal service, through which Signal devices are linked
// and driven (the code names no address or protocol for it). A plain stand-in that lets the host
// run: the service holds no linked device, so a share code links nothing and no colour is taken.
using System.Net.Http;

namespace SignalService
{
    public record SignalDeviceInfo(string Id, bool Connected);

    public class SignalServiceClient(HttpClient httpClient)
    {
        public Task<IReadOnlyList<SignalDeviceInfo>> GetDevicesAsync() =>
            Task.FromResult<IReadOnlyList<SignalDeviceInfo>>([]);

        /// <summary>Links the devices a share code grants; returns whether the code was taken.</summary>
        public Task<bool> ImportShareCodeAsync(string code) => Task.FromResult(false);

        public Task<bool> RemoveDeviceAsync(string id) => Task.FromResult(false);

        public Task<bool> SetColorAsync(string id, byte red, byte green, byte blue) => Task.FromResult(false);
    }
}
