/*
 * Defines fixed display labels for the accessory categories as static read-only properties. The
 * private constructor stops the class from being instantiated, so labels are read only through the
 * type.
 */
namespace Brimeto.faCADes_lib;

public class AccessoryTypes
{
    private AccessoryTypes()
    {
    }

    public static string Anchor => "Anchor";

    public static string VerticalUnionElement => "Joining element";

    /// <summary>
    /// This returns the same text as VerticalUnionElement, so a comparison against either label
    /// matches the same accessories.
    /// </summary>
    public static string HorizontalUnionElement => "Joining element";

    public static string Bracket => "Bracket";

    public static string Clamp => "Clamp";

    public static string Clip => "Clip";

    public static string Profile => "Profile";

    public static string HorizontalProfile => "Horizontal profile";

    public static string Thermostop => "Thermostop";

    public static string Screw => "Screw";

    public static string Washer => "Washer";
}
