/*
 * Provides the company-specific settings that the generic base reads for an aluminium profile
 * system. It supplies fixed part codes and drawing block names for brackets, union elements and
 * clamps. It also supplies filters that pick listing candidates from a variant's accessories by
 * code prefix, suffix or substring. Several candidate methods reuse a list already held by ls
 * instead of filtering again, so they mirror that list. GetExtraAccessories returns, per block
 * name, the accessories and counts listed with each placed block. The SOV subclass sets
 * UsesSOVClamps to switch every clamp filter and renames the clamp codes and blocks.
 */
namespace Brimeto.faCADes_lib;

public class ALREDEXStartWholeTopCompanySettings : GenericCompanySettings
{
    /// <summary>
    /// Chooses between two suffix schemes in the clamp candidate methods below. While it is false,
    /// the plain "-P", "-T", "-TS" and "-TI" suffixes apply.
    /// </summary>
    internal virtual bool UsesSOVClamps => false;
    
    public override bool UnionElementsGoToWall => false;
    public override bool SupportsWallBrackets => false;
    public override bool SupportsScrewListing => false;
    public override bool SupportsCustomProfileFlightDistances => true;
    
    /// <summary>
    /// The expression body builds a new dictionary on every read, so changing the returned instance
    /// never affects later reads. Only the L, T and J cut types have names here.
    /// </summary>
    public override Dictionary<ProfileCutType, string> ProfileNames => new()
    {
        { ProfileCutType.L, "PF-AL-L-100" },
        { ProfileCutType.T, "PF-AL-T-100" },
        { ProfileCutType.J, "PF-AL-J-100" },
    };

    public override string UI_Bracket_Support => View.Texts.Bracket_Enclosure;

    public override string Bracket_Support => "100-A-C";

    /// <summary>
    /// The wall fix point shares the support bracket code and block (see the block override below).
    /// GetExtraAccessories relies on this block equality to skip the separate wall anchor.
    /// </summary>
    public override string Bracket_WallFixPoint => Bracket_Support;
    public override string Bracket_SlabFixPoint => "100-A-H";
    public override string Vertical_Union_Element => "EUP-AL";
    public override string Horizontal_Union_Element => "EUP-HPL";
    public override string VerticalUnionElementBlock => "_masa_EUP-AL-T-L";
    public override string HorizontalUnionElementBlock => "_masa_EUP-HPL";
    public override string BracketBlock_Support => "_masa_ES-ALU-L-XX-100-A-C";
    public override string BracketBlock_WallFixPoint => BracketBlock_Support;
    public override string BracketBlock_SlabFixPoint => "_masa_ES-ALU-L-XX-100-A-H";


    public override string ClampCode_Single_Stop_Top => "GR-SOS-TS";
    public override string ClampCode_Single_Stop_Bottom => "GR-SOS-TI";
    public override string ClampCode_Single_Middle => "GR-SOS-P";
    /// <summary>
    /// Shared clamp codes resolve to the single codes, while the shared blocks below differ from
    /// the "_single" blocks.
    /// </summary>
    public override string ClampCode_Shared_Stop_Top => ClampCode_Single_Stop_Top;
    public override string ClampCode_Shared_Stop_Bottom => ClampCode_Single_Stop_Bottom;
    public override string ClampCode_Shared_Middle => ClampCode_Single_Middle;

    public override string ClampBlock_Single_Stop_Top => "_masa_SO-S-TS_single";
    public override string ClampBlock_Single_Stop_Bottom => "_masa_SO-S-TI_single";
    public override string ClampBlock_Single_Middle => "_masa_SO-S-P_single";
    public override string ClampBlock_Shared_Stop_Top => "_masa_SO-S-TS";
    public override string ClampBlock_Shared_Stop_Bottom => "_masa_SO-S-TI";
    public override string ClampBlock_Shared_Middle => "_masa_SO-S-P";

