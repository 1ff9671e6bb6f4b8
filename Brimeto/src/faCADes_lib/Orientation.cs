namespace Brimeto.faCADes_lib
{
    /// <summary>
    /// Horizontal (0) or vertical (1) orientation; horizontal is the default.
    /// </summary>
    public enum Orientation { HORIZONTAL = 0, VERTICAL=1};    
}
