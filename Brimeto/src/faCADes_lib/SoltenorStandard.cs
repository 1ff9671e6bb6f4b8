/*
 * Provides settings for a second company, where profile and clamp candidates depend on the system
 * name. The lowercased text before its first '-' selects profile sections, and names for 501a or
 * starting with 502b change clamp selection. Clamp lists are built in three stages: a pool chosen
 * by system, a filter dropping doubles or singles, and a filter dropping extremes or middles. Each
 * stage tests lowercased description keywords. Bottom stops, wall and support brackets, and
 * several screw lists reuse candidates already held by ls. A 502B GA16 subclass changes only clamp
 * codes, blocks and reinforcement support.
 */
namespace Brimeto.faCADes_lib
{
    public class SoltenorStandardCompanySettings : GenericCompanySettings
    {
        /// <summary>
        /// Turned back on by the 502B GA16 subclass.
        /// </summary>
        public override bool SupportsClampsOnReinforcement => false;
        public override bool SupportsCustomProfileFlightDistances => true;
        public override bool SupportsProfileCuttingLines => true;
        public override double ProfileLossOnCut => 1.0;

        public override Dictionary<ProfileCutType, string> ProfileNames => new()
        {
            { ProfileCutType.L, "Profile L" },
            { ProfileCutType.T, "Profile T" },
        };

        public override string Bracket_Support => "Bracket GP";

        public override string Bracket_WallFixPoint => "Bracket FP";
        public override string Bracket_SlabFixPoint => "Bracket DFP";
        public override string Vertical_Union_Element => "Bracket DFP";

        /// <summary>
        /// The bottom stop codes are not overridden here and come from the base, while both bottom
        /// stop blocks are set.
        /// </summary>
        public override string ClampCode_Single_Stop_Top => "Esquina";
        public override string ClampCode_Single_Middle => "Lateral";
        public override string ClampCode_Shared_Stop_Top => "Inicio/Fin";
        public override string ClampCode_Shared_Middle => "Intermedia";
        
        public override string ClampBlock_Single_Stop_Top => "LVL_GRAPA ESQUINA";
        public override string ClampBlock_Single_Stop_Bottom => "LVL_GRAPA ESQUINA";
        public override string ClampBlock_Single_Middle => "LVL_GRAPA LATERAL";
        public override string ClampBlock_Shared_Stop_Top => "LVL_GRAPA INICIO";
        public override string ClampBlock_Shared_Stop_Bottom => "LVL_GRAPA INICIO";
        public override string ClampBlock_Shared_Middle => "LVL_GRAPA INTERMEDIA";

        /// <summary>
        /// Joins six accessory fields with single spaces before passing the text to Clean.
        /// </summary>
        public override string ClampString(ListingAccessory a) => Clean(a, $"{a.Brand} {a.Code} {a.Dimension} {a.Material} {a.Finish} {a.Note}");

        /// <summary>
        /// For a name such as "501A-X" this yields "501a". A null system or name yields null
        /// through the null-conditional operators.
        /// </summary>
        private string SystemToListingName(SystemConfiguration system) => system?.Name?.ToLowerInvariant().Split('-').FirstOrDefault();
        /// <summary>
        /// A null listing name compares unequal, so it gives false.
        /// </summary>
        private bool SystemIs501A(SystemConfiguration system) => SystemToListingName(system) == "501a";

        /// <summary>
        /// Keeps profiles whose section contains the listing name and whose code is exactly "T" (or
        /// "L" below).
        /// </summary>
        public override ListingAccessoryCandidates T_Profiles(SystemConfiguration system, ListingVariantSettings ls) 
            => new(ls.ByType(AccessoryTypes.Profile).Where(a => a.Section.Contains(SystemToListingName(system)) && a.Code == "T"));

        public override ListingAccessoryCandidates L_Profiles(SystemConfiguration system, ListingVariantSettings ls)
            => new(ls.ByType(AccessoryTypes.Profile).Where(a => a.Section.Contains(SystemToListingName(system)) && a.Code == "L"));
        
        /// <summary>
        /// Slab brackets come only from sections containing "homologadas", with a case-sensitive
        /// test. Wall and support brackets then reuse this list through ls.
        /// </summary>
        public override ListingAccessoryCandidates Slab_Brackets(SystemConfiguration system, ListingVariantSettings ls)
            => new(ls.ByType(AccessoryTypes.Bracket).Where(a => a.Section.Contains("homologadas")));

