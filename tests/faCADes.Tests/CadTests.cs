/*
 * Exercises the faCADes CAD front end (CAD_GUI, CAD_Utils) and the DataModel commands on in-memory
 * AutoCAD Database and Document objects. It uses the Standard system configuration found under
 * Config/Generic/Systems in the test output. DataModel is built without its constructor by filling
 * private fields through reflection, and commands are run through their private Do* methods. The
 * usual path is to draw entities or open a text drawing, select them with DoSelectFacades, then
 * run a command. Each test then asserts on the entities in model space or on the report that
 * CAD_GUI's private reportPath points to.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Brimeto.faCADes_lib;
using Brimeto.faCADes_lib.View;
using DocumentFormat.OpenXml.Packaging;
using faCADes;
using Xunit;
using Paragraph = DocumentFormat.OpenXml.Wordprocessing.Paragraph;
using Point = Brimeto.faCADes_lib.Point;
using Polygon = Brimeto.faCADes_lib.Polygon;

public class CadTests
{
    /// <summary>
    /// Shared by every test; a test that changes configuration values reads its own copy instead.
    /// </summary>
    static readonly SystemConfiguration Sc = SystemConfiguration.ReadSystemDirectory(Path.Combine(AppContext.BaseDirectory, "Config", "Generic", "Systems", "Standard"));
    static readonly CADSettings Cad = Sc.Variables.AutoCAD;

    static Polygon Rect(double x1, double y1, double x2, double y2, string layer = null)
    {
        // The four corners run counter-clockwise from (x1, y1), and the first point is not
        // repeated at the end.
        var p = new Polygon { LayerName = layer };
        foreach (var pt in new[] { new Point(x1, y1), new Point(x2, y1), new Point(x2, y2), new Point(x1, y2) }) p.Points.Add(pt);
        return p;
    }

    /// <summary>A DataModel with what the CAD front end and the commands read, plus the given fields: its constructor needs WPF.</summary>
    internal static DataModel Model(params (string, object)[] more)
    {
        // GetUninitializedObject skips the constructor, so any field not listed here or in more
        // stays null or default.
        var dm = (DataModel)RuntimeHelpers.GetUninitializedObject(typeof(DataModel));
        // Pairs from more come after the defaults, so setting the same field again replaces the
        // default, as _systemConfiguration and _draftingSettings do. ListingReport receives dm
        // while the array is still being built, before any field has been set.
        foreach (var (field, value) in new (string, object)[] { ("_systemConfiguration", Sc), ("_calculation", new StandardCalculation()), ("_facades", new ObservableCollection<AbstractFacade>()),
            ("_draftingSettings", new DraftingSettings()), ("_colours", new ObservableCollection<Colour>()), ("readColours", new Dictionary<string, string>()),
            ("_listingSettingsContainer", new ListingSettingsContainer(Sc, Sc.GetResource("listing_data.tsv"))), ("_listingReport", new ListingReport(dm)) }.Concat(more))
            typeof(DataModel).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dm, value);
        return dm;
    }

    /// <summary>Runs a command's private Do* method; opening the file it wrote needs a desktop.</summary>
    internal static void Run(DataModel dm, string method, params object[] args)
    {
        // Only a Win32Exception wrapped by reflection is swallowed. Every other failure inside the
        // command still fails the test.
        try { typeof(DataModel).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dm, args); }
        catch (TargetInvocationException e) when (e.InnerException is Win32Exception) { }
    }

    /// <summary>A drawing opened from the stand-in's text format, as the host opens one.</summary>
    static Document Open(params string[] lines)
    {
        // Each line is one entity, such as "POLY x,y … CLOSED LAYER name". A polyline without
        // CLOSED stays open, and one without LAYER gets no layer name.
        var path = Path.GetTempFileName();
        File.WriteAllLines(path, lines);
        var db = new Database(true, true);
        db.ReadDwgFile(path, FileOpenMode.OpenForReadAndAllShare, false, null);
        return new Document(db, path);
    }

    /// <summary>Select data on a drawing opened as the host opens one.</summary>
    static (Document, CAD_GUI, DataModel) Selected(params string[] lines)
    {
        var doc = Open(lines);
        var gui = new CAD_GUI(doc);
        var dm = Model(("_gui", gui));
        // The command's single parameter is passed as null.
        Run(dm, "DoSelectFacades", new object[] { null });
        return (doc, gui, dm);
    }

    /// <summary>
    /// The path of the last report or listing CAD_GUI wrote, read from its private field.
    /// </summary>
    static string ReportOf(CAD_GUI gui) => (string)typeof(CAD_GUI).GetField("reportPath", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gui);

    static List<T> ModelSpace<T>(Database db, string block = null)
    {
        using var tr = db.TransactionManager.StartTransaction();
        // With no block name, the model space record is read; otherwise the named block definition
        // is read.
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
        // Two records are expected because a new database already holds layer "0".
        Assert.Equal(2, lt.Count());
        // A transparency of 0.25 becomes alpha 255 × (1 − 0.25) = 191.25, stored as 191.
        Assert.Equal(((short)30, true, true, (byte)191), (r.Color.ColorIndex, r.IsOff, r.IsPlottable, r.Transparency.Alpha));
    }

    [Fact]
    public void FilteredSelectionTakesOnlyTheAskedLayersCrossingTheContour()
    {
        var doc = new Document(new Database(true, true), "t.dwg");
        var gui = new CAD_GUI(doc);
        var dm = Model();
        // Two façade contours and one hole are drawn. The selection contour from (−10, −10) to
        // (200, 200) reaches only the façade at x 0, and the layer filter leaves out the hole.
        gui.DrawFacades(dm, new[] { Rect(0, 0, 100, 100), Rect(5000, 0, 5100, 100) }, new[] { Rect(10, 10, 20, 20) });

        var res = CAD_Utils.GetFilteredSelection(doc, new SelectionFilter(new[] { new TypedValue((int)DxfCode.LayerName, Cad.Facade.Name) }), Rect(-10, -10, 200, 200));

        var picked = Assert.Single(ModelSpace<Curve>(doc.Database), c => res.Value.GetObjectIds().Contains(c.ObjectId));
        Assert.Equal((Cad.Facade.Name, 0.0), (picked.Layer, picked.Bounds.Value.MinPoint.X));

        // With no contour, cleaning a layer erases all of it.
        CAD_Utils.CleanLayer(doc, Cad.Facade.Name, null);
        // After the façade layer is cleared, the hole's curve is the only entity left.
        Assert.Equal(Cad.FacadeHoles.Name, Assert.Single(ModelSpace<Curve>(doc.Database)).Layer);
    }

    [Fact]
    public void SelectDataReadsEachFacadeWithItsHolesAndOwnDefinitionLines()
    {
        // Two façades are drawn, and the hole lies inside the one at x 0.
        var (doc, gui, dm) = Selected($"POLY 0,0 2400,0 2400,1200 0,1200 CLOSED LAYER {Cad.Facade.Name}", $"POLY 100,100 300,100 300,300 100,300 CLOSED LAYER {Cad.FacadeHoles.Name}",
            $"POLY 5000,0 8624,0 8624,2432 5000,2432 CLOSED LAYER {Cad.Facade.Name}");
        foreach (var f in dm.Facades) f.SetDefinitionLines(f.CandidateDefinitionLines());
        // The expected lines are keyed by each façade's left edge (0 or 5000), because reselection
        // creates new façade objects.
        var drawn = dm.Facades.ToDictionary(f => f.Contour.BoundingBox.Min.X, f => f.DefinitionLines.Select(d => (d.Orientation, d.Position)).Distinct().OrderBy(d => d).ToList());
        gui.DrawDefinitionLines(dm);
        // Drawing twice checks that a redraw replaces the lines instead of adding copies, which
        // the count below relies on.
        gui.DrawDefinitionLines(dm);

        // Reselecting reads the definition lines back from the drawing into each façade.
        Run(dm, "DoSelectFacades", new object[] { null });

        Assert.Equal(drawn.Values.Sum(l => l.Count), ModelSpace<Curve>(doc.Database).Count(c => c.Layer == Cad.DefinitionLines.Name));
        Assert.Equal(2, dm.Facades.Count);
        foreach (var f in dm.Facades)
        {
            Assert.True(f.Contour.IsClosed);
            Assert.Equal(drawn[f.Contour.BoundingBox.Min.X], f.DefinitionLines.Select(d => (d.Orientation, d.Position)).Distinct().OrderBy(d => d));
        }
        // The hole must be assigned to the façade that surrounds it, not to its neighbour.
        Assert.Equal(Cad.FacadeHoles.Name, Assert.Single(dm.Facades.Single(f => f.Contour.BoundingBox.Min.X == 0).Holes).LayerName);
    }

    [Fact]
    public void ImportPiecesJoinsTheDrawnPiecesIntoFacadesWithHoles()
    {
        // Eight 400x400 pieces round an empty middle.
        var doc = Open(Enumerable.Range(0, 9).Where(i => i != 4).Select(i => $"POLY {i % 3 * 400},{i / 3 * 400} {i % 3 * 400 + 400},{i / 3 * 400} {i % 3 * 400 + 400},{i / 3 * 400 + 400} {i % 3 * 400},{i / 3 * 400 + 400} CLOSED").ToArray());
        var dm = Model(("_gui", new CAD_GUI(doc)));

        Run(dm, "DoImportPieces", new object[] { null });

        var drawn = ModelSpace<Curve>(doc.Database);
        // Expected: one outline from 0 to 1200, the inner square as its single hole from 400 to
        // 800, and all 8 pieces on the pieces layer.
        Assert.Equal((0.0, 1200.0), Assert.Single(drawn, c => c.Layer == Cad.Facade.Name).Bounds.Value is var f ? (f.MinPoint.X, f.MaxPoint.Y) : default);
        Assert.Equal((400.0, 800.0), Assert.Single(drawn, c => c.Layer == Cad.FacadeHoles.Name).Bounds.Value is var h ? (h.MinPoint.X, h.MaxPoint.X) : default);
        Assert.Equal(8, drawn.Count(c => c.Layer == Cad.Pieces.Name));
    }

    [Fact]
    public void RedrawnPiecesProfilesAndAccessoriesReadBackIntoTheirFacadeAlone()
    {
        var doc = new Document(new Database(true, true), "t.dwg");
        var gui = new CAD_GUI(doc);
        var dm = Model();
        // Nominal sizing with 8 mm joints in both directions.
        var sp = dm.Calculation.StandardPiece;
        (sp.NominalSize, sp.JointHorizontal, sp.JointVertical) = (true, 8, 8);
        // A neighbour on the same ground line, with a piece and a profile of its own.
        var contours = new[] { Rect(0, 0, 1200, 2400, Cad.Facade.Name), Rect(5000, 0, 6200, 1200, Cad.Facade.Name) };
        // Each façade gets a full-height run 600 mm from its left edge, fixed by a slab bracket at
        // position 100.
        foreach (var f in Sc.GetFacades(contours))
        {
            dm.Facades.Add(f);
            var x = f.Contour.BoundingBox.Min.X + 600;
            f.VerticalStructure.Add(new VerticalStructureDefinition { StructureRun = new VerticalStructureRun { X = x, Y1 = 0, Y2 = f.Contour.BoundingBox.Max.Y }, Fixation = new StructurePiece { Type = StructurePiece.PieceType.SlabBracket, Position = 100 } });
        }
        gui.PrepareData(dm);
        // One 600 × 1200 piece at the left of each façade.
        var pieces = contours.Select(c => new Piece(sp) { ClipShape = Rect(c.BoundingBox.Min.X, 0, c.BoundingBox.Min.X + 600, 1200) }).ToList();
        gui.DrawPieces(dm, pieces);
        // Pieces and structure are each drawn twice. The counts of 2 hatches and 2 beams at the
        // end show that a redraw does not duplicate entities.
        gui.DrawPieces(dm, pieces);
        gui.DrawStructure(dm);
        gui.DrawStructure(dm);

        // A fresh façade for the first contour only, so that GetFacadeData must ignore everything
        // drawn for the neighbour at x 5000.
        var back = Sc.GetFacades(new[] { contours[0] }).Single();
        gui.GetFacadeData(dm, back);

        var piece = Assert.Single(back.Pieces);
        Assert.Equal((600.0, 1200.0, Sc.Variables.General.Color.ToString()), (piece.Width, piece.Height, piece.Colour.Name));
        var profile = Assert.Single(back.StructureProfiles);
        Assert.Equal((ProfileCutType.L, 2400.0), (profile.ProfileType, profile.Length));
        // The recount is keyed by bracket block name and then by a sub-key, here the empty string.
        Assert.Equal(1, back.StructureAccessoryRecount[Sc.CompanySettings.BracketBlock_SlabFixPoint][""]);
        Assert.Equal(2, ModelSpace<Hatch>(doc.Database).Count(h => h.Layer == Cad.PiecesHatch.Name));
        Assert.Equal(2, ModelSpace<Curve>(doc.Database).Count(c => Cad.BeamLayerNames.Contains(c.Layer)));
    }

    [Fact]
    public void FacadeListingOfTheSelectedFacades()
    {
        var (_, gui, dm) = Selected($"POLY 0,0 5000,0 5000,2000 0,2000 CLOSED LAYER {Cad.Facade.Name}", $"POLY 1000,500 2000,500 2000,1500 1000,1500 CLOSED LAYER {Cad.FacadeHoles.Name}",
            $"POLY 8000,0 10000,0 10000,3000 8000,3000 CLOSED LAYER {Cad.Facade.Name}");

        // Writing the listing may end in a Win32Exception when the file is opened, which the test
        // ignores.
        try { new ListingReport(dm).GenerateFacadeListing(); } catch (Win32Exception) { }

        // The first two rows of the only sheet are headers. Each remaining row is joined into one
        // space-separated string.
        var rows = faCADes.Tests.FacadeLibTests.Sheets(ReportOf(gui)).Single().Skip(2).Select(r => string.Join(" ", r)).ToList();
        // Façade 1 has 5000 × 2000 = 10 m² gross. Its 1000 × 1000 hole takes 1 m², leaving 9.
        // Façade 2 is 2000 × 3000 = 6 m² with no hole. The total row adds both: 16 and 15.
        Assert.Equal(new[] { "Façade 1 5000 2000 10 1 1 9", "Façade 2 2000 3000 6 0 0 6", $"{Texts.Total}   16 1 1 15" }, rows);
    }

    /// <summary>
    /// Selects a 2416x1216 façade drawn with the system's 1200x600 pieces in their 8 mm joints: three
    /// whole ones and, at the top right, one cut to a 600 wide cell.
    /// </summary>
    static (CAD_GUI, DataModel) SelectedPieces(SystemConfiguration sc = null, params string[] lines)
    {
        var gui = new CAD_GUI(Open(lines));
        // An optional configuration replaces the shared one, as the slab test does with its
        // changed copy.
        var dm = Model(("_gui", gui), ("_systemConfiguration", sc ?? Sc));
        var (sp, g) = (dm.Calculation.StandardPiece, Sc.Variables.General);
        (sp.NominalSize, sp.JointHorizontal, sp.JointVertical) = (g.NominalSizes, g.JointHorizontal_mm, g.JointVertical_mm);
        (sp.NominalHeight, sp.NominalWidth) = Sc.Dimensions.Single();
        gui.DrawFacades(dm, new[] { Rect(0, 0, 2416, 1216) }, new Polygon[0]);
        // Each cell is a piece plus its 8 mm joint: 1208 = 1200 + 8. The last cell runs from 1208
        // to 1808, so that cut piece is 600 − 8 = 592 wide.
        gui.DrawPieces(dm, new[] { Rect(0, 0, 1208, 608), Rect(1208, 0, 2416, 608), Rect(0, 608, 1208, 1216), Rect(1208, 608, 1808, 1216) }.Select(r => new Piece(sp) { ClipShape = r }).ToList());
        Run(dm, "DoSelectFacades", new object[] { null });
        return (gui, dm);
    }

    [Fact]
    public void CeramicListingListsTheDrawnPiecesWholeAndCut()
    {
        var (gui, dm) = SelectedPieces();

        dm.Calculation.SetPieces(dm.Facades.SelectMany(f => f.Pieces));
        try { new ListingReport(dm).GenerateCeramicListing(); } catch (Win32Exception) { }

        var sheets = faCADes.Tests.FacadeLibTests.Sheets(ReportOf(gui));
        // Four pieces of the 1200x600 size: three whole 1200x600 panels and one of 592x600.
        Assert.Equal(new[] { "Façade 1" }, sheets[0][1]);
        // The area is 3 × 1.2 × 0.6 + 0.592 × 0.6 = 2.16 + 0.3552 = 2.5152, shown as 2.515.
        Assert.Equal(new[] { Sc.Variables.General.Color.ToString(), "1200", "600", "4", "2.515" }, sheets[0][3]);
        Assert.Equal(new[] { "4", "1" }, new[] { Texts.PieceCount, Texts.CutPieceCount }.Select(t => sheets[1].Single(r => r[0] == t)[1]));
    }

    [Fact]
    public void DesignOfTheSubstructureOnTheSelectedPieces()
    {
        var (_, dm) = SelectedPieces();

        // Runs the substructure design on the selection, and the runs are then read back from the
        // façade.
        Run(dm, "DoDrawStructure", new object[] { null });

        // An L 100 mm inside each outer edge of a piece, one more at the middle of a whole piece
        // (its edge profiles stand further apart than 1000 mm), a shared T on the joint between
        // pieces; runs at one x join across the rows.
        Assert.Equal(new[] { (ProfileCutType.L, 100.0, 0.0, 1216.0), (ProfileCutType.L, 604, 0, 1216), (ProfileCutType.T, 1208, 0, 1216), (ProfileCutType.L, 1708, 608, 1216),
                (ProfileCutType.L, 1812, 0, 608), (ProfileCutType.L, 2316, 0, 608) },
            dm.Facades.Single().VerticalStructure.Select(v => (v.StructureRun.ProfileCut, v.StructureRun.X, v.StructureRun.Y1, v.StructureRun.Y2)).OrderBy(r => r.X));
    }

    [Fact]
    public void SubstructureReachesTheSlabPastAStructureLimitAndSplitsUnsharedClamps()
    {
        // A separate copy of the configuration, so the setting changed next does not reach tests
        // using the shared one.
        var sc = SystemConfiguration.ReadSystemDirectory(Path.Combine(AppContext.BaseDirectory, "Config", "Generic", "Systems", "Standard"));
        sc.Variables.General.CanShareClampsHorizontally = false;
        // Slabs below and above the façade at its left edge, and a structure contour whose top
        // edge lies between the façade's top and the upper slab.
        var (_, dm) = SelectedPieces(sc, $"POLY 0,-100 200,-100 200,100 LAYER {Cad.SlabLines.Name}", $"POLY 0,1400 200,1400 200,1100 LAYER {Cad.SlabLines.Name}",
            $"POLY -500,-50 3000,-50 3000,1300 -500,1300 CLOSED LAYER {Cad.StructureContour.Name}");
        var facade = dm.Facades.Single();

        facade.DesignStructure(dm);

        // Runs are keyed by x, so runs[100] is the left-edge run and runs[1208] is the joint run.
        var runs = facade.VerticalStructure.ToDictionary(v => v.StructureRun.X);
        // The run at the left edge is lengthened to the upper slab and fixed on it.
        Assert.Equal((1400.0, true), (runs[100].StructureRun.Y2, runs[100].Fixation.OnSlab));
        // Each clamp on the joint stands once on each side of it.
        Assert.Equal(new[] { (0.0, -25.0), (0, 25), (608, -25), (608, 25), (1216, -25), (1216, 25) },
            runs[1208].Accessories.Where(a => a.Type != StructurePiece.PieceType.MobileBracket).Select(a => (a.Position, a.AxisOffset)).OrderBy(a => a));
        // A definition without a fixation mirrors too.
        Assert.Null(new VerticalStructureDefinition { StructureRun = runs[100].StructureRun }.FlippedY().Fixation);
    }

    [Fact]
    public void ProfileCutPlanPacksTheDrawnProfilesIntoBarsThatAddUp()
    {
        // A 2400 × 3000 façade gets three runs, 3000, 2400 and 2400 long. They are drawn and then
        // selected, so the cut plan works from what is in the drawing.
        var gui = new CAD_GUI(new Document(new Database(true, true), "t.dwg"));
        var dm = Model(("_gui", gui));
        var facade = Sc.GetFacades(new[] { Rect(0, 0, 2400, 3000, Cad.Facade.Name) }).Single();
        foreach (var (x, y2) in new[] { (100.0, 3000.0), (1200, 2400), (2300, 2400) })
            facade.VerticalStructure.Add(new VerticalStructureDefinition { StructureRun = new VerticalStructureRun { X = x, Y1 = 0, Y2 = y2 } });
        dm.Facades.Add(facade);
        gui.DrawFacades(dm, new[] { facade.Contour }, new Polygon[0]);
        gui.DrawStructure(dm);
        Run(dm, "DoSelectFacades", new object[] { null });

        // This command takes no arguments.
        Run(dm, "DoGenerateProfileDetails");

        // 6 m bars losing 5 mm a cut, longest first into the first bar with room: 3 + 2.4, then 2.4.
        var bars = faCADes.Tests.FacadeLibTests.Sheets(ReportOf(gui)).Single().Where(r => r.Length == 7 && r[0].Contains('-')).ToList();
        // With longest first, 3000 + 5 + 2400 + 5 = 5410 fits a 6000 bar. A further 2400 would
        // need 7815, so it starts a second bar.
        Assert.Equal(new[] { "3 + 2.4", "2.4" }, bars.Select(r => r[3]));
        // Each cell after the first is read by its leading number. Column 5 as a percentage of
        // column 1, plus column 6, must come to 100 within two decimals.
        foreach (var bar in bars.Select(r => r.Skip(1).Select(c => double.Parse(c.Split(' ')[0], CultureInfo.InvariantCulture)).ToArray()))
            Assert.Equal(100, 100 * bar[4] / bar[0] + bar[5], 2);
        // An empty bar loses nothing to cuts.
        Assert.False(new FactoryProfile { FullLength = 6000, LossOnCut = 5 }.CanFitLength(6001));
    }

    [Fact]
    public void ReportFillsTheTemplateWithTheDraftingSettingsAsText()
    {
        var gui = new CAD_GUI(new Document(new Database(true, true), "t.dwg"));
        // The angle brackets and ampersand in the project name must come out as literal text in
        // the document.
        var ds = new DraftingSettings { Project = "Tower <A> & B", Client = "C", Drafter = "D", Location1 = "L1", Location2 = "L2", Date = new DateTime(2026, 12, 1) };
        var dm = Model(("_gui", gui), ("_draftingSettings", ds));

        Run(dm, "DoGenerateReport", new object[] { null });

        using var doc = WordprocessingDocument.Open(ReportOf(gui), false);
        // Paragraph texts in document order. The last one is built from the drafting date fields.
        Assert.Equal(new[] { "Tower <A> & B", "CLIENT: C", "DRAFTER: D", "LOCATION", "L1", "L2", "Drafts", "00/12.26_00" }, doc.MainDocumentPart.Document.Body.Elements<Paragraph>().Select(p => p.InnerText));
    }

    [Fact]
    public void RedrawnProfileDetailsLabelTheCutsAsTheCutPlanNumbersThem()
    {
        var doc = new Document(new Database(true, true), "t.dwg");
        var (gui, dm) = (new CAD_GUI(doc), Model());
        dm.Facades.Add(Sc.GetFacades(new[] { Rect(0, 0, 1200, 2500, Cad.Facade.Name) }).Single());
        var bar = new FactoryProfile { TypeCode = "A", Code = 1, FullLength = 6000, LossOnCut = 5 };
        // This cut is marked as not in the model, and the test expects only one text label drawn
        // for the bar.
        bar.SubProfiles.Add(new ProfileRecountItem { ProfileType = ProfileCutType.L, Start = new Point(600, 0), End = new Point(600, 2500), InModel = false });
        bar.SubProfiles.Add(new ProfileRecountItem { ProfileType = ProfileCutType.L, Start = new Point(0, 0), End = new Point(0, 2500) });

        gui.DrawProfileDetails(dm, new() { [new ListingAccessory("Profiles\tProfile L Xml")] = new[] { bar } });
        // Drawn twice; a single label and a single table afterwards show the redraw replaces them.
        gui.DrawProfileDetails(dm, new() { [new ListingAccessory("Profiles\tProfile L Xml")] = new[] { bar } });

        // The label is the type code, the code padded to 5 digits, the cut's 1-based number in the
        // bar (2) and its length.
        Assert.Equal("A-00001-2 (2500)", Assert.Single(ModelSpace<DBText>(doc.Database)).TextString);
        var cells = Assert.Single(ModelSpace<Table>(doc.Database, CAD_GUI.ProfileDetailsBlockName)).Cells;
        // The bottom-right cell of the details table holds the bar's used percentage.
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
        // The second call must replace the first set of frames, which the count of 2 frame blocks
        // shows.
        gui.GenerateDrafts(dm, true);
        var report = gui.GetReportFilePath("docx");

        var folder = gui.ProducePDFs(dm);

        // The PDFs go in a folder named after the report file without its extension, one PDF per
        // draft.
        Assert.Equal(Path.ChangeExtension(report, null), folder);
        Assert.Equal(facade.DraftCount, Directory.GetFiles(folder, "*.pdf").Length);
        Assert.Equal(2, facade.DraftCount);
        Assert.Equal(2, ModelSpace<BlockReference>(doc.Database).Count(r => r.Name == DummyGUI.frameTXTBlockName));
    }
}
