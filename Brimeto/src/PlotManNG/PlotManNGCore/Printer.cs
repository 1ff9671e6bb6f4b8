using System;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.PlottingServices;

namespace Brimeto.PlotManNG.PlotManNGCore
{
    /// <summary>
    /// Plots each task of one PlotDrawingProperties to its own PDF, one page per file.
    /// </summary>
    public class Printer
    {
        PlotDrawingProperties PlotDrawingProperties;

        public Printer(PlotDrawingProperties PlotDrawingProperties)
        {
            this.PlotDrawingProperties = PlotDrawingProperties;
        }

        public class ResultingPDF
        {
            public string Path { get; set; }
            public string LayoutName { get; set; }

            /// <summary>
            /// Stored as the ToString text of the Extents2d, for reporting only.
            /// </summary>
            public string PlotExtents { get; set; }

            public string PlotOrigin { get; set; }

            //for better sorting (has 1,...)
            public int Position { get; set; }
        }

        /// <summary>
        /// Public Method that has to do all the work to plot autocad layout into new pdf
        /// </summary>
        /// <param name="acDoc">Current Autodesk.AutoCAD.ApplicationServices.DocumentServices.Document to be plotted</param>
        /// <param name="layoutPlotFilter">Lambda Presicate for PlotLayoutTaskProperties vrious choices of filteing layouts or use null for "all"</param>
        /// <param name="blockPlotFilter">Lambda Presicate for PlotBlockTaskProperties or null for "all"</param>
        /// <param name="fileNameFormatter">Formatter function that takes int and drawing layout name and returns a name of pdf to be created without any extension (default "_n_layoyout")</param>
        /// <returns>List of ResultingPDF records containing name and infos on the resulting </returns>
        public IEnumerable<ResultingPDF> PrintDrawing(Autodesk.AutoCAD.ApplicationServices.Document acDoc = null, Func<PlotLayoutTaskProperties, bool> layoutPlotFilter = null, Func<PlotBlockTaskProperties, bool> blockPlotFilter = null, Func<int, string, string> fileNameFormatter = null)
        {
            //When not explicitly transferred, we do it with MDI-Active document
            if (acDoc == null)
                acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            //Naming Rule for PDf's Name
            if (fileNameFormatter is null)
            {
                // Default name, e.g. task 2 on layout "Plan" gives "_2_Plan"; it is passed as the
                // output file of BeginDocument.
                fileNameFormatter = (int j, string layoutName) => { return $"_{j}_{layoutName}"; };
            }

            var db = acDoc.Database;

            //At this Point that method that we need to go on the road
            List<ResultingPDF> PrintedPdfLayouts = new List<ResultingPDF>();

            //internal PlotTask-pointer
            int i = 0;

            //go for it
            PlotDrawingProperties.DwgData.Initialize(db);
            // false: DwgData was just initialized from db, so a second reload is not forced.
            PlotDrawingProperties.RefreshTaskData(false, layoutPlotFilter, blockPlotFilter);

            foreach (var PlotTaskProperties in PlotDrawingProperties.PlotTasks)
            {
                // Skipped tasks do not advance i, so Position and default names stay consecutive
                // from 1 over the plotted tasks only.
                if (PlotTaskProperties.Skip) { continue; }
                i++;

                // Start a transaction
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    //creating other dependeID context infos in task via parent-lookup (and some geometyry-based calculations)
                    PlotTaskProperties.PrintSetUp(acDoc);

                    //All the plot-info composing for that task - where 99% is directly from LayoutBaseInfos
                    var pi = GeneratePlotInfo(PlotTaskProperties);

                    // Reads PlotTaskProperties.Layout, which PrintSetUp leaves null when the
                    // layout name is not found.
                    var resultingPdf = new ResultingPDF()
                    {
                        Position = i,
                        LayoutName = PlotTaskProperties.Layout.LayoutName,
                        PlotExtents = PlotTaskProperties.PlotExtents.ToString(),
                        PlotOrigin = PlotTaskProperties.PlotOrigin.ToString(),
                        Path = fileNameFormatter(i, PlotTaskProperties.Layout.LayoutName)
                    };

                    //The magic thing itself...
                    using (PlotEngine pe = PlotFactory.CreatePublishEngine())
                    {
                        // A new engine per task gives each PDF its own BeginPlot/EndPlot pair; the
                        // Begin and End calls must stay in this nesting order.
                        pe.BeginPlot(null, null);
                        //Begin new PDF
                        pe.BeginDocument(pi, PlotTaskProperties.Layout.LayoutName, null, 1, true, resultingPdf.Path);

                        //Begin first page
                        PlotPageInfo ppi = new PlotPageInfo();

                        // true marks this as the last page, so each document holds exactly one
                        // page.
                        pe.BeginPage(ppi, pi, true, null);
                        // No graphics are sent between these calls; the engine renders the page
                        // from pi.
                        pe.BeginGenerateGraphics(null);

                        pe.EndGenerateGraphics(null);
                        pe.EndPage(null);

                        //Finalize Document
                        pe.EndDocument(null);
                        pe.EndPlot(null);
                    }
                    tr.Commit();
                    // Added only after the plot ends without an exception, so the list holds only
                    // tasks whose plot calls all completed.
                    PrintedPdfLayouts.Add(resultingPdf);
                }
            }
            return PrintedPdfLayouts;
        }

