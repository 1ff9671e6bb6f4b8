using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Brimeto.faCADes_lib;
using ClipperLib;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;

namespace faCADes.Tests;

public class FacadeLibTests
{
    static readonly string SystemDir = Path.Combine(AppContext.BaseDirectory, "Config", "Generic", "Systems", "Standard");

    static Polygon Rect(double x1, double y1, double x2, double y2, string layer = null)
    {
        var p = new Polygon { LayerName = layer };
        foreach (var pt in new[] { new Point(x1, y1), new Point(x2, y1), new Point(x2, y2), new Point(x1, y2) }) p.Points.Add(pt);
        return p;
    }

    /// <summary>A calculation whose piece takes the system's values as the DataModel.SystemConfiguration setter sets them: the setter needs WPF.</summary>
    static StandardCalculation ShippedCalculation(SystemConfiguration sc)
    {
        var g = sc.Variables.General;
        var calc = new StandardCalculation { LengthenPiecesHorizontally = g.LengthenPiecesHorizontally, LengthenPiecesVertically = g.LengthenPiecesVertically, CutPiecesHorizontally = g.CutPiecesHorizontally, CutPiecesVertically = g.CutPiecesVertically };
        Piece.CutTolerance = g.PieceCutTolerance_mm;
        Piece p = calc.StandardPiece;
        (p.MinNominalWidth, p.MinNominalHeight, p.JointHorizontal, p.JointVertical, p.NominalSize) = (g.MinCutHorizontal_mm, g.MinCutVertical_mm, g.JointHorizontal_mm, g.JointVertical_mm, g.NominalSizes);
        (p.NominalHeight, p.NominalWidth) = sc.Dimensions.Single();
        return calc;
    }

    [Fact]
    public void CalculationOnTheShippedSystemAndTestDrawing()
    {
        SystemConfiguration sc = SystemConfiguration.ReadSystemDirectory(SystemDir);
        List<AbstractFacade> facades = sc.GetFacades(new TestGUI().GetDataFromSelection(sc).Polygons);
        AbstractFacade facade = Assert.Single(facades);
        Assert.Single(facade.Holes);
        facade.SetDefinitionLines(facade.CandidateDefinitionLines());
        StandardCalculation calc = ShippedCalculation(sc);

        calc.Calculate(facades);

        // 600x1200 pieces with 8 mm joints take 608x1208 cells. The 5136x2432 façade gives 4 rows,
        // and columns 1208 | 1208 (hole edges) | 1208 + 304 + 1208 (cut one centred in 2720):
        // 20 cells, minus 2 inside the 1208x1216 hole, 4 of them cut to 296 mm.
        Assert.Equal(18, calc.TotalPieces);
        Assert.Equal(4, calc.CutPiecesX);
        Assert.Equal(0, calc.CutPiecesY);
        // Two cut pieces share one whole piece: 14 + 2 whole pieces, each shared one losing
        // 1200*600 - 2*296*600 = 364800 mm2.
        Assert.Equal(16, calc.TotalWholePieces);
        Assert.Equal(0.7296, calc.CutSurface, 4);
    }

    [Fact]
    public void ManualCalculationWithTwoMeasuresLaysTheSecondSize()
    {
        SystemConfiguration sc = SystemConfiguration.ReadSystemDirectory(SystemDir);
        DataModel dm = CadTests.Model(("_calculation", ShippedCalculation(sc)), ("_calculations", new ObservableCollection<AbstractCalculation>()));
        AbstractFacade facade = sc.GetFacades(new List<Polygon> { Rect(0, 0, 3016, 1216, sc.Variables.AutoCAD.Facade.Name) }).Single();
        facade.SetDefinitionLines(facade.CandidateDefinitionLines());
        dm.Facades.Add(facade);
        (dm.Calculation.CalculationType, dm.Calculation.CalculationMeasures) = (CalculationType.Manual, CalculationMeasures.Two);
        (dm.Calculation.StandardPiece2.NominalHeight, dm.Calculation.StandardPiece2.NominalWidth) = (600, 600);
        CadTests.Run(dm, "DoPerformCalculation", new object[] { null });
        AbstractCalculation calc = Assert.Single(dm.Calculations);

        Assert.NotEqual(0, calc.TotalPieces2);
    }

    [Fact]
    public void WindZonesGiveEachBandOfTheFacadeItsOwnSupportDistance()
    {
        DataModel dm = CadTests.Model();
        dm.UseWindZones = true;
        var bbox = new BoundingBox { Max = new Point(3624, 3000) };
        var floors = new[] { new SystemVariables.WindStressFloor { Height_mm = 3000, LeftCaseMaxDistanceSupport_mm = 300, MiddleCaseMaxDistanceSupport_mm = 150, RightCaseMaxDistanceSupport_mm = 250 } };
        // The shipped bands are 15, 70 and 15 % of the width.
        Assert.Equal(new long[] { 300, 150, 250 }, new[] { 0.05, 0.5, 0.95 }.Select(f => AbstractFacade.MaxSupportSeparation(dm, bbox, floors, f * 3624, 1000)));
    }

