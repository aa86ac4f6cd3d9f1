/*
 * Edits a curve that runs from (0,0) through two movable points, P1 and P2, to (100,100). Every
 * coordinate is an integer from 0 to 100, drawn at twice size on a 200-unit canvas. The four
 * coordinates are two-way dependency properties, and their coercion keeps P1 at or below P2 on
 * each axis; each change re-coerces the partner coordinate, refreshes the limit properties and
 * redraws. The mouse handlers on the canvas pick a point within a 10-unit radius, capture the
 * mouse and write rounded, clamped values back through those same properties. The drawing elements
 * exist only after OnLoaded runs, so earlier changes fall through null checks and are drawn once
 * it finishes; separately, FillValue paints the background as a left-to-right fill bar, and
 * IsSettingEnabled grays the handles and blocks new drags.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System;

namespace FireBird_Config_Tool
{
    public partial class StickCurveEditor : UserControl
    {
        /// <summary>
        /// Defaults put P1 at the origin and P2 at (100,100), so the initial curve is the straight
        /// diagonal; CoerceP1X holds P1X within 0..P2X.
        /// </summary>
        public static readonly DependencyProperty P1XProperty =
            DependencyProperty.Register(
                nameof(P1X), typeof(int), typeof(StickCurveEditor),
                new FrameworkPropertyMetadata(
                    0,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnP1XChanged,
                    CoerceP1X
                )
            );
        public static readonly DependencyProperty P1YProperty =
            DependencyProperty.Register(
                nameof(P1Y), typeof(int), typeof(StickCurveEditor),
                new FrameworkPropertyMetadata(
                    0,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnP1YChanged,
                    CoerceP1Y
                )
            );
        /// <summary>
        /// CoerceP2X holds P2X within P1X..100.
        /// </summary>
        public static readonly DependencyProperty P2XProperty =
            DependencyProperty.Register(
                nameof(P2X), typeof(int), typeof(StickCurveEditor),
                new FrameworkPropertyMetadata(
                    100,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnP2XChanged,
                    CoerceP2X
                )
            );
        public static readonly DependencyProperty P2YProperty =
            DependencyProperty.Register(
                nameof(P2Y), typeof(int), typeof(StickCurveEditor),
                new FrameworkPropertyMetadata(
                    100,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnP2YChanged,
                    CoerceP2Y
                )
            );
        /// <summary>
        /// Defaults to true; turning it off restyles the handles and stops new drags, but the
        /// coordinates can still be set through bindings.
        /// </summary>
        public static readonly DependencyProperty IsSettingEnabledProperty =
            DependencyProperty.Register(nameof(IsSettingEnabled), typeof(bool), typeof(StickCurveEditor),
                new PropertyMetadata(true, OnIsSettingEnabledChanged));

        // フィル測定値をバインドするための Dependency Property
        public static readonly DependencyProperty FillValueProperty =
            DependencyProperty.Register(
                nameof(FillValue), typeof(int), typeof(StickCurveEditor),
                new PropertyMetadata(0, OnFillValueChanged));

        public int P1X { get => (int)GetValue(P1XProperty); set => SetValue(P1XProperty, value); }
        private static void OnP1XChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Re-running P2X coercion lets a P2X that was clamped to an older P1X return toward
            // its requested base value: with P1X at 60 and P2X requested at 40, P2X sits at 60;
            // lowering P1X to 20 then makes P2X 40.
            var ctrl = (StickCurveEditor)d;
            ctrl.CoerceValue(P2XProperty);
            ctrl.UpdateLimitValues();
            ctrl.UpdateDrawing();
        }

        public int P1Y { get => (int)GetValue(P1YProperty); set => SetValue(P1YProperty, value); }
        private static void OnP1YChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Same re-coercion as the X case, applied to the partner Y so P2Y can recover a value
            // it was clamped away from.
            var ctrl = (StickCurveEditor)d;
            ctrl.CoerceValue(P2YProperty);
            ctrl.UpdateLimitValues();
            ctrl.UpdateDrawing();
        }

        public int P2X { get => (int)GetValue(P2XProperty); set => SetValue(P2XProperty, value); }
        private static void OnP2XChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Mirror of OnP1XChanged: a P1X that was clamped down to an older P2X can rise back
            // toward its requested value.
            var ctrl = (StickCurveEditor)d;
            ctrl.CoerceValue(P1XProperty);
            ctrl.UpdateLimitValues();
            ctrl.UpdateDrawing();
        }

        public int P2Y { get => (int)GetValue(P2YProperty); set => SetValue(P2YProperty, value); }
        private static void OnP2YChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (StickCurveEditor)d;
            ctrl.CoerceValue(P1YProperty);
            ctrl.UpdateLimitValues();
            ctrl.UpdateDrawing();
        }
        public bool IsSettingEnabled
        {
            get => (bool)GetValue(IsSettingEnabledProperty);
            set => SetValue(IsSettingEnabledProperty, value);
        }

        // FillValue の実装
        public int FillValue
        {
            get => (int)GetValue(FillValueProperty);
            set => SetValue(FillValueProperty, value);
        }

        private static void OnFillValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (StickCurveEditor)d;
            ctrl.UpdateBackground();
        }

        private void UpdateBackground()
        {
            // Returns early while MainCanvas, assigned by InitializeComponent from the XAML, is
            // still null.
            if (MainCanvas == null)
                return;

            // The clamp applies to drawing only; FillValue itself keeps whatever was set.
            int clamped = FillValue;
            if (clamped < 0) clamped = 0;
            if (clamped > 100) clamped = 100;

            SolidColorBrush grayBrush = new SolidColorBrush(Color.FromRgb(27, 27, 28));
            // Both ends use solid brushes, so gradient stops are only built for values 1 through
            // 99.
            if (clamped == 0)
            {
                MainCanvas.Background = grayBrush;
                return;
            }
            if (clamped == 100)
            {
                MainCanvas.Background = Brushes.DarkGreen;
                return;
            }

            // Worked example: FillValue 40 gives a fraction of 0.4, so the stops draw dark green
            // from 0 to 0.39, a thin bright green band from 0.39 to 0.40, and gray from 0.40 to
            // the right edge.
            double fraction = clamped / 100.0;
            // Relative points (0,0) to (1,0) run the gradient horizontally across the canvas from
            // left to right.
            LinearGradientBrush lgBrush = new LinearGradientBrush()
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(1, 0)
            };
            // The stops come in pairs at equal offsets, which produces hard color edges instead of
            // smooth blends.
            lgBrush.GradientStops.Add(new GradientStop(Colors.DarkGreen, 0.0));
            // At FillValue 1, fraction - 0.01 is 0, so the dark-green segment shrinks to nothing;
            // Math.Max keeps the offset from going below 0.
            lgBrush.GradientStops.Add(new GradientStop(Colors.DarkGreen, Math.Max(fraction - 0.01, 0)));
            lgBrush.GradientStops.Add(new GradientStop(Colors.Green, Math.Max(fraction - 0.01, 0)));
            lgBrush.GradientStops.Add(new GradientStop(Colors.Green, Math.Min(1.0, fraction)));
            if (grayBrush != null)
            {
                lgBrush.GradientStops.Add(new GradientStop(grayBrush.Color, Math.Min(1.0, fraction)));
                lgBrush.GradientStops.Add(new GradientStop(grayBrush.Color, 1.0));
            }
            else
            {
                lgBrush.GradientStops.Add(new GradientStop(Colors.Gray, fraction));
                lgBrush.GradientStops.Add(new GradientStop(Colors.Gray, 1.0));
            }
            MainCanvas.Background = lgBrush;
        }

        private static void OnIsSettingEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (StickCurveEditor)d;
            ctrl.UpdatePointStyle();
        }

        /// <summary>
        /// Tells which handle the active drag moves; None means no drag is in progress.
        /// </summary>
        private enum DragTarget
        {
            None,
            Point1,
            Point2
        }
        private Polyline? _line;
        /// <summary>
        /// Side length of the square canvas; with Scale 2, the 0..100 value range fills it exactly.
        /// </summary>
        private const double CanvasSize = 200;
        private Ellipse? _ellipseP1, _ellipseP2;
        private double Scale => 2; // 100 * 2 = 200

        public StickCurveEditor()
        {
            InitializeComponent();
            // All child elements are created in OnLoaded, so until it runs, _line and the ellipses
            // are null and UpdateDrawing and UpdatePointStyle do nothing.
            this.Loaded += OnLoaded;
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            MainCanvas.Width = CanvasSize;
            MainCanvas.Height = CanvasSize;
            // Clearing first means a repeated Loaded rebuilds the children instead of stacking
            // duplicates; any children that were already present are removed as well.
            MainCanvas.Children.Clear();

            Rectangle border = new()
            {
                Width = MainCanvas.Width,
                Height = MainCanvas.Height,
                Stroke = Brushes.Gray,
                StrokeThickness = 2.0
            };
            Canvas.SetLeft(border, 0);
            Canvas.SetTop(border, 0);
            MainCanvas.Children.Add(border);

            // Grid lines at every 10 units, from 10 through 90, in both directions; the border
            // covers the lines at 0 and 100.
            for (int i = 10; i <= 90; i += 10)
            {
                Line lineH = new()
                {
                    X1 = ToCanvasX(i),
                    Y1 = ToCanvasY(0),
                    X2 = ToCanvasX(i),
                    Y2 = ToCanvasY(100),
                    Stroke = Brushes.LightGray,
                    StrokeThickness = 0.2
                };
                MainCanvas.Children.Add(lineH);

                Line lineV = new()
                {
                    X1 = ToCanvasX(0),
                    Y1 = ToCanvasY(i),
                    X2 = ToCanvasX(100),
                    Y2 = ToCanvasY(i),
                    Stroke = Brushes.LightGray,
                    StrokeThickness = 0.2
                };
                MainCanvas.Children.Add(lineV);
            }

            // Reference diagonal from (0,0) to (100,100), which is the shape of the curve at its
            // default points.
            Line diagLine = new()
            {
                X1 = ToCanvasX(0),
                Y1 = ToCanvasY(0),
                X2 = ToCanvasX(100),
                Y2 = ToCanvasY(100),
                Stroke = Brushes.DarkGray,
                StrokeThickness = 1
            };
            MainCanvas.Children.Add(diagLine);
                 
            // Added after the grid and before the handles, so in drawing order it sits above the
            // grid and below both circles.
            _line = new Polyline
            {
                Stroke = Brushes.White,
                StrokeThickness = 2,
            };
            MainCanvas.Children.Add(_line);

            _ellipseP1 = CreatePointEllipse(Brushes.OrangeRed);
            MainCanvas.Children.Add(_ellipseP1);

            _ellipseP2 = CreatePointEllipse(Brushes.MediumPurple);
            MainCanvas.Children.Add(_ellipseP2);
            // Positions everything from the current property values, which may have been set
            // before these elements existed.
            UpdateDrawing();
            UpdatePointStyle();
            UpdateLimitValues();
        }

        /// <summary>
        /// The circles are 15 units wide, while IsHit uses a 10-unit radius, so the clickable area
        /// reaches a little past the drawn 7.5-unit radius.
        /// </summary>
        private Ellipse CreatePointEllipse(Brush fillColor)
        {
            return new Ellipse
            {
                Width = 15,
                Height = 15,
                Stroke = Brushes.White,
                StrokeThickness = 2,
                Fill = fillColor
            };
        }

        private void UpdatePointStyle()
        {
            if (_ellipseP1 == null || _ellipseP2 == null)
                return;

            // Only the fill and opacity change; the handles stay on the canvas and keep tracking
            // the coordinates.
            if (IsSettingEnabled)
            {
                _ellipseP1.Fill = Brushes.OrangeRed;
                _ellipseP1.Opacity = 1.0;
                _ellipseP2.Fill = Brushes.MediumPurple;
                _ellipseP2.Opacity = 1.0;
            }
            else
            {
                _ellipseP1.Fill = Brushes.Gray;
                _ellipseP1.Opacity = 0.5;
                _ellipseP2.Fill = Brushes.Gray;
                _ellipseP2.Opacity = 0.5;
            }
        }

        private void UpdateDrawing()
        {
            if (_line is null)
                return;

            // The two ends are fixed at the corners; only the middle two points follow P1 and P2.
            PointCollection points = new()
            {
                new Point(ToCanvasX(0), ToCanvasY(0)),
                new Point(ToCanvasX(P1X), ToCanvasY(P1Y)),
                new Point(ToCanvasX(P2X), ToCanvasY(P2Y)),
                new Point(ToCanvasX(100), ToCanvasY(100))
            };
            _line.Points = points;

            // Subtracting half the width and height centers each circle on its point; the
            // null-forgiving operators rely on OnLoaded creating the ellipses together with _line.
            Canvas.SetLeft(_ellipseP1, ToCanvasX(P1X) - _ellipseP1!.Width / 2);
            Canvas.SetTop(_ellipseP1, ToCanvasY(P1Y) - _ellipseP1.Height / 2);

            Canvas.SetLeft(_ellipseP2, ToCanvasX(P2X) - _ellipseP2!.Width / 2);
            Canvas.SetTop(_ellipseP2, ToCanvasY(P2Y) - _ellipseP2.Height / 2);
        }

        private double ToCanvasX(int x) => x * Scale;
        /// <summary>
        /// Y is flipped so that value 0 sits at the bottom: y = 30 maps to 200 - 60 = 140.
        /// </summary>
        private double ToCanvasY(int y) => CanvasSize - y * Scale;

        private DragTarget _currentDrag = DragTarget.None;

        private void MainCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // While disabled, a click clears any drag state and does not capture the mouse.
            if (!IsSettingEnabled)
            {
                _currentDrag = DragTarget.None;
                return;
            }
            Point pos = e.GetPosition(MainCanvas);

            // Point1 is tested first, so when the two circles overlap, only Point1 can be picked
            // up, unless Point2 sits at the origin, where Point1 has no room to move.
            if (IsHit(pos, P1X, P1Y) && (P2X > 0 || P2Y > 0))
                _currentDrag = DragTarget.Point1;
            else if (IsHit(pos, P2X, P2Y))
                _currentDrag = DragTarget.Point2;
            else
                _currentDrag = DragTarget.None;

            // Capture keeps MouseMove and MouseLeftButtonUp arriving at the canvas even when the
            // pointer leaves it mid-drag.
            if (_currentDrag != DragTarget.None)
                MainCanvas.CaptureMouse();
        }

        private void MainCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            // Only the drag state and the button are checked, so a drag that started while enabled
            // keeps working if IsSettingEnabled turns off before the release.
            if (_currentDrag == DragTarget.None || e.LeftButton != MouseButtonState.Pressed)
                return;
            Point mousePos = e.GetPosition(MainCanvas);

            // Inverts ToCanvasX and ToCanvasY; Math.Round rounds halves to even by default, so a
            // pointer at (101, 57) gives x = round(50.5) = 50 and y = round(71.5) = 72.
            int newX = (int)Math.Round(mousePos.X / Scale);
            int newY = (int)Math.Round((CanvasSize - mousePos.Y) / Scale);

            // While the mouse is captured, the pointer can be outside the canvas, so both values
            // are pulled back into 0..100.
            newX = Math.Max(0, Math.Min(100, newX));
            newY = Math.Max(0, Math.Min(100, newY));

            switch (_currentDrag)
            {
                // P1 is capped at P2 on each axis before assignment, so dragging P1 past P2 stops
                // it at P2's coordinates instead of pushing P2.
                case DragTarget.Point1:
                    newX = Math.Min(newX, P2X);
                    newY = Math.Min(newY, P2Y);
                    P1X = newX;
                    P1Y = newY;
                    break;
                // P2 follows the mirror rule and cannot go below P1 on either axis.
                case DragTarget.Point2:
                    newX = Math.Max(newX, P1X);
                    newY = Math.Max(newY, P1Y);
                    P2X = newX;
                    P2Y = newY;
                    break;
            }
            UpdateDrawing();
        }

        private void MainCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing the target before releasing capture means any MouseMove that arrives
            // afterward is ignored.
            _currentDrag = DragTarget.None;
            MainCanvas.ReleaseMouseCapture();
            // Writes each coordinate back through its own setter once the drag ends; values that
            // have not changed raise no change callbacks.
            P1X = P1X;
            P1Y = P1Y;
            P2X = P2X;
            P2Y = P2Y;
        }

        private bool IsHit(Point mousePos, int pointX, int pointY)
        {
            double cx = ToCanvasX(pointX);
            double cy = ToCanvasY(pointY);
            double dx = mousePos.X - cx;
            double dy = mousePos.Y - cy;
            // Euclidean distance in canvas units, so the 10-unit radius equals 5 value units.
            return Math.Sqrt(dx * dx + dy * dy) <= 10;
        }

        /// <summary>
        /// Coercion runs on every set and on each CoerceValue call, reading the partner's current
        /// value; P1X always ends within 0..P2X.
        /// </summary>
        private static object CoerceP1X(DependencyObject d, object value)
        {
            var ctrl = (StickCurveEditor)d;
            int proposed = (int)value;
            return Math.Max(0, Math.Min(ctrl.P2X, proposed));
        }

        /// <summary>
        /// Same rule on the Y axis: P1Y ends within 0..P2Y.
        /// </summary>
        private static object CoerceP1Y(DependencyObject d, object value)
        {
            var ctrl = (StickCurveEditor)d;
            int proposed = (int)value;
            return Math.Max(0, Math.Min(ctrl.P2Y, proposed));
        }

        private static object CoerceP2X(DependencyObject d, object value)
        {
            var ctrl = (StickCurveEditor)d;
            int proposed = (int)value;
            // The upper bound of 100 is applied first, and the result is then raised to P1X if it
            // falls below it.
            return Math.Max(ctrl.P1X, Math.Min(100, proposed));
        }

        private static object CoerceP2Y(DependencyObject d, object value)
        {
            var ctrl = (StickCurveEditor)d;
            int proposed = (int)value;
            return Math.Max(ctrl.P1Y, Math.Min(100, proposed));
        }

        /// <summary>
        /// Mirrors P2X after each coordinate change; the default of 100 matches P2X's default until
        /// UpdateLimitValues first runs.
        /// </summary>
        public static readonly DependencyProperty P1XMaxProperty =
            DependencyProperty.Register(
                nameof(P1XMax), typeof(int), typeof(StickCurveEditor),
                new PropertyMetadata(100)
            );
        /// <summary>
        /// Public to read, but the CLR setter is private, so only UpdateLimitValues in this class
        /// writes it.
        /// </summary>
        public int P1XMax
        {
            get => (int)GetValue(P1XMaxProperty);
            private set => SetValue(P1XMaxProperty, value);
        }

        public static readonly DependencyProperty P1YMaxProperty =
            DependencyProperty.Register(
                nameof(P1YMax), typeof(int), typeof(StickCurveEditor),
                new PropertyMetadata(100)
            );
        public int P1YMax
        {
            get => (int)GetValue(P1YMaxProperty);
            private set => SetValue(P1YMaxProperty, value);
        }

        /// <summary>
        /// Mirrors P1X; the default of 0 matches P1X's default.
        /// </summary>
        public static readonly DependencyProperty P2XMinProperty =
            DependencyProperty.Register(
                nameof(P2XMin), typeof(int), typeof(StickCurveEditor),
                new PropertyMetadata(0)
            );
        public int P2XMin
        {
            get => (int)GetValue(P2XMinProperty);
            private set => SetValue(P2XMinProperty, value);
        }

        public static readonly DependencyProperty P2YMinProperty =
            DependencyProperty.Register(
                nameof(P2YMin), typeof(int), typeof(StickCurveEditor),
                new PropertyMetadata(0)
            );
        public int P2YMin
        {
            get => (int)GetValue(P2YMinProperty);
            private set => SetValue(P2YMinProperty, value);
        }
        /// <summary>
        /// Called from every coordinate change callback and once at the end of OnLoaded: P1's
        /// maxima take P2's values, and P2's minima take P1's values.
        /// </summary>
        private void UpdateLimitValues()
        {
            P1XMax = P2X;
            P1YMax = P2Y;
            P2XMin = P1X;
            P2YMin = P1Y;
        }
    }
}