        /// <summary>
        /// Internal Method that makes the given layout the current layout tab.
        /// </summary>
        /// <param name="NewCurrentLayout"></param>
        private void MakeLayoutCurrent(Layout NewCurrentLayout)
        {
            // Unused in this class; it switches the tab the same way PrintSetUp does.
            using (var tr = NewCurrentLayout.Database.TransactionManager.StartTransaction())
            {
                //Make current layout tab
                var lm = Autodesk.AutoCAD.DatabaseServices.LayoutManager.Current;
                lm.CurrentLayout = NewCurrentLayout.LayoutName;
                tr.Commit();
            }
        }

        /// <summary>
        /// Composes PlotInfo for PlotPdf2:Print()-Method considering the information from the upper layers of code.
        /// </summary>
        /// <param name="PlotTaskProperties"></param>
        /// <returns></returns>
        private PlotInfo GeneratePlotInfo(PlotTaskProperties PlotTaskProperties)
        {
            // Create a new PlotInfo class object
            var pi = new PlotInfo
            {
                //That basically what Autocad Windows GUI does as well: sets basic layout infos and overwrites with the overrides in next step
                Layout = PlotTaskProperties.Layout.ObjectId
            };

            //create eset PlotSettings object in the type of origin layout...
            PlotSettings ps = new PlotSettings(PlotTaskProperties.Layout.ModelType);
            // Starting from a copy of the layout keeps its own settings for anything not
            // overridden below; the layout itself is not changed.
            ps.CopyFrom(PlotTaskProperties.Layout);

            //...and apply all manipulations we want to have to them
            var psv = PlotSettingsValidator.Current;

            //Plotting Geometry
            if (PlotTaskProperties.IsLandscape())
                psv.SetPlotRotation(ps, PlotRotation.Degrees000);
            else
                psv.SetPlotRotation(ps, PlotRotation.Degrees090);

            // Extents plots everything on the layout; Window plots only PlotExtents, after the
            // origin has been set.
            switch (PlotTaskProperties.PlotType)
            {
                case PlotType.ZoomExtentsByFilter:
                    //Plotting Geometry - Task Specific
                    psv.SetPlotType(ps, Autodesk.AutoCAD.DatabaseServices.PlotType.Extents);
                    break;
                case PlotType.BlockLimitByNameAndFilter:
                    // Indicate that the origin of the plotting is 0,0 rather than at 0,0 in the layout
                    psv.SetPlotOrigin(ps, PlotTaskProperties.PlotOrigin);
                    //that done apply pw-area to the psv
                    psv.SetPlotWindowArea(ps, PlotTaskProperties.PlotExtents);
                    // The window area is set before the type, since the Window type needs a window
                    // to be defined.
                    psv.SetPlotType(ps, Autodesk.AutoCAD.DatabaseServices.PlotType.Window);
                    break;
            }

            //I decided not to put that 2 into object model - what was I thinking about?
            psv.SetStdScaleType(ps, StdScaleType.ScaleToFit);
            // Scale-to-fit and centring apply to every task, whatever its own settings say.
            psv.SetPlotCentered(ps, true);

            //All about target output device
            psv.SetPlotConfigurationName(ps, PlotTaskProperties.Device, null);

            // The style sheet is applied only when plot styles are switched on; otherwise
            // PlotStyle is ignored.
            ps.PlotPlotStyles = PlotTaskProperties.PlotPlotStyles;
            if (ps.PlotPlotStyles)
                psv.SetCurrentStyleSheet(ps, PlotTaskProperties.PlotStyle);

            ps.PrintLineweights = PlotTaskProperties.PrintLineweights;
            ps.PlotTransparency = PlotTaskProperties.PlotTransparency;

            // Reloads the device lists, so the media names read below belong to the device set
            // above.
            psv.RefreshLists(ps);

            string MatchString; 
            //if left empty,we use the bounding box of plot to detemine replacement for size-bases choosing
            if (string.IsNullOrWhiteSpace(PlotTaskProperties.PaperName))
            {
                //let us do a small example for a PTL-Determined  Paper Size if it is not set...it will not have it in default DWG
                double width = PlotTaskProperties.PlotExtents.MaxPoint.X - PlotTaskProperties.PlotExtents.MinPoint.X;
                // Width and height are in drawing units, which may differ from the millimetre
                // sizes in StandardPapers.
                double height = PlotTaskProperties.PlotExtents.MaxPoint.Y - PlotTaskProperties.PlotExtents.MinPoint.Y;
                if (!PlotTaskProperties.IsLandscape())
                {   
                    //standard papers are defined in landscape, so swap w/h for portrait plots
                    double swap = width;
                    // The swap makes width the longer side, matching the landscape sizes of
                    // StandardPapers.
                    width = height;
                    height = swap;
                }
                //Lambda-meshup takes the first Paper with scaled minimal squared- differences of sides trough visible papers
                MatchString = StandardPapers.OrderBy(paper => paper.SquareDistanceToScaled(width,height)).First().Name;
            }
            else
            {
                MatchString = PlotTaskProperties.PaperName;
            }
            // The device-specific prefix is added in both branches, e.g. PaperBaseName "ISO" and
            // "A3" give "ISO_A3".
            MatchString = $"{PlotTaskProperties.PaperBaseName}_{MatchString}";
            
            //well...this list has always been empty in second round for me
            var names = psv.GetCanonicalMediaNameList(ps);

            // No match leaves the media copied from the layout; if several names match, the last
            // one wins.
            foreach (string name in names)
                if ((name == MatchString) || (psv.GetLocaleMediaName(ps,name)== MatchString))
                {
                    // Compared against both the canonical and the localized name, so either form
                    // of the paper name matches.
                    psv.SetCanonicalMediaName(ps, name);
                }

            //apply all the new settings for the layout
            pi.OverrideSettings = ps;

            //Two additional steps and we are done - Part is mind dependent
            PlotInfoValidator piv = new PlotInfoValidator();
            // MatchEnabled lets the validator substitute a close media when the requested one is
            // not available.
            piv.MediaMatchingPolicy = Autodesk.AutoCAD.PlottingServices.MatchingPolicy.MatchEnabled;
            // Must come after OverrideSettings is assigned, since Validate checks the full
            // PlotInfo.
            piv.Validate(pi);

            return pi;
        }

