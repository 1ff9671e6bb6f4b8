namespace Brimeto.faCADes_lib
{
    /// <summary>
    /// Four modulation orders numbered 0 to 3; FORWARDS is the default.
    /// </summary>
    public enum ModulationType { FORWARDS = 0, BACKWARDS = 1, INSIDE_OUT = 2, OUTSIDE_IN = 3 };    
}