    [Fact]
    public void ClipShapesAnnounceTheirNewStateAndCopiesKeepAnUnsetSize()
    {
        // A 600x600 cell less its top right quarter.
        var l = new Polygon();
        foreach (var pt in new[] { new Point(0, 0), new Point(600, 0), new Point(600, 300), new Point(300, 300), new Point(300, 600), new Point(0, 600) }) l.Points.Add(pt);
        foreach (Action<Piece> clip in new Action<Piece>[] { p => p.ClipShape = l, p => p.PieceClipShape = l })
        {
            var piece = new Piece();
            var seen = new Dictionary<string, object>();
            piece.PropertyChanged += (_, e) => seen[e.PropertyName] = e.PropertyName == nameof(Piece.PieceArea) ? piece.PieceArea : piece.IsClipped;
            clip(piece);
            Assert.Equal((piece.PieceArea, true), (seen[nameof(Piece.PieceArea)], seen[nameof(Piece.IsClipped)]));
        }
        // A copy of a piece with no size set follows its own design size.
        var copy = new Piece(new Piece());
        copy.NominalSize = true;
        Assert.True(copy.IsWhole);
    }

    [Fact]
    public void JambSettingsTurnJambsOnWithTheirWidths()
    {
        SystemConfiguration sc = SystemConfiguration.ReadSystemDirectory(SystemDir);
        AbstractFacade facade = sc.GetFacades(new List<Polygon> { Rect(0, 0, 3000, 3000, sc.Variables.AutoCAD.Facade.Name) }).Single();
        facade.JambSettings = "";
        facade.JambSettings = "J: 100 + 50";
        Assert.Equal((true, 100L, 50L, "J: 100 + 50"), (facade.UseJambs, facade.InitialJambWidth, facade.ExtraJambWidth, facade.JambSettings));
    }

    [Fact]
    public void CompanySettingsTellHplProfilesByMarkerAndGiveASharedBlockItsAccessoriesOnce()
    {
        SystemConfiguration sc = SystemConfiguration.ReadSystemDirectory(SystemDir);
        var settings = new CydaRaStandardCompanySettings();
        typeof(SystemConfiguration).GetProperty(nameof(SystemConfiguration.CompanySettings)).SetValue(sc, settings);
        string tsv = Path.GetTempFileName();
        File.WriteAllLines(tsv, File.ReadAllLines(sc.GetResource("listing_data.tsv")).Concat(new[] { "HPL-P", "HPL-TI", "HPL-TS" }.Select(c => $"Profiles\t{c}\tGeneric\tHorizontal profile\t\t{c}")
            .Append("Fixings\tWasher\tGeneric\tWasher\t\tW8").Append("Fixings\tScrew\tGeneric\tScrew\t\tDIN 571").Append("Fixings\tAnchor\tGeneric\tAnchor\t\tA8I\t\tINOX A2")));
        var listing = new ListingSettingsContainer(sc, tsv);

        Assert.Equal(new[] { "HPL-P" }, settings.HPL_P_Profiles(sc, listing.MainVariant).AllCandidates.Select(a => a.Code));
        // The vertical union element shares its block with the slab bracket.
        var extras = settings.GetExtraAccessories(CadTests.Model(("_systemConfiguration", sc), ("_listingSettingsContainer", listing)), "")[settings.BracketBlock_SlabFixPoint];
        Assert.Equal(new[] { 1, 1 }, new[] { "W8", "DIN 571" }.Select(code => extras.Count(e => e.Item1?.Code == code)));
    }

    [Fact]
    public void ListingSelectionsFromTheShippedListingData()
    {
        SystemConfiguration sc = SystemConfiguration.ReadSystemDirectory(SystemDir);
        ListingVariantSettings main = new ListingSettingsContainer(sc, sc.GetResource("listing_data.tsv")).MainVariant;
        Assert.Equal(new[] { "L40", "T100", "B-GP", "B-FP", "B-DFP", "B-DFP", "single_middle", "single_stop", "shared_middle", "shared_stop", "shared_stop", "S48", "A8" },
            new[] { main.GetProfileByCut(ProfileCutType.L), main.GetProfileByCut(ProfileCutType.T), main.Support_Bracket, main.Wall_Bracket, main.Slab_Bracket, main.Vertical_Union_Element,
                main.Clamp_Single_Middle, main.Clamp_Single_Stop_Top, main.Clamp_Shared_Middle, main.Clamp_Shared_Stop_Top, main.Clamp_Shared_Stop_Bottom, main.Clamp_Screws, main.Wall_Bracket_Anchor }
            .Select(c => c.Selected?.Code));
        Assert.Null(main.GetProfileByCut(ProfileCutType.J).Selected);
    }

    class ReportGUI : TestGUI
    {
        public string Report;
        public override string GetReportFilePath(string extension) => Report = base.GetReportFilePath(extension);
    }

