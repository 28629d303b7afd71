/*
 * Keeps the light's color state and turns color and pattern requests into LuxControl calls.
 * LastColor is the last unbrightened color that SetLight actually sent, and it is used to skip
 * repeated sends. LastColorSolid is the chosen solid color, and CurrentColorSolid is updated by
 * most sends. Most sends scale the color by the stored brightness first. SetLight also triggers
 * the outgoing webhook. PlayPattern picks a sequence, blink or wave by ID range and marks the
 * controller as playing.
 */
using HandyControl.Controls;
using LuxaforSharp;
using Serilog;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media; // Color

namespace QuaveBex;

internal static class LuxLight
{
    /// <summary>
    /// Transparent means nothing has been sent yet, or ForgetLastColor was called. While it holds,
    /// LightToDevice and LightToDeviceAsync send nothing.
    /// </summary>
    public static Color LastColor = System.Windows.Media.Colors.Transparent;
    public static Color CurrentColorSolid = LuxSettings.DefaultSelectedColor;
    public static Color LastColorSolid = LuxSettings.DefaultSelectedColor;
    /// <summary>
    /// Brightness is read once from the saved settings at type initialisation; later changes go
    /// through the Brightness property.
    /// </summary>
    static double FBrightness = LuxSettings.Brightness;
    public static event ColorEventHandler? OnLightSet;

    static MainWindow? MainForm
    {
        get
        {
            return (MainWindow?)Application.Current.MainWindow;
        }
    }

    /// <summary>
    /// Only the HSV value is scaled; hue and saturation are kept. For example, a brightness of 0.5
    /// halves the value, so pure red comes back as a darker red.
    /// </summary>
    private static Color BrightenColor(Color col, double brightness)
    {
        ColorUtilities.ColorToHSV(col, out var hue, out var sat, out var val);
        val *= brightness;
        return ColorUtilities.ColorFromHSV(hue, sat, val);
    }

    public static Color BrightenColor(Color col)
    {
        return BrightenColor(col, FBrightness);
    }

    /// <summary>
    /// OnLightSet fires with the unbrightened color before any send. LastColorSolid is updated even
    /// when SetLight skips the device.
    /// </summary>
    public static void SetSolidColor(Color col, bool sendToDevice = true, bool forceSend = false)
    {
        OnLightSet?.Invoke(col);
        col = SetLight(col, sendToDevice, forceSend);
        LastColorSolid = col;
    }

    /// <summary>
    /// Without forceSend, the call returns early when sendToDevice is false or when col equals
    /// LastColor. forceSend overrides both checks. The device gets the brightened color, but
    /// LastColor stores col as given, so the next comparison is made between unbrightened colors.
    /// The webhook is called only when a send happened.
    /// </summary>
    public static Color SetLight(Color col, bool sendToDevice = true, bool forceSend = false)
    {
        if (!forceSend)
        {
            if (!sendToDevice || LastColor == col) return col;
        }
        CurrentColorSolid = col;
        LuxControl.Instance.SetColor(LedTarget.All, BrightenColor(col), true);
        LastColor = col;
        OutboundApiCall(col);
        return col;
    }

    // calls outgoing webhook on the UI thread
    private static void OutboundApiCall(Color color)
    {
        // Invoke runs the block on the application's UI thread and waits for it to finish, because
        // it reads the main window's controls.
        Application.Current.Dispatcher.Invoke(() =>
        {
            if (LuxSettings.OutgoingWebhookUrl == "")
            {
                return; // nothing to call
            }
            if (MainForm!.PageGeneral.Plugins == null)
            {
                return;
            }
            PluginsList list = MainForm!.PageGeneral.Plugins;
            string presence_reason;
            if (list.ActivePlugin != null)
            {
                presence_reason = list.ActivePlugin.Name;
            }
            else
            {
                // With no active plugin, the reason reported to the webhook is the name of the
                // solid-color list item.
                presence_reason = MainForm!.PageGeneral.liSolidColor.Name;
            }

            // Color.ToString gives "#AARRGGBB", and Remove(1, 2) drops the alpha byte; for
            // example, #FDFF0000 becomes #FF0000.
            LuxWebApi.CallOutboundApi(
                color.ToString()!.Remove(1, 2),
                presence_reason,
                MainForm!.PageGeneral.Plugins.ExtraWebhookParams
            );
        });
    }

