/*
 * Adapts the aluminium settings above for an HPL system: profiles use HPL cut types, and every
 * clamp position maps to one "Casquillo" code and block. Only the single middle clamps and the
 * vertical union element screws are refiltered. Since UsesSOVClamps stays false, the inherited
 * shared middle reads ls.Clamp_Single_Middle and so picks up the same "CASQ." items.
 */
namespace Brimeto.faCADes_lib;

public class CELOGR_HPLCompanySettings : ALREDEXStartWholeTopCompanySettings
{
    /// <summary>
    /// T and J entries are dropped, and HPL cut types are added beside L.
    /// </summary>
    public override Dictionary<ProfileCutType, string> ProfileNames => new()
    {
        { ProfileCutType.L, "PF-AL-L-100" },
        { ProfileCutType.HPL_P, "HPL-P" },
        { ProfileCutType.HPL_TS, "HPL-TS" },
        { ProfileCutType.HPL_TI, "HPL-TI" },
    };

    public override string ClampCode_Single_Stop_Top => "Casquillo";
    public override string ClampCode_Single_Stop_Bottom => ClampCode_Single_Stop_Top;
    public override string ClampCode_Single_Middle => ClampCode_Single_Stop_Top;
    public override string ClampCode_Shared_Stop_Top => ClampCode_Single_Stop_Top;
    public override string ClampCode_Shared_Stop_Bottom => ClampCode_Shared_Stop_Top;
    public override string ClampCode_Shared_Middle => ClampCode_Single_Stop_Top;
    
    public override string ClampBlock_Single_Stop_Top => "_masa_Casquillo HPL";
    public override string ClampBlock_Single_Stop_Bottom => "_masa_Casquillo HPL";
    public override string ClampBlock_Single_Middle => "_masa_Casquillo HPL";
    public override string ClampBlock_Shared_Stop_Top => "_masa_Casquillo HPL";
    public override string ClampBlock_Shared_Stop_Bottom => ClampBlock_Shared_Stop_Top;
    public override string ClampBlock_Shared_Middle => "_masa_Casquillo HPL";
    
    /// <summary>
    /// Searches all accessories regardless of type, keeping codes that contain "CASQ.".
    /// </summary>
    public override ListingAccessoryCandidates Clamp_Single_Middle(SystemConfiguration system, ListingVariantSettings ls) => 
        new(ls.AllAccessories.Where(a => a.Code.Contains("CASQ.")));
    
    /// <summary>
    /// Matches any accessory whose code contains "PA-V/H-2", whatever its type.
    /// </summary>
    public override ListingAccessoryCandidates Vertical_Union_Element_Screws(SystemConfiguration system, ListingVariantSettings ls) => 
        new(ls.AllAccessories.Where(a => a.Code.Contains("PA-V/H-2")));
}
