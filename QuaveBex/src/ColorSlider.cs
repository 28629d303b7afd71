/*
 * Provides a slider whose value picks a colour, with a track painted either as a hue spectrum or
 * as a black-to-white ramp, depending on Mode. OnApplyTemplate fetches the PART_Spectrum rectangle
 * and fills it with a gradient built by CreateSpectrum or CreateBrightness. It then pushes the
 * current Value through OnValueChanged, so SelectedColor is set before the thumb first moves. Each
 * later value change recomputes SelectedColor through ColorUtilities.ColorFromHSV.
 */
using LuxaforSharp;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;

namespace QuaveBex
{
    public class ColorSlider : Slider
    {
        private LinearGradientBrush _pickerBrush;
        private Rectangle _spectrumDisplay;
        /// <summary>
        /// Output colour, written by OnValueChanged. It stays transparent until the template is
        /// applied or Value changes.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(Color), typeof(ColorSlider),
            new PropertyMetadata(Colors.Transparent));

        /// <summary>
        /// Read only in OnApplyTemplate, so it must be set before the template is applied; changing
        /// it later does not repaint the track.
        /// </summary>
        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register("Mode", typeof(ColorSliderModes), typeof(ColorSlider),
                new PropertyMetadata(ColorSliderModes.Spectrum));


        static ColorSlider()
        {
            // Makes WPF look up the default style keyed on ColorSlider rather than Slider, so the
            // template that supplies the PART_ elements is used.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorSlider), new FrameworkPropertyMetadata(typeof(ColorSlider)));
        }


        public Color SelectedColor
        {
            get => (Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        public ColorSliderModes Mode
        {
            get => (ColorSliderModes)GetValue(ModeProperty);
            set => SetValue(ModeProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // In Brightness mode the template must contain PART_TrackVisibleBorder as a Border,
            // which is made visible here.
            if (Mode == ColorSliderModes.Brightness)
            {
                var background = (Border) GetTemplateChild("PART_TrackVisibleBorder");
                background.Visibility = Visibility.Visible;
            }

            _spectrumDisplay = (Rectangle) GetTemplateChild("PART_Spectrum");
            if (Mode == ColorSliderModes.Spectrum)
                CreateSpectrum();
            else
                CreateBrightness();
            
            // The old value is passed as NaN. The call sets SelectedColor from the starting Value,
            // which would otherwise stay transparent until the first change.
            OnValueChanged(double.NaN, Value);
        }

        /// <summary>
        /// Both modes share this conversion: Value is the first argument of ColorFromHSV, with the
        /// other two at 1.
        /// </summary>
        protected override void OnValueChanged(double oldValue, double newValue)
        {
            var newColor = ColorUtilities.ColorFromHSV(newValue, 1, 1);
            SelectedColor = newColor;
            
            // Calling the base afterwards raises ValueChanged once SelectedColor already holds the
            // new colour.
            base.OnValueChanged(oldValue, newValue);
        }


        private void CreateSpectrum()
        {
            _pickerBrush = new LinearGradientBrush();

            // Vertical tracks run the gradient top to bottom, horizontal ones left to right.
            if (Orientation == Orientation.Vertical)
            {
                _pickerBrush.StartPoint = new Point(0.5, 0);
                _pickerBrush.EndPoint = new Point(0.5, 1);
            }
            else
            {
                _pickerBrush.StartPoint = new Point(0, 0.5);
                _pickerBrush.EndPoint = new Point(1, 0.5);
            }

            _pickerBrush.ColorInterpolationMode = ColorInterpolationMode.ScRgbLinearInterpolation;

            var colorsList = ColorUtilities.GenerateHsvSpectrum();
            // With n colours the stops sit at 0, 1/n, ... (n-1)/n, which leaves the end of the
            // track uncovered until the last stop is moved to 1.0.
            var stopInterval = 1.0/colorsList.Count;
            int i;
            for (i = 0; i < colorsList.Count; i++)
                _pickerBrush.GradientStops.Add(new GradientStop(colorsList[i],i*stopInterval));

            // After the loop i equals the count, so i-1 indexes the last stop.
            _pickerBrush.GradientStops[i-1].Offset = 1.0;

            _spectrumDisplay.Fill = _pickerBrush;
        }

        private void CreateBrightness()
        {
            _pickerBrush = new LinearGradientBrush();

            if (Orientation == Orientation.Vertical)
            {
                _pickerBrush.StartPoint = new Point(0.5, 0);
                _pickerBrush.EndPoint = new Point(0.5, 1);
            }
            else
            {
                _pickerBrush.StartPoint = new Point(0, 0.5);
                _pickerBrush.EndPoint = new Point(1, 0.5);
            }


            _pickerBrush.ColorInterpolationMode = ColorInterpolationMode.ScRgbLinearInterpolation;

            // Two colours give an interval of 0.5, so black sits at 0 and white at 0.5. The final
            // move puts white at 1.0 for a full ramp.
            var colorsList = new List<Color>(2) { Color.FromRgb(0, 0, 0), Color.FromRgb(255, 255, 255) };
            var stopInterval = 1.0 / colorsList.Count;
            int i;
            for (i = 0; i < colorsList.Count; i++)
                _pickerBrush.GradientStops.Add(new GradientStop(colorsList[i], i * stopInterval));
            _pickerBrush.GradientStops[i - 1].Offset = 1.0;
            _spectrumDisplay.Fill = _pickerBrush;
        }
    }
}