        public override ListingAccessoryCandidates Wall_Brackets(SystemConfiguration system, ListingVariantSettings ls) 
            => new(ls.Slab_Bracket.AllCandidates);
        
        public override ListingAccessoryCandidates Support_Brackets(SystemConfiguration system, ListingVariantSettings ls)
            => new(ls.Slab_Bracket.AllCandidates);

        /// <summary>
        /// Builds the clamp pool. For 501a it takes accessories of any type whose lowercased
        /// section contains "grupilla"; otherwise it takes Clip accessories. For names starting
        /// with 502b, a name containing "ga20" drops descriptions mentioning "ga16", and any other
        /// 502b name drops those mentioning "ga20". For example, "502b-ga16" keeps clips without
        /// "ga20".
        /// </summary>
        private IEnumerable<ListingAccessory> ClampsBySystem(SystemConfiguration system, ListingVariantSettings ls)
        {
            if (SystemIs501A(system))
            {
                return ls.AllAccessories
                    .Where(a => a.Section.ToLowerInvariant().Contains("grupilla"));
            }
            else
            {
                var cs = ls.ByType(AccessoryTypes.Clip);
                if (system.Name.ToLowerInvariant().StartsWith("502b"))
                {
                    if (system.Name.ToLowerInvariant().Contains("ga20"))
                        cs = cs.Where(a => !a.Description.ToLowerInvariant().Contains("ga16"));
                    else
                        cs = cs.Where(a => !a.Description.ToLowerInvariant().Contains("ga20"));
                }
                return cs;
            }
        }

        /// <summary>
        /// For 501a this filter and the singles filter return the pool unchanged, so single and
        /// shared 501a clamps differ only in the extreme or middle filter.
        /// </summary>
        private IEnumerable<ListingAccessory> ClampsFilterOutDoubles(IEnumerable<ListingAccessory> cs, SystemConfiguration system)
        {
            if (SystemIs501A(system))
                return cs;
            else
                return cs.Where(a => !a.Description.ToLowerInvariant().Contains("doble"));
        }
        private IEnumerable<ListingAccessory> ClampsFilterOutSingles(IEnumerable<ListingAccessory> cs, SystemConfiguration system)
        {
            if (SystemIs501A(system))
                return cs;
            else
                return cs.Where(a => !a.Description.ToLowerInvariant().Contains("simple"));
        }
        /// <summary>
        /// Drops descriptions containing "arranque" or "fin" as lowercased substrings, leaving
        /// middle clamps.
        /// </summary>
        private IEnumerable<ListingAccessory> ClampsFilterOutExtreme(IEnumerable<ListingAccessory> cs, SystemConfiguration system)
        {
            return cs.Where(a => !a.Description.ToLowerInvariant().Contains("arranque")
                              && !a.Description.ToLowerInvariant().Contains("fin"));
        }
        /// <summary>
        /// Drops descriptions containing "interm", leaving the stop clamps.
        /// </summary>
        private IEnumerable<ListingAccessory> ClampsFilterOutMiddle(IEnumerable<ListingAccessory> cs, SystemConfiguration system)
        {
            return cs.Where(a => !a.Description.ToLowerInvariant().Contains("interm"));
        }

        /// <summary>
        /// Single middle means no doubles and no extremes. For example, a non-501a clip described
        /// as "simple intermedia" survives here, and a "doble intermedia" one survives only for the
        /// shared middle.
        /// </summary>
        public override ListingAccessoryCandidates Clamp_Single_Middle(SystemConfiguration system, ListingVariantSettings ls)
            => new(ClampsFilterOutExtreme(ClampsFilterOutDoubles(ClampsBySystem(system, ls), system), system));

        public override ListingAccessoryCandidates Clamp_Single_Stop_Top(SystemConfiguration system, ListingVariantSettings ls)
            => new(ClampsFilterOutMiddle(ClampsFilterOutDoubles(ClampsBySystem(system, ls), system), system));

        /// <summary>
        /// The bottom stop reuses the top stop list from ls, as does the shared bottom stop below.
        /// </summary>
        public override ListingAccessoryCandidates Clamp_Single_Stop_Bottom(SystemConfiguration system, ListingVariantSettings ls)
            => new(ls.Clamp_Single_Stop_Top.AllCandidates);
        
