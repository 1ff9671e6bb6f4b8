using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Brimeto.faCADes_lib;
using Layer = Brimeto.faCADes_lib.CADSettings.Layer;
using Point = Brimeto.faCADes_lib.Point;
using Newtonsoft.Json;
using Autodesk.AutoCAD.Runtime;


namespace faCADes
{
    /// <summary>
    /// Helper methods to handle AutoCAD documents/entities/transactions
    /// </summary>
    public class CAD_Utils
    {
        private CAD_Utils() { }
        internal static readonly string AcFilterDictName = "ACAD_FILTER";
        internal static readonly string AcSpatialName = "SPATIAL";
        internal static string HatchSolid { get => "SOLID"; }
        internal static string HatchDiagonal { get => "ANSI31"; }
        internal static Autodesk.AutoCAD.Colors.Color ColorByLayer = Autodesk.AutoCAD.Colors.Color.FromColorIndex(ColorMethod.ByLayer, 256);
        internal static Dictionary<string, CADBlockMetadata> BlockMetadata { get; private set; } = new Dictionary<string, CADBlockMetadata>();
        private static Scale3d defaultScale3d = new Scale3d(1);

        internal static void CreateLayer(Database acDb, Layer layer)
        {
            using (Transaction acTrans = acDb.TransactionManager
                                            .StartTransaction())
            {
                // Open the Layer table
                LayerTable acLyrTbl = acTrans.GetObject(acDb.LayerTableId,
                                                    OpenMode.ForRead) as LayerTable;

                // Create the layer if it doesn't exist
                if (!acLyrTbl.Has(layer.Name))
                {
                    using (var lyrTblRec = new LayerTableRecord())
                    {
                        // Assign the layer its ACI color and a name
                        lyrTblRec.Name = layer.Name;
                        // The layer color value is cast to short as an ACI index.
                        lyrTblRec.Color = Autodesk.AutoCAD.Colors.Color.FromColorIndex(ColorMethod.ByAci, (short)layer.Color);

                        // Upgrade the Layer table for write
                        acLyrTbl.UpgradeOpen();

                        // Append the new layer to the Layer table and the transaction
                        acLyrTbl.Add(lyrTblRec);
                        acTrans.AddNewlyCreatedDBObject(lyrTblRec, true);
                    }
                }
                // The record is reopened by name so existing and new layers get the same settings
                // below.
                var ltr = acTrans.GetObject(acLyrTbl[layer.Name], OpenMode.ForWrite) as LayerTableRecord;
                ltr.IsOff = layer.IsOff;
                ltr.IsPlottable = layer.IsPlottable;
                ltr.Transparency = new Transparency(layer.TransparencyAlpha);
                // A frozen layer is thawed here so the transparency change above takes effect; it
                // also ends up unlocked in every case.
                if (ltr.IsFrozen) ltr.IsFrozen = false; // Otherwise, we couldn't change the transparency
                ltr.IsLocked = false;

                acTrans.Commit();
            }
        }

        internal static void UnlockLayer(Database acDb, ObjectId layerId)
        {
            using (Transaction acTrans = acDb.TransactionManager.StartTransaction())
            {
                // Assumes layerId points to a LayerTableRecord; any other id leaves ltr null.
                var ltr = acTrans.GetObject(layerId, OpenMode.ForWrite) as LayerTableRecord;
                ltr.IsLocked = false;
                acTrans.Commit();
            }
        }

