/*
 * Delegate types for passing a WPF colour, the second with an active flag.
 */
using System.Windows.Media; // Color

namespace QuaveBex;

public delegate void ColorEventHandler(Color color);

public delegate void LuxCustomColorMediatorColorEventHandler(Color col, bool isActive);
