// Stands in for AutoCAD's plot settings (Autodesk.AutoCAD.DatabaseServices): PlotSettings and its validator,
// which only record what they are given; the stand-in knows no device's media.
using System.Collections.Specialized;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum PlotType { Extents = 1, Window = 4 }
    public enum PlotRotation { Degrees000, Degrees090 }
    public enum StdScaleType { ScaleToFit }

    public partial class PlotSettings : DBObject
    {
        public PlotSettings(bool modelType) { ModelType = modelType; }
        public bool ModelType { get; private set; }
        public bool PlotPlotStyles { get; set; }
        public bool PrintLineweights { get; set; }
        public bool PlotTransparency { get; set; }
        public PlotRotation PlotRotation { get; internal set; }
        public PlotType PlotType { get; internal set; }
        public Point2d PlotOrigin { get; internal set; }
        public Extents2d PlotWindowArea { get; internal set; }
        public StdScaleType StdScaleType { get; internal set; }
        public bool PlotCentered { get; internal set; }
        public string PlotConfigurationName { get; internal set; }
        public string CurrentStyleSheet { get; internal set; }
        public string CanonicalMediaName { get; internal set; }

        /// <summary>The stand-in's layouts carry no plot settings of their own but their space.</summary>
        public void CopyFrom(Layout layout) => ModelType = layout.ModelType;
    }

    public partial class PlotSettingsValidator
    {
        public static PlotSettingsValidator Current { get; } = new PlotSettingsValidator();

        public void SetPlotRotation(PlotSettings ps, PlotRotation rotation) => ps.PlotRotation = rotation;
        public void SetPlotType(PlotSettings ps, PlotType type) => ps.PlotType = type;
        public void SetPlotOrigin(PlotSettings ps, Point2d origin) => ps.PlotOrigin = origin;
        public void SetPlotWindowArea(PlotSettings ps, Extents2d area) => ps.PlotWindowArea = area;
        public void SetStdScaleType(PlotSettings ps, StdScaleType scaleType) => ps.StdScaleType = scaleType;
        public void SetPlotCentered(PlotSettings ps, bool centered) => ps.PlotCentered = centered;
        public void SetPlotConfigurationName(PlotSettings ps, string plotDeviceName, string mediaName)
        {
            ps.PlotConfigurationName = plotDeviceName;
            if (mediaName != null) ps.CanonicalMediaName = mediaName;
        }
        public void SetCurrentStyleSheet(PlotSettings ps, string styleSheetName) => ps.CurrentStyleSheet = styleSheetName;
        /// <summary>
        /// Does nothing in this stub, where AutoCAD reloads the device and media lists for these
        /// settings.
        /// </summary>
        public void RefreshLists(PlotSettings ps) { }
        /// <summary>
        /// Always empty here, where AutoCAD lists the media that the configured device offers.
        /// </summary>
        public StringCollection GetCanonicalMediaNameList(PlotSettings ps) => new StringCollection();
        /// <summary>
        /// Returns the canonical name unchanged, where AutoCAD returns the localized display name.
        /// </summary>
        public string GetLocaleMediaName(PlotSettings ps, string canonicalName) => canonicalName;
        public void SetCanonicalMediaName(PlotSettings ps, string mediaName) => ps.CanonicalMediaName = mediaName;
    }
}
