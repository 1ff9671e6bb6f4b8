// Stands in for AutoCAD's Autodesk.AutoCAD.ApplicationServices: the application, its documents and its idle event.
using System.Dynamic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static partial class Application
    {
        /// <summary>AutoCAD's COM preferences, reached through dynamic: Files.PrinterConfigPath/PrinterDescPath are temp folders.</summary>
        public static dynamic Preferences { get; } = CreatePreferences();

        static dynamic CreatePreferences()
        {
            dynamic files = new ExpandoObject();
            files.PrinterConfigPath = Path.Combine(Path.GetTempPath(), "AutoCAD", "Plotters");
            files.PrinterDescPath = Path.Combine(Path.GetTempPath(), "AutoCAD", "Plotters", "PMP Files");
            dynamic preferences = new ExpandoObject();
            preferences.Files = files;
            return preferences;
        }
    }

    public partial class DocumentCollection
    {
        /// <summary>The host sets it when it opens a drawing.</summary>
        public Document MdiActiveDocument { get; set; }
    }

    public partial class Document
    {
        public Document(Database database, string name)
        {
            Database = database;
            Name = name;
            Editor = new Editor(this);
        }
        public Database Database { get; }
        public Editor Editor { get; }
        public string Name { get; }
        public event EventHandler CloseWillStart;

        public DocumentLock LockDocument() => new DocumentLock();

        /// <summary>Runs the registered [CommandMethod] named by the first word, at once; an unknown command is reported on the command line.</summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            var name = command.Trim().Split(' ', '\n')[0];
            var method = CommandMethodAttribute.Find(name);
            if (method == null) Editor.WriteMessage($"\nUnknown command \"{name.ToUpperInvariant()}\".");
            else method.Invoke(null, null);
        }
    }

    public partial class DocumentLock : IDisposable
    {
        public void Dispose() { }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static partial class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
        public static event EventHandler Idle;

        /// <summary>What AutoCAD does whenever its message loop runs dry; the host and tests call it.</summary>
        public static void RaiseIdle() => Idle?.Invoke(null, EventArgs.Empty);
    }
}
