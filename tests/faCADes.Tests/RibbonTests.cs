using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Windows;
using Brimeto.Ribbon;
using Xunit;
using CoreApplication = Autodesk.AutoCAD.ApplicationServices.Core.Application;

// Loading the plug-in sets up the global logger and the active document, so this runs alone.
[CollectionDefinition(nameof(RibbonTests), DisableParallelization = true)]
[Collection(nameof(RibbonTests))]
public class RibbonTests
{
    [Fact]
    public void LoadingThePluginLeavesOneAboutAndOneFaCADesButton()
    {
        new faCADes.AutoCAD.App().Initialize();
        CoreApplication.DocumentManager.MdiActiveDocument = null;
        CoreApplication.RaiseIdle();
        CoreApplication.DocumentManager.MdiActiveDocument = new Document(new Database(true, false), "Drawing1.dwg");
        CoreApplication.RaiseIdle();

        var buttons = ComponentManager.Ribbon.Tabs.Single(t => t.Id == "Brimeto").Panels
            .SelectMany(p => p.Source.Items).OfType<RibbonButton>().ToList();
        Assert.Equal(2, buttons.Count);
        Assert.Single(buttons, b => b.CommandHandler is faCADes.AutoCAD.AboutCDCCommandHandler);
        Assert.Single(buttons, b => b.CommandHandler is faCADesCommandHandler);
    }
}
