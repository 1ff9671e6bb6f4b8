/*
 * Plot task for a whole layout, keyed only by its name. The override refreshes the drawing extents
 * and picks model or paper extents from Layout.ModelType. It then maps both corners and the world
 * origin through the current view's world-to-display matrix and stores the results as PlotOrigin
 * and PlotExtents. PassAllFilter is a layout filter that accepts every layout.
 */
using System;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Brimeto.PlotManNG.PlotManNGCore
{
    public class PlotLayoutTaskProperties : PlotTaskProperties
    {
        public PlotLayoutTaskProperties(DwgData.LayoutData LayoutData)
        {
            LayoutName = LayoutData.LayoutName;
        }
        public PlotLayoutTaskProperties(DwgData.LayoutData LayoutData, PlotProperties parent) : base(parent)
        {
            LayoutName = LayoutData.LayoutName;

        }
        protected override bool UpdateViewAndGeometryData(Document acDoc)
        {
            var acCurDb = acDoc.Database;
            PlotOrigin = new Point2d(0, 0);
            using (Transaction tr = acCurDb.TransactionManager.StartTransaction())
            {
                // We need to update the extents to account for the trans within the current space.
                acCurDb.UpdateExt(true);
                // The matrix comes from the current view, so the extents are expressed in that
                // view's display plane.
                var wcs2DCS = WCS2DCS(acDoc);
                Point3d ext_min, ext_max;

                if (Layout.ModelType)
                {
                    ext_min = acDoc.Database.Extmin;
                    ext_max = acDoc.Database.Extmax;
                }
                else
                {
                    ext_min = acDoc.Database.Pextmin;
                    ext_max = acDoc.Database.Pextmax;
                }
                // The world origin, mapped into display coordinates, becomes the plot origin.
                var center = new Point3d(0, 0, 0).TransformBy(wcs2DCS);
                ext_min = ext_min.TransformBy(wcs2DCS);
                ext_max = ext_max.TransformBy(wcs2DCS);
                PlotOrigin = new Point2d(center.X, center.Y);
                // A twisted view can swap corners. A 180° twist about the origin maps (0,0) and
                // (10,5) to (0,0) and (−10,−5), so per-axis Min and Max rebuild a valid box.
                PlotExtents = new Extents2d(Math.Min(ext_min.X, ext_max.X),
                                            Math.Min(ext_min.Y, ext_max.Y),
                                            Math.Max(ext_min.X, ext_max.X),
                                            Math.Max(ext_min.Y, ext_max.Y));
                tr.Commit();
            }
            return true;
        }

        
        /// <summary>
        /// Builds the matrix that maps world coordinates into the current view's display coordinates,
        /// from its target, view direction and twist.
        /// </summary>
        private Matrix3d WCS2DCS(Document acDoc)
        {
            // Identity is the default if the view cannot be read.
            Matrix3d mat = Matrix3d.Identity;
            var db = acDoc.Database;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                using (var view = acDoc.Editor.GetCurrentView())
                {
                    // Read right to left: place the view plane in world space, shift it to the
                    // target, then twist about the target. The inverse turns this into a
                    // world-to-display mapping.
                    mat = (Matrix3d.Rotation(-view.ViewTwist, view.ViewDirection, view.Target) *
                           Matrix3d.Displacement(view.Target - Point3d.Origin) *
                           Matrix3d.PlaneToWorld(view.ViewDirection)).Inverse();
                }
            }
            return mat;
        }

        /// <summary>
        /// The argument is not read; every layout passes.
        /// </summary>
        internal static bool PassAllFilter(PlotLayoutTaskProperties layout)
        {
            return true;
        }
    }
}
