/*
 * Builds listings from the data model as rows of cell values and hands them, in titled sections,
 * to Write. Write puts each section on its own worksheet of a new .xlsx file and opens that file
 * with the shell. Façade rows give sizes and areas, ceramic rows group pieces by size and colour
 * per façade and in total, substructure rows price the articles chosen for profiles and accessory
 * blocks, and profile rows show how factory profiles were cut. Areas are divided by 1e6 and
 * lengths by 1000 to give m² and m. Every cell holds either a string or a number rounded to three
 * places.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Brimeto.faCADes_lib.View;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Brimeto.faCADes_lib
{
    /// <summary>
    /// Writes the façade, ceramic, substructure and profile listings of the model as .xlsx
    /// workbooks, one sheet per section, and opens them.
    /// </summary>
    public class ListingReport
    {
        private readonly DataModel dm;

        public ListingReport(DataModel dataModel)
        {
            dm = dataModel;
        }

        public void GenerateFacadeListing()
        {
            // Areas arrive in mm² and are divided by 1e6 to give m²; Count is the number of holes.
            // Example: a 10000 × 3000 mm contour gives 30 m².
            var rows = dm.Facades.Select(f => new { f.Name, Box = f.Contour.BoundingBox, Area = f.Contour.GetArea() / 1e6, f.Holes.Count, Holes = f.Holes.Sum(h => h.GetArea()) / 1e6 }).ToList();
            // There is one header row, then one row per façade whose net area is area minus hole
            // area, then a total row whose width and height cells stay empty.
            Write((Texts.FacadeListingByFaçade, new[] { new object[] { Texts.Façade, Texts.Width_mm, Texts.Height_mm, Texts.Area_m2, Texts.Holes, $"{Texts.Holes} {Texts.Area_m2}", Texts.TotalArea_m2 } }
                .Concat(rows.Select(r => new object[] { r.Name, r.Box.Width, r.Box.Height, r.Area, r.Count, r.Holes, r.Area - r.Holes }))
                .Append(new object[] { Texts.Total, null, null, rows.Sum(r => r.Area), rows.Sum(r => r.Count), rows.Sum(r => r.Holes), rows.Sum(r => r.Area - r.Holes) })));
        }

        public void GenerateCeramicListing()
        {
            AbstractCalculation c = dm.Calculation;
            // On the by-façade sheet, each façade's name row comes before its own groups. The
            // total sheet merges groups with the same key across façades, orders them by key, and
            // ends with the calculation's summary rows.
            Write((Texts.CeramicListingByFaçade, dm.Facades.SelectMany(f => new[] { new object[] { f.Name } }.Concat(CeramicRows(f.CeramicPiecesRecount.Select(g => (g.Key, g.AsEnumerable())))))),
                (Texts.CeramicListingTotal, CeramicRows(dm.Facades.SelectMany(f => f.CeramicPiecesRecount).GroupBy(g => g.Key, (k, gs) => (k, gs.SelectMany(g => g))).OrderBy(g => g.k)).Concat(new[] {
                    new object[] { Texts.PieceCount, c.TotalPieces }, new object[] { Texts.WholePieceCount, c.TotalWholePieces },
                    new object[] { Texts.CutPieceCount, c.SinglePieces.Count(p => p.IsCut) }, new object[] { Texts.PieceCountSpecialCut, c.SpecialPieces },
                    new object[] { Texts.PieceArea_m2, c.DesignSurface }, new object[] { Texts.CutSurface_H, c.CutSurface },
                    new object[] { Texts.CutSurfacePercentage_H, c.CutSurfacePercentage } })));
        }

        /// <summary>One row per group of AbstractFacade.CeramicPiecesRecount: (height, width, colour name).</summary>
        private IEnumerable<object[]> CeramicRows(IEnumerable<(Tuple<double, double, string> Key, IEnumerable<Piece> Pieces)> groups) =>
            new[] { new object[] { Texts.Colour, Texts.PieceWidth_mm, Texts.PieceHeight_mm, Texts.PieceCount, Texts.PieceArea_m2 } }
            .Concat(groups.Select(g => new object[] { dm.Colours.FirstOrDefault(c => c.Name == g.Key.Item3)?.ShowName ?? g.Key.Item3, g.Key.Item2, g.Key.Item1, g.Pieces.Count(), g.Pieces.Sum(p => p.PieceArea) / 1e6 }));

        public void GenerateSubstructureListing()
        {
            // The by-façade sheet runs SubstructureRows on each façade alone, so its variant
            // headers repeat for every façade; the total sheet runs it once over all façades,
            // which merges their quantities.
            Write((Texts.SubstructureListingByFaçade, dm.AllFacades.SelectMany(f => new[] { new object[] { f.Name } }.Concat(SubstructureRows(new[] { f })))),
                (Texts.SubstructureListingTotal, SubstructureRows(dm.AllFacades)));
        }

        /// <summary>
        /// Profiles and accessory blocks of the façades mapped to the selected articles of their
        /// variant, with the extra screws, anchors and thermostops of each block; one block of rows
        /// per variant, merged by article code.
        /// </summary>
        private IEnumerable<object[]> SubstructureRows(IEnumerable<SimpleFacade> facades)
        {
            GenericCompanySettings cs = dm.SystemConfiguration?.CompanySettings;
            ListingSettingsContainer lsc = dm.ListingSettingsContainer;
            // Without company or listing settings, the section yields no rows from here.
            if (cs == null || lsc == null) yield break;
            // Blocks may share a name, so a block takes the first article that matches it.
            var blocks = new (string Block, string Item, Func<ListingVariantSettings, ListingAccessoryCandidates> Pick)[] {
                (cs.BracketBlock_Support, cs.Bracket_Support, l => l.Support_Bracket), (cs.BracketBlock_WallFixPoint, cs.Bracket_WallFixPoint, l => l.Wall_Bracket),
                (cs.BracketBlock_SlabFixPoint, cs.Bracket_SlabFixPoint, l => l.Slab_Bracket), (cs.BracketBlock_Support_Hole, cs.Bracket_Support, l => l.Support_Hole_Bracket),
                (cs.BracketBlock_WallFixPoint_Hole, cs.Bracket_WallFixPoint, l => l.Wall_Hole_Bracket), (cs.VerticalUnionElementBlock, cs.Vertical_Union_Element, l => l.Vertical_Union_Element),
                (cs.HorizontalUnionElementBlock, cs.Horizontal_Union_Element, l => l.Horizontal_Union_Element),
                (cs.ClampBlock_Single_Middle, cs.ClampFullName_Single_Middle, l => l.Clamp_Single_Middle), (cs.ClampBlock_Single_Stop_Top, cs.ClampFullName_Single_Stop_Top, l => l.Clamp_Single_Stop_Top),
                (cs.ClampBlock_Single_Stop_Bottom, cs.ClampFullName_Single_Stop_Bottom, l => l.Clamp_Single_Stop_Bottom), (cs.ClampBlock_Shared_Middle, cs.ClampFullName_Shared_Middle, l => l.Clamp_Shared_Middle),
                (cs.ClampBlock_Shared_Stop_Top, cs.ClampFullName_Shared_Stop_Top, l => l.Clamp_Shared_Stop_Top), (cs.ClampBlock_Shared_Stop_Bottom, cs.ClampFullName_Shared_Stop_Bottom, l => l.Clamp_Shared_Stop_Bottom),
                (cs.ClampBlock_Single_Cut, cs.ClampFullName_Single_Stop_Top, l => l.Clamp_Single_Stop_Top), (cs.ClampBlock_Shared_Cut, cs.ClampFullName_Shared_Stop_Top, l => l.Clamp_Shared_Stop_Top),
                (cs.ScrewBlock_ProfileCrossing, Texts.Screws, l => l.Vertical_Union_Element_Screws) };
            // Each line is one quantity of one article, tagged by variant; "" marks the main
            // variant used for profiles.
            var lines = new List<(string Variant, string Item, ListingAccessory A, double Quantity)>();
            void Add(string variant, string item, ListingAccessory a, double quantity)
            {
                // Null articles are skipped, as are screws when the company does not list screws
                // and thermostops when it does not implement them.
                if (a != null && (cs.SupportsScrewListing || a.AccessoryType != AccessoryTypes.Screw) && (cs.ImplementsThermoStops || a.AccessoryType != AccessoryTypes.Thermostop))
                    lines.Add((variant, item, a, quantity));
            }
            foreach (SimpleFacade f in facades)
            {
                foreach (var cut in f.StructureProfileRecount)
                {
                    // Profiles always take the article the main variant selects for that cut.
                    ListingAccessory a = lsc.MainVariant.GetProfileByCut(cut.Key).Selected;
                    // Units of m or ml (trimmed, any case) are priced by length: each cut length
                    // in mm times its count, summed, over 1000. Example: {2500: 4, 1200: 2} gives
                    // (10000 + 2400) / 1000 = 12.4 m; other units count the 6 pieces.
                    bool metres = a != null && new[] { "m", "ml" }.Contains(a.Units.Trim().ToLowerInvariant());
                    Add("", cs.GetBeamName(cut.Key), a, metres ? cut.Value.Sum(l => l.Key * l.Value) / 1000 : cut.Value.Sum(l => l.Value));
                }
                // Extras that depend on the profiles come from the company settings and are listed
                // in the main variant.
                foreach (var extra in cs.GetProfileAccessories(dm, f.StructureProfileRecount)) Add("", extra.Item1?.Description, extra.Item1, extra.Item2);
                foreach (var block in f.StructureAccessoryRecount)
                    foreach (var variant in block.Value)
                    {
                        ListingVariantSettings ls = lsc.AddVariant(dm.SystemConfiguration, variant.Key);
                        // A block missing from the table gives a default tuple whose Pick is null,
                        // so no main article is added for it, though its extras below still count.
                        var match = blocks.FirstOrDefault(b => b.Block == block.Key);
                        if (match.Pick != null) Add(variant.Key, match.Item, match.Pick(ls).Selected, variant.Value);
                        // Extras scale with the block count: 12 blocks with 2 screws each list 24
                        // screws.
                        if (cs.GetExtraAccessories(dm, variant.Key).TryGetValue(block.Key, out var extras))
                            foreach (var extra in extras) Add(variant.Key, extra.Item1?.Description, extra.Item1, variant.Value * extra.Item2);
                    }
            }
            // Each variant gets a title row and a header row, in the order the variants were first
            // seen.
            foreach (var variant in lines.GroupBy(l => l.Variant))
            {
                yield return new object[] { lsc.GetVariant(variant.Key).VariantTitle };
                yield return new object[] { Texts.ListingItem, Texts.ListingCode, Texts.ListingGama, Texts.ListingUnits, Texts.ListingQuantity, Texts.ListingUnitPrice, Texts.ListingTotal };
                // Lines with the same article code are merged; the first line supplies the item
                // name and the article's text and price.
                foreach (var article in variant.GroupBy(l => l.A.Code))
                {
                    ListingAccessory a = article.First().A;
                    double quantity = article.Sum(l => l.Quantity);
                    // Price is cast to double, and the total is quantity times unit price: 12.4 m
                    // at 3.50 gives 43.4.
                    yield return new object[] { $"{article.First().Item} {Text(a)}", a.Code, a.Gama, a.Units, quantity, (double)a.Price, quantity * (double)a.Price };
                }
            }
        }

        /// <summary>
        /// Chooses the text by accessory type; any type not named here, screws included, uses
        /// ScrewString.
        /// </summary>
        private static string Text(ListingAccessory a) => a.AccessoryType == AccessoryTypes.Profile ? a.ProfileString : a.AccessoryType == AccessoryTypes.Bracket ? a.BracketString
            : a.AccessoryType == AccessoryTypes.Clamp ? a.ClampString : a.AccessoryType == AccessoryTypes.Anchor ? a.AnchorString : a.ScrewString;

        public void GenerateProfileListing(Dictionary<ListingAccessory, IEnumerable<FactoryProfile>> factoryProfiles)
        {
            // For each article there is a title row of code and profile text, a header, and one
            // row per factory profile with lengths in m. The cut lengths are joined by " + " at 3
            // decimals, so cuts of 2500 and 1200 mm show as "2.5 + 1.2". Count and total-length
            // rows come last.
            Write((Texts.ProfileListing, factoryProfiles.SelectMany(kv => new[] {
                    new object[] { $"{kv.Key.Code} {kv.Key.ProfileString}" },
                    new object[] { Texts.FactoryProfileId, Texts.FactoryProfileLength, Texts.FactoryProfileCutCount, Texts.FactoryProfileResultingLengths, Texts.FactoryProfileUsedLength, Texts.FactoryProfileWastedLength, Texts.FactoryProfileUsePercentage } }
                .Concat(kv.Value.Select(fp => new object[] { fp.ToString(), fp.FullLength / 1000, fp.TotalCuts, string.Join(" + ", fp.SubProfiles.Select(p => Math.Round(p.Length / 1000, 3))),
                    fp.PlacedLength / 1000, fp.AvailableLength / 1000, (double)fp.UsedPercentage }))
                .Append(new object[] { Texts.ProfileCount, kv.Value.Count() })
                .Append(new object[] { Texts.ProfileTotalLength, kv.Value.Sum(fp => fp.FullLength) / 1000 }))));
        }

        /// <summary>
        /// Writes one sheet per section, its title in the first row, at the GUI's report path and
        /// opens the workbook.
        /// </summary>
        private void Write(params (string Title, IEnumerable<object[]> Rows)[] sections)
        {
            // The GUI supplies the file path for the xlsx extension.
            string path = dm.GUI.GetReportFilePath("xlsx");
            // The using block saves and closes the package before the shell opens the file.
            using (var doc = SpreadsheetDocument.Create(path, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart workbook = doc.AddWorkbookPart();
                workbook.Workbook = new Workbook(new Sheets());
                // Sheet ids start at 1 and rise with each section in order.
                uint id = 0;
                foreach (var (title, rows) in sections)
                {
                    WorksheetPart sheet = workbook.AddNewPart<WorksheetPart>();
                    // The title becomes row one; the rows are enumerated here, so any lazy row
                    // queries run at this point.
                    sheet.Worksheet = new Worksheet(new SheetData(rows.Prepend(new object[] { title }).Select(r => new Row(r.Select(MakeCell)))));
                    // Sheet names hold at most 31 characters and none of []:*?/\
                    string name = new string(title.Where(ch => !"[]:*?/\\".Contains(ch)).Take(31).ToArray());
                    // Id links this sheet entry to its worksheet part.
                    workbook.Workbook.Sheets.Append(new Sheet { Id = workbook.GetIdOfPart(sheet), SheetId = ++id, Name = name });
                }
            }
            // Shell execute opens the workbook in the program registered for .xlsx files.
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }

        private static Cell MakeCell(object value) => value is null || value is string
            ? new Cell { DataType = CellValues.InlineString, InlineString = new InlineString(new Text((string)value ?? "")) }
            : new Cell { CellValue = new CellValue(Math.Round(Convert.ToDouble(value), 3)) };
    }
}