        public override ListingAccessoryCandidates Clamp_Shared_Middle(SystemConfiguration system, ListingVariantSettings ls)
            => new(ClampsFilterOutExtreme(ClampsFilterOutSingles(ClampsBySystem(system, ls), system), system));

        public override ListingAccessoryCandidates Clamp_Shared_Stop_Top(SystemConfiguration system, ListingVariantSettings ls)
            => new(ClampsFilterOutMiddle(ClampsFilterOutSingles(ClampsBySystem(system, ls), system), system));
        
        public override ListingAccessoryCandidates Clamp_Shared_Stop_Bottom(SystemConfiguration system, ListingVariantSettings ls) =>
            new(ls.Clamp_Shared_Stop_Top.AllCandidates);

        /// <summary>
        /// Keeps Screw accessories whose description contains "TORNILLO", with a case-sensitive
        /// test. The slab, wall and support bracket screws and the clamp screws below all reuse
        /// this list.
        /// </summary>
        public override ListingAccessoryCandidates Vertical_Union_Element_Screws(SystemConfiguration system, ListingVariantSettings ls)
            => new(ls.ByType(AccessoryTypes.Screw).Where(a => a.Description.Contains("TORNILLO")));

        public override ListingAccessoryCandidates Slab_Bracket_Screws(SystemConfiguration system, ListingVariantSettings ls) =>
            new(ls.Vertical_Union_Element_Screws.AllCandidates);

        public override ListingAccessoryCandidates Wall_Bracket_Screws(SystemConfiguration system, ListingVariantSettings ls) =>
            new(ls.Vertical_Union_Element_Screws.AllCandidates);

        public override ListingAccessoryCandidates Support_Bracket_Screws(SystemConfiguration system, ListingVariantSettings ls) =>
            new(ls.Vertical_Union_Element_Screws.AllCandidates);

        public override ListingAccessoryCandidates Clamp_Screws(SystemConfiguration system, ListingVariantSettings ls) =>
            new(ls.Vertical_Union_Element_Screws.AllCandidates);

        /// <summary>
        /// Keeps anchors whose description contains "FIJACION".
        /// </summary>
        public override ListingAccessoryCandidates Slab_Bracket_Anchors(SystemConfiguration system, ListingVariantSettings ls) =>
            new(ls.ByType(AccessoryTypes.Anchor).Where(a => a.Description.Contains("FIJACION")));

        /// <summary>
        /// All thermostops qualify for each of the three bracket positions.
        /// </summary>
        public override ListingAccessoryCandidates Slab_Bracket_Thermostops(SystemConfiguration system, ListingVariantSettings ls) =>
            new(ls.ByType(AccessoryTypes.Thermostop));
        public override ListingAccessoryCandidates Wall_Bracket_Thermostops(SystemConfiguration system, ListingVariantSettings ls) =>
            new(ls.ByType(AccessoryTypes.Thermostop));
        public override ListingAccessoryCandidates Support_Bracket_Thermostops(SystemConfiguration system, ListingVariantSettings ls) =>
            new(ls.ByType(AccessoryTypes.Thermostop));
    }

    /// <summary>
    /// Enables clamps on reinforcement and renames clamp codes and blocks to clip names, inheriting
    /// every candidate filter. The GA16 versus GA20 choice still comes from the system name inside
    /// ClampsBySystem.
    /// </summary>
    public class SoltenorStandard502B_GA16CompanySettings : SoltenorStandardCompanySettings
    {
        public override bool SupportsClampsOnReinforcement => true;

        public override string ClampCode_Single_Stop_Top => "Simple";
        public override string ClampCode_Single_Middle => "Doble";
        public override string ClampCode_Shared_Stop_Top => "Simple";
        public override string ClampCode_Shared_Middle => "Doble";

        public override string ClampBlock_Single_Stop_Top => "LVL_CLIP INICIO";
        public override string ClampBlock_Single_Stop_Bottom => "LVL_CLIP INICIO";
        public override string ClampBlock_Single_Middle => "LVL_CLIP DOBLE";
        public override string ClampBlock_Shared_Stop_Top => "LVL_CLIP INICIO";
        public override string ClampBlock_Shared_Stop_Bottom => "LVL_CLIP INICIO";
        public override string ClampBlock_Shared_Middle => "LVL_CLIP DOBLE";

    }
}
