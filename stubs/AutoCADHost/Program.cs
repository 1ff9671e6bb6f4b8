// Stands in for AutoCAD starting faCADes: it opens a drawing in the AutoCAD stand-in, loads the plug-in as AutoCAD
// loads a .NET plug-in (its IExtensionApplication, then idle events) and runs the FACADES command, as a user typing it.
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
        CoreApplication.DocumentManager.MdiActiveDocument = new Document(new Database(true, false), args.FirstOrDefault() ?? "Drawing1.dwg");
        CoreApplication.RaiseIdle();
        CoreApplication.DocumentManager.MdiActiveDocument.SendStringToExecute("FACADES ", true, false, false);
        app.Terminate();
    }
}
