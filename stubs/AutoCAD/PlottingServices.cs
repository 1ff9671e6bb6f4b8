// Stands in for AutoCAD's Autodesk.AutoCAD.PlottingServices (the publish engine PlotManNG drives).
// It renders nothing: plotting to file writes the named file, empty.
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.PlottingServices
{
    public enum MatchingPolicy { MatchDisabled, MatchEnabled }

    public partial class PlotProgressDialog { }

    public partial class PlotPageInfo { }

    public partial class PlotInfo
    {
        public ObjectId Layout { get; set; }
        public PlotSettings OverrideSettings { get; set; }
    }

    public partial class PlotInfoValidator
    {
        public MatchingPolicy MediaMatchingPolicy { get; set; }

        // Like AutoCAD, refuses a plot with no layout or no output device.
        public void Validate(PlotInfo info)
        {
            if (info.Layout.IsNull || string.IsNullOrEmpty(info.OverrideSettings?.PlotConfigurationName))
                throw new InvalidOperationException("eInvalidPlotInfo");
        }
    }

    public static partial class PlotFactory
    {
        public static PlotEngine CreatePublishEngine() => new PlotEngine();
    }

    public partial class PlotEngine : IDisposable
    {
        string _file;

        public void BeginPlot(PlotProgressDialog dialog, object parameters) { }
        /// <summary>
        /// Only the file name is kept. The PlotInfo, document name and copy count are ignored, and
        /// when plotToFile is false nothing is produced, where AutoCAD would send the pages to the
        /// device.
        /// </summary>
        public void BeginDocument(PlotInfo info, string documentName, object parameters, int copies, bool plotToFile, string fileName)
            => _file = plotToFile ? fileName : null;
        public void BeginPage(PlotPageInfo pageInfo, PlotInfo info, bool lastPage, object parameters) { }
        public void BeginGenerateGraphics(object parameters) { }
        public void EndGenerateGraphics(object parameters) { }
        public void EndPage(object parameters) { }
        public void EndDocument(object parameters)
        {
            if (_file != null) System.IO.File.Create(_file).Dispose();
        }
        public void EndPlot(object parameters) { }
        public void Dispose() { }
    }
}
