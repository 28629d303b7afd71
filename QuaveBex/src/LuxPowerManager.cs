/*
 * The static constructor subscribes to system power events. On suspend the light is switched off
 * while its color is kept, and on resume the last color is sent again.
 */
using Microsoft.Win32;

namespace QuaveBex;

internal class LuxPowerManager
{
    static void OnPowerChange(object s, PowerModeChangedEventArgs e)
    {
        switch (e.Mode)
        {
            case PowerModes.Resume:
                LuxLight.LightToDevice(true);
                break;
            case PowerModes.Suspend:
                LuxLight.SwitchOffTemporary();
                break;
        }
    }

    static LuxPowerManager()
    {
        SystemEvents.PowerModeChanged += OnPowerChange;
    }
}
