/*
 * Event arguments carrying an LED bit value and a colour string.
 */
using System;
using System.Drawing;

namespace BusyTag.Lib.Util
{
    public class LedArgs : EventArgs
    {
        public int LedBits;
        public string Color;
    }
}
