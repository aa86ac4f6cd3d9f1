/*
 * Holds a named set of four WPF colors for body, button, left grip and right grip, which the
 * constructor stores exactly as passed.
 */
using System.Windows.Media;

namespace FireBird_Config_Tool
{
    public class ProConColor
    {
        public string Name { get; set; }
        public Color Body { get; set; }
        public Color Button { get; set; }
        public Color GripL { get; set; }
        public Color GripR { get; set; }

        public ProConColor(string name, Color body, Color button, Color gripL, Color gripR)
        {
            Name = name;
            Body = body;
            Button = button;
            GripL = gripL;
            GripR = gripR;
        }
    }
}
