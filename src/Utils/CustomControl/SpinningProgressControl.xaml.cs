/*
 * A WPF user control that draws a ring of dots with graded opacity on SpinningWheelCanvas and
 * shows a nullable progress value as percent text. SpinningWheel_Loaded rebuilds the dots from
 * Diameter, CircleCount, CircleRadius and Color, and OnColorChanged calls it again so a new brush
 * is applied. Progress changes flow through ProgressChanged into the read-only ProgressString. The
 * size and count properties have no change callback, so they take effect only on the next rebuild.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace SetupLanbero.Utils.CustomControl
{
    /// <summary>
    /// Interaction logic for SpinningProgressControl.xaml
    /// </summary>
    public partial class SpinningProgressControl : UserControl
    {
        public static readonly DependencyProperty DiameterProperty =
         DependencyProperty.Register("Diameter", typeof(int), typeof(SpinningProgressControl), new PropertyMetadata(100));

        public static readonly DependencyProperty CircleCountProperty =
            DependencyProperty.Register("CircleCount", typeof(int), typeof(SpinningProgressControl), new PropertyMetadata(10));

        public static readonly DependencyProperty CircleRadiusProperty =
            DependencyProperty.Register("CircleRadius", typeof(int), typeof(SpinningProgressControl), new PropertyMetadata(5));

        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Brush), typeof(SpinningProgressControl), new PropertyMetadata(Brushes.Black, OnColorChanged));

        /// <summary>
        /// The default of null leaves ProgressString null, meaning no percentage.
        /// </summary>
        public static readonly DependencyProperty ProgressProperty =
            DependencyProperty.Register("Progress", typeof(uint?), typeof(SpinningProgressControl), new PropertyMetadata(null, ProgressChanged));

        /// <summary>
        /// The key stays private, so only this class can write ProgressString while callers can
        /// still read and bind to it.
        /// </summary>
        private static readonly DependencyPropertyKey _progressStringPropertyKey =
            DependencyProperty.RegisterReadOnly("ProgressString", typeof(string), typeof(SpinningProgressControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        public static readonly DependencyProperty ProgressStringProperty = _progressStringPropertyKey.DependencyProperty;

        private static void ProgressChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var control = dependencyObject as SpinningProgressControl;
            if (control == null)
                return;
            // Progress is read as whole percent: 42 becomes 0.42, which "P0" formats as 42 percent
            // with no decimals in the current culture; null clears the text.
            control.ProgressString = control.Progress == null ? null : (control.Progress.Value / 100.0).ToString("P0");
        }

        public string ProgressString
        {
            get => (string)GetValue(ProgressStringProperty);
            private set => SetValue(_progressStringPropertyKey, value);
        }

        public uint? Progress
        {
            get => (uint?)GetValue(ProgressProperty);
            set => SetValue(ProgressProperty, value);
        }
        public int Diameter
        {
            get { return (int)GetValue(DiameterProperty); }
            set { SetValue(DiameterProperty, value); }
        }
        public int CircleCount
        {
            get { return (int)GetValue(CircleCountProperty); }
            set { SetValue(CircleCountProperty, value); }
        }

        public int CircleRadius
        {
            get { return (int)GetValue(CircleRadiusProperty); }
            set { SetValue(CircleRadiusProperty, value); }
        }

        public Brush Color
        {
            get { return (Brush)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public SpinningProgressControl()
        {
            InitializeComponent();
        }

        private void SpinningWheel_Loaded(object sender, RoutedEventArgs e)
        {
            // Clearing first keeps repeated calls, such as those from OnColorChanged, from
            // stacking duplicate dots.
            SpinningWheelCanvas.Children.Clear();

            // Integer division, so a Diameter of 101 gives a radius of 50.
            var radius = Diameter / 2;
            for (int i = 0; i < CircleCount; i++)
            {
                // Opacity rises from 0 for the first dot to (n-1)/n for the last, so 10 dots run
                // from 0.0 to 0.9; a CircleCount of 0 skips the loop.
                var ellipse = new Ellipse
                {
                    Width = CircleRadius * 2,
                    Height = CircleRadius * 2,
                    Fill = Color,
                    Opacity = (double)i / CircleCount
                };

                // Dots are spaced evenly, 36 degrees apart for 10 dots.
                var angle = i * ((2 * Math.PI) / CircleCount);
                // Dot centres lie on a circle centred at (radius, radius); with the defaults, dot
                // 0 sits at left 95 and top 45.
                var left = radius * Math.Cos(angle) + radius - CircleRadius;
                var top = radius * Math.Sin(angle) + radius - CircleRadius;

                Canvas.SetLeft(ellipse, left);
                Canvas.SetTop(ellipse, top);

                SpinningWheelCanvas.Children.Add(ellipse);
            }
        }

        private static void OnColorChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is SpinningProgressControl control)
            {
                // Null arguments are passed because the rebuild ignores its sender and event args.
                control.SpinningWheel_Loaded(null, null);
            }
        }
    }
}
