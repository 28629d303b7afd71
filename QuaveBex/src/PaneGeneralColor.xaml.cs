/*
 * Drives a colour panel of preset SelectableLight toggles plus one custom toggle whose colour
 * comes from a hue slider. Picking a preset sends its colour at alpha 255, and picking the custom
 * toggle sends at alpha 253. Both report status, and they send analytics once
 * RestoreLightsFromSettings has run. Slider moves refresh the custom preview and park the colour
 * in sliderDelayedColor, which a 100 ms DispatcherTimer forwards to LuxCustomColorMediator, so a
 * drag sends at most one colour per tick. Incoming changes from LuxLight.OnLightSet and
 * LuxCustomColorMediator.OnColorSet reselect the matching toggle or move the slider. Flags managed
 * by FlagSetter stop the panel's own sends from re-entering these handlers.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using QuaveBex.analytics;
using QuaveBex.insights;

namespace QuaveBex;

/// <summary>
///     Interaction logic for PaneGeneralColor.xaml
/// </summary>
public partial class PaneGeneralColor : UserControl
{
    /// <summary>
    /// Not read anywhere.
    /// </summary>
    private const double MinBrightnessThreshold = 0.03;

    private object? FActiveColorEllipse;
    private bool disableSendingToDevice;

    private bool ignoreExternalLightChanges;
    private bool ignoreExternalCustomColorChanges;
    /// <summary>
    /// Raised while an inactive outside custom colour moves the slider, so the slider handler
    /// neither selects the custom toggle nor queues the colour for the timer.
    /// </summary>
    private bool doNotSelectCustomColorBySlider;

    private LuxPatterns patternsList;

    private DispatcherTimer sliderThrottlerDispatcherTimer;
    /// <summary>
    /// Latest slider colour awaiting the next tick; newer values overwrite older ones, so only the
    /// last colour of each 100 ms window is sent.
    /// </summary>
    private Color? sliderDelayedColor;

    /// <summary>
    /// Stays false until RestoreLightsFromSettings runs; until then the selection handlers skip
    /// analytics events.
    /// </summary>
    private bool _analyticsReady;

    public PaneGeneralColor()
    {
        InitializeComponent();
        SliderCustomColor.ValueChanged += SliderCustomColor_ValueChanged;
        // Fills the custom toggle's brushes from the slider's starting colour, so its SendBrush
        // exists before any incoming colour is compared with it.
        PreviewSliders();

        LuxLight.OnLightSet += OnLightSetEvent;
        LuxCustomColorMediator.OnColorSet += OnCustomColorChangedExternallyEvent;

        patternsList = new LuxPatterns();
        lbPatterns.ItemsSource = patternsList;

        sliderThrottlerDispatcherTimer = new DispatcherTimer();
        sliderThrottlerDispatcherTimer.Tick += sliderThrottlerDispatcherTimer_Tick;
        // The timer runs for the panel's lifetime; ticks with no pending colour do nothing.
        sliderThrottlerDispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
        sliderThrottlerDispatcherTimer.Start();
    }

    private void sliderThrottlerDispatcherTimer_Tick(object? sender, EventArgs e)
    {
        if (sliderDelayedColor.HasValue)
        {
            var color = sliderDelayedColor.Value;
            sliderDelayedColor = null;

            // Both flags are raised so that OnColorSet or OnLightSet callbacks fired during this
            // send are ignored by this panel; each is restored to its prior value.
            var oldIgnoreCustomColor = FlagSetter.Start(ref ignoreExternalCustomColorChanges);
            var oldIgnoreLight = FlagSetter.Start(ref ignoreExternalLightChanges);
            try
            {
                LuxCustomColorMediator.SetCustomColor(color, true);
            }
            finally
            {
                FlagSetter.End(ref ignoreExternalCustomColorChanges, oldIgnoreCustomColor);
                FlagSetter.End(ref ignoreExternalLightChanges, oldIgnoreLight);
            }
        }
    }

    private void OnCustomColorChangedExternallyEvent(Color col, bool isActive)
    {
        if (ignoreExternalCustomColorChanges)
        {
            return;
        }

        // Only the hue reaches the slider; the saturation and value outputs are not used.
        ColorUtilities.ColorToHSV(col, out var colorHue, out var colorSaturation, out var colorValue);

        // Blocks SetLuxaforColor while the slider moves to match the outside colour.
        var old = FlagSetter.Start(ref disableSendingToDevice);
        try
        {
            // For an inactive colour, the flag makes the slider handler update the preview and
            // hand the colour straight to the mediator without selecting the custom toggle;
            // finally clears it again.
            if (!isActive)
            {
                doNotSelectCustomColorBySlider = true;
            }

            try
            {
                // ValueChanged fires only if the hue actually differs, so an unchanged hue ends
                // the update here.
                SliderCustomColor.Value = colorHue;
            }
            finally
            {
                if (!isActive)
                {
                    doNotSelectCustomColorBySlider = false;
                }
            }
        }
        finally
        {
            FlagSetter.End(ref disableSendingToDevice, old);
        }
    }

    private void OnLightSetEvent(Color col)
    {
        if (ignoreExternalLightChanges)
        {
            return;
        }

        var toggles = wrapPanelLights.GetChildrenOfType<SelectableLight>();

        var lightToggleFound = false;
        foreach (SelectableLight light in toggles)
        {
            if (light.SendBrush != null && ((SolidColorBrush)light.SendBrush).Color == col)
            {
                ShowSelectedLight(light);
                lightToggleFound = true;

                break;
            }
        }

        //custom color... explicit switching to this light
        if ((!lightToggleFound) && (ellipseCustom.SendBrush != null) &&
             ((SolidColorBrush)ellipseCustom.SendBrush).Color == col)
        {
            ShowSelectedLight(ellipseCustom);
            lightToggleFound = true;
        }

        if (!lightToggleFound)
        {
            if (FActiveColorEllipse != null)
            {
                ((SelectableLight)FActiveColorEllipse).Selected = false;
                FActiveColorEllipse = null;
            }
        }
    }

    private bool SetLuxaforColor(byte r, byte g, byte b, bool custom)
    {
        if (disableSendingToDevice)
        {
            return false;
        }

        var old = FlagSetter.Start(ref ignoreExternalLightChanges);
        try
        {
            // Custom picks use alpha 253 (0xfd), the same alpha PreviewSliders puts on the custom
            // send brush. When the colour returns through OnLightSet, it then matches the custom
            // toggle and not a preset, so red leaves as #FDFF0000 instead of #FFFF0000.
            LuxLight.SetSolidColor(Color.FromArgb(custom ? (byte)253 : (byte)255, r, g, b), true, false);
        }
        finally
        {
            FlagSetter.End(ref ignoreExternalLightChanges, old);
        }

        return true;
    }


    private void SelectableLight_WasSelected(object? sender, EventArgs e)
    {
        if (sender is not SelectableLight light)
        {
            return;
        }

        var color = ShowSelectedLight(sender);
        SetLuxaforColor(color.R, color.G, color.B, false);

        // external API calls
        InsightsClient.Instance.SetPresence(light.Status);

        if (_analyticsReady)
        {
            AnalyticsClient.Instance.FireAndForgetSendEvent("/general/solid-color",
                "solid-color-selected-light",
                new SolidColorChangedDto { Color = color.ToString().Remove(1, 2) });
        }
    }


    private void CustomSelectableLight_WasSelected(object? sender, EventArgs e)
    {
        if (sender is not SelectableLight light)
        {
            return;
        }

        var color = ShowSelectedLight(sender);
        SetLuxaforColor(color.R, color.G, color.B, true);

        InsightsClient.Instance.SetPresence(light.Status);

        if (_analyticsReady)
        {
            AnalyticsClient.Instance.FireAndForgetSendEvent("/general/solid-color",
                "solid-color-selected-light",
                new SolidColorChangedDto { Color = "custom" });
        }
    }


    public Color ShowSelectedLight(object? sender)
    {
        var old = FlagSetter.Start(ref disableSendingToDevice);
        try
        {
            if (sender != FActiveColorEllipse)
            {
                SetSelectedSelectableLight((SelectableLight)sender!);
            }

            var sbrush = (SolidColorBrush)((SelectableLight)FActiveColorEllipse!).SendBrush!;
            var bbrush = (SolidColorBrush)((SelectableLight)FActiveColorEllipse).FillBrush!;
            return sbrush != null ? sbrush.Color : bbrush.Color;
        }
        finally
        {
            FlagSetter.End(ref disableSendingToDevice, old);
        }
    }

    public void RestoreLightsFromSettings()
    {
        LuxCustomColorMediator.SetCustomColor(LuxSettings.CustomColor, false);
        LuxLight.SetSolidColor(LuxSettings.SelectedColor, true, true);

        // Raised only after both restores, so handlers reached during these two calls send no
        // analytics.
        _analyticsReady = true;
    }

    /// <summary>
    /// Without a colour, reports the selected toggle's presence. With a colour, selects the toggle
    /// that sends it, as a click would.
    /// </summary>
    public void SetCurrentPresence(Microsoft.Maui.Graphics.Color? color)
    {
        if (color == null)
        {
            if (FActiveColorEllipse is SelectableLight selected)
            {
                InsightsClient.Instance.SetPresence(selected.Status);
            }

            return;
        }

        // Matching is exact, alpha included, and covers only the preset toggles; if no preset
        // matches, nothing happens.
        var col = color.ToMediaColor();
        foreach (SelectableLight light in wrapPanelLights.GetChildrenOfType<SelectableLight>())
        {
            if (light.SendBrush != null && ((SolidColorBrush)light.SendBrush).Color == col)
            {
                // Goes through the click handler, so the colour is sent, presence is set and
                // analytics are fired just as for a user pick.
                SelectableLight_WasSelected(light, EventArgs.Empty);
                return;
            }
        }
    }


    private void SetSelectedSelectableLight(SelectableLight newSelection)
    {
        if (FActiveColorEllipse == newSelection)
        {
            return;
        }

        if (FActiveColorEllipse != null)
        {
            ((SelectableLight)FActiveColorEllipse).Selected = false;
        }

        FActiveColorEllipse = newSelection;
        ((SelectableLight)FActiveColorEllipse).Selected = true;
    }

    private void SliderCustomColor_ValueChanged(
        object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        // Changes whose old value is NaN are skipped entirely: no preview, selection or send.
        if (!double.IsNaN(e.OldValue))
        {
            PreviewSliders();
            if (!doNotSelectCustomColorBySlider)
            {
                SetSelectedSelectableLight(ellipseCustom);
            }

            var newColor = ((SolidColorBrush)ellipseCustom.SendBrush!).Color;

            var oldIgnoreCustomColor = FlagSetter.Start(ref ignoreExternalCustomColorChanges);
            var oldIgnoreLight = FlagSetter.Start(ref ignoreExternalLightChanges);
            try
            {
                if (!doNotSelectCustomColorBySlider)
                {
                    sliderDelayedColor = newColor;
                }
                else
                {
                    // The flag is true on this branch, so the second argument is always false.
                    LuxCustomColorMediator.SetCustomColor(newColor, !doNotSelectCustomColorBySlider);
                }
            }
            finally
            {
                FlagSetter.End(ref ignoreExternalCustomColorChanges, oldIgnoreCustomColor);
                FlagSetter.End(ref ignoreExternalLightChanges, oldIgnoreLight);
            }
        }
    }

    private void PreviewSliders()
    {
        var color = SliderCustomColor.SelectedColor;
        ((SolidColorBrush)ellipseCustom.FillBrush!).Color = color;
        // Created on first use, so later code can always cast the send brush to SolidColorBrush.
        if (ellipseCustom.SendBrush == null)
        {
            ellipseCustom.SendBrush = new SolidColorBrush();
        }

        // The send colour carries the custom alpha 0xfd that LuxCustomColorMediator gives every
        // custom colour, so a custom colour set elsewhere matches this toggle.
        ((SolidColorBrush)ellipseCustom.SendBrush).Color = Color.FromArgb(0xfd, color.R, color.G, color.B);
    }
}