        /// <summary>
        /// Changes the view to the size of the object given. Returns the previous view.
        /// </summary>
        /// <param name="acDoc"></param>
        /// <param name="containerScale">Percent for the view to be set bounded by the object dimension. 
        /// We do 1.25 to avoid selecting shapes outside of container.</param>
        internal static BoundingBox ZoomToObject(Document acDoc, BoundingBox bbox, double containerScale = 1)
        {
            BoundingBox originalView;
            using (Transaction acTrans =
                        acDoc.Database.TransactionManager.StartTransaction())
            {
                // Switches to model space so the view change applies to the model rather than a
                // paper layout.
                SetActiveLayout("Model");
                // Get the current view
                using (ViewTableRecord view = acDoc.Editor.GetCurrentView())
                {
                    // The current view is converted from center/width/height to a min/max box,
                    // e.g. center (100,50), width 40, height 20 gives min (80,40), max (120,60).
                    originalView = new BoundingBox()
                    {
                        Min = new Point(view.CenterPoint.X - view.Width / 2, view.CenterPoint.Y - view.Height / 2),
                        Max = new Point(view.CenterPoint.X + view.Width / 2, view.CenterPoint.Y + view.Height / 2)
                    };
                    Point center = bbox.Center;

                    view.CenterPoint = new Point2d(center.X, center.Y);
                    view.Width = bbox.Width * containerScale;
                    view.Height = bbox.Height * containerScale;
                    acDoc.Editor.SetCurrentView(view);
                }
                acTrans.Commit();
            }
            return originalView;
        }

        /// <summary>
        /// Wrapper for SelectCrossingPolygon that zooms to the contour before selecting and restores the view afterwards
        /// </summary>
        /// <param name="acDoc"></param>
        /// <param name="contour">Selects either only inside the contour or all elements without any filter</param>
        /// <returns></returns>
        internal static PromptSelectionResult GetFilteredSelection(Document acDoc, SelectionFilter filter, Polygon contour)
        {
            PromptSelectionResult res;
            if (contour != null)
            {
                var ogView = ZoomToObject(acDoc, contour.BoundingBox, 1.25);
                // The editor's crossing selection only sees what is on screen, so the zoom above
                // must run first and the restore must come after.
                res = acDoc.Editor.SelectCrossingPolygon(PolyTo3DCollection(contour, new Point()), filter);
                // The previous view is restored with scale 1, i.e. exactly the extents recorded
                // before the zoom.
                ZoomToObject(acDoc, ogView);
            }
            else
            {
                // With no contour, everything matching the filter in the drawing is selected.
                res = acDoc.Editor.SelectAll(filter);
            }
            return res;
        }

        internal static void CleanLayers(Document acDoc, IEnumerable<string> layerNames, Polygon contour)
        {
            using (Transaction acTrans =
                        acDoc.Database.TransactionManager.StartTransaction())
            {

                // First unlock and unfreeze layers
                LayerTable lt = acTrans.GetObject(acDoc.Database.LayerTableId, OpenMode.ForRead) as LayerTable;
                // Names not in the table are skipped; locked or frozen layers must be released
                // first, or the erase below could not open their entities for write.
                foreach (string l in layerNames)
                {
                    if (!lt.Has(l)) continue;
                    var ltr = acTrans.GetObject(lt[l], OpenMode.ForRead) as LayerTableRecord;
                    if (ltr.IsLocked)
                    {
                        // Upgrading only when a change is needed keeps untouched layers opened for
                        // read.
                        ltr.UpgradeOpen();
                        ltr.IsLocked = false;
                    }
                    if (ltr.IsFrozen)
                    {
                        ltr.UpgradeOpen();
                        ltr.IsFrozen = false;
                    }
                }

                // Define the filter to select entities on the specified layers
                var filter = new SelectionFilter(
                    new TypedValue[] { new TypedValue((int)DxfCode.Operator, "<or") }
                        .Union(layerNames.Select(layerName => new TypedValue((int)DxfCode.LayerName, layerName)))
                        .Union(new TypedValue[] { new TypedValue((int)DxfCode.Operator, "or>") })
                        .ToArray()
                );

                // Select all layers that has something crossing them.
                // For this purpose, we have a method that 
                // zooms the screen to the contour to make a crossing selection and returns the screen to its original position.

                var acSSPrompt = GetFilteredSelection(acDoc, filter, contour);
                // It's okay if there's nothing to erase
                if (acSSPrompt.Status == PromptStatus.OK)
                {
                    foreach (SelectedObject acSSObj in acSSPrompt.Value)
                    {
                        Entity ent = acTrans.GetObject(acSSObj.ObjectId, OpenMode.ForWrite) as Entity;
                        // Entities without bounds are skipped and never erased; the crossing
                        // selection is refined to entities whose bounding box polygon meets the
                        // contour.
                        if (ent.Bounds is Extents3d b)
                        {
                            BoundingBox bbox = FromAcBoundingBox(b);
                            // With a null contour every selected entity is erased, as the
                            // selection then spans the whole drawing.
                            if (contour == null || contour.IntersectsWith(bbox.Polygon))
                                ent.Erase();
                        }
                    }
                }
                acTrans.Commit();
            }
        }

