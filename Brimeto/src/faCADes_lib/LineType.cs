namespace Brimeto.faCADes_lib
{
    /// <summary>
    /// Line kinds; START is 0 and so the default for an unset value.
    /// </summary>
    public enum LineType { START = 0, CUT = 1};    
}
