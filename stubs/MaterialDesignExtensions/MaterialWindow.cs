// Stand-in for MaterialDesignExtensions (not served by any registry): its MaterialWindow, here a plain WPF Window.
using System.Windows;

namespace MaterialDesignExtensions.Controls
{
    public class MaterialWindow : Window
    {
    }
}
