/*
 * Stores the last custom color with its alpha forced to 0xfd, shows it as the solid light when
 * isActive is set, and then raises OnColorSet.
 */
using System.Windows.Media; // Color

namespace QuaveBex;

internal static class LuxCustomColorMediator
{
    public static event LuxCustomColorMediatorColorEventHandler? OnColorSet;

    private static Color LastColor;

    public static Color CustomColor => LastColor;

    public static void SetCustomColor(Color col, bool isActive)
    {
        col.A = 0xfd;
        LastColor = col;
        if (isActive)
        {
            LuxLight.SetSolidColor(col);
        }
        OnColorSet?.Invoke(col, isActive);
    }
}