    /// <summary>
    /// This uses the same send condition as SetLight but never updates LastColor and never calls
    /// the webhook. It passes false where SetLight passes true.
    /// </summary>
    private static async Task SetLightAsync(Color col, bool sendToDevice = true, bool forceSend = false)
    {
        if (forceSend || (sendToDevice && LastColor != col))
        {
            CurrentColorSolid = col;
            await LuxControl.Instance.SetColorTask(LedTarget.All, BrightenColor(col), false).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// This ignores the user's brightness and sends the color at brightness 1.
    /// </summary>
    private static async Task SetLightInMaxBrightnessAsync(Color col, bool sendToDevice = true, bool forceSend = false)
    {
        if (forceSend || (sendToDevice && LastColor != col))
        {
            CurrentColorSolid = col;
            await LuxControl.Instance.SetColorTask(LedTarget.All, BrightenColor(col, 1), false).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// This sends plain black without touching LastColor or LastColorSolid, so LightToDevice or
    /// RestoreSolidColorToDevice can bring the earlier color back later.
    /// </summary>
    public static void SwitchOffTemporary()
    {
        CurrentColorSolid = System.Windows.Media.Colors.Black;
        LuxControl.Instance.SetColor(LedTarget.All, Color.FromArgb(0xff, 0x00, 0x00, 0x00), true);
    }

    public static async Task SwitchOffTemporaryAsync()
    {
        CurrentColorSolid = System.Windows.Media.Colors.Black;
        await LuxControl.Instance.SetColorTask(LedTarget.All, Color.FromArgb(0xff, 0x00, 0x00, 0x00), true);
    }

    public static void RestoreSolidColorToDevice()
    {
        SetLight(LastColorSolid);
    }

    /// <summary>
    /// This resends LastColor even when it is unchanged, because it bypasses SetLight's duplicate
    /// check.
    /// </summary>
    public static void LightToDevice(bool affectBusyTag = true)
    {
        if (LastColor != System.Windows.Media.Colors.Transparent)
        {
            CurrentColorSolid = LastColor;
            LuxControl.Instance.SetColor(LedTarget.All, BrightenColor(LastColor), affectBusyTag);
        }
    }

    public static async Task<bool> LightToDeviceAsync()
    {
        if (LastColor != System.Windows.Media.Colors.Transparent)
        {
            return await LuxControl.Instance.SetColorTask(LedTarget.All, BrightenColor(LastColor), true);
        }
        return false;
    }

    /// <summary>
    /// IDs below 100 are sequences, IDs 100–199 and 1001 are blinks, and all other IDs are waves.
    /// When times is 0, the pattern's PlayTimes is used; the byte cast keeps only the low 8 bits,
    /// so 300 would become 44.
    /// </summary>
    public static async Task<bool> PlayPattern(LuxPattern pattern, byte times = 0)
    {
        if (times == 0)
        {
            times = (byte)pattern.PlayTimes;
        }
        if (pattern.ID < 100)
        {
            // sequence
            PatternType patternType = PatternType.TrafficLights;
            switch (pattern.ID)
            {
                case 5:
                    patternType = PatternType.Police;
                    break;
                case 2:
                    patternType = PatternType.Random1;
                    break;
                case 3:
                    patternType = PatternType.Random2;
                    break;
                case 4:
                    patternType = PatternType.Random3;
                    break;
                case 6:
                    patternType = PatternType.Random4;
                    break;
                case 7:
                    patternType = PatternType.Random5;
                    break;
                case 8:
                    patternType = PatternType.Rainbow;
                    break;
            }
            // IsPlayingPattern is set before each play task starts. LuxDeviceMonitor reads it
            // after a pattern ends to decide whether to resend the color.
            LuxControl.Instance.IsPlayingPattern = true;
            return await LuxControl.Instance.PlayPatternTask(patternType, times).ConfigureAwait(false);
        }
        else if ((pattern.ID < 200) || (pattern.ID == 1001))
        {
            // blink - the special case (1001) is the busy tag flashing
            Color col = Colors.Red;
            byte speed = 10;
            bool generateBusyTagFlashes = false;
            switch (pattern.ID)
            {
                case 101:
                    col = Colors.Red;
                    break;
                case 102:
                    col = Colors.Lime;
                    break;
                case 103:
                    col = Colors.Blue;
                    break;
                case 104:
                    col = Colors.White;
                    break;
                case 105:
                    col = Colors.Yellow;
                    break;
                case 106:
                    col = Colors.Magenta;
                    break;
                case 107:
                    col = Colors.Cyan;
                    break;
                case 1001:
                    // this is the special busy tag flashes
                    generateBusyTagFlashes = true;
                    col = BrightenColor(Colors.Red);
                    byte colorIntensity = col.R;
                    if (colorIntensity > 0)
                    {
                        // Integer math: 0xff / intensity * 20, capped at 255. For example, R=255
                        // or R=128 gives 1*20=20, R=50 gives 5*20=100, and R=10 gives 500, which
                        // is capped to 255. An intensity of 0 keeps the speed at 10.
                        speed = (byte)Math.Min(0xff, 0xff / colorIntensity * 20);
                    }
                    col.A = 0xfe;
                    // switch to solid red before we finally blink to red in this case
                    await SetLightAsync(Colors.Red, true, true).ConfigureAwait(false);
                    await Task.Delay(50).ConfigureAwait(false);
                    break;
            }
            // Every blink color is sent with alpha 0xfe, whichever case was taken.
            col.A = 0xfe;
            LuxControl.Instance.IsPlayingPattern = true;
            return await LuxControl.Instance.PlayBlinkTask(col, speed, times, generateBusyTagFlashes).ConfigureAwait(false);
        }
        else
        {
            Color maxColor = Colors.White;
            Color minColor = Colors.Red;
            WaveType wavetype = WaveType.Sine;
            byte speed = 5;
            switch (pattern.ID)
            {
                case 201:
                    maxColor = Colors.Cyan;
                    minColor = Colors.Blue;
                    break;
                case 202:
                    maxColor = Colors.Blue;
                    minColor = Colors.White;
                    break;
                case 203:
                    maxColor = Colors.Magenta;
                    minColor = Colors.Lime;
                    wavetype = WaveType.Triangle;
                    break;
            }
            // This is called before the wave's first color is sent to the device.
            LuxControl.Instance.IgnoreAllPatternEndedSignals(200);
            maxColor.A = 0xfe;
            minColor.A = 0xfe;
            // The wave call receives only minColor, so maxColor is first sent as a solid at full
            // brightness, followed by a 50 ms pause.
            await SetLightInMaxBrightnessAsync(maxColor, true, true).ConfigureAwait(false);
            await Task.Delay(50).ConfigureAwait(false);
            LuxControl.Instance.IsPlayingPattern = true;
            return await LuxControl.Instance.PlayWaveTask(wavetype, minColor, speed, times).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// After this call, the next SetLight sends any color except Transparent, and LightToDevice
    /// does nothing until a color is set again.
    /// </summary>
    public static void ForgetLastColor()
    {
        LastColor = Colors.Transparent;
    }

    public static Color SelectedSolidColor
    {
        get { return LastColorSolid; }
    }

    /// <summary>
    /// Setting this only stores the value; it takes effect on the next send.
    /// </summary>
    public static double Brightness
    {
        get { return FBrightness; }
        set { FBrightness = value; }
    }
}