        internal static void CleanLayer(Document acDoc, string layerName, Polygon contour)
        {
            CleanLayers(acDoc, new[] { layerName }, contour);
        }

        /// <summary>
        /// Reloads the block in the Autocad drawing and loads the metadata stored beside the file
        /// </summary>
        /// <param name="acDoc"></param>
        /// <param name="fullPath"></param>
        /// <param name="blockName"></param>
        internal static void RegisterBlock(Document acDoc, string fullPath, string blockName)
        {
            try
            {
                using (acDoc.LockDocument())
                {
                    // Load the drawing file
                    using (Database blockDb = new Database(false, true))
                    {
                        // The block file is opened for shared reading so a file open elsewhere can
                        // still be read.
                        blockDb.ReadDwgFile(fullPath, FileOpenMode.OpenTryForReadShare, true, "");
                        blockDb.CloseInput(true);

                        // Add or Update the block definition in the main drawing database
                        acDoc.Database.Insert(blockName, blockDb, false);
                    }
                    // Metadata is read from a json file beside the drawing with the same base
                    // name; when it is absent, default metadata is stored.
                    string metadataPath = Path.ChangeExtension(fullPath, "json");
                    var md = new CADBlockMetadata();
                    if (File.Exists(metadataPath))
                    {
                        md = JsonConvert.DeserializeObject<CADBlockMetadata>(File.ReadAllText(metadataPath));
                    }
                    // Remove then Add replaces metadata for a block that is registered again.
                    BlockMetadata.Remove(blockName);
                    BlockMetadata.Add(blockName, md);
                }
            }
            catch (System.Exception ex)
            {
                // Any failure, including bad json or an unreadable drawing, surfaces as an
                // IOException naming the block.
                throw new IOException("Issue inserting block " + blockName, ex);
            }
        }

        internal static BlockReference InsertBlock(Transaction acTrans, BlockTableRecord parent, string blockName, ObjectId layerId, Point3d point3d, ObjectId blockDefinitionId, Dictionary<string, string> attrs = null, Dictionary<string, object> dynamicAttrs = null, ObjectIdCollection attrDefObjIds = null, double rotation = 0, Scale3d? scale3d = null)
        {
            var acBlkRef = new BlockReference(point3d, blockDefinitionId);

            return FixNewBlock(acTrans, parent, blockName, layerId, point3d, rotation, scale3d, acBlkRef, attrs, dynamicAttrs, attrDefObjIds);
        }

        internal static ObjectIdCollection GetBlockAttributeDefinitionIds(Transaction acTrans, ObjectId blockTableRecordId)
        {
            // Create an ObjectIdCollection to hold the attribute definition ObjectIds
            ObjectIdCollection attributeDefinitionIds = new ObjectIdCollection();

            // Open the BlockTableRecord
            BlockTableRecord blockTableRecord = acTrans.GetObject(blockTableRecordId, OpenMode.ForRead) as BlockTableRecord;

            // Iterate through the entities in the BlockTableRecord
            foreach (ObjectId entityId in blockTableRecord)
            {
                // Check if the entity is an AttributeDefinition
                AttributeDefinition attDef = acTrans.GetObject(entityId, OpenMode.ForRead) as AttributeDefinition;
                if (attDef != null)
                {
                    attributeDefinitionIds.Add(entityId); // Add the ObjectId of the AttributeDefinition to the collection
                }
            }
            return attributeDefinitionIds;
        }

