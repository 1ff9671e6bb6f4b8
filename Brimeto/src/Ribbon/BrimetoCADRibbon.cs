using System.Windows.Input;
using Autodesk.Windows;

namespace Brimeto.Ribbon
{
    /// <summary>
    /// The Brimeto tab on AutoCAD's ribbon, shared by the maker's plug-ins. Every call finds what
    /// is already there before it adds, so it can run on every idle.
    /// </summary>
    public static class BrimetoCADRibbon
    {
        const string TabId = "Brimeto";

        /// <summary>
        /// Set by the launcher (or the host) to the product the plug-in was loaded to start.
        /// </summary>
        public const string StartProductVariable = "BRIMETO_START_PRODUCT";

        static RibbonTab Tab => ComponentManager.Ribbon.Tabs.FirstOrDefault(t => t.Id == TabId);

        public static void Initialise()
        {
            if (Tab == null) ComponentManager.Ribbon.Tabs.Add(new RibbonTab { Id = TabId, Title = TabId });
        }

        public static RibbonPanelSource GetOrCreatePanel(string title)
        {
            Initialise();
            var source = Tab.Panels.Select(p => p.Source).FirstOrDefault(s => s.Title == title);
            if (source == null) Tab.Panels.Add(new RibbonPanel { Source = source = new RibbonPanelSource { Title = title } });
            return source;
        }

        /// <summary>
        /// An existing button with a handler of the same type is reused. Without a text the
        /// handler's name without "CommandHandler" labels it.
        /// </summary>
        public static RibbonButton GetOrCreateButton(RibbonPanelSource panel, ICommand handler, string text, object image, bool showText)
        {
            var button = panel.Items.OfType<RibbonButton>().FirstOrDefault(b => b.CommandHandler?.GetType() == handler.GetType());
            if (button == null)
                panel.Items.Add(button = new RibbonButton { CommandHandler = handler, Text = text ?? handler.GetType().Name.Replace("CommandHandler", ""), Image = image, ShowText = showText });
            return button;
        }

        public static void StartupIfMatching(string product)
        {
            if (string.Equals(Environment.GetEnvironmentVariable(StartProductVariable), product, StringComparison.OrdinalIgnoreCase))
                RunCommand(product);
        }

        /// <summary>A product's command has the product's name.</summary>
        internal static void RunCommand(string command) =>
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.SendStringToExecute(command.ToUpperInvariant() + " ", true, false, false);
    }

    public class faCADesCommandHandler : ICommand
    {
        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => true;
        public void Execute(object parameter) => BrimetoCADRibbon.RunCommand("faCADes");
    }
}
