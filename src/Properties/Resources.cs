using System.Drawing;
using System.Drawing.Drawing2D;

namespace FireBird_Config_Tool.Properties
{
    // Image resources. The original art is not in the tree, so each layer is a plain shape drawn
    // in code: the Pro Controller layers are alpha masks that GetProConImage/Form1 tint.
    // Each access returns a new bitmap, as a generated resource class does; callers may modify it.
    internal static class Resources
    {
        // Controller body (203 wide, centred in the 211x150 preview at y = 4).
        internal static Bitmap procon => Draw(203, 90, g => FillRounded(g, Brushes.White, 0, 0, 202, 89, 40));

        // Face buttons and sticks, drawn at (36, 23).
        internal static Bitmap procon_button => Draw(139, 60, g =>
        {
            g.FillEllipse(Brushes.White, 0, 0, 30, 30);
            g.FillEllipse(Brushes.White, 80, 28, 30, 30);
            foreach (var (x, y) in new[] { (118, 0), (106, 12), (130, 12), (118, 24) })
                g.FillEllipse(Brushes.White, x - 1, y, 10, 10);
        });

        // Left and right grips, drawn at (4, 47) and (152, 47).
        internal static Bitmap procon_lg => Draw(55, 99, g => g.FillEllipse(Brushes.White, 0, 0, 54, 98));
        internal static Bitmap procon_rg => Draw(55, 99, g => g.FillEllipse(Brushes.White, 0, 0, 54, 98));

        // Soft shadow under the whole controller (211x150).
        internal static Bitmap procon_shadow => Draw(211, 150, g =>
        {
            using var b = new SolidBrush(Color.FromArgb(60, 0, 0, 0));
            FillRounded(g, b, 2, 4, 206, 144, 48);
        });

        // Stick position marker.
        internal static Bitmap StickPoint => Draw(16, 16, g => g.FillEllipse(Brushes.Red, 1, 1, 14, 14));

        private static Bitmap Draw(int width, int height, System.Action<Graphics> paint)
        {
            var bmp = new Bitmap(width, height);
            using (var g = Graphics.FromImage(bmp))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                paint(g);
            }
            return bmp;
        }

        private static void FillRounded(Graphics g, Brush brush, int x, int y, int w, int h, int r)
        {
            using var path = new GraphicsPath();
            path.AddArc(x, y, r, r, 180, 90);
            path.AddArc(x + w - r, y, r, r, 270, 90);
            path.AddArc(x + w - r, y + h - r, r, r, 0, 90);
            path.AddArc(x, y + h - r, r, r, 90, 90);
            path.CloseFigure();
            g.FillPath(brush, path);
        }
    }
}
