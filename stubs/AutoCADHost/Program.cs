// Stands in for AutoCAD starting faCADes: it opens a drawing in the AutoCAD stand-in (the file it is given, in the
// stand-in's text format, or an empty one), loads the plug-in as AutoCAD loads a .NET plug-in (its IExtensionApplication,
// then idle events) and reads commands from the console as AutoCAD's command line does, until the input ends.
// The faCADes window asks the licence server: run stubs/NORRALINServer and point NORRALIN_LICENSING_HOST at it.
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using CoreApplication = Autodesk.AutoCAD.ApplicationServices.Core.Application;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        var plugin = Assembly.Load("faCADes");
        var app = (IExtensionApplication)Activator.CreateInstance(plugin.GetTypes().Single(t => typeof(IExtensionApplication).IsAssignableFrom(t)));
        app.Initialize();
        CoreApplication.RaiseIdle();
        var db = new Database(true, false);
        if (args.Length > 0) db.ReadDwgFile(args[0], FileOpenMode.OpenForReadAndAllShare, false, null);
        var doc = CoreApplication.DocumentManager.MdiActiveDocument = new Document(db, args.FirstOrDefault() ?? "Drawing1.dwg");
        CoreApplication.RaiseIdle();
        string line;
        while ((line = doc.Editor.GetString("\nCommand: ").StringResult) != null)
            if (line.Trim().Length > 0) doc.SendStringToExecute(line + " ", true, false, false);
        app.Terminate();
    }
}
