/*
 * Saves and restores a window's position as XML text through the Win32 Get/SetWindowPlacement
 * calls. GetPlacement reads the struct and serialises it. SetPlacement parses the text, repairs
 * the fields Win32 checks, turns a minimised state into a normal one and applies the result. One
 * static serializer and encoding serve both directions.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace QuaveBex
{
    public static class WindowPlacement
    {
        private static Encoding encoding = new UTF8Encoding();
        private static XmlSerializer serializer = new XmlSerializer(typeof(WINDOWPLACEMENT));

        public static void SetPlacement(IntPtr windowHandle, string placementXml)
        {
            // Null or empty text leaves the window as it is.
            if (string.IsNullOrEmpty(placementXml))
            {
                return;
            }

            byte[] xmlBytes = encoding.GetBytes(placementXml);

            try
            {
                WINDOWPLACEMENT placement;
                using (MemoryStream memoryStream = new MemoryStream(xmlBytes))
                {
                    // XmlSerializer reports malformed input as InvalidOperationException, which
                    // the catch below swallows.
                    placement = (WINDOWPLACEMENT)serializer.Deserialize(memoryStream);
                }

                // Win32 requires length to equal the struct size, 44 bytes here. It is set from
                // the struct itself, so a stored value never matters.
                placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
                placement.flags = 0;
                // A window saved minimised (2) reopens as normal (1); other show states pass
                // through.
                placement.showCmd = (placement.showCmd == SW_SHOWMINIMIZED ? SW_SHOWNORMAL : placement.showCmd);
                SetWindowPlacement(windowHandle, ref placement);
            }
            catch (InvalidOperationException)
            {
                // Parsing placement XML failed. Fail silently.
            }
        }

        public static string GetPlacement(IntPtr windowHandle)
        {
            WINDOWPLACEMENT placement = new WINDOWPLACEMENT();
            // The result of the call is not checked, so on failure the zeroed struct is
            // serialised.
            GetWindowPlacement(windowHandle, out placement);

            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8))
                {
                    serializer.Serialize(xmlTextWriter, placement);
                    // The bytes are read back while the writer is still open, then decoded with
                    // the shared UTF-8 encoding.
                    byte[] xmlBytes = memoryStream.ToArray();
                    return encoding.GetString(xmlBytes);
                }
            }
        }

        [DllImport("user32.dll")]
        private static extern bool SetWindowPlacement(
            IntPtr hWnd,
            [In] ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;
    }

    /// <summary>
    /// The Win32 WINDOWPLACEMENT layout; public fields so it serialises to XML.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPLACEMENT
    {
        /// <summary>
        /// The field order matches the Win32 layout, and the sequential layout keeps it for
        /// marshalling.
        /// </summary>
        public int length;
        public int flags;
        public int showCmd;
        public POINT minPosition;
        public POINT maxPosition;
        public RECT normalPosition;
    }
}
