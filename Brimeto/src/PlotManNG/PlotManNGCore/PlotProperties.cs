/*
 * Named plot settings stored through GenericOverridableClass, so each property returns its own
 * override or falls back up the parent chain. The parameterless constructor assigns every property
 * and so serves as a root. The parent constructor assigns nothing, so such an instance reads all
 * settings from its parent until a property is set on it.
 */
namespace Brimeto.PlotManNG.PlotManNGCore
{
    using System.Collections.Generic;
    using Brimeto.Utils;

    public class PlotProperties : GenericOverridableClass
    {
        public PlotProperties() : base()
        {
            Device = "PlotMan.pc3";
            PaperBaseName = "PlotMan";
            PaperName = "A3";

            PlotType = PlotType.ZoomExtentsByFilter;
            BlockNames = new List<string>();
            // The list instance itself is the stored value. A child that adds to BlockNames
            // without assigning a new list changes the same list its parent holds.
            BlockNames.Add("CAA3");

            PlotPlotStyles = false;
            PlotStyle = "monochrome.ctb";
            PlotTransparency = true;
            PrintLineweights = true;
        }
        public PlotProperties(PlotProperties parent) : base(parent) { }

        /// <summary>
        /// Each accessor uses a key equal to its property name. A read only succeeds if some
        /// instance up the chain has set that key, which the default constructor ensures for all of
        /// these.
        /// </summary>
        public string Device { get => get_property<string>("Device"); set => set_property("Device", value); }
        public string PaperBaseName { get => get_property<string>("PaperBaseName"); set => set_property("PaperBaseName", value); }
        public string PaperName { get => get_property<string>("PaperName"); set => set_property("PaperName", value); }
        public PlotType PlotType { get => get_property<PlotType>("PlotType"); set => set_property("PlotType", value); }
        public List<string> BlockNames { get => get_property<List<string>>("BlockNames"); set => set_property("BlockNames", value); }
        public bool PlotPlotStyles { get => get_property<bool>("PlotPlotStyles"); set => set_property("PlotPlotStyles", value); }
        public string PlotStyle { get => get_property<string>("PlotStyle"); set => set_property("PlotStyle", value); }
        public bool PlotTransparency { get => get_property<bool>("PlotTransparency"); set => set_property("PlotTransparency", value); }
        public bool PrintLineweights { get => get_property<bool>("PrintLineweights"); set => set_property("PrintLineweights", value); }
    }
}
