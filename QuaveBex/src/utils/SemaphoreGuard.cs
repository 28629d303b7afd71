/*
 * Holds one SemaphoreSlim slot for as long as a guard is alive. The sync guard waits in its
 * constructor and the async guard waits in AcquireAsync; both release the slot on Dispose.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace QuaveBex.utils;

public class SemaphoreGuard : IDisposable
{
    private readonly SemaphoreSlim _semaphore;
    /// <summary>
    /// Makes Dispose idempotent, so each guard releases at most one slot.
    /// </summary>
    private bool _disposed;

    public SemaphoreGuard(SemaphoreSlim semaphore)
    {
        _semaphore = semaphore;
        _semaphore.Wait();
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        _semaphore.Release();
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Releases the slot if the guard is collected without having been disposed.
    /// </summary>
    ~SemaphoreGuard()
    {
        Dispose();
    }
}

public class SemaphoreGuardAsync : IDisposable
{
    private readonly SemaphoreSlim _semaphore;
    private bool _disposed;

    private SemaphoreGuardAsync(SemaphoreSlim semaphore)
    {
        _semaphore = semaphore;
    }

    /// <summary>
    /// The constructor is private, so an async guard can only be obtained once the wait has
    /// completed.
    /// </summary>
    public static async Task<SemaphoreGuardAsync> AcquireAsync(SemaphoreSlim semaphore)
    {
        await semaphore.WaitAsync();

        return new SemaphoreGuardAsync(semaphore);
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        _semaphore.Release();
        GC.SuppressFinalize(this);
    }

    ~SemaphoreGuardAsync()
    {
        Dispose();
    }
}
