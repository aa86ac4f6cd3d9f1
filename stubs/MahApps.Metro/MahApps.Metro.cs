// Stand-in for the MahApps.Metro library, written from the program's calls.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroTabControl : TabControl
    {
    }

    public class MetroTabItem : TabItem
    {
    }
}

// Namespaces the program imports without using anything from them.
namespace MahApps.Metro { internal static class NamespaceMarker { } }
namespace MahApps.Metro.Controls.Dialogs { internal static class NamespaceMarker { } }
