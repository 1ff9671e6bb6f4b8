namespace Brimeto.faCADes_lib
{
    /// <summary>
    /// Support style, Traction (0) or Compression (1); Traction is the default.
    /// </summary>
    public enum  SupportStyleType { Traction=0, Compression=1};    
}