    public override string ScrewBlock_ProfileCrossing => "_masa_PA-V-H-2";
    
    public override string AnchorString(ListingAccessory a) => a.Code;

    /// <summary>
    /// Removes the literal phrase from the description before handing the text to Clean.
    /// </summary>
    public override string BracketString(ListingAccessory a) => Clean(a, a.Description.Replace("ELEMENTO SUJECIÓN", "")); 

    /// <summary>
    /// The T, L and J profile lists differ only in the code prefix, for example "PFALT" versus
    /// "PFALL".
    /// </summary>
    public override ListingAccessoryCandidates T_Profiles(SystemConfiguration system, ListingVariantSettings ls) => new(ls.ByType(AccessoryTypes.Profile)
        .Where(a => a.Code.StartsWith("PFALT")));
    
    public override ListingAccessoryCandidates L_Profiles(SystemConfiguration system, ListingVariantSettings ls) => new(ls.ByType(AccessoryTypes.Profile)
        .Where(a => a.Code.StartsWith("PFALL")));

    public override ListingAccessoryCandidates J_Profiles(SystemConfiguration system, ListingVariantSettings ls) => new(ls.ByType(AccessoryTypes.Profile)
        .Where(a => a.Code.StartsWith("PFALJ")));
    
    /// <summary>
    /// Vertical union elements exclude codes containing "HPL", and horizontal ones require it. The
    /// test is case-sensitive.
    /// </summary>
    public override ListingAccessoryCandidates Vertical_Union_Elements(SystemConfiguration system, ListingVariantSettings ls) =>
        new(ls.ByType(AccessoryTypes.VerticalUnionElement).Where(a => !a.Code.Contains("HPL")));

    public override ListingAccessoryCandidates Horizontal_Union_Elements(SystemConfiguration system, ListingVariantSettings ls) =>
        new(ls.ByType(AccessoryTypes.HorizontalUnionElement).Where(a => a.Code.Contains("HPL")));
    
    public override ListingAccessoryCandidates Slab_Brackets(SystemConfiguration system, ListingVariantSettings ls) => new(ls.ByType(AccessoryTypes.Bracket));

    /// <summary>
    /// Wall and support brackets take the slab bracket candidates from ls, so they follow whatever
    /// Slab_Brackets produced.
    /// </summary>
    public override ListingAccessoryCandidates Wall_Brackets(SystemConfiguration system, ListingVariantSettings ls) => new(ls.Slab_Bracket.AllCandidates);

    public override ListingAccessoryCandidates Support_Brackets(SystemConfiguration system, ListingVariantSettings ls) => new(ls.Slab_Bracket.AllCandidates);

    /// <summary>
    /// A client code ending in "-P" qualifies without SOV. With SOV only one ending in "-P-46"
    /// qualifies.
    /// </summary>
    public override ListingAccessoryCandidates Clamp_Single_Middle(SystemConfiguration system, ListingVariantSettings ls) => 
        new(ls.ByType(AccessoryTypes.Clamp).Where(a => a.ClientCode.EndsWith(UsesSOVClamps ? "-P-46" : "-P")));

    /// <summary>
    /// Without SOV, a code ending in "-T" qualifies as both top and bottom stop, while "-TS" and
    /// "-TI" each fit only one end. With SOV the sides are told apart by "-T-46-DER" and
    /// "-T-46-IZQ".
    /// </summary>
    public override ListingAccessoryCandidates Clamp_Single_Stop_Top(SystemConfiguration system, ListingVariantSettings ls) => 
        new(ls.ByType(AccessoryTypes.Clamp).Where(a => 
            UsesSOVClamps ? a.ClientCode.EndsWith("-T-46-DER")
            : a.ClientCode.EndsWith("-T") || a.ClientCode.EndsWith("-TS")));

