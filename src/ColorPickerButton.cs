/*
 * A WPF button that paints itself with the brush in its CurrentColor dependency property and
 * reports clicks through its own OnClicked event. The event hands over the button itself, so one
 * handler can serve several of these buttons. Background is bound to CurrentColor on the same
 * instance, so assigning a new brush repaints the button with no further code.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace FireBird_Config_Tool
{
    // Button that shows CurrentColor as its background; the page picks the colour in OnClicked.
    public class ColorPickerButton : Button
    {
        /// <summary>
        /// Defaults to Transparent. It binds two-way by default, so a binding on CurrentColor in
        /// markup writes a changed brush back to its source without Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty CurrentColorProperty =
            DependencyProperty.Register(nameof(CurrentColor), typeof(Brush), typeof(ColorPickerButton),
                new FrameworkPropertyMetadata(Brushes.Transparent, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public Brush CurrentColor
        {
            get => (Brush)GetValue(CurrentColorProperty);
            set => SetValue(CurrentColorProperty, value);
        }

        public ColorPickerButton()
        {
            MinWidth = 40;
            MinHeight = 24;
            SetBinding(BackgroundProperty, new Binding(nameof(CurrentColor)) { Source = this });
        }

        public class OnClickedEventArgs : EventArgs
        {
            public OnClickedEventArgs(ColorPickerButton button) => ColorPickerButton = button;
            public ColorPickerButton ColorPickerButton { get; }
        }

        public delegate void OnClickedEventHandler(OnClickedEventArgs e);

        public event OnClickedEventHandler OnClicked;

        protected override void OnClick()
        {
            base.OnClick();
            // Runs after base.OnClick, so the routed Click event and any Command fire first. With
            // no subscribers nothing more happens.
            OnClicked?.Invoke(new OnClickedEventArgs(this));
        }
    }

    // The same control under the name the LED page's breathing and fire colours use.
    public class ColorPickerButton2 : ColorPickerButton
    {
    }
}
