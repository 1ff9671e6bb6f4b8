/*
 * Settings for one company variant, built on GenericCompanySettings. They switch off thermo stops,
 * union elements, wall brackets, screw listing and custom flight distances, and switch on profile
 * cutting lines. They also set UI labels, bracket and clamp codes, and CAD block names. The
 * listing methods pick accessory candidates from a ListingVariantSettings, filtering by accessory
 * type and then by a substring of the code or subtype. Several methods do no filtering of their
 * own and copy the candidates of another list already held on ls. No extra accessories are ever
 * added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.faCADes_lib.View;

namespace Brimeto.faCADes_lib
{
  public class Torladex_MimetecStartWholeTopCompanySettings : GenericCompanySettings
  {
    public override bool ImplementsThermoStops => false;

    public override bool SupportsUnionElements => false;

    public override bool SupportsWallBrackets => false;

    public override bool SupportsScrewListing => false;

    public override bool SupportsCustomProfileFlightDistances => false;

public override bool SupportsProfileCuttingLines => true;

    /// <summary>
    /// A new dictionary is built on each read and holds only the T cut type, so other
    /// ProfileCutType values find no name here.
    /// </summary>
    public override Dictionary<ProfileCutType, string> ProfileNames => new Dictionary<ProfileCutType, string>
                                                                       {
                                                                         {ProfileCutType.T, "Perfil T"}
                                                                       };

    public override string UI_Bracket_Support => Texts.Bracket_Retention;

    public override string UI_Bracket_Wall => Texts.Bracket_Bearing;

    public override string UI_Bracket_Slab => Texts.Bracket_Bearing;

    public override string UI_Vertical_Union_Element => Texts.ProfileUnion;

    public override string Bracket_Support => "MÉNSULA R-S60";

    /// <summary>
    /// The wall fix point shares its code with the support bracket, but its block name (below) is
    /// the slab fix point block.
    /// </summary>
    public override string Bracket_WallFixPoint => Bracket_Support;

    public override string Bracket_SlabFixPoint => "MÉNSULA S-S60";

    public override string BracketBlock_Support => "MÉNSULA R-S60";

    public override string BracketBlock_WallFixPoint => "MÉNSULA S-S60";


    public override string BracketBlock_SlabFixPoint => "MÉNSULA S-S60";

    public override string ClampCode_Single_Stop_Top => "GRAPA ARRANQUE";

    /// <summary>
    /// The bottom-stop code and every shared code chain back to the single codes. Changing
    /// ClampCode_Single_Stop_Top therefore also changes the single bottom, shared top and shared
    /// bottom stop codes.
    /// </summary>
    public override string ClampCode_Single_Stop_Bottom => ClampCode_Single_Stop_Top;

    public override string ClampCode_Single_Middle => "GRAPA INTERMEDIA";

    public override string ClampCode_Shared_Stop_Top => ClampCode_Single_Stop_Top;

    public override string ClampCode_Shared_Stop_Bottom => ClampCode_Single_Stop_Bottom;

    public override string ClampCode_Shared_Middle => ClampCode_Single_Middle;

    public override string ClampBlock_Single_Stop_Top => "GRAPA ARRANQUE";
    public override string ClampBlock_Single_Stop_Bottom => "GRAPA ARRANQUE";

    public override string ClampBlock_Single_Middle => "GRAPA INTERMEDIA";
    public override string ClampBlock_Shared_Stop_Top => "GRAPA ARRANQUE";
    public override string ClampBlock_Shared_Stop_Bottom => "GRAPA ARRANQUE";

    public override string ClampBlock_Shared_Middle => "GRAPA INTERMEDIA";

    /// <summary>
    /// Cut clamps get their own block name, the same for single and shared.
    /// </summary>
    public override string ClampBlock_Single_Cut => "GRAPA GIRO";

    public override string ClampBlock_Shared_Cut => "GRAPA GIRO";

    /// <summary>
    /// Union element blocks reuse the slab fix point block name.
    /// </summary>
    public override string VerticalUnionElementBlock => BracketBlock_SlabFixPoint;

    /// <summary>
    /// Profiles are split by a case-sensitive substring of the code. A code such as "T-40" matches,
    /// but "t40" does not. A code holding both "T" and "L" appears in both the T and L lists.
    /// </summary>
    public override ListingAccessoryCandidates T_Profiles(SystemConfiguration system, ListingVariantSettings ls)
    {
      var profiles = ls.ByType(AccessoryTypes.Profile);
      return new ListingAccessoryCandidates(profiles.Where(a => a.Code.Contains("T")));
    }

    public override ListingAccessoryCandidates L_Profiles(SystemConfiguration system, ListingVariantSettings ls)
    {
      var profiles = ls.ByType(AccessoryTypes.Profile);
      return new ListingAccessoryCandidates(profiles.Where(a => a.Code.Contains("L")));
    }

    public override ListingAccessoryCandidates J_Profiles(SystemConfiguration system, ListingVariantSettings ls)
    {
      var profiles = ls.ByType(AccessoryTypes.Profile);
      return new ListingAccessoryCandidates(profiles.Where(a => a.Code.Contains("J")));
    }

    /// <summary>
    /// Delegates to Slab_Brackets, so union elements are the same brackets whose subtype contains
    /// "sustenta".
    /// </summary>
    public override ListingAccessoryCandidates Vertical_Union_Elements(SystemConfiguration system,
                                                                ListingVariantSettings ls)
    {
      return Slab_Brackets(system, ls);
    }

    public override ListingAccessoryCandidates Slab_Brackets(SystemConfiguration system, ListingVariantSettings ls)
    {
      var brackets = ls.ByType(AccessoryTypes.Bracket);
      // The subtype is lowercased before matching, so a subtype of "Sustentación" becomes
      // "sustentación" and contains "sustenta".
      return new ListingAccessoryCandidates(brackets.Where(a => a.AccessorySubtype.ToLowerInvariant().Contains("sustenta")));
    }

    public override ListingAccessoryCandidates Wall_Brackets(SystemConfiguration system, ListingVariantSettings ls)
    {
      // Wall brackets are not filtered again; they copy whatever candidates ls already holds for
      // slab brackets.
      return new ListingAccessoryCandidates(ls.Slab_Bracket.AllCandidates);
    }

    public override ListingAccessoryCandidates Support_Brackets(SystemConfiguration system, ListingVariantSettings ls)
    {
      var brackets = ls.ByType(AccessoryTypes.Bracket);
      // Support brackets are those whose lowercased subtype contains "reten", for example
      // "Retención".
      return new ListingAccessoryCandidates(brackets.Where(a => a.AccessorySubtype.ToLowerInvariant().Contains("reten")));
    }

    public override ListingAccessoryCandidates Clamp_Single_Middle(SystemConfiguration system, ListingVariantSettings ls)
    {
      var clamps = ls.ByType(AccessoryTypes.Clamp);
      // Single middle clamps are picked by a subtype containing "doble", not by the "intermedia"
      // wording used in the code and block names.
      return new ListingAccessoryCandidates(clamps.Where(a => a.AccessorySubtype.ToLowerInvariant().Contains("doble")));
    }

    public override ListingAccessoryCandidates Clamp_Single_Stop_Top(SystemConfiguration system, ListingVariantSettings ls)
    {
      var clamps = ls.ByType(AccessoryTypes.Clamp);
      // Stop clamps are picked by a subtype containing "arranque", matching the "GRAPA ARRANQUE"
      // code and block.
      return new ListingAccessoryCandidates(clamps.Where(a => a.AccessorySubtype.ToLowerInvariant().Contains("arranque")));
    }

    public override ListingAccessoryCandidates Clamp_Single_Stop_Bottom(SystemConfiguration system,
                                                                ListingVariantSettings ls)
    {
      // Bottom stops reuse the top stop candidates.
      return new ListingAccessoryCandidates(ls.Clamp_Single_Stop_Top.AllCandidates);
    }

    public override ListingAccessoryCandidates Clamp_Shared_Middle(SystemConfiguration system, ListingVariantSettings ls)
    {
      // Shared middle clamps copy the single middle candidates from ls.
      return new ListingAccessoryCandidates(ls.Clamp_Single_Middle.AllCandidates);
    }

    public override ListingAccessoryCandidates Clamp_Shared_Stop_Top(SystemConfiguration system, ListingVariantSettings ls)
    {
      // Shared top stops copy the single top stop candidates from ls.
      return new ListingAccessoryCandidates(ls.Clamp_Single_Stop_Top.AllCandidates);
    }

    public override ListingAccessoryCandidates Clamp_Shared_Stop_Bottom(SystemConfiguration system,
                                                                ListingVariantSettings ls)
    {
      // Reads ls.Clamp_Shared_Stop_Top rather than the single list, so the candidates reach here
      // through two copies starting from the single top stop list.
      return new ListingAccessoryCandidates(ls.Clamp_Shared_Stop_Top.AllCandidates);
    }

    /// <summary>
    /// A new empty dictionary is returned on every call, whatever the data model or variant.
    /// </summary>
    public override Dictionary<string, List<Tuple<ListingAccessory, long>>> GetExtraAccessories(DataModel dataModel,
                                                                                        string variant)
    {
      return new Dictionary<string, List<Tuple<ListingAccessory, long>>>();
    }



  }
}