    public override ListingAccessoryCandidates Clamp_Single_Stop_Bottom(SystemConfiguration system, ListingVariantSettings ls) => 
        new(ls.ByType(AccessoryTypes.Clamp).Where(a => 
            UsesSOVClamps ? a.ClientCode.EndsWith("-T-46-IZQ")
            : a.ClientCode.EndsWith("-T") || a.ClientCode.EndsWith("-TI")));

    /// <summary>
    /// With SOV the suffix is "P-100", which has no leading dash. Without SOV the shared middle
    /// reuses the single middle candidates already in ls.
    /// </summary>
    public override ListingAccessoryCandidates Clamp_Shared_Middle(SystemConfiguration system, ListingVariantSettings ls) =>
        new(UsesSOVClamps ? ls.ByType(AccessoryTypes.Clamp).Where(a => a.ClientCode.EndsWith("P-100")) : ls.Clamp_Single_Middle.AllCandidates);

    /// <summary>
    /// Without SOV the shared top stop takes the single top stop candidates.
    /// </summary>
    public override ListingAccessoryCandidates Clamp_Shared_Stop_Top(SystemConfiguration system, ListingVariantSettings ls) =>
        new(UsesSOVClamps ? ls.ByType(AccessoryTypes.Clamp).Where(a => a.ClientCode.EndsWith("T-100")) : ls.Clamp_Single_Stop_Top.AllCandidates);

    /// <summary>
    /// The shared bottom stop always reuses the shared top stop candidates, whether or not SOV is
    /// used.
    /// </summary>
    public override ListingAccessoryCandidates Clamp_Shared_Stop_Bottom(SystemConfiguration system, ListingVariantSettings ls) => new(ls.Clamp_Shared_Stop_Top.AllCandidates);

    /// <summary>
    /// Collects, per block name, the extra accessories and counts listed with each placed block,
    /// for the given variant.
    /// </summary>
    public override Dictionary<string, List<Tuple<ListingAccessory, long>>> GetExtraAccessories(DataModel dataModel, string variant)
    {
        Dictionary<string, List<Tuple<ListingAccessory, long>>> extraAccessories = new();
        // Creates the list on the first use of a key, so repeated calls for one block accumulate.
        // For example, with thermostop on, the slab fix point block holds both its anchor and its
        // thermostop.
        void addExtraAccessory(string accessory, ListingAccessory extra_accessory, long count)
        {
            if (!extraAccessories.ContainsKey(accessory))
            {
                extraAccessories.Add(accessory, new List<Tuple<ListingAccessory, long>>());
            }
            extraAccessories[accessory].Add(new Tuple<ListingAccessory, long>(extra_accessory, count));
        }

        // Takes the first variant accessory whose upper-cased code starts with "NIVELADOR". When
        // none exists, no clamp block gets an entry.
        ListingAccessory nivelador = dataModel.ListingSettingsContainer.GetVariant(variant).AllAccessories.Where(a => a.Code.ToUpper().StartsWith("NIVELADOR")).FirstOrDefault();
        if (nivelador != null)
        {
            // The HashSet collapses equal block names, so a block shared by several positions gets
            // the accessory once. In the HPL subclass the three single blocks are one name, which
            // gets a single count-1 entry.
            foreach (string clampBlock in new HashSet<string> { ClampBlock_Single_Stop_Top, ClampBlock_Single_Stop_Bottom, ClampBlock_Single_Middle })
                addExtraAccessory(clampBlock, nivelador, 1);
            // Shared clamp blocks list the accessory twice, compared with once for single blocks.
            // Where shared and single names coincide, that block holds both a count-1 and a
            // count-2 entry.
            foreach (string clampBlock in new HashSet<string> { ClampBlock_Shared_Stop_Top, ClampBlock_Shared_Stop_Bottom, ClampBlock_Shared_Middle })
                addExtraAccessory(clampBlock, nivelador, 2);
        }

        addExtraAccessory(BracketBlock_SlabFixPoint, dataModel.ListingSettingsContainer.GetVariant(variant).Slab_Bracket_Anchor.Selected, 1);
        // Here the wall fix point block equals the support block, so this branch is skipped. The
        // support anchor added below then covers that block.
        if (BracketBlock_WallFixPoint != BracketBlock_Support)
            addExtraAccessory(BracketBlock_WallFixPoint, dataModel.ListingSettingsContainer.GetVariant(variant).Wall_Bracket_Anchor.Selected, 1);
        // The hole block names are not overridden in this class and come from the base.
        addExtraAccessory(BracketBlock_WallFixPoint_Hole, dataModel.ListingSettingsContainer.GetVariant(variant).Wall_Bracket_Hole_Anchor.Selected, 1);
        addExtraAccessory(BracketBlock_Support, dataModel.ListingSettingsContainer.GetVariant(variant).Support_Bracket_Anchor.Selected, 1);
        addExtraAccessory(BracketBlock_Support_Hole, dataModel.ListingSettingsContainer.GetVariant(variant).Support_Bracket_Hole_Anchor.Selected, 1);

        // Thermostops follow the same block pattern as the anchors above, but only when the
        // variant enables them.
        if (dataModel.ListingSettingsContainer.GetVariant(variant).UseThermostop)
        {
            addExtraAccessory(BracketBlock_SlabFixPoint, dataModel.ListingSettingsContainer.GetVariant(variant).Slab_Bracket_Thermostop.Selected, 1);
            if (BracketBlock_WallFixPoint != BracketBlock_Support)
                addExtraAccessory(BracketBlock_WallFixPoint, dataModel.ListingSettingsContainer.GetVariant(variant).Wall_Bracket_Thermostop.Selected, 1);
            addExtraAccessory(BracketBlock_WallFixPoint_Hole, dataModel.ListingSettingsContainer.GetVariant(variant).Wall_Bracket_Hole_Thermostop.Selected, 1);
            addExtraAccessory(BracketBlock_Support, dataModel.ListingSettingsContainer.GetVariant(variant).Support_Bracket_Thermostop.Selected, 1);
            addExtraAccessory(BracketBlock_Support_Hole, dataModel.ListingSettingsContainer.GetVariant(variant).Support_Bracket_Hole_Thermostop.Selected, 1);
        }

        return extraAccessories;
    }
}


