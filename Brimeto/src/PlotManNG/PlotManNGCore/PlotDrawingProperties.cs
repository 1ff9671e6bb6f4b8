using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Brimeto.PlotManNG.PlotManNGCore
{
    /// <summary>
    /// Typesaved version of NGPLOT-Propertybag for Drawing from toe "Module Class".
    /// Holds DwgData as well as list of PlotTasks of the Drawing
    /// </summary>
    public class PlotDrawingProperties : PlotProperties
    {
        //DWG-Data of the drawing to be plotted
        public DwgData DwgData { get; private set; }

        //List of Plottasks, initially empty
        public List<PlotTaskProperties> PlotTasks = new List<PlotTaskProperties>();

        /// <summary>
        /// Generative, creates DWG-Data assiciated to the given filename
        /// </summary>
        /// <param name="FileName">Filename of dwg to be plotted</param>
        public PlotDrawingProperties(string FileName)
        {
            //Initialize our DWG-Data class
            DwgData = new DwgData(FileName);
        }
        
        /// <summary>
        /// Cloning variant: the base copies the plot settings from parent before the DwgData for
        /// this file is created.
        /// </summary>
        public PlotDrawingProperties(string FileName, PlotProperties parent) : base(parent)
        {
            DwgData = new DwgData(FileName);
        }

        /// <summary>
        /// (Re-)fills the PlotTasks property on the basis of the DwgData that was uploaded to caller
        /// Hints: DWGData gets caller to initialize if not already happened.
        /// Type of plot tasks is detremined by PLotType of current object!
        /// </summary>
        /// <param name="LayoutPlotFilter">A filter that takes PlotLayoutTaskProperties and returns true if the object is to be included in the result</param>
        /// <param name="BlockPlotFilter">A filter that takes PlotBlockTaskProperties and returns true if the object is to be included in the result</param>
        public void RefreshTaskData(bool ForceDwgReload = false, Func<PlotLayoutTaskProperties, bool> layoutPlotFilter = null, Func<PlotBlockTaskProperties, bool> blockPlotFilter = null)
        {
            //avoid collecting task of tasks, while starting from zero with possible refresh of underlying DwgInfo
            if (ForceDwgReload || !DwgData.Initialized)
                DwgData.Initialize();
            // Clearing first makes repeated calls replace the task list rather than append to it,
            // even when the DwgData was not reloaded.
            PlotTasks.Clear();

            // Only the PlotType of this drawing decides which kind of task is built; any other
            // value leaves PlotTasks empty.
            switch (PlotType)
            {
                case PlotType.ZoomExtentsByFilter:
                    foreach (DwgData.LayoutData ldata in DwgData.Layouts)
                    {
                        // Each task is built with this object as parent, so it starts from the
                        // drawing's plot settings before the filter sees it.
                        PlotLayoutTaskProperties p_task = new PlotLayoutTaskProperties(ldata, this);
                        // A null filter accepts every layout.
                        if (layoutPlotFilter is null || layoutPlotFilter(p_task))
                        {
                            PlotTasks.Add(p_task);
                        }
                    }
                    break;
                case PlotType.BlockLimitByNameAndFilter:
                    foreach (DwgData.BlockData bdata in DwgData.Blocks)
                    {
                        //Pre-filtering if we have Name-filtered blocks enabled
                        if(BlockNames.Count==0 || BlockNames.Contains(bdata.BlockName))
                         {
                            // An empty BlockNames list means no name filter, so every block gets a
                            // task before blockPlotFilter is applied.
                            PlotBlockTaskProperties p_task = new PlotBlockTaskProperties(bdata, this);
                            if (blockPlotFilter is null || blockPlotFilter(p_task))
                            {
                                PlotTasks.Add(p_task);
                            }
                        }
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Base Class for PlotTask properties. Holds the relevant data for plotting that we don't have on Layout/DWG-Level.
    /// Eligable sub-Classes are for Zoom-Extends Layout Tasks and for Block Over-all-Geomatry Tasks
    /// </summary>
    public abstract class PlotTaskProperties : PlotProperties
    {
        /// <summary>
        /// Called by PrintSetUp only after Layout has been found; returning false reports an error
        /// to the user.
        /// </summary>
        protected abstract bool UpdateViewAndGeometryData(Autodesk.AutoCAD.ApplicationServices.Document acDoc);

        public PlotTaskProperties()
        { }

        /// <summary>
        /// CloningConstructor
        /// </summary>
        /// <param name="parent"></param>
        public PlotTaskProperties(PlotProperties parent) : base(parent)
        { }

        // Readonly value that got initialized from upper DwgData class - tells us a name of Layout in parent that is related with our task
        public string LayoutName { get; protected set; }

        //If true that overwites caller decisions to plot this task
        private bool _Skip = false;
        //still need a corresponding Autodesk.AutoCAD.Layout objecz as baseline for translation from LayoutName.
        public Autodesk.AutoCAD.DatabaseServices.Layout Layout { get; internal set; }

        //bounding box of all non-ptcl collected info on the plotted content
        public Autodesk.AutoCAD.DatabaseServices.Extents2d PlotExtents { get; internal set; }

        //plotting origin on commit
        public Autodesk.AutoCAD.Geometry.Point2d PlotOrigin { get; internal set; }

        /// <summary>
        /// Tests superficially based on plot corners whether if our plot is in landscape mode
        /// </summary>
        internal bool IsLandscape()
        {
            // Width equal to height counts as landscape, so a square extent is plotted with no
            // rotation.
            return (PlotExtents.MaxPoint.X - PlotExtents.MinPoint.X >= PlotExtents.MaxPoint.Y - PlotExtents.MinPoint.Y);
        }

        //Looks up the Layout for LayoutName, makes it current and lets the subclass update view and geometry data
        public void PrintSetUp(Autodesk.AutoCAD.ApplicationServices.Document acDoc)
        {
            var db = acDoc.Database;
            // Reset so a lookup that finds nothing leaves Layout null instead of keeping an
            // earlier match.
            Layout = null;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var layoutDict = (Autodesk.AutoCAD.DatabaseServices.DBDictionary)tr.GetObject(db.LayoutDictionaryId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);

                foreach (Autodesk.AutoCAD.DatabaseServices.DBDictionaryEntry entry in layoutDict)
                {
                    // Null, erased or invalid dictionary entries are skipped before opening, since
                    // they cannot be opened as a Layout.
                    if (entry.Value.IsNull || entry.Value.IsErased || entry.Value.IsEffectivelyErased || !entry.Value.IsValid) { continue; }
                    var r = tr.GetObject(entry.Value, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Layout;
                    if (r != null && r.LayoutName == LayoutName && !r.IsErased && !r.IsDisposed)
                    {
                        Layout = r;

                        //Make current layout tab
                        var lm = Autodesk.AutoCAD.DatabaseServices.LayoutManager.Current;
                        // Switching the current tab here means every later layout in a run changes
                        // the tab the user sees.
                        lm.CurrentLayout = LayoutName;

                        break;
                    }
                }
                tr.Commit();
            }
            // On a missing layout the method returns without calling the subclass, so Layout stays
            // null for the caller.
            if (Layout == null)
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.GetString($"\nError\tLayout {LayoutName} Not found in drawing!");

                return;
            }
            if (!UpdateViewAndGeometryData(acDoc))
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.GetString("\nError\tSomething went wrong in subclass!");

                return;
            }
        }
        public bool Skip
        {
            get { return _Skip; }
            // The write happens only when the value changes.
            set { if (!(_Skip == value)) _Skip = value; }
        }
    }
}
