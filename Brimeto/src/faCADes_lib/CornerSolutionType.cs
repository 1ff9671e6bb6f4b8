/*
 * Corner solution kinds; None is 0, the default for an unset value.
 */
namespace Brimeto.faCADes_lib
{
    public enum CornerSolutionType
    {
        None = 0,
        Error = 1,
        Normal = 2,
        Reinforced = 3,
        Extended = 4
    }
}