        private IEnumerable<Layout> GetSortedLayouts(Database acDb)
        {
            var layouts = new List<Layout>();

            //read LayoutDictionary and write it to the list
            using (Transaction acTrans = acDb.TransactionManager.StartTransaction())
            {
                // false: erased objects are not opened, so the erased check below only adds to
                // that.
                DBDictionary layoutDict = (DBDictionary)acTrans.GetObject(acDb.LayoutDictionaryId, OpenMode.ForRead, false);
                foreach (DBDictionaryEntry entry in layoutDict)
                {
                    if (acTrans.GetObject(entry.Value, OpenMode.ForRead, false) is Layout layout &&
                        !layout.IsErased && !layout.IsDisposed)
                    {
                        layouts.Add(layout);
                    }
                }
                // Close the transaction
                acTrans.Commit();
            }
            // The Layout objects were opened in a transaction that is already committed, so
            // callers only get objects opened read-only from a closed transaction.
            return layouts;
        }

        //Just some definitions to get the right layount- command without special instruction
        static List<Paper> StandardPapers = new List<Paper>(){
                new Paper{ Name = "A0", Width = 1189, Height = 841},
                new Paper{ Name = "A1", Width = 841, Height = 594},
                new Paper{ Name = "A2", Width = 594, Height = 420},
                new Paper{ Name = "A3", Width = 420, Height = 297},
                new Paper{ Name = "A4", Width = 297, Height = 210}
                };

        /// <summary>
        /// Sheet sizes in landscape order, Width being the longer side.
        /// </summary>
        private class Paper
        {
            internal string Name { get; set; }
            internal double Width { get; set; }
            internal double Height { get; set; }

            /// <summary>
            /// Squared difference of both sides; e.g. 400x300 against A3 gives 20²+3² = 409.
            /// </summary>
            internal double SquareDistanceTo(double w, double h)
            {
                return (Width - w)*(Width-w)+(Height-h)*(Height-h);
            }

            internal double SquareDistanceToScaled(double w, double h)
            {
                // The plot size is tried at each power-of-ten scale and the best fit counts, so
                // 42000x29700 matches A3 at factor 0.01 with distance 0.
                return (new double[] { 1.0, 10.0, 100.0, 1000.0, 0.1, 0.01, 0.001 })
                    .Select(sf => SquareDistanceTo(sf*w, sf*h)).Min();
            }
        }
    }
}