        /// <summary>
        /// Tags can repeat in one reference, so each tag maps to a list of values in attribute
        /// order; a null tag filter returns all tags.
        /// </summary>
        internal static Dictionary<string, List<string>> GetBlockAttributes(Transaction acTrans, BlockReference blockRef, IEnumerable<string> attributeTags = null)
        {
            Dictionary<string, List<string>> attributes = new Dictionary<string, List<string>>();
            foreach (ObjectId attId in blockRef.AttributeCollection)
            {
                AttributeReference attRef = (AttributeReference)acTrans.GetObject(attId, OpenMode.ForRead);
                if (attributeTags == null || attributeTags.Contains(attRef.Tag)) // Filter by specific attribute tags if specified
                {
                    if (!attributes.ContainsKey(attRef.Tag)) attributes[attRef.Tag] = new List<string>();
                    attributes[attRef.Tag].Add(attRef.TextString);
                }
            }
            return attributes;
        }

        internal static Point3d GetBlockGeometricCenter(Transaction acTrans, ObjectId blockTableRecordId)
        {
            // So we ignore the base point which we could set to anything (originally then, we assumed it was the bases center)
            Extents3d extents = GetBlockExtents(acTrans, blockTableRecordId);
            // Midpoint of the extents, e.g. min (0,0,0) and max (10,4,0) give (5,2,0).
            return (extents.MinPoint + extents.MaxPoint.GetAsVector()) / 2;
        }

        internal static Extents3d GetBlockExtents(Transaction acTrans, ObjectId blockTableRecordId)
        {
            BlockTableRecord btr = acTrans.GetObject(blockTableRecordId, OpenMode.ForRead) as BlockTableRecord;
            Extents3d extents = new Extents3d();
            // Compute the extents considering the blocks transformations, a.k.a. "transf"
            extents.AddBlockExtents(btr);

            return extents;
        }

        internal static BlockReference FixNewBlock(Transaction acTrans, BlockTableRecord parent, string blockName, ObjectId layerId, Point3d point3d, double rotation, Scale3d? scale3d, BlockReference acBlkRef, Dictionary<string, string> attrs = null, Dictionary<string, object> dynamicAttrs = null, ObjectIdCollection attrDefObjIds = null)
        {
            parent.AppendEntity(acBlkRef);
            acTrans.AddNewlyCreatedDBObject(acBlkRef, true);
            // Throws if the block was not registered through RegisterBlock first, since the
            // metadata lookup has no fallback.
            CADBlockMetadata bmd = BlockMetadata[blockName];
            // We don't set color, as we want flexibility for the user (but maybe not for block that differentiate NTC from THR) :(
            acBlkRef.LayerId = layerId;
            // Rotation, position and scale from the metadata are offsets added on top of the
            // requested values.
            acBlkRef.Rotation = rotation + bmd.GetRotation();
            acBlkRef.Position = point3d + bmd.GetPosition3d(scale3d, rotation);
            acBlkRef.ScaleFactors = bmd.GetScaleFactors(scale3d);

            // Apply block table record attribute definitions to this instance
            // Default scale of 1 is assumed down the line, unless instructed otherwise
            // If the attributes where defined with width 1 but size different from one, they could not scale:
            // Thus, we can set the default textStyle scaleFactor to 1 when defining the attribute.
            if (attrDefObjIds == null)
            {
                // When the caller passes no ids, they are read from the block definition; passing
                // them avoids rescanning the definition for many insertions.
                attrDefObjIds = GetBlockAttributeDefinitionIds(acTrans, acBlkRef.BlockTableRecord);
            }
            foreach (ObjectId id in attrDefObjIds)
            {
                AttributeDefinition attDef = acTrans.GetObject(id, OpenMode.ForRead) as AttributeDefinition;
                // Constant attributes belong to the block definition and take no reference.
                if (attDef.Constant) continue;
                AttributeReference attRef = new AttributeReference();
                // Uses the block transform after position, rotation and scale are set, so the
                // attributes land correctly.
                attRef.SetAttributeFromBlock(attDef, acBlkRef.BlockTransform);

                acBlkRef.AttributeCollection.AppendAttribute(attRef);
                acTrans.AddNewlyCreatedDBObject(attRef, true);

                // Handle specific attribute values
                if (attrs != null && attrs.ContainsKey(attDef.Tag)) attRef.TextString = String.IsNullOrWhiteSpace(attrs[attDef.Tag]) ? "" : attrs[attDef.Tag];
            }

            // Handle dynamic elements
            if (dynamicAttrs != null && dynamicAttrs.Count > 0)
            {
                DynamicBlockReferencePropertyCollection dbrProps = acBlkRef.DynamicBlockReferencePropertyCollection;
                foreach (DynamicBlockReferenceProperty prop in dbrProps)
                {
                    // Dynamic properties not named in dynamicAttrs keep their current values, and
                    // unknown names are ignored.
                    if (dynamicAttrs.ContainsKey(prop.PropertyName)) prop.Value = dynamicAttrs[prop.PropertyName];
                }
            }
            acBlkRef.RecordGraphicsModified(true);
            return acBlkRef;
        }

