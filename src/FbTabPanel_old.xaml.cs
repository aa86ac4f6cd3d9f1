/*
 * Hosts XAML-defined content and exposes an AccentBrush dependency property, registered with
 * default metadata and no change callback, so it can be set, styled or bound from markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FireBird_Config_Tool
{
    public partial class FbTabPanel_old : UserControl
    {
        public FbTabPanel_old()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty AccentBrushProperty =
            DependencyProperty.Register(nameof(AccentBrush), typeof(Brush), typeof(FbTabPanel_old));

        public Brush AccentBrush
        {
            get { return (Brush)GetValue(AccentBrushProperty); }
            set { SetValue(AccentBrushProperty, value); }
        }
    }
}
