/*
 * Draws a stick range preview on MainCanvas: a gray border, a filled green polygon and two faint
 * center lines. The polygon's outline comes from ApplyStickShape, sampled once per degree. FactorX
 * and FactorY act as percentages and morph the outline from a circle at 0 to nearly the full
 * square at 100. A change to either dependency property, or the Loaded event, triggers a full
 * redraw through UpdateDrawing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;


namespace FireBird_Config_Tool
{
    public partial class ScalingShape : UserControl
    {
        private static void OnFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ScalingShape control)
                control.UpdateDrawing();
        }

        /// <summary>
        /// Defaults to 0, binds two-way by default, and redraws on every change; FactorY works the
        /// same way.
        /// </summary>
        public static readonly DependencyProperty FactorXProperty =
            DependencyProperty.Register(nameof(FactorX), typeof(double), typeof(ScalingShape),
                new FrameworkPropertyMetadata(0.0,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnFactorChanged));

        public static readonly DependencyProperty FactorYProperty =
            DependencyProperty.Register(nameof(FactorY), typeof(double), typeof(ScalingShape),
                new FrameworkPropertyMetadata(0.0,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnFactorChanged));

        public double FactorX
        {
            get => (double)GetValue(FactorXProperty);
            set => SetValue(FactorXProperty, value);
        }

        public double FactorY
        {
            get => (double)GetValue(FactorYProperty);
            set => SetValue(FactorYProperty, value);
        }

        public ScalingShape()
        {
            InitializeComponent();
            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateDrawing();
        }

        private void UpdateDrawing()
        {
            // Each redraw starts from an empty canvas so shapes do not pile up.
            MainCanvas.Children.Clear();
            // Sizes come from the canvas's set Width and Height, not from its rendered size.
            var border = new Rectangle()
            {
                Width = MainCanvas.Width,
                Height = MainCanvas.Height,
                Stroke = Brushes.Gray,
                StrokeThickness = 2
            };
            Canvas.SetLeft(border, 0);
            Canvas.SetTop(border, 0);
            MainCanvas.Children.Add(border);
            double centerX = MainCanvas.Width / 2.0;
            double centerY = MainCanvas.Height / 2.0;
            var polygon = new Polygon
            {
                Stroke = Brushes.Green,
                StrokeThickness = 2,
                Fill = Brushes.DarkGreen,
                Opacity = 1
            };

           // Pixel radius for magnitude 1, independent of the canvas size.
           double offsetRadius = 80;
            for (int angleDeg = 0; angleDeg < 360; angleDeg++)
            { 
                double angleCurrent = angleDeg;
                double angleRad = angleCurrent * Math.PI / 180;
                double magnitude = ApplyStickShape(FactorX, FactorY, 1, angleCurrent);
                double normalizedVectorX = magnitude * Math.Cos(angleRad);
                double normalizedVectorY = magnitude * Math.Sin(angleRad);
                double screenX = centerX + normalizedVectorX * offsetRadius;
                // Subtracting flips the y axis because canvas y grows downward, so increasing
                // angles run counterclockwise on screen.
                double screenY = centerY - normalizedVectorY * offsetRadius;
                polygon.Points.Add(new Point(screenX, screenY));
            }

            // Children draw in insertion order, so the divider lines added next sit on top of the
            // polygon.
            MainCanvas.Children.Add(polygon);
            var horizDividerLine = new Line()
            {
                X1 = 0,
                Y1 = centerY,
                X2 = MainCanvas.Width,
                Y2 = centerY,
                Stroke = Brushes.LightGray,
                StrokeThickness = .2
            };
            MainCanvas.Children.Add(horizDividerLine);
            var vertDividerLine = new Line()
            {
                X1 = centerX,
                Y1 =  0,
                X2 = centerX,
                Y2 = MainCanvas.Height,
                Stroke = Brushes.LightGray,
                StrokeThickness = .2
            };
            MainCanvas.Children.Add(vertDividerLine);
        }

        private double ApplyStickShape(double factorX, double factorY, double distance, double angleDeg)
        {
            factorX /= 100;
            factorY /= 100;
            
            double theta  = angleDeg * Math.PI / 180.0;
            double dirX   = Math.Cos(theta);
            double dirY   = Math.Sin(theta);
            const double k     = 0.4142;

            const double epsilon          = 1e-9;
            // This is the ellipse's extra semi-axis: 0 at 0 percent and 0.4142 at 100. At 100 the
            // semi-axis becomes 1.4142, which reaches the unit square's corner at 45 degrees.
            double rStickX = factorX * k;            
            double rStickY = factorY * k;
            double abs_cosTheta           = Math.Abs(dirX);
            double abs_sinTheta           = Math.Abs(dirY);
            // Clamping bounds the divisions along the axes. At 90 degrees cos is near 0, so limitX
            // becomes 1e9 and limitY decides.
            if (abs_cosTheta < epsilon) abs_cosTheta = epsilon;
            if (abs_sinTheta < epsilon) abs_sinTheta = epsilon;

            double limitX = 1.0 / abs_cosTheta;
            double limitY = 1.0 / abs_sinTheta;
            // This is the distance to the unit square's edge along the direction, nudged outward
            // by 0.01 percent.
            double maxDistBox = Math.Min(limitX, limitY) * 1.0001;

            double aCircle = 1.0 + rStickX;
            double bCircle = 1.0 + rStickY;
            double denomCircle =
                (dirX * dirX) / (aCircle * aCircle) +
                (dirY * dirY) / (bCircle * bCircle);
            if (denomCircle < epsilon) denomCircle = epsilon;

            // This is the distance to the ellipse's edge. At 0 percent both semi-axes are 1, which
            // gives the unit circle.
            double maxDistCircle = 1.0 / Math.Sqrt(denomCircle);
            
            // Example at 100 percent: at 0 degrees the box gives 1.0001 and the ellipse 1.4142, so
            // 1.0001 is used. At 45 degrees both are about 1.4142, so the outline follows the
            // square.
            double finalMax = Math.Min(maxDistBox, maxDistCircle);
            // UpdateDrawing passes a distance of 1, so the full boundary is returned.
            double desiredDist = distance * finalMax;
            
            return desiredDist;
        }
    }
}
