/*
 * Facade strategy kinds; VentecR is pinned to 10, leaving 2 to 9 unused.
 */
namespace Brimeto.faCADes_lib
{
    public enum FacadeStrategyType { 
        Standard = 0, 
        StartWholeTop = 1, 
        VentecR = 10 };    
}
