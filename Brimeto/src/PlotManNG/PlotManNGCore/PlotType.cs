/*
 * Chooses the plot mode: whole-layout extents, or windows around name-filtered blocks.
 */
namespace Brimeto.PlotManNG.PlotManNGCore
{
    public enum PlotType
    {
        ZoomExtentsByFilter,
        BlockLimitByNameAndFilter
    }
}
