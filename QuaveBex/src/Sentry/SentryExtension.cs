using System;
using System.Collections.Generic;
using System.Reflection;
using Sentry;

namespace QuaveBex.Sentry
{
    public static class SentryExtension
    {
        /// <summary>
        /// Strips the wrappers that hide the real failure: a TargetInvocationException gives its
        /// inner exception, an AggregateException is flattened and gives its only inner exception,
        /// or stays an AggregateException (flattened) when it holds several.
        /// </summary>
        public static Exception UnpackException(Exception exception)
        {
            while (true)
            {
                switch (exception)
                {
                    case TargetInvocationException { InnerException: not null } invocation:
                        exception = invocation.InnerException;
                        continue;
                    case AggregateException aggregate:
                        var flattened = aggregate.Flatten();
                        if (flattened.InnerExceptions.Count != 1) return flattened;
                        exception = flattened.InnerExceptions[0];
                        continue;
                    default:
                        return exception;
                }
            }
        }

        /// <summary>
        /// Adds the exception's type and the method that threw it, so the same failure groups
        /// together whatever its message.
        /// </summary>
        public static void AddExceptionToFingerprint(List<string> fingerprint, Exception exception)
        {
            fingerprint.Add(exception.GetType().FullName ?? exception.GetType().Name);
            if (exception.TargetSite != null)
            {
                fingerprint.Add($"{exception.TargetSite.DeclaringType?.FullName}.{exception.TargetSite.Name}");
            }
        }

        public static void CaptureException(this Exception exception, SentryLevel level)
        {
            SentrySdk.CaptureException(exception, scope => scope.Level = level);
        }
    }
}
