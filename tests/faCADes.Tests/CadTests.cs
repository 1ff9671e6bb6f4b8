using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Brimeto.faCADes_lib;
using faCADes;
using Xunit;
using Point = Brimeto.faCADes_lib.Point;
using Polygon = Brimeto.faCADes_lib.Polygon;

public class CadTests
{
    static readonly SystemConfiguration Sc = SystemConfiguration.ReadSystemDirectory(Path.Combine(AppContext.BaseDirectory, "Config", "Generic", "Systems", "Standard"));
    static readonly CADSettings Cad = Sc.Variables.AutoCAD;

    static Polygon Rect(double x1, double y1, double x2, double y2, string layer = null)
    {
        var p = new Polygon { LayerName = layer };
        foreach (var pt in new[] { new Point(x1, y1), new Point(x2, y1), new Point(x2, y2), new Point(x1, y2) }) p.Points.Add(pt);
        return p;
    }

    /// <summary>A DataModel with what the CAD front end reads, plus the given fields: its constructor needs WPF.</summary>
    internal static DataModel Model(params (string, object)[] more)
    {
        var dm = (DataModel)RuntimeHelpers.GetUninitializedObject(typeof(DataModel));
        foreach (var (field, value) in new (string, object)[] { ("_systemConfiguration", Sc), ("_calculation", new StandardCalculation()), ("_facades", new ObservableCollection<AbstractFacade>()), ("_draftingSettings", new DraftingSettings()) }.Concat(more))
            typeof(DataModel).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dm, value);
        return dm;
    }

    static List<T> ModelSpace<T>(Database db, string block = null)
    {
        using var tr = db.TransactionManager.StartTransaction();
        var btr = (BlockTableRecord)tr.GetObject(((BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead))[block ?? BlockTableRecord.ModelSpace], OpenMode.ForRead);
        return btr.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<T>().ToList();
    }

    [Fact]
    public void CreateLayerAddsTheLayerOnceAndUpdatesItsSettings()
    {
        var db = new Database(true, true);
        var layer = new CADSettings.Layer { Name = "faCADes_pieces", Color = 30, Transparency = 0.25 };
        CAD_Utils.CreateLayer(db, layer);
        layer.IsOff = true;
        CAD_Utils.CreateLayer(db, layer);

        using var tr = db.TransactionManager.StartTransaction();
        var lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
        var r = (LayerTableRecord)tr.GetObject(lt["faCADes_pieces"], OpenMode.ForRead);
        Assert.Equal(2, lt.Count());
        Assert.Equal(((short)30, true, true, (byte)191), (r.Color.ColorIndex, r.IsOff, r.IsPlottable, r.Transparency.Alpha));
    }

    [Fact]
    public void FilteredSelectionTakesOnlyTheAskedLayersCrossingTheContour()
    {
        var doc = new Document(new Database(true, true), "t.dwg");
        var gui = new CAD_GUI(doc);
        var dm = Model();
        gui.DrawFacades(dm, new[] { Rect(0, 0, 100, 100), Rect(5000, 0, 5100, 100) }, new[] { Rect(10, 10, 20, 20) });

        var res = CAD_Utils.GetFilteredSelection(doc, new SelectionFilter(new[] { new TypedValue((int)DxfCode.LayerName, Cad.Facade.Name) }), Rect(-10, -10, 200, 200));

        var picked = Assert.Single(ModelSpace<Curve>(doc.Database), c => res.Value.GetObjectIds().Contains(c.ObjectId));
        Assert.Equal((Cad.Facade.Name, 0.0), (picked.Layer, picked.Bounds.Value.MinPoint.X));
    }

    [Fact]
    public void DrawnFacadesHolesAndDefinitionLinesReadBackFromTheDrawing()
    {
        var doc = new Document(new Database(true, true), "t.dwg");
        var gui = new CAD_GUI(doc);
        var dm = Model();
        var facade = Sc.GetFacades(new[] { Rect(0, 0, 2400, 1200, Cad.Facade.Name) }).Single();
        facade.SetDefinitionLines(DefinitionLine.FromPoints(new Point(600, 0), new Point(600, 1200)));
        gui.DrawFacades(dm, new[] { facade.Contour }, new[] { Rect(100, 100, 300, 300) });
        gui.DrawDefinitionLines(dm, facade);

        var data = gui.GetDataFromSelection(Sc, true);

        var back = Sc.GetFacades(data.Polygons).Single();
        Assert.True(back.Contour.IsClosed);
        Assert.Equal(facade.Contour.Points.OrderBy(p => (p.X, p.Y)).Select(p => (p.X, p.Y)), back.Contour.Points.OrderBy(p => (p.X, p.Y)).Select(p => (p.X, p.Y)));
        Assert.Equal(Cad.FacadeHoles.Name, Assert.Single(back.Holes).LayerName);
        Assert.True(data.DefinitionLines.SetEquals(facade.DefinitionLines));
    }

    [Fact]
    public void DrawnPiecesProfilesAndAccessoriesReadBackIntoTheFacade()
    {
        var doc = new Document(new Database(true, true), "t.dwg");
        var gui = new CAD_GUI(doc);
        var dm = Model();
        var sp = dm.Calculation.StandardPiece;
        (sp.NominalSize, sp.JointHorizontal, sp.JointVertical) = (true, 8, 8);
        var contour = Rect(0, 0, 1200, 2400, Cad.Facade.Name);
        var facade = Sc.GetFacades(new[] { contour }).Single();
        dm.Facades.Add(facade);
        facade.VerticalStructure.Add(new VerticalStructureDefinition { StructureRun = new VerticalStructureRun { X = 600, Y1 = 0, Y2 = 2400 }, Fixation = new StructurePiece { Type = StructurePiece.PieceType.SlabBracket, Position = 2300 } });
        gui.PrepareData(dm);
        gui.DrawPieces(dm, new[] { new Piece(sp) { ClipShape = Rect(0, 0, 600, 1200) } });
        gui.DrawStructure(dm);

        var back = Sc.GetFacades(new[] { contour }).Single();
        gui.GetFacadeData(dm, back);

        var piece = Assert.Single(back.Pieces);
        Assert.Equal((600.0, 1200.0, Sc.Variables.General.Color.ToString()), (piece.Width, piece.Height, piece.Colour.Name));
        var profile = Assert.Single(back.StructureProfiles);
        Assert.Equal((ProfileCutType.L, 2400.0), (profile.ProfileType, profile.Length));
        Assert.Equal(1, back.StructureAccessoryRecount[Sc.CompanySettings.BracketBlock_SlabFixPoint][""]);
    }

    [Fact]
    public void RedrawnProfileDetailsLabelTheCutsAsTheCutPlanNumbersThem()
    {
        var doc = new Document(new Database(true, true), "t.dwg");
        var (gui, dm) = (new CAD_GUI(doc), Model());
        dm.Facades.Add(Sc.GetFacades(new[] { Rect(0, 0, 1200, 2500, Cad.Facade.Name) }).Single());
        var bar = new FactoryProfile { TypeCode = "A", Code = 1, FullLength = 6000, LossOnCut = 5 };
        bar.SubProfiles.Add(new ProfileRecountItem { ProfileType = ProfileCutType.L, Start = new Point(600, 0), End = new Point(600, 2500), InModel = false });
        bar.SubProfiles.Add(new ProfileRecountItem { ProfileType = ProfileCutType.L, Start = new Point(0, 0), End = new Point(0, 2500) });

        gui.DrawProfileDetails(dm, new() { [new ListingAccessory("Profiles\tProfile L Xml")] = new[] { bar } });
        gui.DrawProfileDetails(dm, new() { [new ListingAccessory("Profiles\tProfile L Xml")] = new[] { bar } });

        Assert.Equal("A-00001-2 (2500)", Assert.Single(ModelSpace<DBText>(doc.Database)).TextString);
        var cells = Assert.Single(ModelSpace<Table>(doc.Database, CAD_GUI.ProfileDetailsBlockName)).Cells;
        Assert.Equal(bar.UsedPercentage.ToString(), cells[cells.BottomRow, cells.RightColumn].TextString);
    }

    [Fact]
    public void RedrawnDraftsArePlottedToOnePdfEachBesideTheReport()
    {
        var doc = new Document(new Database(true, true), "t.dwg");
        var gui = new CAD_GUI(doc);
        var dm = Model();
        var facade = Sc.GetFacades(new[] { Rect(0, 0, 12000, 2400, Cad.Facade.Name) }).Single();
        (facade.PaperSize, facade.Scale) = (PaperSize.StandardPapers.Single(p => p.Name == "A3"), Draft.StandardScales[0]);
        dm.Facades.Add(facade);
        gui.PrepareData(dm);
        gui.GenerateDrafts(dm, false);
        gui.GenerateDrafts(dm, true);
        var report = gui.GetReportFilePath("docx");

        var folder = gui.ProducePDFs(dm);

        Assert.Equal(Path.ChangeExtension(report, null), folder);
        Assert.Equal(facade.DraftCount, Directory.GetFiles(folder, "*.pdf").Length);
        Assert.Equal(2, facade.DraftCount);
        Assert.Equal(2, ModelSpace<BlockReference>(doc.Database).Count(r => r.Name == DummyGUI.frameTXTBlockName));
    }
}
