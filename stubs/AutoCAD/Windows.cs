// Stands in for AutoCAD's ribbon (AdWindows, Autodesk.Windows): plain classes without WPF; nothing is shown.
using System.Windows.Input;

namespace Autodesk.Windows
{
    public static partial class ComponentManager
    {
        /// <summary>
        /// Never null here; AutoCAD gives null until the ribbon has loaded.
        /// </summary>
        public static RibbonControl Ribbon { get; } = new RibbonControl();
    }

    public partial class RibbonControl
    {
        public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();
    }

    public partial class RibbonTab
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public List<RibbonPanel> Panels { get; } = new List<RibbonPanel>();
    }

    public partial class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
    }

    public partial class RibbonPanelSource
    {
        public string Title { get; set; }
        public List<RibbonItem> Items { get; } = new List<RibbonItem>();
    }

    public partial class RibbonItem
    {
        public string Text { get; set; }
        public bool ShowText { get; set; }
        public object Image { get; set; }
    }

    public partial class RibbonButton : RibbonItem
    {
        public ICommand CommandHandler { get; set; }
    }
}
