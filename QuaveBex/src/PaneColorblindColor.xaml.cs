/*
 * Keeps a panel of SelectableLight toggles in step with the light colour. A click runs
 * SelectableLight_WasSelected, which marks the toggle via ShowSelectedLight, sends its colour
 * through LuxLight.SetSolidColor and reports its status and colour. Colours arriving through
 * LuxLight.OnLightSet reselect the matching toggle or clear the selection. Two flags managed by
 * FlagSetter keep the send and its echo from feeding each other.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;

namespace QuaveBex;

/// <summary>
///     Interaction logic for PaneColorblindColor.xaml
/// </summary>
public partial class PaneColorblindColor : UserControl
{
    /// <summary>
    /// The selected toggle, stored as object and cast to SelectableLight at each use; null when no
    /// toggle matches the current light colour.
    /// </summary>
    private object? FActiveColorEllipse;
    private bool disableSendingToDevice;

    private bool ignoreExternalLightChanges;

    private LuxPatterns patternsList;

    public PaneColorblindColor()
    {
        InitializeComponent();

        LuxLight.OnLightSet += OnLightSetEvent;

        patternsList = new LuxPatterns();
        // Remove unsupported patterns for colorblind support colors
        patternsList.Remove(patternsList.GetPatternById(8));
        patternsList.Remove(patternsList.GetPatternById(101));
        patternsList.Remove(patternsList.GetPatternById(102));
        patternsList.Remove(patternsList.GetPatternById(103));
        patternsList.Remove(patternsList.GetPatternById(105));
        patternsList.Remove(patternsList.GetPatternById(106));
        patternsList.Remove(patternsList.GetPatternById(107));
        patternsList.Remove(patternsList.GetPatternById(201));
        patternsList.Remove(patternsList.GetPatternById(203));
        lbPatterns.ItemsSource = patternsList;
    }

    private void OnLightSetEvent(Color col)
    {
        // Raised by SetLuxaforColor while it sends, so the panel's own colour change does not
        // rerun the matching below.
        if (ignoreExternalLightChanges)
        {
            return;
        }

        var toggles = wrapPanelLights.GetChildrenOfType<SelectableLight>();

        var lightToggleFound = false;
        foreach (SelectableLight light in toggles)
        {
            // Exact Color equality, alpha included; the first matching toggle enumerated wins.
            if (light.SendBrush != null && ((SolidColorBrush)light.SendBrush).Color == col)
            {
                ShowSelectedLight(light);
                lightToggleFound = true;

                break;
            }
        }

        if (!lightToggleFound)
        {
            // No toggle sends this colour, so the old selection is cleared instead of showing a
            // stale one.
            if (FActiveColorEllipse != null)
            {
                ((SelectableLight)FActiveColorEllipse).Selected = false;
                FActiveColorEllipse = null;
            }
        }
    }

    private bool SetLuxaforColor(byte r, byte g, byte b)
    {
        // Raised by ShowSelectedLight, so a send attempted while a selection is only being shown
        // is dropped and reports false.
        if (disableSendingToDevice)
        {
            return false;
        }

        // Start returns the prior flag value, which End restores in finally even if the send
        // throws.
        var old = FlagSetter.Start(ref ignoreExternalLightChanges);
        try
        {
            LuxLight.SetSolidColor(Color.FromRgb(r, g, b), true, false);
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
        SetLuxaforColor(color.R, color.G, color.B);

        // external API calls
        insights.InsightsClient.Instance.SetPresence(light.Status);
        // Color.ToString gives #AARRGGBB, and Remove(1, 2) drops the alpha pair, so #FFFF0000 is
        // reported as #FF0000.
        analytics.AnalyticsClient.Instance.FireAndForgetSendEvent("/general/colorblind",
            "colorblind-selected-light",
            new analytics.SolidColorChangedDto { Color = color.ToString().Remove(1, 2) });
    }


    /// <summary>
    /// Reports the selected toggle's presence.
    /// </summary>
    public void SetCurrentPresence()
    {
        if (FActiveColorEllipse is SelectableLight selected)
        {
            insights.InsightsClient.Instance.SetPresence(selected.Status);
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

            // Reads from the now-active toggle: the send brush's colour, or the fill brush's
            // colour when the send brush is null.
            var sbrush = (SolidColorBrush)((SelectableLight)FActiveColorEllipse!).SendBrush!;
            var bbrush = (SolidColorBrush)((SelectableLight)FActiveColorEllipse).FillBrush!;
            return sbrush != null ? sbrush.Color : bbrush.Color;
        }
        finally
        {
            FlagSetter.End(ref disableSendingToDevice, old);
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
}
