/*
 * Connects the model's GUI calls to one AutoCAD document. Reads go through Read: a layer filter or
 * a prompt picks entities, which are opened for reading inside one transaction and handed to a
 * callback that turns curves into polygons, pieces, profiles or definition lines. Draws go through
 * InModel: each draw method first creates its layers with Layers, clears them inside each façade
 * with CAD_Utils.CleanLayer(s), then appends polylines or block references to model space in a
 * single committed transaction. PrepareData must load the block definitions before any Insert uses
 * them, and GetReportFilePath must have set reportPath before ProducePDFs builds its folder from
 * it.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Brimeto.faCADes_lib;
using Brimeto.faCADes_lib.View;
using Brimeto.PlotManNG.PlotManNGCore;
using System.IO;
using Layer = Brimeto.faCADes_lib.CADSettings.Layer;
using PlotType = Brimeto.PlotManNG.PlotManNGCore.PlotType;
using Polygon = Brimeto.faCADes_lib.Polygon;
using PieceType = Brimeto.faCADes_lib.StructurePiece.PieceType;
using Point = Brimeto.faCADes_lib.Point;

namespace faCADes
{
    /// <summary>
    /// The AutoCAD front end of the model: draws into and reads back from one document.
    /// </summary>
    internal class CAD_GUI : DummyGUI
    {
        internal const string layerZeroName = "0";
        /// <summary>
        /// DrawProfileDetails checks for this block definition to tell whether the details block is
        /// new and still needs a reference placed.
        /// </summary>
        internal const string ProfileDetailsBlockName = "PROFILE_DETAILS";

        /// <summary>
        /// Every selection, drawing, zoom, regeneration and plot goes through this document and its
        /// database.
        /// </summary>
        private readonly Document acDoc;
        /// <summary>
        /// Written by GetReportFilePath and read by ProducePDFs, which takes its PDF folder name
        /// from it.
        /// </summary>
        private string reportPath;

        public CAD_GUI(Document acDoc)
        {
            this.acDoc = acDoc;
        }

        /// <summary>
        /// Picks curves on the façade, hole and definition-line layers, from the whole drawing or
        /// from a prompt. A cancelled or empty prompt leaves the returned GUIData empty.
        /// </summary>
        public override GUIData GetDataFromSelection(SystemConfiguration systemConfiguration, bool selectAll = false)
        {
            var cad = systemConfiguration.Variables.AutoCAD;
            var filter = Filter(new[] { cad.Facade.Name, cad.FacadeHoles.Name, cad.DefinitionLines.Name });
            var data = new GUIData();
            Read(selectAll ? acDoc.Editor.SelectAll(filter) : acDoc.Editor.GetSelection(filter), (tr, ents) =>
            {
                foreach (var p in ents.OfType<Curve>().Select(c => ToPolygon(cad, c)))
                {
                    // Curves on the façade and hole layers go in as polygons. A curve on the
                    // definition-line layer turns into definition lines through its first and last
                    // points.
                    if (p.LayerName != cad.DefinitionLines.Name) data.Polygons.Add(p);
                    // A drawn line keeps its extent, so only the façades it spans take it.
                    else foreach (var dl in DefinitionLine.FromPoints(p.Points.First(), p.Points.Last()))
                    {
                        // The extent is read along the line's own axis. For example, a vertical
                        // line from (500, 0) to (500, 3000) gets Min 0 and Max 3000 from the Y of
                        // its bounding box, while a horizontal line takes its X range.
                        var (b, vertical) = (p.BoundingBox, dl.Orientation == Brimeto.faCADes_lib.Orientation.VERTICAL);
                        data.DefinitionLines.Add(new ExtendedDefinitionLine { LineType = dl.LineType, Orientation = dl.Orientation, Direction = dl.Direction, Position = dl.Position, Min = vertical ? b.Min.Y : b.Min.X, Max = vertical ? b.Max.Y : b.Max.X });
                    }
                }
            });
            return data;
        }

        public override IEnumerable<Polygon> SelectPieces(SystemConfiguration systemConfiguration)
        {
            var pieces = new List<Polygon>();
            // The prompt has no layer filter. Every selected curve is converted as closed, and
            // only the polygons whose IsClosed holds are kept.
            Read(acDoc.Editor.GetSelection(), (tr, ents) => pieces.AddRange(ents.OfType<Curve>().Select(CAD_Utils.AcCurveToClosedPolygon).Where(p => p.IsClosed)));
            return pieces;
        }

        public override void DrawDefinitionLines(DataModel dataModel, AbstractFacade facade)
        {
            var layer = dataModel.SystemConfiguration.Variables.AutoCAD.DefinitionLines;
            Layers(new[] { layer });
            // Only lines inside this façade's contour are cleared first, so a redraw replaces them
            // without touching other façades.
            CAD_Utils.CleanLayer(acDoc, layer.Name, facade.Contour);
            var b = facade.Contour.BoundingBox;
            // FromPoints reads every drawn line back as a cut and two starts, so each position is drawn once.
            InModel((tr, bt, ms) =>
            {
                // Each line spans the whole contour's bounding box, not just its own part. For
                // example, a vertical line at 1200 in a box running 0..3000 in Y is drawn from
                // (1200, 0) to (1200, 3000), as an open polyline.
                foreach (var dl in facade.DefinitionLines.Select(d => (d.Orientation, d.Position)).Distinct())
                    Add(tr, ms, CAD_Utils.AcPointsToAcPoly(dl.Orientation == Brimeto.faCADes_lib.Orientation.VERTICAL
                        ? new[] { new Point3d(dl.Position, b.Min.Y, 0), new Point3d(dl.Position, b.Max.Y, 0) }
                        : new[] { new Point3d(b.Min.X, dl.Position, 0), new Point3d(b.Max.X, dl.Position, 0) }), layer.Name);
            });
        }

        public override void DrawFacades(DataModel dataModel, IEnumerable<Polygon> facades, IEnumerable<Polygon> holes)
        {
            var cad = dataModel.SystemConfiguration.Variables.AutoCAD;
            Layers(new[] { cad.Facade, cad.FacadeHoles });
            InModel((tr, bt, ms) =>
            {
                // Façades and holes are drawn as closed polylines. Nothing is cleared beforehand,
                // so each call adds new entities.
                foreach (var p in facades) Add(tr, ms, CAD_Utils.PolyToAcPoly(p), cad.Facade.Name, true);
                foreach (var p in holes) Add(tr, ms, CAD_Utils.PolyToAcPoly(p), cad.FacadeHoles.Name, true);
            });
        }

        public override void DrawPieces(DataModel dataModel, AbstractCalculation calculation)
        {
            // Only the calculation's SinglePieces are drawn.
            DrawPieces(dataModel, calculation.SinglePieces);
        }

        public override void DrawPieces(DataModel dataModel, IEnumerable<Piece> pieces)
        {
            var layers = dataModel.SystemConfiguration.Variables.AutoCAD.CeramicCleanLayers(dataModel);
            Layers(layers);
            // The ceramic layers are cleared inside every façade of the model, not only where
            // these pieces lie.
            foreach (var f in dataModel.Facades) CAD_Utils.CleanLayers(acDoc, layers.Select(l => l.Name), f.Contour);
            InModel((tr, bt, ms) =>
            {
                // The model-space draw order table is opened for writing once, and every piece
                // drawing shares it.
                var order = (DrawOrderTable)tr.GetObject(ms.DrawOrderTableId, OpenMode.ForWrite);
                foreach (var p in pieces) CAD_Piece.DrawPieceAsPolyWithoutXData(p, dataModel.SystemConfiguration, tr, order, ms);
            });
        }

        public override void DrawProfileDetails(DataModel dataModel, Dictionary<ListingAccessory, IEnumerable<FactoryProfile>> factoryProfiles)
        {
            var cad = dataModel.SystemConfiguration.Variables.AutoCAD;
            Layers(cad.AllBeamLayers());
            // Labels lie up to 50 + 75 units beside their bars (CAD_Substructure.LabelProfiles), so past the façade's edge.
            foreach (var f in dataModel.Facades) CAD_Utils.CleanLayers(acDoc, cad.BeamLayers.Keys.Select(t => cad.GetBeamTextLayer(t).Name), f.Contour.BoundingBox.OffsetBy(125).Polygon);
            // The same text style serves both the details block and the profile labels.
            var style = CAD_Utils.SetupTextStyle(acDoc.Database, "faCADes", "Arial");
            InModel((tr, bt, ms) =>
            {
                // This must be read before GetOrCreateProfileDetailsBlock runs, because that call
                // may create the block.
                var isNew = !bt.Has(ProfileDetailsBlockName);
                var details = CAD_Substructure.GetOrCreateProfileDetailsBlock(tr, bt, dataModel, factoryProfiles, style).Item1;
                // A block drawn before keeps its reference; a new one goes to the right of the façades.
                if (isNew)
                {
                    var max = dataModel.Facades.Select(f => f.Contour.BoundingBox.Max).ToList();
                    // For example, façades whose maximum corners are (10000, 3000) and (25000,
                    // 4000) put the reference at (26000, 4000). With no façades, DefaultIfEmpty
                    // gives 0, so the reference goes to (1000, 0).
                    var br = new BlockReference(new Point3d(max.Select(p => p.X).DefaultIfEmpty().Max() + 1000, max.Select(p => p.Y).DefaultIfEmpty().Max(), 0), details.ObjectId);
                    ms.AppendEntity(br);
                    tr.AddNewlyCreatedDBObject(br, true);
                }
                CAD_Substructure.LabelProfiles(tr, bt, dataModel, factoryProfiles, style);
            });
        }

        public override void RegenAll()
        {
            acDoc.Editor.Regen();
        }

        public override void PreviewFacade(AbstractFacade facade)
        {
            ShowObject(facade.Contour.BoundingBox);
        }

        public override void ShowObject(BoundingBox bbox)
        {
            // Zooms to the box using the factor 1.25 passed to CAD_Utils.ZoomToObject.
            CAD_Utils.ZoomToObject(acDoc, bbox, 1.25);
        }

        /// <summary>
        /// One frame per draft sheet: the sheets tile the façade's extents at its scale, and a text
        /// block beside each frame carries the drafting settings.
        /// </summary>
        public override void GenerateDrafts(DataModel dataModel, bool isStructure)
        {
            var layer = dataModel.SystemConfiguration.Variables.AutoCAD.Dimensions;
            var ds = dataModel.DraftingSettings;
            Layers(new[] { layer });
            // The sheets reach past the façade by their margins, where the legends sit: all of that is cleaned.
            foreach (var f in dataModel.Facades)
            {
                // s converts paper units into model units, and vx/vy are the viewport base in
                // model units. For example, with s = 50, a base of (20, 10) and a working width of
                // 400, the cleared box runs from b.Min.X − 1000 to b.Max.X + 20000 − 1000.
                double s = f.Scale.InverseValue, vx = f.PaperSize.ViewPortBase(f.PaperOrientation).X * s, vy = f.PaperSize.ViewPortBase(f.PaperOrientation).Y * s;
                var b = f.Contour.BoundingBox;
                CAD_Utils.CleanLayer(acDoc, layer.Name, new BoundingBox { Min = new Point(b.Min.X - vx, b.Min.Y - vy), Max = new Point(b.Max.X + f.PaperSize.WorkingWidth(f.PaperOrientation) * s - vx, b.Max.Y + f.PaperSize.WorkingHeight(f.PaperOrientation) * s - vy) }.Polygon);
            }
            InModel((tr, bt, ms) =>
            {
                foreach (var f in dataModel.Facades)
                {
                    var o = f.PaperOrientation;
                    var portrait = o == PaperOrientation.Portrait;
                    var s = f.Scale.InverseValue;
                    var b = f.Contour.BoundingBox;
                    // w and h are one sheet's drawing area in model units, which is the step
                    // between neighbouring sheets.
                    double w = f.PaperSize.DrawingWidth(o) * s, h = f.PaperSize.DrawingHeight(o) * s;
                    var vp = f.PaperSize.ViewPortBase(o);
                    // Every sheet of a façade gets the same attributes. The title's {name} and
                    // {type} placeholders are filled per façade, and the date is formatted in the
                    // current culture.
                    var attrs = new Dictionary<string, string>
                    {
                        ["TITLE"] = ds.Title.Replace("{name}", f.Name).Replace("{type}", isStructure ? Texts.Substructure : Texts.Ceramic),
                        ["PROJECT"] = ds.Project, ["CLIENT"] = ds.Client, ["LOCATION1"] = ds.Location1, ["LOCATION2"] = ds.Location2,
                        ["DRAFTER"] = ds.Drafter, ["DATE"] = ds.Date.ToShortDateString(), ["SCALE"] = f.Scale.ToString()
                    };
                    // The sheet count is rounded up on each axis. For example, a façade 25000 wide
                    // with w = 18000 gets 2 columns, and a façade with zero width or height gets
                    // no sheets.
                    for (int i = 0; i < Math.Ceiling(b.Width / w); i++)
                        for (int j = 0; j < Math.Ceiling(b.Height / h); j++)
                        {
                            // Moving back by the viewport base makes the sheet's drawing area
                            // start on the façade's extents rather than the frame's corner.
                            var at = new Point3d(b.Min.X + i * w - vp.X * s, b.Min.Y + j * h - vp.Y * s, 0);
                            // The frame blocks are drawn landscape; a portrait sheet turns it a quarter round its corner.
                            Insert(tr, bt, ms, frameBlockNamePrefix + f.PaperSize.Name, portrait ? at + new Vector3d(f.PaperSize.WorkingWidth(o) * s, 0, 0) : at, layer.Name, attrs, portrait ? Math.PI / 2 : 0, s);
                            // The text block is never rotated. Portrait sheets use the vertical
                            // variant, placed at the paper's legend offsets.
                            Insert(tr, bt, ms, portrait ? frameTXTVerticalBlockName : frameTXTBlockName, at + new Vector3d(f.PaperSize.LegendBaseX * s, f.PaperSize.LegendBaseY(o) * s, 0), layer.Name, attrs, 0, s);
                        }
                }
            });
        }

        public override string GetReportFilePath(string extension)
        {
            // Each call overwrites the remembered path, so ProducePDFs uses the latest one.
            return reportPath = base.GetReportFilePath(extension);
        }

        /// <summary>
        /// Reads back what is drawn across the façade: its pieces with their colours, profiles,
        /// structure lines and accessory blocks.
        /// </summary>
        public override void GetFacadeData(DataModel dataModel, AbstractFacade facade)
        {
            var cad = dataModel.SystemConfiguration.Variables.AutoCAD;
            var blocks = dataModel.SystemConfiguration.CompanySettings.StructureAccessoryBlocks.ToList();
            // Every configured layer is read, limited to what the façade's contour selects.
            Read(CAD_Utils.GetFilteredSelection(acDoc, Filter(cad.AllLayers(dataModel).Select(l => l.Name)), facade.Contour), (tr, ents) =>
            {
                // Built before the curves are read, so each piece can find the hatch tied to its
                // outline. If two hatches share a boundary, the later one wins.
                var polylineToHatch = new Dictionary<ObjectId, ObjectId>();
                foreach (var hatch in ents.OfType<Hatch>().Where(e => e.Layer == cad.PiecesHatch.Name))
                    foreach (ObjectId id in hatch.GetAssociatedObjectIds()) polylineToHatch[id] = hatch.ObjectId;
                foreach (var c in ents.OfType<Curve>())
                {
                    // Curves on closed-polygon layers come back closed; all others come back raw.
                    var p = ToPolygon(cad, c);
                    if (c.Layer == cad.Pieces.Name)
                    {
                        // The colour comes from the curve's layer record, not from the entity
                        // itself.
                        var layerColour = ((LayerTableRecord)tr.GetObject(c.LayerId, OpenMode.ForRead)).Color;
                        var piece = CAD_Piece.GetFacadeDataPieceWithoutXData(tr, c, p, dataModel, new Colour { Color = layerColour.ColorValue, Name = layerColour.ColorNameForDisplay }, polylineToHatch);
                        // Curves that CAD_Piece does not turn into a piece are skipped.
                        if (piece != null) facade.Pieces.Add(piece);
                    }
                    else if (cad.BeamLayerNames.Contains(c.Layer))
                        facade.StructureProfiles.Add(new ProfileRecountItem { ProfileType = cad.BeamTypeFromLayer(c.Layer), Start = p.Points.First(), End = p.Points.Last() });
                    else if (c.Layer == cad.SlabLines.Name) facade.SlabLines.Add(p);
                    else if (c.Layer == cad.StructureContour.Name) facade.StructureContourLines.Add(p);
                    else if (c.Layer == cad.ProfileCuttingLines.Name) facade.ProfileCuttingLines.Add(p);
                }
                // Only references named in the configured accessory blocks are counted, once per
                // reference.
                foreach (var br in ents.OfType<BlockReference>().Where(e => blocks.Contains(e.Name))) facade.CountAccessory(br.Name, "");
            });
            // Runs after all entities are read, so the recount sees every profile and accessory.
            facade.UpdateStructureSimpleRecount();
        }

        /// <summary>
        /// Loads the configuration's blocks into the drawing; ReleaseData regenerates after it.
        /// </summary>
        public override void PrepareData(DataModel dataModel)
        {
            // Besides the company's accessory blocks, the three paper frames and both text blocks
            // are loaded. A name with no .dwg resource is skipped.
            foreach (var name in dataModel.SystemConfiguration.CompanySettings.StructureAccessoryBlocks.Concat(new[] { frameA3BlockName, frameA2BlockName, frameA1BlockName, frameTXTBlockName, frameTXTVerticalBlockName }))
            {
                var path = dataModel.GetResource(name + ".dwg");
                if (path != null) CAD_Utils.RegisterBlock(acDoc, path, name);
            }
        }

        /// <summary>
        /// Regenerates the drawing, so references to blocks PrepareData redefined show the new definitions.
        /// </summary>
        public override void ReleaseData(DataModel dataModel)
        {
            RegenAll();
        }

        public override void InitialSetup(DataModel dataModel)
        {
            // The layers are created before the blocks are registered. No regeneration happens
            // here.
            Layers(dataModel.SystemConfiguration.Variables.AutoCAD.AllLayers(dataModel));
            PrepareData(dataModel);
        }

        public override void DrawStructure(DataModel dataModel)
        {
            var cad = dataModel.SystemConfiguration.Variables.AutoCAD;
            Layers(cad.StructureLayers(dataModel));
            foreach (var f in dataModel.Facades) CAD_Utils.CleanLayers(acDoc, cad.StructureCleanLayers().Select(l => l.Name), f.Contour);
            InModel((tr, bt, ms) =>
            {
                // For each façade, the vertical definitions come before the horizontal ones.
                foreach (var def in dataModel.Facades.SelectMany(f => f.VerticalStructure.Concat<AbstractStructureDefinition>(f.HorizontalStructure)))
                {
                    var run = def.AbstractStructureRun;
                    var line = new[] { CAD_Utils.ToAcPoint(run.StartPoint), CAD_Utils.ToAcPoint(run.EndPoint) };
                    Add(tr, ms, CAD_Utils.AcPointsToAcPoly(line), cad.GetBeamLayer(run.ProfileCut).Name);
                    // A definition with errors is drawn a second time, on the issues layer, on top
                    // of its beam line.
                    if (def.HasErrors) Add(tr, ms, CAD_Utils.AcPointsToAcPoly(line), cad.StructureIssues.Name);
                    foreach (var acc in def.AllAccessories())
                    {
                        var (block, layer) = Accessory(dataModel.SystemConfiguration.CompanySettings, cad, run, acc.Type);
                        // Accessories whose type has no block are skipped. A true Orientation
                        // turns the block half a turn.
                        if (block != null) Insert(tr, bt, ms, block, CAD_Utils.ToAcPoint(run.AccessoryInsertionPoint(acc)), layer.Name, rotation: acc.Orientation ? Math.PI : 0);
                    }
                }
            });
        }

        /// <summary>
        /// Plots every FRAME_A3/A2/A1 reference to its own PDF on that paper, in a folder named
        /// after the report, and returns the folder (null when there is no frame).
        /// </summary>
        public override string ProducePDFs(DataModel dataModel)
        {
            // Only references to the three frame blocks mark areas to plot.
            var properties = new PlotDrawingProperties(acDoc.Name)
            {
                PlotType = PlotType.BlockLimitByNameAndFilter,
                BlockNames = new List<string> { frameA3BlockName, frameA2BlockName, frameA1BlockName }
            };
            ConfigurationHelper.InstallResourceFiles(properties);
            // The folder is the report path without its extension, so "report.xlsx" gives a folder
            // "report" beside it. It is created even when nothing gets plotted.
            var folder = Directory.CreateDirectory(Path.ChangeExtension(reportPath, null)).FullName;
            var pdfs = new Printer(properties).PrintDrawing(acDoc, null,
                task => { task.PaperName = task.BlockName.Substring(frameBlockNamePrefix.Length); return true; },
                (i, layout) => Path.Combine(folder, $"{i}_{layout}.pdf"));
            return pdfs.Any() ? folder : null;
        }

        /// <summary>
        /// Block and layer of a structure accessory; shared clamps sit on runs between pieces.
        /// Types without a block give null.
        /// </summary>
        private static (string, Layer) Accessory(GenericCompanySettings cs, CADSettings cad, AbstractStructureRun run, PieceType type)
        {
            // This decides between shared and single clamp blocks for the clamp types below.
            var shared = run.AxisPlacedBetweenPieces;
            // Sections are tried in order, so the named types above take precedence over the range
            // cases. Any type below FirstClamp, plus the two L-profile holders, gets the support
            // bracket. Any remaining type below FirstReinforcement gets a middle clamp.
            switch (type)
            {
                case PieceType.SlabBracket: return (cs.BracketBlock_SlabFixPoint, cad.StructureSlabFixPoints);
                case PieceType.WallBracket: return (cs.BracketBlock_WallFixPoint, cad.StructureWallFixPoints);
                case PieceType.UnionElement: case PieceType.UnionElementOnNextProfile:
                    return (run is HorizontalStructureRun ? cs.HorizontalUnionElementBlock : cs.VerticalUnionElementBlock, cad.StructureProfileUnions);
                case PieceType.ProfileCrossingScrews: return (cs.ScrewBlock_ProfileCrossing, cad.StructureProfileUnions);
                case PieceType.VerticalExtremeBottomClamp: return shared ? (cs.ClampBlock_Shared_Stop_Bottom, cad.SharedStopBottom_Clamps) : (cs.ClampBlock_Single_Stop_Bottom, cad.SingleStopBottom_Clamps);
                case PieceType.VerticalExtremeTopClamp: return shared ? (cs.ClampBlock_Shared_Stop_Top, cad.SharedStopTop_Clamps) : (cs.ClampBlock_Single_Stop_Top, cad.SingleStopTop_Clamps);
                // The cut clamp uses its own blocks but goes on the same layers as the top stop
                // clamps.
                case PieceType.VecticalTopCutClamp: return shared ? (cs.ClampBlock_Shared_Cut, cad.SharedStopTop_Clamps) : (cs.ClampBlock_Single_Cut, cad.SingleStopTop_Clamps);
                case < PieceType.FirstClamp: case PieceType.LProfileReinforcedCornerHolder: case PieceType.LProfileSquareProfileHolder:
                    return (cs.BracketBlock_Support, cad.StructureSupportPoints);
                case < PieceType.FirstReinforcement: return shared ? (cs.ClampBlock_Shared_Middle, cad.SharedMiddle_Clamps) : (cs.ClampBlock_Single_Middle, cad.SingleMiddle_Clamps);
                // DrawStructure inserts nothing for the null block.
                default: return (null, null);
            }
        }

        private static Polygon ToPolygon(CADSettings cad, Curve c)
        {
            // A curve on one of the closed-polygon layers becomes a closed polygon; any other
            // curve keeps its raw points.
            return cad.ClosedPolygonLayers(null).Any(l => l.Name == c.Layer) ? CAD_Utils.AcCurveToClosedPolygon(c) : CAD_Utils.AcCurveToRawPolygon(c);
        }

        private static SelectionFilter Filter(IEnumerable<string> layerNames)
        {
            // Wraps the names in an <or … or> group, so an entity on any one of the layers passes.
            return new SelectionFilter(new[] { new TypedValue((int)DxfCode.Operator, "<or") }
                .Concat(layerNames.Select(l => new TypedValue((int)DxfCode.LayerName, l)))
                .Append(new TypedValue((int)DxfCode.Operator, "or>")).ToArray());
        }

        private void Read(PromptSelectionResult selection, Action<Transaction, List<Entity>> read)
        {
            // A cancelled or failed selection never calls the callback.
            if (selection.Status != PromptStatus.OK) return;
            using (var tr = acDoc.Database.TransactionManager.StartTransaction())
            {
                // Every entity is opened for reading before the callback runs, and the callback
                // gets them as a finished list.
                read(tr, selection.Value.Cast<SelectedObject>().Select(so => (Entity)tr.GetObject(so.ObjectId, OpenMode.ForRead)).ToList());
                tr.Commit();
            }
        }

        private void InModel(Action<Transaction, BlockTable, BlockTableRecord> draw)
        {
            // The transaction is disposed without a commit if the callback throws, and AutoCAD
            // then aborts it, so a failed draw leaves nothing half added.
            using (var tr = acDoc.Database.TransactionManager.StartTransaction())
            {
                var bt = (BlockTable)tr.GetObject(acDoc.Database.BlockTableId, OpenMode.ForRead);
                // Model space is opened for writing, while the block table is only read, so
                // callers can look up block definitions but not add them here.
                draw(tr, bt, (BlockTableRecord)tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite));
                tr.Commit();
            }
        }

        private void Layers(IEnumerable<Layer> layers)
        {
            // Each layer's creation is left to CAD_Utils.CreateLayer.
            foreach (var l in layers) CAD_Utils.CreateLayer(acDoc.Database, l);
        }

        private static void Add(Transaction tr, BlockTableRecord ms, Polyline2d pl, string layer, bool closed = false)
        {
            ms.AppendEntity(pl);
            tr.AddNewlyCreatedDBObject(pl, true);
            pl.Layer = layer;
            // ByLayer colour makes the polyline take its layer's colour.
            pl.Color = CAD_Utils.ColorByLayer;
            pl.Closed = closed;
        }

        private void Insert(Transaction tr, BlockTable bt, BlockTableRecord ms, string block, Point3d at, string layer, Dictionary<string, string> attrs = null, double rotation = 0, double scale = 1)
        {
            // The layer must already exist. The Layers call in each draw method makes sure of this
            // before Insert is used.
            var layerId = ((LayerTable)tr.GetObject(acDoc.Database.LayerTableId, OpenMode.ForRead))[layer];
            // bt[block] needs the definition already in the drawing, which is why PrepareData
            // registers the blocks. The scale applies evenly on all three axes.
            CAD_Utils.InsertBlock(tr, ms, block, layerId, at, bt[block], attrs, null, null, rotation, new Scale3d(scale));
        }
    }
}