        internal static Point2dCollection PolyTo2DCollection(Polygon polygon, Point origin)
        {
            // Extract X, Y coordinates from each point in the polygon and adjust by the contour origin
            return new Point2dCollection(polygon.Points.Select(po => new Point2d(po.X - origin.X, po.Y - origin.Y)).ToArray());
        }

        internal static Point3dCollection PolyTo3DCollection(Polygon polygon, Point origin)
        {
            // Extract X, Y coordinates from each point in the polygon and adjust by the contour origin
            return new Point3dCollection(polygon.Points.Select(po => new Point3d(po.X - origin.X, po.Y - origin.Y, po.Z - origin.Z)).ToArray());
        }

        internal static Polygon PointCollectionToPoly(Point2dCollection points, Point3d start)
        {
            Polygon polygon = new Polygon();
            foreach (Point2d p in points)
                polygon.Points.Add(FromAcPoint(p + new Point2d(start.X, start.Y).GetAsVector()));
            polygon.Simplify(); // If borders are aligned, there are some adjacent equal points
            return polygon;
        }

        internal static Polyline2d PolyToAcPoly(Polygon polygon)
        {
            IEnumerable<Point3d> ac3DPoints = polygon.Points.Select(p => ToAcPoint(p));

            return AcPointsToAcPoly(ac3DPoints);
        }

        internal static Polyline2d AcPointsToAcPoly(IEnumerable<Point3d> vertices)
        {
            // Create Point3dCollection from the vertices
            var points = new Point3dCollection(vertices.ToArray());

            // No bulges: all segments are straight
            var bulges = new DoubleCollection(vertices.Select(v => 0.0).ToArray());

            // A 2D polyline with zero bulges, so every segment is straight and the shape is left
            // open.
            return new Polyline2d(Poly2dType.SimplePoly, points, 0, false, 0, 0, bulges);
        }

        internal static Point FromAcPoint(Point2d point)
        {
            return new Point(point.X, point.Y, 0);
        }

        internal static Point FromAcPoint(Point3d point)
        {
            return new Point(point.X, point.Y, point.Z);
        }

        internal static Point3d ToAcPoint(Point point)
        {
            return new Point3d(point.X, point.Y, point.Z);
        }

        internal static BoundingBox FromAcBoundingBox(Extents3d bbox)
        {
            return new BoundingBox()
            {
                Min = FromAcPoint(bbox.MinPoint),
                Max = FromAcPoint(bbox.MaxPoint)
            };
        }

        internal static Polygon AcCurveToRawPolygon(Curve acCurve)
        {
            Polygon polygon = new Polygon
            {
                LayerName = acCurve.Layer,
            };

            Point3dCollection pts = new Point3dCollection();
            acCurve.GetStretchPoints(pts);
            // Add stretch points.
            foreach (Point3d p in pts)
            {
                polygon.Points.Add(FromAcPoint(p));
            }
            // A curve that ends on its first point has that point dropped so each vertex appears
            // once. Otherwise the curve's own Closed flag decides, since a closed polyline lists
            // each vertex only once.
            if (polygon.Points.Count > 2 && polygon.Points.First().IsEqual(polygon.Points.Last()))
            {
                polygon.Points.RemoveAt(polygon.Points.Count - 1);
            }
            else
            {
                polygon.IsClosed = acCurve.Closed;
            }
            return polygon;
        }