/// <summary>
/// Turns UsesSOVClamps on, which switches every clamp filter above to the SOV suffixes. It also
/// renames the clamp codes and blocks, with the shared bottom stop reusing the shared top stop.
/// </summary>
public class ALREDEXStartWholeTopGR_SOV_DobleCompanySettings : ALREDEXStartWholeTopCompanySettings
{
    internal override bool UsesSOVClamps => true;

    public override string ClampCode_Single_Stop_Top => "GR-SOV-DOBLE-T-46-DER";
    public override string ClampCode_Single_Stop_Bottom => "GR-SOV-DOBLE-T-46-IZQ";
    public override string ClampCode_Single_Middle => "GR-SOV-DOBLE-P-46";
    public override string ClampCode_Shared_Stop_Top => "GR-SOV-DOBLE-T-100";
    public override string ClampCode_Shared_Stop_Bottom => ClampCode_Shared_Stop_Top;
    public override string ClampCode_Shared_Middle => "GR-SOV-DOBLE-P-100";

    public override string ClampBlock_Single_Stop_Top => "_masa_GR-SOV-DOBLE-T-46-DER";
    public override string ClampBlock_Single_Stop_Bottom => "_masa_GR-SOV-DOBLE-T-46-IZQ";
    public override string ClampBlock_Single_Middle => "_masa_GR-SOV-DOBLE-P-46";
    public override string ClampBlock_Shared_Stop_Top => "_masa_GR-SOV-DOBLE-T-100";
    public override string ClampBlock_Shared_Stop_Bottom => ClampBlock_Shared_Stop_Top;
    public override string ClampBlock_Shared_Middle => "_masa_GR-SOV-DOBLE-P-100";
}
