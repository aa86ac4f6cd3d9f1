/*
 * Draws a vertical fill gauge for a 0–100 value on the XAML canvas. Changes to Value or
 * BaseBackground, and the Loaded event, all call UpdateDrawing, which clears the canvas and
 * rebuilds the whole picture from the canvas's current actual size. Out-of-range values are
 * clamped only when drawn; the property keeps what was set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace FireBird_Config_Tool
{
    public partial class AnalogTriggerControl : UserControl
    {
        // 0〜100の値
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(
                nameof(Value),
                typeof(int),
                typeof(AnalogTriggerControl),
                new FrameworkPropertyMetadata(0,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnValueChanged));

        /// <summary>
        /// Defaults to 0 and binds two-way by default, so a binding needs no explicit Mode; every
        /// change redraws through OnValueChanged.
        /// </summary>
        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Brush drawn under the bar, black unless set; it also redraws on every change.
        /// </summary>
        public static readonly DependencyProperty BaseBackgroundProperty =
            DependencyProperty.Register(
                nameof(BaseBackground),
                typeof(Brush),
                typeof(AnalogTriggerControl),
                new FrameworkPropertyMetadata(Brushes.Black,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnBaseBackgroundChanged));

        public Brush BaseBackground
        {
            get { return (Brush)GetValue(BaseBackgroundProperty); }
            set { SetValue(BaseBackgroundProperty, value); }
        }

        public AnalogTriggerControl()
        {
            InitializeComponent();
            // Actual sizes are 0 before layout, so the first drawing with real dimensions comes
            // from Loaded and replaces any earlier one.
            this.Loaded += OnLoaded;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (AnalogTriggerControl)d;
            control.UpdateDrawing();
        }

        private static void OnBaseBackgroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (AnalogTriggerControl)d;
            control.UpdateDrawing();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateDrawing();
        }

        private void UpdateDrawing()
        {
            // A property callback can run before InitializeComponent has connected MainCanvas, so
            // drawing is skipped until the canvas exists.
            if (MainCanvas == null)
            {
                return;
            }

            // Every shape is rebuilt on each call, and the order of Add calls sets stacking, so
            // the border added last sits on top of the grid and bar.
            MainCanvas.Children.Clear();

            double width = MainCanvas.ActualWidth;
            double height = MainCanvas.ActualHeight;

            // ベースの背景(BaseBackground)を描いておく
            var baseRect = new Rectangle
            {
                Width = width,
                Height = height,
                Fill = BaseBackground
            };
            Canvas.SetLeft(baseRect, 0);
            Canvas.SetTop(baseRect, 0);
            MainCanvas.Children.Add(baseRect);

            // グリッド線(20%刻み)
            for (int percent = 0; percent <= 100; percent += 20)
            {
                // Y grows downward, so percent is inverted: height 200 and percent 20 give y =
                // 160; the loop draws six lines, at 0 through 100%.
                double y = height - (height * (percent / 100.0));
                var line = new Line
                {
                    X1 = 0,
                    Y1 = y,
                    X2 = width,
                    Y2 = y,
                    Stroke = Brushes.LightGray,
                    StrokeThickness = 0.2
                };
                MainCanvas.Children.Add(line);
            }

            // Value に応じて緑色部分を描画
            int currentValue = Value;
            // Only the local copy is clamped: Value 150 draws as 100, and -5 draws as 0, which
            // skips the bar.
            if (currentValue < 0)
            {
                currentValue = 0;
            }
            if (currentValue > 100)
            {
                currentValue = 100;
            }

            double fillHeight = height * (currentValue / 100.0);
            if (fillHeight > 0)
            {
                var barRect = new Rectangle
                {
                    Width = width,
                    Height = fillHeight,
                    Opacity = 0.7,
                    Fill = Brushes.Green
                };
                Canvas.SetLeft(barRect, 0);
                // The bar grows up from the bottom edge: height 200 and Value 30 give fillHeight
                // 60 placed at top 140.
                Canvas.SetTop(barRect, height - fillHeight);
                MainCanvas.Children.Add(barRect);
            }

            // 外枠リクタングル(グレー)
            var borderRect = new Rectangle
            {
                Width = width,
                Height = height,
                Stroke = Brushes.Gray,
                StrokeThickness = 2
            };
            Canvas.SetLeft(borderRect, 0);
            Canvas.SetTop(borderRect, 0);
            MainCanvas.Children.Add(borderRect);
        }
    }
}
