/*
 * Supplies the default configuration for a facade layout: feature flags, profile names, drawing
 * block names, clamp codes and names, listing text, and the rules that pick accessory candidates
 * and extra accessories from a listing variant. Most members are virtual, and many defaults are
 * computed from other members. Clamp block names come from clamp codes, and the Supports flags
 * come from comparing codes or blocks. So overriding one code or block also changes the derived
 * names, the flags and the entries GetExtraAccessories adds. Candidate filters mostly read
 * accessories by type from ListingVariantSettings, while the hole-bracket filters and some anchor
 * filters copy candidates already held by another setting there. The listing string builders all
 * end in Clean.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.faCADes_lib.View;

namespace Brimeto.faCADes_lib
{
    /// <summary>
    /// Base settings class; overriding its virtual members changes the defaults described below and
    /// everything computed from them.
    /// </summary>
    public class GenericCompanySettings
    {
        public GenericCompanySettings()
        {
        }
        #region Cleaning utils
        /// <summary>
        /// Collapses each run of spaces into one and trims the result. For example, "20x40  RAL"
        /// becomes "20x40 RAL". If nothing is left after trimming, the accessory's own Description
        /// is returned, so a listing string is never blank unless the Description is blank too.
        /// </summary>
        internal string Clean(ListingAccessory a, string s)
        {
            // Only literal spaces are collapsed, so tabs and line breaks inside the text stay.
            // Trim then removes leading and trailing whitespace of any kind. A null or
            // whitespace-only input skips the regex and goes straight to the Description fallback.
            string clean = String.IsNullOrWhiteSpace(s) ? "" : System.Text.RegularExpressions.Regex.Replace(s, " {2,}", " ").Trim();
            if (String.IsNullOrWhiteSpace(clean))
                clean = a.Description;
            return clean;
        }
        #endregion
        #region Flags
        /// <summary>
        /// Fixed at 5 in the base class and never converted here, so an override must use the same
        /// unit as the code that reads it.
        /// </summary>
        public virtual double ProfileLossOnCut { get { return 5; } }

        public virtual bool ImplementsThermoStops { get { return true; } }
        public virtual bool DefaultUseThermoStops { get { return false; } }
        public virtual bool SupportsUnionElements { get { return true; } }
        /// <summary>
        /// Not virtual; it is derived from three other settings. With the base defaults it is
        /// false: ProfileNames has no HPL_P entry, and both union element blocks are
        /// "profile_union". To turn it on, a subclass must add HPL_P and also give the horizontal
        /// union element its own block.
        /// </summary>
        public bool SupportsHorizontalUnionElements
        {
            get { return SupportsUnionElements && SupportsHorizontalProfiles && this.VerticalUnionElementBlock != this.HorizontalUnionElementBlock; }
        }
        public virtual bool UnionElementsGoToWall { get { return true; } }
        public virtual bool SupportsWallBrackets { get { return true; } }
        public virtual bool SupportsSlabBrackets { get { return true; } }
        public virtual bool SupportsScrewListing { get { return true; } }
        public virtual bool SupportsProfileLengthCustomisation { get { return false; } }
        public virtual bool SupportsCustomProfileFlightDistances { get { return false; } }
        /// <summary>
        /// True only when ProfileNames has an HPL_P entry. The base dictionary holds just L and T,
        /// so the base answer is false.
        /// </summary>
        public virtual bool SupportsHorizontalProfiles { get { return this.ProfileNames.ContainsKey(ProfileCutType.HPL_P); } }
        /// <summary>
        /// The clamp Supports flags compare codes: a variant counts as supported when its code
        /// differs from the code it would otherwise share. With the base codes, "single_stop"
        /// differs from "single_middle", so this is true.
        /// </summary>
        public virtual bool SupportsSingleTopStop { get { return this.ClampCode_Single_Stop_Top != this.ClampCode_Single_Middle; } }
        /// <summary>
        /// Supported only when the bottom stop code differs from the top one. The base bottom code
        /// returns the top code, so this stays false unless ClampCode_Single_Stop_Bottom is
        /// overridden.
        /// </summary>
        public virtual bool SupportsSingleBottomStop { get { return this.ClampCode_Single_Stop_Top != this.ClampCode_Single_Stop_Bottom; } }
        public virtual bool SupportsSharedMiddle { get { return this.ClampCode_Shared_Middle != this.ClampCode_Single_Middle; } }
        public virtual bool SupportsSharedTopStop { get { return this.ClampCode_Shared_Stop_Top != this.ClampCode_Single_Stop_Top; } }
        /// <summary>
        /// Needs the shared bottom code to differ from both the shared top code and the single
        /// bottom code. The base defaults give "shared_stop" for both shared codes, so the result
        /// is false.
        /// </summary>
        public virtual bool SupportsSharedBottomStop { get { return this.ClampCode_Shared_Stop_Top != this.ClampCode_Shared_Stop_Bottom && this.ClampCode_Single_Stop_Bottom != this.ClampCode_Shared_Stop_Bottom; } }
        public virtual bool SupportsSharedVerticallyClamps { get { return true; } }
        public virtual bool SupportsClampsOnReinforcement { get { return true; } }
        public virtual bool SupportsProfileCuttingLines { get { return false; } }
        #endregion

        #region Profile names
        /// <summary>
        /// A new dictionary is built on every read, so changes made to a returned instance are lost
        /// on the next access. To add entries, an override returns its own dictionary.
        /// </summary>
        public virtual Dictionary<ProfileCutType, string> ProfileNames
        {
            get
            {
                return new Dictionary<ProfileCutType, string>()
                {
                    { ProfileCutType.L, "Profile L" },
                    { ProfileCutType.T, "Profile T" }
                };
            }
        }
        /// <summary>
        /// Looks up the name for a profile type and falls back first to the L entry, then to the
        /// literal "Profile". With the base names, HPL_P is absent and yields "Profile L". Each
        /// lookup reads ProfileNames again, which builds a fresh dictionary.
        /// </summary>
        public string GetBeamName(ProfileCutType beam_code)
        {
            string name;
            if (!this.ProfileNames.TryGetValue(beam_code, out name))
            {
                if (!this.ProfileNames.TryGetValue(ProfileCutType.L, out name))
                    name = "Profile";
            }
            return name;
        }
        #endregion

        /// <summary>
        /// User interface labels come from View.Texts, unlike the listing names below, which are
        /// fixed English strings.
        /// </summary>
        public virtual string UI_Bracket_Support { get { return View.Texts.Bracket_Support; } }
        public virtual string UI_Bracket_Wall { get { return View.Texts.Bracket_Wall;} }
        public virtual string UI_Bracket_Slab { get { return View.Texts.Bracket_Slab; } }
        /// <summary>
        /// Uses the "vertical" label only when horizontal union elements are supported, so the UI
        /// never shows a vertical label without a horizontal counterpart.
        /// </summary>
        public virtual string UI_Vertical_Union_Element { get { return SupportsHorizontalUnionElements ? View.Texts.VerticalUnionElement : View.Texts.UnionElement; } }
        public virtual string UI_Horizontal_Union_Element { get { return View.Texts.HorizontalUnionElement; } }


        #region Listing's accessory name
        public virtual string Bracket_Support { get { return "Support Bracket"; } }
        public virtual string Bracket_WallFixPoint { get { return "Wall Bracket"; } }
        public virtual string Bracket_SlabFixPoint { get { return "Slab Bracket"; } }

        /// <summary>
        /// Same rule as UI_Vertical_Union_Element, applied to the listing. The base defaults give
        /// "Union Element", and it becomes "Vertical Union Element" only when horizontal union
        /// elements are supported.
        /// </summary>
        public virtual string Vertical_Union_Element { get { return (SupportsHorizontalUnionElements ? "Vertical " : "") + "Union Element"; } }
        public virtual string Horizontal_Union_Element { get { return "Horizontal Union Element"; } }
        #endregion

        #region Accessory blocks
        /// <summary>
        /// Block names key the dictionary built by GetExtraAccessories. The horizontal block
        /// defaults to the vertical one. That keeps SupportsHorizontalUnionElements false and makes
        /// GetExtraAccessories skip the horizontal entries.
        /// </summary>
        public virtual string VerticalUnionElementBlock { get { return "profile_union"; } }
        public virtual string HorizontalUnionElementBlock { get { return this.VerticalUnionElementBlock; } }
        public virtual string BracketBlock_Support { get { return "bracket_support"; } }
        public virtual string BracketBlock_WallFixPoint { get { return "bracket_wall"; } }
        public virtual string BracketBlock_SlabFixPoint { get { return "bracket_slab"; } }
        /// <summary>
        /// The array can hold duplicates: with the base values its last two entries are both
        /// "profile_union". StructureAccessoryBlocks removes them through Union.
        /// </summary>
        public virtual string[] BracketBlocks
        {
            get
            {
                return new string[]
                {
                    this.BracketBlock_Support,
                    this.BracketBlock_WallFixPoint,
                    this.BracketBlock_SlabFixPoint,
                    this.VerticalUnionElementBlock,
                    this.HorizontalUnionElementBlock
                };
            }
        }
        public virtual string BracketBlock_Support_Hole { get { return "bracket_support_hole"; } }
        public virtual string BracketBlock_WallFixPoint_Hole { get { return "bracket_wall_hole"; } }
        /// <summary>
        /// Shares its default name with VerticalUnionElementBlock, so with the base values both
        /// refer to one block name.
        /// </summary>
        public virtual string ScrewBlock_ProfileCrossing { get { return "profile_union"; } }

        /// <summary>
        /// Enumerable.Union yields distinct names in first-seen order: bracket blocks, then clamp
        /// blocks, then the crossing screw block. With the base values the result has eight names;
        /// the repeated "profile_union" and clamp block entries each appear once.
        /// </summary>
        public virtual IEnumerable<string> StructureAccessoryBlocks
        {
            get
            {
                return this.BracketBlocks.Union(this.ClampBlocks).Union(new string[]
                {
                    this.ScrewBlock_ProfileCrossing
                });
            }
        }

        #endregion

        #region Clamp codes
        /// <summary>
        /// Clamp codes are matched exactly against accessory Code in the Clamp_* candidate filters.
        /// They also feed the block, name and full-name properties and decide the clamp Supports
        /// flags. Each bottom code defaults to the matching top code.
        /// </summary>
        public virtual string ClampCode_Single_Stop_Top { get { return "single_stop"; } }
        public virtual string ClampCode_Single_Stop_Bottom { get { return this.ClampCode_Single_Stop_Top; } }
        public virtual string ClampCode_Single_Middle { get { return "single_middle"; } }
        public virtual string ClampCode_Shared_Stop_Top { get { return "shared_stop"; } }
        public virtual string ClampCode_Shared_Stop_Bottom { get { return this.ClampCode_Shared_Stop_Top; } }
        public virtual string ClampCode_Shared_Middle { get { return "shared_middle"; } }
        #endregion

        #region Clamp accessory blocks
        /// <summary>
        /// The block name is "clamp_" plus the code, with '-' and '/' turned into '_' and spaces
        /// dropped. For example, the code "A-1/2 B" gives "clamp_A_1_2B", and the base code
        /// "single_stop" gives "clamp_single_stop".
        /// </summary>
        public virtual string ClampBlock_Single_Stop_Top { get { return "clamp_" + this.ClampCode_Single_Stop_Top.Replace("-", "_").Replace("/", "_").Replace(" ", ""); } }
        public virtual string ClampBlock_Single_Stop_Bottom { get { return "clamp_" + this.ClampCode_Single_Stop_Bottom.Replace("-", "_").Replace("/", "_").Replace(" ", ""); } }
        public virtual string ClampBlock_Single_Middle { get { return "clamp_" + this.ClampCode_Single_Middle.Replace("-", "_").Replace("/", "_").Replace(" ", ""); } }
        public virtual string ClampBlock_Shared_Stop_Top { get { return "clamp_" + this.ClampCode_Shared_Stop_Top.Replace("-", "_").Replace("/", "_").Replace(" ", ""); } }
        public virtual string ClampBlock_Shared_Stop_Bottom { get { return "clamp_" + this.ClampCode_Shared_Stop_Bottom.Replace("-", "_").Replace("/", "_").Replace(" ", ""); } }
        public virtual string ClampBlock_Shared_Middle { get { return "clamp_" + this.ClampCode_Shared_Middle.Replace("-", "_").Replace("/", "_").Replace(" ", ""); } }
        /// <summary>
        /// Cut clamps reuse the stop-top blocks unless overridden, so by default they add no new
        /// block name.
        /// </summary>
        public virtual string ClampBlock_Single_Cut { get { return this.ClampBlock_Single_Stop_Top; } }
        public virtual string ClampBlock_Shared_Cut { get { return this.ClampBlock_Shared_Stop_Top; } }
        /// <summary>
        /// Listed in a fixed order with duplicates kept; with the base codes, the eight entries
        /// contain only four distinct names.
        /// </summary>
        public virtual string[] ClampBlocks
        {
            get
            {
                return new string[]
                {
                    this.ClampBlock_Single_Stop_Top,
                    this.ClampBlock_Single_Stop_Bottom,
                    this.ClampBlock_Single_Middle,
                    this.ClampBlock_Shared_Stop_Top,
                    this.ClampBlock_Shared_Stop_Bottom,
                    this.ClampBlock_Shared_Middle,
                    this.ClampBlock_Single_Cut,
                    this.ClampBlock_Shared_Cut,
                };
            }
        }
        #endregion

        #region Clamp names
        /// <summary>
        /// Short names repeat the codes unchanged, while the full names below prefix "Clamp ",
        /// giving for example "Clamp shared_middle".
        /// </summary>
        public virtual string ClampName_Single_Stop_Top { get { return this.ClampCode_Single_Stop_Top; } }
        public virtual string ClampName_Single_Stop_Bottom { get { return this.ClampCode_Single_Stop_Bottom; } }
        public virtual string ClampName_Single_Middle { get { return this.ClampCode_Single_Middle; } }
        public virtual string ClampName_Shared_Stop_Top { get { return this.ClampCode_Shared_Stop_Top; } }
        public virtual string ClampName_Shared_Stop_Bottom { get { return this.ClampCode_Shared_Stop_Bottom; } }
        public virtual string ClampName_Shared_Middle { get { return this.ClampCode_Shared_Middle; } }
        #endregion

        #region Clamp full names
        public virtual string ClampFullName_Single_Stop_Top { get { return "Clamp " + this.ClampCode_Single_Stop_Top; } }
        public virtual string ClampFullName_Single_Stop_Bottom { get { return "Clamp " + this.ClampCode_Single_Stop_Bottom; } }
        public virtual string ClampFullName_Single_Middle { get { return "Clamp " + this.ClampCode_Single_Middle; } }
        public virtual string ClampFullName_Shared_Stop_Top { get { return "Clamp " + this.ClampCode_Shared_Stop_Top; } }
        public virtual string ClampFullName_Shared_Stop_Bottom { get { return "Clamp " + this.ClampCode_Shared_Stop_Bottom; } }
        public virtual string ClampFullName_Shared_Middle { get { return "Clamp " + this.ClampCode_Shared_Middle; } }

        #endregion

        #region Strings of codes/descriptions
        /// <summary>
        /// Uses Dimension when it has text, otherwise AccessorySubtype, followed by Finish.
        /// Example: Dimension "", AccessorySubtype "T60" and Finish "RAL" give "T60 RAL". A null
        /// Finish leaves only a trailing space, which Clean trims.
        /// </summary>
        public virtual string ProfileString(ListingAccessory a)
        {
            return this.Clean(a, (string.IsNullOrWhiteSpace(a.Dimension) ? a.AccessorySubtype : a.Dimension) + " " + a.Finish);
        }
        /// <summary>
        /// Unlike ProfileString, a blank Dimension has no fallback. With Dimension null and Finish
        /// "RAL", the concatenation is " RAL" and Clean returns "RAL".
        /// </summary>
        public virtual string BracketString(ListingAccessory a)
        {
            return this.Clean(a, a.Dimension + " " + a.Finish);
        }
        /// <summary>
        /// Anchors and clamps are printed exactly like screws unless one of these methods is
        /// overridden.
        /// </summary>
        public virtual string AnchorString(ListingAccessory a)
        {
            return this.ScrewString(a);
        }
        public virtual string ClampString(ListingAccessory a)
        {
            return this.ScrewString(a);
        }
        /// <summary>
        /// Null members interpolate as empty text, and the doubled spaces they leave are collapsed
        /// by Clean. Example: Dimension "M8", Material null, Finish "Zn" and Note null give "M8  Zn
        /// ", which becomes "M8 Zn".
        /// </summary>
        public virtual string ScrewString(ListingAccessory a)
        {
            return this.Clean(a, $"{a.Dimension} {a.Material} {a.Finish} {a.Note}");
        }
        #endregion

        #region Resolve/recalculate accessories
        /// <summary>
        /// Builds, for one listing variant, a map from block name to the extra items listed with
        /// that block, each with a count per block. Each call reads the variant's currently
        /// selected item for one setting. Keys are block names, so blocks that share a name merge
        /// their entries into one list, in call order.
        /// </summary>
        public virtual Dictionary<string, List<Tuple<ListingAccessory, long>>> GetExtraAccessories(DataModel dataModel, string variant)
        {
            Dictionary<string, List<Tuple<ListingAccessory, long>>> extraAccessories = new Dictionary<string, List<Tuple<ListingAccessory, long>>>();

            #region Shared Clamps
            // Shared middle clamps get 2 clamp screws and shared stops get 1. The bottom stop is
            // added only when its block differs from the top one. With the base codes both are
            // "clamp_shared_stop", so only the top entry is added under that key.
            AddExtraAccessory(this.ClampBlock_Shared_Middle, dataModel.ListingSettingsContainer.GetVariant(variant).Clamp_Screws.Selected, 2);
            AddExtraAccessory(this.ClampBlock_Shared_Stop_Top, dataModel.ListingSettingsContainer.GetVariant(variant).Clamp_Screws.Selected, 1);
            if (this.ClampBlock_Shared_Stop_Top != this.ClampBlock_Shared_Stop_Bottom)
                AddExtraAccessory(this.ClampBlock_Shared_Stop_Bottom, dataModel.ListingSettingsContainer.GetVariant(variant).Clamp_Screws.Selected, 1);
            // Single clamps get 2 screws when the system configuration allows clamps to be shared
            // horizontally, otherwise 1.
            int singleClampScrewCount = dataModel.SystemConfiguration.Variables.General.CanShareClampsHorizontally ? 2 : 1;
            AddExtraAccessory(this.ClampBlock_Single_Middle, dataModel.ListingSettingsContainer.GetVariant(variant).Clamp_Screws.Selected, singleClampScrewCount);
            AddExtraAccessory(this.ClampBlock_Single_Stop_Top, dataModel.ListingSettingsContainer.GetVariant(variant).Clamp_Screws.Selected, singleClampScrewCount);
            if (this.ClampBlock_Single_Stop_Top != this.ClampBlock_Single_Stop_Bottom)
                AddExtraAccessory(this.ClampBlock_Single_Stop_Bottom, dataModel.ListingSettingsContainer.GetVariant(variant).Clamp_Screws.Selected, singleClampScrewCount);
            #endregion
            #region Union elements
            // The union element block gets slab bracket screws and anchors plus union element
            // screws. The horizontal set is added only when its block name differs from the
            // vertical one. With the base names both are "profile_union", and adding it would only
            // append a second set to the same list.
            AddExtraAccessory(this.VerticalUnionElementBlock, dataModel.ListingSettingsContainer.GetVariant(variant).Slab_Bracket_Screws.Selected, 2);
            AddExtraAccessory(this.VerticalUnionElementBlock, dataModel.ListingSettingsContainer.GetVariant(variant).Vertical_Union_Element_Anchor.Selected, 2);
            AddExtraAccessory(this.VerticalUnionElementBlock, dataModel.ListingSettingsContainer.GetVariant(variant).Vertical_Union_Element_Screws.Selected, 1);
            if (this.VerticalUnionElementBlock != this.HorizontalUnionElementBlock)
            {
                AddExtraAccessory(this.HorizontalUnionElementBlock, dataModel.ListingSettingsContainer.GetVariant(variant).Slab_Bracket_Screws.Selected, 2);
                AddExtraAccessory(this.HorizontalUnionElementBlock, dataModel.ListingSettingsContainer.GetVariant(variant).Horizontal_Union_Element_Anchor.Selected, 2);
                AddExtraAccessory(this.HorizontalUnionElementBlock, dataModel.ListingSettingsContainer.GetVariant(variant).Horizontal_Union_Element_Screws.Selected, 1);
            }
            #endregion
            #region Wall/Ceiling support
            // Counts per block: slab brackets, wall brackets and the wall hole block each take 2
            // screws and 2 anchors. The support and support hole blocks take 2 screws but only 1
            // anchor.
            AddExtraAccessory(this.BracketBlock_SlabFixPoint, dataModel.ListingSettingsContainer.GetVariant(variant).Slab_Bracket_Screws.Selected, 2);
            AddExtraAccessory(this.BracketBlock_SlabFixPoint, dataModel.ListingSettingsContainer.GetVariant(variant).Slab_Bracket_Anchor.Selected, 2);
            AddExtraAccessory(this.BracketBlock_WallFixPoint, dataModel.ListingSettingsContainer.GetVariant(variant).Wall_Bracket_Screws.Selected, 2);
            AddExtraAccessory(this.BracketBlock_WallFixPoint, dataModel.ListingSettingsContainer.GetVariant(variant).Wall_Bracket_Anchor.Selected, 2);
            AddExtraAccessory(this.BracketBlock_WallFixPoint_Hole, dataModel.ListingSettingsContainer.GetVariant(variant).Wall_Bracket_Hole_Screws.Selected, 2);
            AddExtraAccessory(this.BracketBlock_WallFixPoint_Hole, dataModel.ListingSettingsContainer.GetVariant(variant).Wall_Bracket_Hole_Anchor.Selected, 2);
            AddExtraAccessory(this.BracketBlock_Support, dataModel.ListingSettingsContainer.GetVariant(variant).Support_Bracket_Screws.Selected, 2);
            AddExtraAccessory(this.BracketBlock_Support, dataModel.ListingSettingsContainer.GetVariant(variant).Support_Bracket_Anchor.Selected, 1);
            AddExtraAccessory(this.BracketBlock_Support_Hole, dataModel.ListingSettingsContainer.GetVariant(variant).Support_Bracket_Hole_Screws.Selected, 2);
            AddExtraAccessory(this.BracketBlock_Support_Hole, dataModel.ListingSettingsContainer.GetVariant(variant).Support_Bracket_Hole_Anchor.Selected, 1);
            #endregion
            #region Thermostops
            // Thermostops are added only when the variant enables them, one per block. The
            // horizontal union block is skipped when it equals the vertical one, as above.
            if (dataModel.ListingSettingsContainer.GetVariant(variant).UseThermostop)
            {
                AddExtraAccessory(this.VerticalUnionElementBlock, dataModel.ListingSettingsContainer.GetVariant(variant).Vertical_Union_Element_Thermostop.Selected, 1);
                if (this.VerticalUnionElementBlock != this.HorizontalUnionElementBlock)
                    AddExtraAccessory(this.HorizontalUnionElementBlock, dataModel.ListingSettingsContainer.GetVariant(variant).Horizontal_Union_Element_Thermostop.Selected, 1);
                AddExtraAccessory(this.BracketBlock_SlabFixPoint, dataModel.ListingSettingsContainer.GetVariant(variant).Slab_Bracket_Thermostop.Selected, 1);
                AddExtraAccessory(this.BracketBlock_WallFixPoint, dataModel.ListingSettingsContainer.GetVariant(variant).Wall_Bracket_Thermostop.Selected, 1);
                AddExtraAccessory(this.BracketBlock_WallFixPoint_Hole, dataModel.ListingSettingsContainer.GetVariant(variant).Wall_Bracket_Hole_Thermostop.Selected, 1);
                AddExtraAccessory(this.BracketBlock_Support, dataModel.ListingSettingsContainer.GetVariant(variant).Support_Bracket_Thermostop.Selected, 1);
                AddExtraAccessory(this.BracketBlock_Support_Hole, dataModel.ListingSettingsContainer.GetVariant(variant).Support_Bracket_Hole_Thermostop.Selected, 1);
            }
            #endregion
            // Returns before the helper below; a local function may be declared after its callers,
            // and it writes into extraAccessories captured from this method.
            return extraAccessories;

            #region Helpers
            // Creates the list for a new key on first use, then appends. Repeated pairs under one
            // key are kept as separate entries, not merged or summed.
            void AddExtraAccessory(string accessory, ListingAccessory extra_accessory, long count)
            {
                if (!extraAccessories.ContainsKey(accessory))
                {
                    extraAccessories.Add(accessory, new List<Tuple<ListingAccessory, long>>());
                }
                extraAccessories[accessory].Add(new Tuple<ListingAccessory, long>(extra_accessory, count));
            }
            #endregion
        }
        /// <summary>
        /// The base settings return an empty list and read neither argument. profileRecount maps
        /// each profile type to counts keyed by a double, which an override can turn into listing
        /// lines.
        /// </summary>
        public virtual List<Tuple<ListingAccessory, long>> GetProfileAccessories(DataModel dataModel, Dictionary<ProfileCutType, Dictionary<double, long>> profileRecount)
        {
            return new List<Tuple<ListingAccessory, long>>();
        }
        #endregion
        #region Available accessories
        /// <summary>
        /// The HPL profile filters match by substring anywhere in the code, not by prefix; the P
        /// marker is looked for outside "HPL" itself.
        /// </summary>
        public virtual ListingAccessoryCandidates HPL_P_Profiles(SystemConfiguration system, ListingVariantSettings ls)
        {
            IEnumerable<ListingAccessory> all = ls.ByType(AccessoryTypes.HorizontalProfile);
            // Example: "HPL-P40" becomes "-P40" after "HPL" is removed and matches; "HPL-TI"
            // becomes "-TI" and does not. Contains is case-sensitive, so a lowercase "p" is not
            // accepted.
            ListingAccessoryCandidates profileCandidates = new ListingAccessoryCandidates(
                all.Where(a => a.Code.Contains("HPL") && a.Code.Replace("HPL", "").Contains("P"))
                );
            return profileCandidates;
        }
        /// <summary>
        /// Accepts any horizontal profile whose code holds both "HPL" and "TI" anywhere. A single
        /// code such as "HPL-TIP" therefore passes this filter and the P filter together.
        /// </summary>
        public virtual ListingAccessoryCandidates HPL_TI_Profiles(SystemConfiguration system, ListingVariantSettings ls)
        {
            IEnumerable<ListingAccessory> all = ls.ByType(AccessoryTypes.HorizontalProfile);
            ListingAccessoryCandidates profileCandidates = new ListingAccessoryCandidates(
                all.Where(a => a.Code.Contains("HPL") && a.Code.Contains("TI"))
                );
            return profileCandidates;
        }
        public virtual ListingAccessoryCandidates HPL_TS_Profiles(SystemConfiguration system, ListingVariantSettings ls)
        {
            IEnumerable<ListingAccessory> all = ls.ByType(AccessoryTypes.HorizontalProfile);
            ListingAccessoryCandidates profileCandidates = new ListingAccessoryCandidates(
                all.Where(a => a.Code.Contains("HPL") && a.Code.Contains("TS"))
                );
            return profileCandidates;
        }
        /// <summary>
        /// The J, L, T and Square filters pick regular profiles, not horizontal ones, by the start
        /// of the code. Any code beginning with the given text counts, so "L40x40" is an L profile.
        /// </summary>
        public virtual ListingAccessoryCandidates J_Profiles(SystemConfiguration system, ListingVariantSettings ls)
        {
            IEnumerable<ListingAccessory> all = ls.ByType(AccessoryTypes.Profile);
            ListingAccessoryCandidates profileCandidates = new ListingAccessoryCandidates(
                all.Where(a => a.Code.StartsWith("J"))
                );
            return profileCandidates;
        }
        public virtual ListingAccessoryCandidates L_Profiles(SystemConfiguration system, ListingVariantSettings ls)
        {
            IEnumerable<ListingAccessory> all = ls.ByType(AccessoryTypes.Profile);
            ListingAccessoryCandidates profileCandidates = new ListingAccessoryCandidates(
                all.Where(a => a.Code.StartsWith("L"))
                );
            return profileCandidates;
        }
        public virtual ListingAccessoryCandidates T_Profiles(SystemConfiguration system, ListingVariantSettings ls)
        {
            IEnumerable<ListingAccessory> all = ls.ByType(AccessoryTypes.Profile);
            ListingAccessoryCandidates profileCandidates = new ListingAccessoryCandidates(
                all.Where(a => a.Code.StartsWith("T"))
                );
            return profileCandidates;
        }
        public virtual ListingAccessoryCandidates Square_Profiles(SystemConfiguration system, ListingVariantSettings ls)
        {
            IEnumerable<ListingAccessory> all = ls.ByType(AccessoryTypes.Profile);
            ListingAccessoryCandidates profileCandidates = new ListingAccessoryCandidates(
                all.Where(a => a.Code.StartsWith("Square"))
                );
            return profileCandidates;
        }
        /// <summary>
        /// Union elements and slab brackets both select brackets whose AccessorySubtype is exactly
        /// "DFP", so by default they offer the same candidates. The comparison is exact equality,
        /// so the wall filter's "FP" does not match "DFP".
        /// </summary>
        public virtual ListingAccessoryCandidates Vertical_Union_Elements(SystemConfiguration system, ListingVariantSettings ls)
        {
            IEnumerable<ListingAccessory> all = ls.ByType(AccessoryTypes.Bracket);
            return new ListingAccessoryCandidates(all.Where(a => a.AccessorySubtype == "DFP"));
        }
        /// <summary>
        /// The horizontal variants of union elements, screws, anchors and thermostops return
        /// whatever the vertical method returns, including any override of it.
        /// </summary>
        public virtual ListingAccessoryCandidates Horizontal_Union_Elements(SystemConfiguration system, ListingVariantSettings ls)
        {
            return this.Vertical_Union_Elements(system, ls);
        }
        public virtual ListingAccessoryCandidates Slab_Brackets(SystemConfiguration system, ListingVariantSettings ls)
        {
            IEnumerable<ListingAccessory> all = ls.ByType(AccessoryTypes.Bracket);
            return new ListingAccessoryCandidates(all.Where(a => a.AccessorySubtype == "DFP"));
        }
        public virtual ListingAccessoryCandidates Wall_Brackets(SystemConfiguration system, ListingVariantSettings ls)
        {
            IEnumerable<ListingAccessory> all = ls.ByType(AccessoryTypes.Bracket);
            return new ListingAccessoryCandidates(all.Where(a => a.AccessorySubtype == "FP"));
        }
        public virtual ListingAccessoryCandidates Support_Brackets(SystemConfiguration system, ListingVariantSettings ls)
        {
            IEnumerable<ListingAccessory> all = ls.ByType(AccessoryTypes.Bracket);
            return new ListingAccessoryCandidates(all.Where(a => a.AccessorySubtype == "GP"));
        }
        /// <summary>
        /// Hole brackets do not query by type. They copy the candidates already held by the
        /// matching bracket setting of ls, so they reflect whatever that setting contains when this
        /// runs.
        /// </summary>
        public virtual ListingAccessoryCandidates Wall_Hole_Brackets(SystemConfiguration system, ListingVariantSettings ls)
        {
            return new ListingAccessoryCandidates(ls.Wall_Bracket.AllCandidates);
        }
        public virtual ListingAccessoryCandidates Support_Hole_Brackets(SystemConfiguration system, ListingVariantSettings ls)
        {
            return new ListingAccessoryCandidates(ls.Support_Bracket.AllCandidates);
        }
        /// <summary>
        /// Clamp filters match the accessory Code exactly against the clamp code properties. With
        /// the base codes, the top and bottom stop filters return the same clamps.
        /// </summary>
        public virtual ListingAccessoryCandidates Clamp_Shared_Middle(SystemConfiguration system, ListingVariantSettings ls)
        {
            IEnumerable<ListingAccessory> all = ls.ByType(AccessoryTypes.Clamp);
            return new ListingAccessoryCandidates(all.Where(a => a.Code == this.ClampCode_Shared_Middle));
        }
        public virtual ListingAccessoryCandidates Clamp_Shared_Stop_Top(SystemConfiguration system, ListingVariantSettings ls)
        {
            IEnumerable<ListingAccessory> all = ls.ByType(AccessoryTypes.Clamp);
            return new ListingAccessoryCandidates(all.Where(a => a.Code == this.ClampCode_Shared_Stop_Top));
        }
        public virtual ListingAccessoryCandidates Clamp_Shared_Stop_Bottom(SystemConfiguration system, ListingVariantSettings ls)
        {
            IEnumerable<ListingAccessory> all = ls.ByType(AccessoryTypes.Clamp);
            return new ListingAccessoryCandidates(all.Where(a => a.Code == this.ClampCode_Shared_Stop_Bottom));
        }
        public virtual ListingAccessoryCandidates Clamp_Single_Middle(SystemConfiguration system, ListingVariantSettings ls)
        {
            IEnumerable<ListingAccessory> all = ls.ByType(AccessoryTypes.Clamp);
            return new ListingAccessoryCandidates(all.Where(a => a.Code == this.ClampCode_Single_Middle));
        }
        public virtual ListingAccessoryCandidates Clamp_Single_Stop_Top(SystemConfiguration system, ListingVariantSettings ls)
        {
            IEnumerable<ListingAccessory> all = ls.ByType(AccessoryTypes.Clamp);
            return new ListingAccessoryCandidates(all.Where(a => a.Code == this.ClampCode_Single_Stop_Top));
        }
        public virtual ListingAccessoryCandidates Clamp_Single_Stop_Bottom(SystemConfiguration system, ListingVariantSettings ls)
        {
            IEnumerable<ListingAccessory> all = ls.ByType(AccessoryTypes.Clamp);
            return new ListingAccessoryCandidates(all.Where(a => a.Code == this.ClampCode_Single_Stop_Bottom));
        }
        /// <summary>
        /// Every screw in the variant is a candidate wherever screws are read by type. The hole
        /// variants instead copy the candidates of the wall or support bracket screw setting.
        /// </summary>
        public virtual ListingAccessoryCandidates Vertical_Union_Element_Screws(SystemConfiguration system, ListingVariantSettings ls)
        {
            IEnumerable<ListingAccessory> all = ls.ByType(AccessoryTypes.Screw);
            return new ListingAccessoryCandidates(all);
        }
        public virtual ListingAccessoryCandidates Horizontal_Union_Element_Screws(SystemConfiguration system, ListingVariantSettings ls)
        {
            return this.Vertical_Union_Element_Screws(system, ls);
        }
        public virtual ListingAccessoryCandidates Slab_Bracket_Screws(SystemConfiguration system, ListingVariantSettings ls)
        {
            IEnumerable<ListingAccessory> all = ls.ByType(AccessoryTypes.Screw);
            return new ListingAccessoryCandidates(all);
        }
        public virtual ListingAccessoryCandidates Wall_Bracket_Screws(SystemConfiguration system, ListingVariantSettings ls)
        {
            IEnumerable<ListingAccessory> all = ls.ByType(AccessoryTypes.Screw);
            return new ListingAccessoryCandidates(all);
        }
        public virtual ListingAccessoryCandidates Wall_Bracket_Hole_Screws(SystemConfiguration system, ListingVariantSettings ls)
        {
            return new ListingAccessoryCandidates(ls.Wall_Bracket_Screws.AllCandidates);
        }
        public virtual ListingAccessoryCandidates Support_Bracket_Screws(SystemConfiguration system, ListingVariantSettings ls)
        {
            IEnumerable<ListingAccessory> all = ls.ByType(AccessoryTypes.Screw);
            return new ListingAccessoryCandidates(all);
        }
        public virtual ListingAccessoryCandidates Support_Bracket_Hole_Screws(SystemConfiguration system, ListingVariantSettings ls)
        {
            return new ListingAccessoryCandidates(ls.Support_Bracket_Screws.AllCandidates);
        }
        public virtual ListingAccessoryCandidates Clamp_Screws(SystemConfiguration system, ListingVariantSettings ls)
        {
            IEnumerable<ListingAccessory> all = ls.ByType(AccessoryTypes.Screw);
            return new ListingAccessoryCandidates(all);
        }
        /// <summary>
        /// Only union elements and slab brackets read anchors by type. Wall and support brackets
        /// copy the slab bracket anchor candidates, and each hole variant copies its bracket's
        /// anchors. Their lists therefore depend on what those settings hold at call time.
        /// </summary>
        public virtual ListingAccessoryCandidates Vertical_Union_Element_Anchors(SystemConfiguration system, ListingVariantSettings ls)
        {
            IEnumerable<ListingAccessory> all = ls.ByType(AccessoryTypes.Anchor);
            return new ListingAccessoryCandidates(all);
        }
        public virtual ListingAccessoryCandidates Horizontal_Union_Element_Anchors(SystemConfiguration system, ListingVariantSettings ls)
        {
            return this.Vertical_Union_Element_Anchors(system, ls);
        }
        public virtual ListingAccessoryCandidates Slab_Bracket_Anchors(SystemConfiguration system, ListingVariantSettings ls)
        {
            IEnumerable<ListingAccessory> all = ls.ByType(AccessoryTypes.Anchor);
            return new ListingAccessoryCandidates(all);
        }
        public virtual ListingAccessoryCandidates Wall_Bracket_Anchors(SystemConfiguration system, ListingVariantSettings ls)
        {
            return new ListingAccessoryCandidates(ls.Slab_Bracket_Anchor.AllCandidates);
        }
        public virtual ListingAccessoryCandidates Wall_Bracket_Hole_Anchors(SystemConfiguration system, ListingVariantSettings ls)
        {
            return new ListingAccessoryCandidates(ls.Wall_Bracket_Anchor.AllCandidates);
        }
        public virtual ListingAccessoryCandidates Support_Bracket_Anchors(SystemConfiguration system, ListingVariantSettings ls)
        {
            return new ListingAccessoryCandidates(ls.Slab_Bracket_Anchor.AllCandidates);
        }
        public virtual ListingAccessoryCandidates Support_Bracket_Hole_Anchors(SystemConfiguration system, ListingVariantSettings ls)
        {
            return new ListingAccessoryCandidates(ls.Support_Bracket_Anchor.AllCandidates);
        }
        /// <summary>
        /// Thermostops follow the same pattern as screws: union elements and slab, wall and support
        /// brackets read them by type, while the hole variants copy from their bracket's setting.
        /// </summary>
        public virtual ListingAccessoryCandidates Vertical_Union_Element_Thermostops(SystemConfiguration system, ListingVariantSettings ls)
        {
            IEnumerable<ListingAccessory> all = ls.ByType(AccessoryTypes.Thermostop);
            return new ListingAccessoryCandidates(all);
        }
        public virtual ListingAccessoryCandidates Horizontal_Union_Element_Thermostops(SystemConfiguration system, ListingVariantSettings ls)
        {
            return this.Vertical_Union_Element_Thermostops(system, ls);
        }
        public virtual ListingAccessoryCandidates Slab_Bracket_Thermostops(SystemConfiguration system, ListingVariantSettings ls)
        {
            IEnumerable<ListingAccessory> all = ls.ByType(AccessoryTypes.Thermostop);
            return new ListingAccessoryCandidates(all);
        }
        public virtual ListingAccessoryCandidates Wall_Bracket_Thermostops(SystemConfiguration system, ListingVariantSettings ls)
        {
            IEnumerable<ListingAccessory> all = ls.ByType(AccessoryTypes.Thermostop);
            return new ListingAccessoryCandidates(all);
        }
        public virtual ListingAccessoryCandidates Wall_Bracket_Hole_Thermostops(SystemConfiguration system, ListingVariantSettings ls)
        {
            return new ListingAccessoryCandidates(ls.Wall_Bracket_Thermostop.AllCandidates);
        }
        public virtual ListingAccessoryCandidates Support_Bracket_Thermostops(SystemConfiguration system, ListingVariantSettings ls)
        {
            IEnumerable<ListingAccessory> all = ls.ByType(AccessoryTypes.Thermostop);
            return new ListingAccessoryCandidates(all);
        }
        /// <summary>
        /// Like the other hole variants, it reads ls.Support_Bracket_Thermostop, so that setting's
        /// candidates must already be in place.
        /// </summary>
        public virtual ListingAccessoryCandidates Support_Bracket_Hole_Thermostops(SystemConfiguration system, ListingVariantSettings ls)
        {
            return new ListingAccessoryCandidates(ls.Support_Bracket_Thermostop.AllCandidates);
        }
        #endregion
    }
}
