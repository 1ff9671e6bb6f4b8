#region

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Brimeto.faCADes_lib;
using Colour = Brimeto.faCADes_lib.Colour;
using Exception = System.Exception;
using Polygon = Brimeto.faCADes_lib.Polygon;

#endregion

namespace faCADes {
    /// <summary>
    ///     Handles operations between CAD specific code and Piece related code.
    /// </summary>
    internal class CAD_Piece {
        private CAD_Piece() { }

        /// <summary>
        ///     Draw the clip inside a polyline, this removes all extended data and transaction must be initialised outside this
        ///     function.
        /// </summary>
        /// <param name="piece">the piece we want to draw on CAD</param>
        /// <param name="systemConfiguration">ref to the system configuration</param>
        /// <param name="acTrans">transaction object to use with any operations</param>
        /// <param name="drawOrderTR">Drawing order table</param>
        /// <param name="model">Block table record ie model space</param>
        /// <returns>List o added items</returns>
        internal static List<ObjectId> DrawPieceAsPolyWithoutXData(
            Piece piece,
            SystemConfiguration systemConfiguration,
            Transaction acTrans,
            DrawOrderTable drawOrderTR,
            BlockTableRecord model) {
            var acLyrTbl = (LayerTable) acTrans.GetObject(model.Database.LayerTableId, OpenMode.ForRead);
            var linesLayerName = systemConfiguration.Variables.AutoCAD.Pieces.Name;
            var linesLayer = (LayerTableRecord) acTrans.GetObject(acLyrTbl[linesLayerName], OpenMode.ForRead);
            // Pick the outline to draw: the clipped shape when the piece is clipped, otherwise the
            // full contour, and in both cases the joint-inclusive variant when joints are drawn.
            var poly = piece.IsClipped
                ? (systemConfiguration.Variables.General.DrawJoints
                    ? piece.PieceClipShape
                    : piece.ClipShape)
                : (systemConfiguration.Variables.General.DrawJoints
                    ? piece.PieceContour
                    : piece.Contour);
            // An empty outline draws nothing and returns an empty list, so callers must not assume
            // at least one id comes back.
            if (poly.Points.Count == 0) return new List<ObjectId>();
            var outPoly = CAD_Utils.PolyToAcPoly(poly);
            // The polyline must be closed because the hatches below use it as their boundary loop.
            outPoly.Closed = true;
            // The outline is appended and added to the transaction before any hatch, because the
            // hatch loops refer to its ObjectId.
            model.AppendEntity(outPoly);
            acTrans.AddNewlyCreatedDBObject(
                outPoly,
                true);
            var result = new List<ObjectId> {
                outPoly.ObjectId
            };

            outPoly.LayerId = linesLayer.Id;
            outPoly.Color = CAD_Utils.ColorByLayer;
            // The cut (diagonal) hatch comes first in this array and the solid hatch second, so
            // after the reverse below the solid hatch ends up ahead of the cut hatch in the
            // draw-order list.
            if (systemConfiguration.Variables.General.DrawPieceHatches) {
                var hatches = new[] {
                    new Tuple<string, Brimeto.faCADes_lib.CADSettings.Layer>(
                        CAD_Utils.HatchDiagonal,
                        systemConfiguration.Variables.AutoCAD.PiecesCutHatch),
                    new Tuple<string, Brimeto.faCADes_lib.CADSettings.Layer>(
                        CAD_Utils.HatchSolid,
                        systemConfiguration.Variables.AutoCAD.PiecesHatch)
                };
                foreach (var tpl in hatches) {
                    var (patternName, layer) = tpl;
                    var isSolid = patternName == CAD_Utils.HatchSolid;
                    // A whole piece that is not clipped gets only the solid hatch; the diagonal
                    // cut hatch marks pieces that were cut or clipped.
                    if (!isSolid && piece.IsWhole && !piece.IsClipped)
                        continue;

                    var hatch = new Hatch {
                        Normal = new Autodesk.AutoCAD.Geometry.Vector3d(
                            0.0,
                            0.0,
                            1.0),
                        Elevation = 0.0
                    };
                    hatch.SetDatabaseDefaults();
                    hatch.SetHatchPattern(
                        HatchPatternType.PreDefined,
                        patternName);
                    hatch.PatternAngle = 0.0;
                    hatch.PatternScale = 10.0;
                    // Throws if the configured hatch layer does not exist in the layer table.
                    var hatchLayer = (LayerTableRecord) acTrans.GetObject(
                        acLyrTbl[layer.Name],
                        OpenMode.ForRead);
                    hatch.LayerId = hatchLayer.Id;
                    // The solid hatch takes the configured colour index, and GetPieceColour reads
                    // a piece's colour back from that non-ByLayer colour. The cut hatch follows
                    // its layer.
                    if (isSolid) hatch.ColorIndex = systemConfiguration.Variables.General.Color;
                    else hatch.Color = CAD_Utils.ColorByLayer;
                    hatch.SetHatchPattern(
                        HatchPatternType.PreDefined,
                        patternName);
                    // The hatch has to be in the database before Associative is set and the loop
                    // is appended, since an associative loop links to database objects.
                    model.AppendEntity(hatch);
                    acTrans.AddNewlyCreatedDBObject(
                        hatch,
                        true);
                    result.Add(hatch.ObjectId);
                    hatch.Associative = true;
                    hatch.AppendLoop(
                        HatchLoopTypes.Default,
                        new ObjectIdCollection(new[] {
                            outPoly.ObjectId
                        }));
                    hatch.EvaluateHatch(true);
                }
            }

            // Reversing puts the hatches ahead of the outline, so SetRelativeDrawOrder places the
            // outline on top of its fills.
            result.Reverse();
            drawOrderTR.SetRelativeDrawOrder(new ObjectIdCollection(result.ToArray()));

            return result;
        }


