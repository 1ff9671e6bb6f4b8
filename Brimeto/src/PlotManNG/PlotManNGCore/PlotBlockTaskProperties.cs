/*
 * Plot task for a single block reference, identified by the Handle and block name captured from a
 * BlockData. Its override re-finds the block in a document, confirms it is still a block reference
 * of that name, and fills PlotOrigin and PlotExtents from its geometry. For a model layout it also
 * turns the current view to the block's plane and rotation. The second constructor passes a parent
 * PlotProperties to the base for inherited settings.
 */
namespace Brimeto.PlotManNG.PlotManNGCore
{
    using Autodesk.AutoCAD.ApplicationServices;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;

    public class PlotBlockTaskProperties : PlotTaskProperties
    {
        /// <summary>
        /// The handle stays private; only the block name is exposed.
        /// </summary>
        Handle Handle { get; set; }
        public string BlockName { get; private set; }

        public PlotBlockTaskProperties(DwgData.BlockData BlockData)
        {
            LayoutName = BlockData.LayoutName;
            Handle = BlockData.Handle;
            BlockName = BlockData.BlockName;
        }

        public PlotBlockTaskProperties(DwgData.BlockData BlockData, PlotProperties parent) : base(parent)
        {
            LayoutName = BlockData.LayoutName;
            Handle = BlockData.Handle;
            BlockName = BlockData.BlockName;
        }

        protected override bool UpdateViewAndGeometryData(Document acDoc)
        {
            var acCurDb = acDoc.Database;
            PlotOrigin = new Point2d(0, 0);
            using (Transaction tr = acCurDb.TransactionManager.StartTransaction())
            {
                // We need to update the extents to account for the trans within the current space.
                acCurDb.UpdateExt(true);

                // Attempt to load our block
                var objectId = acDoc.Database.GetObjectId(false, Handle, 0);
                // The lookup does not create an id, so a handle absent from this drawing yields a
                // null id and the method returns false without setting extents.
                if (objectId.IsNull || objectId.IsEffectivelyErased || objectId.IsErased || !objectId.IsValid) return false;
                var blk = tr.GetObject(objectId, OpenMode.ForRead) as BlockReference;

                // The handle may resolve to a different object in another drawing, so a non-block
                // object or a different name also returns false.
                if (blk == null || blk.Name != BlockName) return false;

                Extents3d blkExt;

                var blkCenter = new Point3d(0, 0, 0);
                // On a paper layout, world extents are used directly and the origin is the block's
                // insertion point.
                if (Layout.ModelType == false)
                {
                    blkExt = blk.GeometricExtents;
                    blkCenter = blk.Position;
                }
                else
                {
                    // Transforming a copy by the inverse block transform gives extents in the
                    // block's own unrotated coordinates; the copy is disposed right after.
                    using (var blkTrans = (BlockReference)blk.GetTransformedCopy(blk.BlockTransform.Inverse()))
                        blkExt = blkTrans.GeometricExtents;
                    // The world location of the lower-left corner becomes the view target.
                    var minPoint = blkExt.MinPoint.TransformBy(blk.BlockTransform);
                    var s = blk.ScaleFactors;
                    // This matrix maps x to s.X*(x − min.X) on each axis. For example, min.X 10,
                    // max.X 30 and s.X 2 give 0 to 40, restoring drawing size with the corner at
                    // zero.
                    var trans = new Matrix3d(new double[] { s.X, 0, 0, -s.X * blkExt.MinPoint.X,
                                 0, s.Y, 0, -s.Y * blkExt.MinPoint.Y,
                                 0, 0, s.Z, -s.Z * blkExt.MinPoint.Z,
                                 0, 0, 0, 1 });
                    blkExt.TransformBy(trans);
                    using (ViewTableRecord acView = acDoc.Editor.GetCurrentView())
                    {
                        if (!acView.IsWriteEnabled)
                            acView.UpgradeOpen();

                        acView.ViewDirection = blk.Normal;
                        acView.ViewTwist = -blk.Rotation;
                        acView.Target = minPoint;

                        acDoc.Editor.SetCurrentView(acView);
                    }
                }
                // In the model case blkCenter is never assigned, so PlotOrigin stays (0, 0),
                // matching the view target placed on the corner.
                PlotOrigin = new Point2d(blkCenter.X, blkCenter.Y);
                PlotExtents = new Extents2d(blkExt.MinPoint.X, blkExt.MinPoint.Y, blkExt.MaxPoint.X, blkExt.MaxPoint.Y);
                tr.Commit();
            }
            return true;
        }
    }
}
