/*
 * Draws the cutting plan for stock profile bars. LabelProfiles writes a numbered length tag beside
 * each in-model sub-profile in model space. GetOrCreateProfileDetailsBlock empties an existing
 * named block or creates a new one. For each accessory group it draws every bar as a row of
 * sub-profile lines, with kerf gaps, cut marks and any leftover length, and builds a summary table
 * beside the rows. Both methods need an open transaction, and the local helpers share the
 * enclosing method's table, row counter, cut-loss flag and running extents.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Brimeto.faCADes_lib;

#endregion

namespace faCADes {
    internal class CAD_Substructure {
        /// <summary>
        /// The class has only static members, so the private constructor stops it from being
        /// instantiated.
        /// </summary>
        private CAD_Substructure() { }
        
        /// <summary>
        ///     Label the profiles with tags left to right, bottom to top, each with it's own length. Must be called within
        ///     transaction.
        /// </summary>
        internal static void LabelProfiles(
            Transaction acTrans,
            BlockTable blockTable,
            DataModel dataModel,
            Dictionary<ListingAccessory, IEnumerable<FactoryProfile>> factoryProfiles,
            ObjectId textStyleId) {
            // Model space is opened for write because a text is appended to it for each label.
            var modelSpace = (BlockTableRecord) acTrans.GetObject(
                blockTable[BlockTableRecord.ModelSpace],
                OpenMode.ForWrite);
            // Labels sit 50 drawing units to the left of each bar's direction taken left to right,
            // measured from its midpoint.
            var verticalOffset = 50L;
            foreach (var kv in factoryProfiles) {
                foreach (var sp in kv.Value) {
                    // The numbering restarts at 1 for each stock bar and counts every sub-profile,
                    // as the details block does, though only those in the model are labelled.
                    foreach (var item in sp.SubProfiles.Where(p => p.InModel)) {
                        // The text layer is chosen per profile type, so labels follow the layer
                        // scheme of their beam kind.
                        var layer = dataModel.SystemConfiguration.Variables.AutoCAD.GetBeamTextLayer(item.ProfileType);
                        // Example: a bar whose text is "A", with a third sub-profile of length
                        // 1234.6, gives "A-3 (1235)". Math.Round with no mode rounds halves to
                        // even, so 1234.5 gives 1234.
                        var label = $"{sp}-{sp.SubProfiles.IndexOf(item) + 1} ({Math.Round(item.Length, 0)})";
                        var pos = CAD_Utils.ToAcPoint(item.Middle);
                        var dv = CAD_Utils.ToAcPoint(item.End) - pos;
                        // This is the unit direction from the bar's midpoint toward its end, so
                        // the label's rotation and offset do not depend on the bar's length.
                        dv = dv / dv.Length;
                        // A bar drawn right to left is turned to point left to right: the arcsine
                        // below then gives its angle, and the offset falls on the side the text
                        // grows toward.
                        if (dv.X < 0) dv = dv * -1d;
                        // Turning the direction +90° about Z gives the perpendicular along which
                        // the label is pushed off the bar.
                        var v = dv.RotateBy(
                            Math.PI / 2d,
                            new Vector3d(
                                0.0,
                                0.0,
                                1.0));
                        // The label's anchor is the midpoint moved 50 units along that
                        // perpendicular.
                        var newpos = pos + v * verticalOffset;
                        // With dv.X at least 0, the arcsine of dv.Y is the bar's angle in the
                        // range −π/2 to π/2. For example, dv (0.866, 0.5) gives π/6. Text height
                        // is 75.
                        CAD_Utils.InsertText(
                            acTrans,
                            modelSpace,
                            label,
                            newpos,
                            textStyleId,
                            layer.Name,
                            AttachmentPoint.BottomCenter,
                            Math.Asin(dv.Y),
                            75);
                    }
                }
            }
        }


        /// <summary>
        ///     Either erase and redraw the profile details block or or create a new one if it's not already drawn.
        /// </summary>
        /// <param name="acTrans">transaction</param>
        /// <param name="blockTable">the block table</param>
        /// <param name="dataModel">datamodel containing all variables</param>
        /// <param name="factoryProfiles">the stock profiles with split profile lines</param>
        /// <param name="textStyleId">textstyle to use with profile labels</param>
        /// <returns></returns>
        internal static Tuple<BlockTableRecord,Extents3d> GetOrCreateProfileDetailsBlock(
            Transaction acTrans,
            BlockTable blockTable,
            DataModel dataModel,
            Dictionary<ListingAccessory, IEnumerable<FactoryProfile>> factoryProfiles,
            ObjectId textStyleId) {
            #region init vars

            var verticalOffset = 50L;
            BlockTableRecord btr;
            // When the block already exists, its contents are erased but the record is kept, so
            // the same block name is reused.
            if (blockTable.Has(CAD_GUI.ProfileDetailsBlockName))
            {
                btr = (BlockTableRecord) acTrans.GetObject(
                    blockTable[CAD_GUI.ProfileDetailsBlockName],
                    OpenMode.ForWrite);
                // Each entity must be opened for write before Erase can be called on it.
                foreach (ObjectId entRef in btr) {
                    var obj = acTrans.GetObject(
                        entRef,
                        OpenMode.ForWrite);
                    obj.Erase();
                }
            } else {
                // The block table is open for read here, so it is upgraded before the new record
                // is added to it.
                blockTable.UpgradeOpen();
                btr = new BlockTableRecord {
                    Name = CAD_GUI.ProfileDetailsBlockName
                };
                // The record is added to the table first and then registered with the transaction,
                // so it is committed together with the transaction.
                blockTable.Add(btr);
                acTrans.AddNewlyCreatedDBObject(
                    btr,
                    true);
            }

            // The extents take in every line drawn by DrawLine and every table, and they are
            // returned so the caller knows the block's size.
            var extents = new Extents3d();
            // rowY is the running Y of the current row. It decreases by rowHeight for each bar and by
            // a further 800 between profile groups.
            var rowY = 0L;
            var lineWidth = 50L;
            var cutLineLength = 75L;
            var textHeight = 50L;
            var rowHeight = 200L;
            // From here on, 60 sets the gaps above bars, the gap before the bar name and,
            // multiplied by 20, the table's 1200-unit offset to the right.
            verticalOffset = 60L;
            // The table and row counter are declared out here so that InsertTableRow can reach
            // them. Each group replaces them.
            Table tb = null;
            var rowPos = 0;
            var hasCutLoss = false;
            foreach (var kv in factoryProfiles) {
                // Skipping empty groups keeps the First calls below from throwing.
                if (kv.Value.Count() == 0) continue;
                tb = new Table();
                tb.Layer = CAD_GUI.layerZeroName;
                tb.Color = CAD_Utils.ColorByLayer;
                rowPos = 0;
                tb.TableStyle = blockTable.Database.Tablestyle;
                // Example: a first bar of full length 6000 at rowY 0 puts the table at X 7200 and
                // Y 500, above and right of the group's rows.
                tb.Position = new Point3d(
                    kv.Value.First().FullLength + verticalOffset * 20,
                    rowY + rowHeight * 2.5,
                    0);
                // The title row goes in at index 0 and rowPos moves on to 1, so the header row
                // lands next.
                tb.InsertRows(
                    rowPos++,
                    rowHeight,
                    1);
                // The first bar's cut loss decides the column layout for the whole group.
                hasCutLoss = Utils.IsGT(
                    kv.Value.First().LossOnCut,
                    0);
                // This gives 4 columns, or 6 when there is cut loss, each 900 units wide.
                tb.InsertColumns(
                    0,
                    900,
                    4 + (hasCutLoss ? 2 : 0));
                var firstProfile = kv.Value.FirstOrDefault();
                // The "Xml" in the description becomes the stock length in metres. For example, a
                // full length of 6000 gives "6ml".
                var id = kv.Key.Description;
                if (firstProfile != null)
                    id = id.Replace(
                        "Xml",
                        $"{firstProfile.FullLength / 1000}ml");
                tb.Cells[0, 0].TextString = id;
                tb.Cells[0, 0].TextHeight = 75;
                tb.Cells[0, 0].Alignment = CellAlignment.MiddleCenter;
                // The title cell is merged across the full width: columns 0 to 3, or 0 to 5 with
                // cut loss.
                tb.MergeCells(
                    CellRange.Create(
                        tb,
                        0,
                        0,
                        0,
                        3 + (hasCutLoss ? 2 : 0)));
                // This is the header row. Without cut loss, InsertTableRow drops the cut-count and
                // cut-length headings.
                InsertTableRow(
                    Brimeto.faCADes_lib.View.Texts.FactoryProfileId,
                    Brimeto.faCADes_lib.View.Texts.FactoryProfileUsedLength,
                    Brimeto.faCADes_lib.View.Texts.FactoryProfileCutCount,
                    Brimeto.faCADes_lib.View.Texts.FactoryProfileCutLength,
                    Brimeto.faCADes_lib.View.Texts.FactoryProfileWastedLength,
                    Brimeto.faCADes_lib.View.Texts.FactoryProfileUsePercentage);

                foreach (var sp in kv.Value) {
                    // Every bar starts at X 0, so the rows line up at their left ends.
                    var startX = 0.0;
                    var textPosition = new Point3d(
                        startX - verticalOffset,
                        rowY,
                        0);
                    // The bar's name is right-aligned 60 units left of where the bar starts.
                    CAD_Utils.InsertText(
                        acTrans,
                        btr,
                        sp.ToString(),
                        textPosition,
                        textStyleId,
                        CAD_GUI.layerZeroName,
                        AttachmentPoint.MiddleRight,
                        0d,
                        75);
                    // p numbers every sub-profile from 1, in order, and matches the numbering that
                    // LabelProfiles uses.
                    long p = 0;
                    var nextLinePosition = new Point3d(
                        startX,
                        rowY,
                        0);
                    var afterFirstItem = false;
                    var itemLayer = CAD_GUI.layerZeroName;
                    // afterFirstItem is false only for the first sub-profile. Every later piece is
                    // shifted right by LossOnCut, leaving a gap for the saw kerf, and a cut mark
                    // is drawn in that gap.
                    foreach (var item in sp.SubProfiles) {
                        itemLayer = dataModel.SystemConfiguration.Variables.AutoCAD
                            .GetBeamTextLayer(item.ProfileType).Name;
                        var label = $"{sp}-{++p}";
                        var length = item.Length;
                        var halfLength = length / 2;
                        var prevLinePosition = nextLinePosition;
                        if (afterFirstItem) {
                            //cut
                            nextLinePosition += new Vector3d(
                                sp.LossOnCut,
                                0,
                                0);
                        }

                        // The anchor is centred over the piece, 60 units above the row. The length
                        // text sits there, and the name label sits 60 units higher.
                        textPosition = new Point3d(
                            nextLinePosition.X + halfLength,
                            rowY + verticalOffset,
                            0);
                        CAD_Utils.InsertText(
                            acTrans,
                            btr,
                            label,
                            textPosition + new Vector3d(
                                0,
                                verticalOffset,
                                0),
                            textStyleId,
                            itemLayer,
                            AttachmentPoint.BottomMid,
                            0d,
                            textHeight);
                        CAD_Utils.InsertText(
                            acTrans,
                            btr,
                            $"({Utils.d2i(length)})",
                            textPosition,
                            textStyleId,
                            itemLayer,
                            AttachmentPoint.BottomMid,
                            0d,
                            textHeight);
                        // The piece ends at its start plus its length, and the next piece starts
                        // from this point plus the kerf.
                        var myEndPoint = nextLinePosition + new Vector3d(
                            item.Length,
                            0,
                            0);
                        DrawLine(
                            btr,
                            nextLinePosition,
                            myEndPoint,
                            itemLayer,
                            lineWidth);
                        // prevLinePosition holds the previous piece's end, so the mark is centred
                        // in the kerf gap. Example: the previous piece ends at 1000 with loss 4,
                        // so the gap runs from 1000 to 1004 and the mark sits at 1002.
                        if (afterFirstItem) DrawCutLine(btr, prevLinePosition, sp.LossOnCut);
                        afterFirstItem = true;
                        nextLinePosition = myEndPoint;
                    }

                    // The leftover is drawn only when available length remains. It gets a final
                    // cut mark and kerf, then a thin line to the bar's full length. Example: full
                    // length 6000, last piece ending at 5500 and loss 4 give a mark at 5502 and a
                    // leftover line from 5504 to 6000.
                    if (Utils.IsGT(
                        sp.AvailableLength,
                        0)) {
                        DrawCutLine(
                            btr,
                            nextLinePosition,
                            sp.LossOnCut);
                        nextLinePosition += new Vector3d(
                            sp.LossOnCut,
                            0,
                            0);
                        DrawLine(
                            btr,
                            nextLinePosition,
                            new Point3d(
                                sp.FullLength,
                                rowY,
                                0),
                            CAD_GUI.layerZeroName);
                    }

                    // Each bar moves the next row 200 units down.
                    rowY = rowY - rowHeight;
                    // Lengths are rounded to whole units. The used percentage is written as the
                    // bar supplies it.
                    InsertTableRow(
                        sp.ToString(),
                        Math.Round(
                            sp.PlacedLength,
                            0).ToString(),
                        sp.TotalCuts.ToString(),
                        Math.Round(
                            sp.TotalLossOnCut,
                            0).ToString(),
                        Math.Round(
                            sp.AvailableLength,
                            0).ToString(),
                        sp.UsedPercentage.ToString());
                }


                // These group sums feed the total row. The full-length total also drives the
                // overall percentage.
                var sum = kv.Value.Select(sp => sp.PlacedLength).Sum();
                var fullLengthTotal = kv.Value.Select(sp => sp.FullLength).Sum();
                // This is the used percentage of stock, counted as the rows count it: all but the
                // leftover lengths. It assumes the total length is non-zero.
                var totalUsedPercentage = decimal.Round(
                    new decimal(100 * (1 - kv.Value.Select(sp => sp.AvailableLength).Sum() / fullLengthTotal)),
                    2).ToString();
                // The total row uses the same column layout as the bar rows, with the same
                // cut-loss handling.
                InsertTableRow(
                    Brimeto.faCADes_lib.View.Texts.Total
                        .ToUpperInvariant(),
                    Math.Round(
                        sum,
                        0).ToString(),
                    kv.Value.Select(sp => sp.TotalCuts).Sum().ToString(),
                    Math.Round(kv.Value.Select(sp => sp.TotalLossOnCut).Sum()).ToString(),
                    Math.Round(kv.Value.Select(sp => sp.AvailableLength).Sum()).ToString(),
                    totalUsedPercentage);
                // The table is appended only after all its rows are filled, and its extents are
                // added after that.
                btr.AppendEntity(tb);
                acTrans.AddNewlyCreatedDBObject(
                    tb,
                    true);
                extents.AddExtents(tb.GeometricExtents);
                // A further 800 units separate this group's rows from the next group's rows.
                rowY = rowY - 800;
            }

            #region internal functions
            Polyline2d DrawCutLine(BlockTableRecord bl, Point3d p, double lossOnCut) {
                return DrawLine(
                    bl,
                    p + new Vector3d(
                        lossOnCut / 2,
                        -cutLineLength,
                        0),
                    p + new Vector3d(
                        lossOnCut / 2,
                        cutLineLength,
                        0),
                    layer : CAD_GUI.layerZeroName,
                    width : lossOnCut);
            }

            // This writes a row at rowPos and advances rowPos. Without cut loss, the waste and use
            // columns move from 4–5 to 2–3, and the cut arguments are ignored.
            int InsertTableRow(string id = "",
                string usedL = "",
                string cutCount = "",
                string cutL = "",
                string wasteL = "",
                string usedPercentage = "") {
                // Rows follow this order: title, header, one row per bar, then the total row.
                tb.InsertRows(
                    rowPos,
                    rowHeight,
                    1);
                tb.Cells[rowPos, 0].TextString = id;
                tb.Cells[rowPos, 1].TextString = usedL;
                var offset = 0;
                if (hasCutLoss) {
                    offset = 2;
                    tb.Cells[rowPos, 2].TextString = cutCount;
                    tb.Cells[rowPos, 3].TextString = cutL;
                }

                tb.Cells[rowPos, 2 + offset].TextString = wasteL;
                tb.Cells[rowPos, 3 + offset].TextString = usedPercentage;

                //Set the height and alignment
                for (var x = 0; x < 4 + offset; x++) {
                    tb.Cells[rowPos, x].TextHeight = 75;
                    tb.Cells[rowPos, x].Alignment = CellAlignment.MiddleCenter;
                }

                // This returns the index that was just written and leaves rowPos on the next free
                // row.
                return rowPos++;
            }

            /// <summary>
            ///     Draw a line.
            /// </summary>
            /// <param name="startPoint">start point</param>
            /// <param name="endPoint">end point</param>
            /// <param name="layer">layer to use</param>
            /// <param name="width">constant width</param>
            Polyline2d DrawLine(BlockTableRecord blockTableRecord, Point3d startPoint, Point3d endPoint,
                string layer = null,
                double width = 0) {
                // A null, empty or whitespace layer name falls back to layer zero.
                if (string.IsNullOrWhiteSpace(layer))
                    layer = CAD_GUI.layerZeroName;

                var acPoly = CAD_Utils.AcPointsToAcPoly(new[] {
                    startPoint,
                    endPoint
                });

                // The polyline is appended and registered before its layer, colour and width are
                // set.
                blockTableRecord.AppendEntity(acPoly);
                acTrans.AddNewlyCreatedDBObject(
                    acPoly,
                    true);
                acPoly.Layer = layer;
                acPoly.Color = CAD_Utils.ColorByLayer;
                acPoly.ConstantWidth = width;
                // Each drawn line widens the extents that the method returns.
                extents.AddExtents(acPoly.GeometricExtents);
                return acPoly;
            }
            #endregion

            return new Tuple<BlockTableRecord, Extents3d>(btr, extents);
        }
        #endregion
    }
}