        /// <summary>
        ///     Get's a facade piece with an optional set of properties without Xml data. Note xml extended data is ignored, you
        ///     should not pre-trim by selecting non-piece objects
        /// </summary>
        /// <param name="acTrans"></param>
        /// <param name="acObj"></param>
        /// <param name="poly"></param>
        /// <param name="dataModel"></param>
        /// <param name="layerColour"></param>
        /// <param name="polylineToHatch"></param>
        internal static Piece GetFacadeDataPieceWithoutXData(
            Transaction acTrans,
            DBObject acObj,
            Polygon poly,
            DataModel dataModel,
            Colour layerColour,
            Dictionary<ObjectId, ObjectId> polylineToHatch = null) {
            // A missing or empty outline gives null, not a piece.
            if (poly == null || poly.Points.Count == 0)
                return null;
            var colour = GetPieceColour(
                acTrans,
                acObj,
                layerColour,
                polylineToHatch);
            var facadeObj = new Piece(dataModel.Calculation.StandardPiece) {
                Colour = colour
            };
            // The outline goes into PieceClipShape when the standard piece uses nominal size,
            // otherwise into ClipShape, so it lands in the field the drawing code reads for that
            // mode.
            if (facadeObj.NominalSize)
                facadeObj.PieceClipShape = poly;
            else
                facadeObj.ClipShape = poly;
            return facadeObj;
        }

        /// <summary>
        ///     Work out what colour the piece should be either from it's existing hatch or from the layer colour instead.
        /// </summary>
        /// <param name="acTrans">open </param>
        /// <param name="acObj"></param>
        /// <param name="layerColour"></param>
        /// <param name="polylineToHatch"></param>
        /// <returns></returns>
        private static Colour GetPieceColour(
            Transaction acTrans,
            DBObject acObj,
            Colour layerColour,
            Dictionary<ObjectId, ObjectId> polylineToHatch) {
            Hatch hatch = null;
            if (polylineToHatch != null && polylineToHatch.ContainsKey(acObj.ObjectId)) {
                hatch = (Hatch) acTrans.GetObject(
                    polylineToHatch[acObj.ObjectId],
                    OpenMode.ForRead);
            }

            // A missing hatch, or one whose colour is ByLayer, falls back to the layer colour.
            // Otherwise the hatch's own colour is used.
            return hatch == null || hatch.Color.IsByLayer
                ? layerColour
                : new Colour {
                    Color = hatch.Color
                        .ColorValue,
                    Name = hatch.Color.ColorNameForDisplay
                };
        }
    }
}
