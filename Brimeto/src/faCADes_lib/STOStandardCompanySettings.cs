/*
 * Holds the STO settings in three classes: a standard set of profile, bracket and clamp names with
 * candidate filters, a slim variant that changes only the clamp codes and clamp screws, and a
 * VentecR variant that switches off slab brackets and union elements and renames profiles and
 * brackets. Candidate filters start from a variant's accessories of one type and narrow them by
 * code, dimension, note or subtype. Several filters narrow only when the system's FacadeStrategy
 * is not VentecR, so that choice follows the system configuration passed in, not which settings
 * class is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimeto.faCADes_lib
{
    /// <summary>
    /// faCADes configuration for clients wishing to order from STO directly without any exceptions or adjustments due to their strategies
    /// </summary>
    public class STOStandardCompanySettings : GenericCompanySettings
    {
        public override double ProfileLossOnCut => 0.0;

        public STOStandardCompanySettings() : base() { }

        public override Dictionary<ProfileCutType, string> ProfileNames => new Dictionary<ProfileCutType, string>() {
                { ProfileCutType.L, "Profile L202"},
                { ProfileCutType.T, "Profile T202"}
            };

        /// <summary>
        /// Bracket_* hold catalogue names while the BracketBlock_* properties below hold short
        /// block names; the thermostop filters use the same DFP, FP and GP letters as subtypes.
        /// </summary>
        public override string Bracket_Support => "Bracket L201 GP";

        public override string Bracket_WallFixPoint => "Bracket L201 FP";

        public override string Bracket_SlabFixPoint => "Bracket L201 DFP";

        /// <summary>
        /// The union element uses the same DFP bracket and, through VerticalUnionElementBlock, the
        /// same "dfp" block as the slab fix point.
        /// </summary>
        public override string Vertical_Union_Element => "Bracket L201 DFP";

        public override string VerticalUnionElementBlock => "dfp";

        public override string BracketBlock_Support => "gp";

        public override string BracketBlock_WallFixPoint => "fp";

        public override string BracketBlock_SlabFixPoint => "dfp";

        public override string ClampCode_Single_Stop_Top => "100-S";

        public override string ClampCode_Single_Middle => "100-I";
        public override string ClampCode_Shared_Stop_Top => "100-SC";

        public override string ClampCode_Shared_Middle => "100-IC";
        
        public override ListingAccessoryCandidates T_Profiles(SystemConfiguration system, ListingVariantSettings ls)
        {
            var candidates = ls.ByType(AccessoryTypes.Profile);
            var data = new ListingAccessoryCandidates(candidates.Where(a => a.Code.StartsWith("T")));
            // Outside VentecR the profiles are narrowed to codes ending in "202" when clamps can
            // be shared horizontally, otherwise "204", taken from AllCandidates of the starting
            // set; under VentecR every profile whose code starts with T remains.
            if (system.Variables.General.FacadeStrategy != FacadeStrategyType.VentecR)
            {
                var profileCode = system.Variables.General.CanShareClampsHorizontally ? "202" : "204";
                data.UpdateFilter(data.AllCandidates.Where(a => a.Code.EndsWith(profileCode)));
            }
            return data;
        }

        /// <summary>
        /// Same as T_Profiles for codes starting with L, with the same 202/204 choice.
        /// </summary>
        public override ListingAccessoryCandidates L_Profiles(SystemConfiguration system, ListingVariantSettings ls)
        {
            var candidates = ls.ByType(AccessoryTypes.Profile);
            var data = new ListingAccessoryCandidates(candidates.Where(a => a.Code.StartsWith("L")));
            if (system.Variables.General.FacadeStrategy != FacadeStrategyType.VentecR)
            {
                var profileCode = system.Variables.General.CanShareClampsHorizontally ? "202" : "204";
                data.UpdateFilter(data.AllCandidates.Where(a => a.Code.EndsWith(profileCode)));
            }
            return data;
        }

        public override ListingAccessoryCandidates Vertical_Union_Element_Screws(SystemConfiguration system, ListingVariantSettings ls)
        {
            var candidates = ls.ByType(AccessoryTypes.Screw);
            // Screws of dimension "6.3x25 mm" are split by Note: those mentioning EPDM go to the
            // union element, those without to slab and wall brackets.
            return new ListingAccessoryCandidates(candidates.Where(a => a.Dimension == "6.3x25 mm" && a.Note.Contains("EPDM")));
        }

        public override ListingAccessoryCandidates Slab_Bracket_Screws(SystemConfiguration system, ListingVariantSettings ls)
        {
            var candidates = ls.ByType(AccessoryTypes.Screw);
            return new ListingAccessoryCandidates(candidates.Where(a => a.Dimension == "6.3x25 mm" && !a.Note.Contains("EPDM")));
        }

        public override ListingAccessoryCandidates Wall_Bracket_Screws(SystemConfiguration system, ListingVariantSettings ls)
        {
            var candidates = ls.ByType(AccessoryTypes.Screw);
            var data = new ListingAccessoryCandidates(candidates);
            // Under VentecR no filter is applied, so every screw in the variant stays a candidate.
            if (system.Variables.General.FacadeStrategy != FacadeStrategyType.VentecR)
                data.UpdateFilter(data.AllCandidates.Where(a => a.Dimension == "6.3x25 mm" && !a.Note.Contains("EPDM")));
            return data;
        }
        /// <summary>
        /// Hole screws copy AllCandidates of the variant's Wall_Bracket_Screws rather than
        /// filtering again, so they follow whatever that slot holds.
        /// </summary>
        public override ListingAccessoryCandidates Wall_Bracket_Hole_Screws(SystemConfiguration system, ListingVariantSettings ls) =>new ListingAccessoryCandidates(ls.Wall_Bracket_Screws.AllCandidates);
        public override ListingAccessoryCandidates Support_Bracket_Screws(SystemConfiguration system, ListingVariantSettings ls)
        {
            var candidates = ls.ByType(AccessoryTypes.Screw);
            var data = new ListingAccessoryCandidates(candidates);
            // Outside VentecR support screws are 4.8x19 mm and, unlike bracket screws, must
            // mention EPDM.
            if (system.Variables.General.FacadeStrategy != FacadeStrategyType.VentecR)
                data.UpdateFilter(data.AllCandidates.Where(a => a.Dimension == "4.8x19 mm" && a.Note.Contains("EPDM")));
            return data;
        }
        public override ListingAccessoryCandidates Support_Bracket_Hole_Screws(SystemConfiguration system, ListingVariantSettings ls) =>new ListingAccessoryCandidates(ls.Support_Bracket_Screws.AllCandidates);

        public override ListingAccessoryCandidates Clamp_Screws(SystemConfiguration system, ListingVariantSettings ls)
        {
            var candidates = ls.ByType(AccessoryTypes.Screw);
            return new ListingAccessoryCandidates(candidates.Where(a => a.Dimension == "4.2x14 mm" && !a.Note.Contains("EPDM")));
        }

        public override ListingAccessoryCandidates Slab_Bracket_Anchors(SystemConfiguration system, ListingVariantSettings ls)
        {
            // Union joins anchors with accessories of type "Siebhülse", dropping any that appear
            // in both.
            var candidates = ls.ByType(AccessoryTypes.Anchor).Union(ls.ByType("Siebhülse"));
            return new ListingAccessoryCandidates(candidates);
        }

        public override ListingAccessoryCandidates Slab_Bracket_Thermostops(SystemConfiguration system, ListingVariantSettings ls)
        {
            // Each thermostop slot takes the thermostops whose subtype matches its bracket: DFP
            // for slab, FP for wall, GP for support.
            var candidates = ls.ByType(AccessoryTypes.Thermostop);
            return new ListingAccessoryCandidates(candidates.Where(a => a.AccessorySubtype == "DFP"));
        }
        public override ListingAccessoryCandidates Wall_Bracket_Thermostops(SystemConfiguration system, ListingVariantSettings ls)
        {
            var candidates = ls.ByType(AccessoryTypes.Thermostop);
            return new ListingAccessoryCandidates(candidates.Where(a => a.AccessorySubtype == "FP"));
        }
        public override ListingAccessoryCandidates Support_Bracket_Thermostops(SystemConfiguration system, ListingVariantSettings ls)
        {
            var candidates = ls.ByType(AccessoryTypes.Thermostop);
            return new ListingAccessoryCandidates(candidates.Where(a => a.AccessorySubtype == "GP"));
        }
    }

    internal class STOStandardSlimCompanySettings : STOStandardCompanySettings
    {
        /// <summary>
        /// Shared and single codes are identical, so shared and single clamp positions use the same
        /// 200-series clamps.
        /// </summary>
        public override string ClampCode_Single_Stop_Top => "200-S";
        public override string ClampCode_Single_Middle => "200-I";
        public override string ClampCode_Shared_Stop_Top => "200-S";
        public override string ClampCode_Shared_Middle => "200-I";

        /// <summary>
        /// Slim clamps take the 6.3x25 mm non-EPDM screws, the size used for slab brackets, instead
        /// of 4.2x14 mm.
        /// </summary>
        public override ListingAccessoryCandidates Clamp_Screws(SystemConfiguration system, ListingVariantSettings ls)
        {
            var candidates = ls.ByType(AccessoryTypes.Screw);
            return new ListingAccessoryCandidates(candidates.Where(a => a.Dimension == "6.3x25 mm" && !a.Note.Contains("EPDM")));
        }
    }

    /// <summary>
    /// Only flags, profile names and L200 bracket names change; every candidate filter is
    /// inherited, and their VentecR branches apply whenever the system's strategy is VentecR.
    /// </summary>
    public class STOVentecRCompanySettings : STOStandardCompanySettings
    {
        public override bool DefaultUseThermoStops => true;

        public override bool SupportsSlabBrackets => false;
        public override bool SupportsUnionElements => false;

        public override Dictionary<ProfileCutType, string> ProfileNames => new Dictionary<ProfileCutType, string>() {
                { ProfileCutType.L, "Profile L"},
                { ProfileCutType.T, "Profile T"}
            };

        public override string Bracket_Support => "Bracket L200 GP";

        public override string Bracket_WallFixPoint => "Bracket L200 FP";

        public override string Bracket_SlabFixPoint => "Bracket L200 DFP";

        public override string Vertical_Union_Element => "Bracket L200 DFP";
    }


}
