namespace QuaveBex;

/// <summary>
/// What a ColorSlider's track shows: the hue spectrum or a black-to-white brightness ramp.
/// </summary>
public enum ColorSliderModes
{
    Spectrum,
    Brightness,
}
