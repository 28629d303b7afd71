using System;
using System.Runtime.InteropServices;

namespace QuaveBex
{
    /// <summary>
    /// Used for handling saving flags that should only be set once.
    /// </summary>
    /// <remarks>
    /// Used in situations where it would be useful to not have
    /// try-finally blocks, such as lambdas.
    /// </remarks>
    static class FlagSetter
    {
        /// <summary>
        /// Returns the old value so End can restore it, letting nested users leave an outer true
        /// flag untouched.
        /// </summary>
        public static bool Start(ref bool flag)
        {
            bool orig = flag;
            flag = true;
            return orig;
        }

        public static void End(ref bool flag, bool restore_val)
        {
            flag = restore_val;
        }
    }

    /// <summary>
    /// Sequential layout matches the Win32 RECT and POINT layout for interop.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [Serializable]
    public struct RECT
    {
        public int Left, Top, Right, Bottom;

        public RECT(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    [Serializable]
    public struct POINT
    {
        public int X;
        public int Y;

        public POINT(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
