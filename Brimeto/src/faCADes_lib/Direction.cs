/*
 * Four directions numbered 0 to 3; opposite directions differ by 2.
 */
namespace Brimeto.faCADes_lib
{
    public enum Direction { RIGHT = 0, UP = 1, LEFT = 2, DOWN = 3 };    
}