    /// <summary>Each sheet of a listing workbook as rows of cell texts.</summary>
    internal static List<string[][]> Sheets(string xlsx)
    {
        using var doc = SpreadsheetDocument.Open(xlsx, false);
        return doc.WorkbookPart.Workbook.Sheets.Elements<Sheet>().Select(s => ((WorksheetPart)doc.WorkbookPart.GetPartById(s.Id)).Worksheet.Descendants<Row>()
            .Select(r => r.Elements<Cell>().Select(c => c.InnerText).ToArray()).ToArray()).ToList();
    }

    [Fact]
    public void SubstructureListingMapsBlocksToArticlesAndMergesByCode()
    {
        SystemConfiguration sc = SystemConfiguration.ReadSystemDirectory(SystemDir);
        var gui = new ReportGUI();
        DataModel dm = CadTests.Model(("_systemConfiguration", sc), ("_gui", gui), ("_listingSettingsContainer", new ListingSettingsContainer(sc, sc.GetResource("listing_data.tsv"))));
        AbstractFacade facade = sc.GetFacades(gui.GetDataFromSelection(sc).Polygons).Single();
        dm.Facades.Add(facade);
        gui.GetFacadeData(dm, facade);

        // The workbook is written before it is opened, which needs a desktop.
        try { new ListingReport(dm).GenerateSubstructureListing(); } catch (Win32Exception) { }

        var rows = Sheets(gui.Report).Last().Where(r => r.Length == 7).Skip(1)
            .ToDictionary(r => r[1], r => (double.Parse(r[4], CultureInfo.InvariantCulture), double.Parse(r[6], CultureInfo.InvariantCulture)));
        // TestGUI's blocks: 10 of each clamp, 5+10 slab brackets, 10+5 union elements (the block
        // shared with the crossing screws counts as union element), 10 wall and 10 support
        // brackets; profiles 7.5 m per type. Slab brackets and union elements are both B-DFP.
        // Screws: clamps 2*10 + 1*10 + 2*10 + 2*10 (bottom stops share the top block), union
        // 2*15 + 1*15, slab, wall, support 2 each: 185. Anchors: 2*15 + 2*15 + 2*10 + 1*10 = 90.
        Assert.Equal(new Dictionary<string, (double, double)> {
            ["T100"] = (7.5, 67.5), ["L40"] = (7.5, 37.5), ["shared_middle"] = (10, 10), ["shared_stop"] = (10, 10), ["single_middle"] = (10, 10), ["single_stop"] = (10, 10),
            ["B-DFP"] = (30, 180), ["B-FP"] = (10, 40), ["B-GP"] = (10, 30), ["S48"] = (185, 185), ["A8"] = (90, 90) }, rows);
    }

    [Fact]
    public void OffsetClipperGrowsAndShrinksAnLShapedPathPerAxis()
    {
        // Arms [0,300]x[0,100] and [0,100]x[0,200].
        var l = new List<IntPoint> { new(0, 0), new(300, 0), new(300, 100), new(100, 100), new(100, 200), new(0, 200) };
        double Area(List<List<IntPoint>> paths) => paths.Sum(p => Clipper.Area(p));

        var grown = Polygon.OffsetClipper(l, 10, 20);
        Assert.Single(grown);
        IntRect b = Clipper.GetBounds(grown);
        Assert.Equal((-10L, -20L, 310L, 220L), (b.left, b.top, b.right, b.bottom));
        Assert.Equal(320 * 140 + 120 * 240 - 120 * 140, Area(grown));
        Assert.Equal(280 * 60 + 80 * 160 - 80 * 60, Area(Polygon.OffsetClipper(l, -10, -20)));
        // Only the tall arm is more than 120 high: [10,90]x[60,140] is left.
        Assert.Equal(80 * 80, Area(Polygon.OffsetClipper(l, -10, -60)));
        Assert.Empty(Polygon.OffsetClipper(l, -150, 0));
        Assert.Same(l, Assert.Single(Polygon.OffsetClipper(l, 0, 0)));
    }

    [Fact]
    public void GeometryChecksOfLoadGUIData()
    {
        Polygon facade = Rect(0, 0, 1000, 1000);
        // A hole sticking out of its façade leaves an area outside it; one inside leaves none.
        Assert.Equal(100 * 100, Rect(900, 100, 1100, 200).Subtract(facade).GetArea());
        Assert.Equal(0, Rect(100, 100, 200, 200).Subtract(facade).GetArea());
        Polygon overlapping = Rect(500, 500, 1500, 1500);
        Assert.Same(overlapping, Polygon.FirstPairwiseIntersection(new[] { Rect(2000, 0, 3000, 1000), overlapping, facade }));
        // Façades or holes that only share an edge do not overlap.
        Assert.Null(Polygon.FirstPairwiseIntersection(new[] { facade, Rect(1000, 0, 2000, 1000), Rect(0, 1000, 1000, 2000) }));
    }
}
