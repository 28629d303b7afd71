using System;

namespace QuaveBex.toast
{
    /// <summary>
    /// The one toast manager the main window holds.
    /// </summary>
    public class ToastManager
    {
        private static readonly Lazy<ToastManager> LazyInstance = new(() => new ToastManager());

        public static ToastManager Instance => LazyInstance.Value;
    }
}
