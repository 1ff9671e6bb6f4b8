namespace Brimeto.faCADes_lib
{
    /// <summary>
    /// Eight profile cut shapes numbered 0 to 7; T is the default.
    /// </summary>
    public enum ProfileCutType { T = 0, L = 1, J = 2, Square = 3, HPL_P = 4, HPL_TS = 5, HPL_TI = 6, U = 7 };    
}
