/*
 * Starts a task without awaiting it and attaches a continuation that rethrows the task's
 * AggregateException if it faults.
 */
using System;
using System.Threading.Tasks;

namespace QuaveBex.utils;

public static class TaskExtensions
{
    public static void Forget(this Task task)
    {
        Task.Run(() => task).ContinueWith(t =>
        {
            if (t.IsFaulted && t.Exception != null)
            {
                throw t.Exception;
            }
        });
    }
}
