/*
 * Wraps a SemaphoreSlim wait in a disposable guard for use with using. Guard blocks while waiting,
 * and GuardAsync awaits the slot.
 */
using System.Threading;
using System.Threading.Tasks;

namespace QuaveBex.utils;

public static class SemaphoreExtensions
{
    public static SemaphoreGuard Guard(this SemaphoreSlim semaphore)
    {
        return new SemaphoreGuard(semaphore);
    }

    public static async Task<SemaphoreGuardAsync> GuardAsync(this SemaphoreSlim semaphore)
    {
        return await SemaphoreGuardAsync.AcquireAsync(semaphore);
    }
}