        internal static Polygon AcCurveToClosedPolygon(Curve acCurve)
        {
            Polygon polygon = AcCurveToRawPolygon(acCurve);
            polygon.Simplify();
            return polygon;
        }

        internal static ObjectId SetupTextStyle(Database db, string textStyleName, string fontName)
        {
            ObjectId txtStyleId = ObjectId.Null;
            using (Transaction acTrans = db.TransactionManager.StartTransaction())
            {
                TextStyleTable acTxtStlTbl = acTrans.GetObject(db.TextStyleTableId, OpenMode.ForRead) as TextStyleTable;
                FontDescriptor font = new FontDescriptor(fontName, false, false, 0, 0);

                if (acTxtStlTbl.Has(textStyleName))
                {
                    using (TextStyleTableRecord acTxtStlTblRec = acTrans.GetObject(acTxtStlTbl[textStyleName], OpenMode.ForRead) as TextStyleTableRecord)
                    {
                        // The font is only rewritten when it differs, so an unchanged style stays
                        // opened for read.
                        if (acTxtStlTblRec.Font != font)
                        {
                            acTxtStlTblRec.UpgradeOpen();
                            acTxtStlTblRec.Font = font;
                        }
                    }
                }
                else
                {
                    TextStyleTableRecord acTxtStlTblRec = new TextStyleTableRecord();
                    acTxtStlTblRec.Name = textStyleName;
                    acTxtStlTblRec.Font = font;
                    acTxtStlTbl.UpgradeOpen();
                    acTxtStlTbl.Add(acTxtStlTblRec);
                    acTrans.AddNewlyCreatedDBObject(acTxtStlTblRec, true);
                }
                // Read after both branches so existing and new styles return the same id.
                txtStyleId = acTxtStlTbl[textStyleName];
                acTrans.Commit();
            }
            return txtStyleId;
        }

        /// <summary>
        /// Text is height 75, which will get scaled for any print/plot. This has to be declared at a transaction.
        /// Besides that, order of creation is irrelevant.
        /// </summary>
        /// <param name="acTrans"></param>
        /// <param name="b"></param>
        /// <param name="txt"></param>
        /// <param name="insPoint"></param>
        /// <param name="textStyleId"></param>
        /// <param name="layer"></param>
        /// <param name="justify"></param>
        /// <returns></returns>
        internal static DBText InsertText(Transaction acTrans, BlockTableRecord b, string txt, Point3d insPoint, ObjectId textStyleId, string layer = null, AttachmentPoint justify = AttachmentPoint.BottomLeft, double rotation = 0, double height = 75)
        {
            // Blank layer names fall back to layer zero.
            if (string.IsNullOrWhiteSpace(layer)) layer = CAD_GUI.layerZeroName; // Better use default as table could still not know about this layer
            DBText dbText = new DBText();
            // The text is added to the block and transaction before its properties are set.
            b.AppendEntity(dbText);
            acTrans.AddNewlyCreatedDBObject(dbText, true);
            // Assign dbtext attributes here.
            dbText.TextStyleId = textStyleId.IsNull ? b.Database.Textstyle : textStyleId;
            // With a justification other than BottomLeft, the alignment point sets the text's
            // placement.
            dbText.Justify = justify; // This is required.
            dbText.AlignmentPoint = insPoint;
            dbText.Rotation = rotation;
            dbText.Height = height;
            dbText.TextString = txt;
            dbText.Layer = layer;
            dbText.Color = ColorByLayer;
            return dbText;
        }

        /// <summary>
        /// Changes to View the given Layout where we can print from.
        /// </summary>
        /// <param name="layoutName"></param>
        internal static void SetActiveLayout(string layoutName = "Model")
        {
            // Change the current layout to the Model by setting
            // the CurrentLayout property. The CurrentLayout property
            // returns or sets the active Layout object's name.
            LayoutManager.Current.CurrentLayout = layoutName;
        }
    }
}
