/*
 * Calculation mode switch; Automatic is 0, so an unset field defaults to it.
 */
namespace Brimeto.faCADes_lib
{
    public enum CalculationType { Automatic = 0, Manual = 1};    
}
