/*
 * Supplies one company's faCADes settings by overriding GenericCompanySettings: feature flags, cut
 * loss, profile names, the block names under which bracket and clamp rows are listed, and filters
 * that pick accessory candidates from a variant's listing. GetExtraAccessories maps each block
 * name to the screws, anchors and washers fitted with it, reading the selected accessory of each
 * slot from the requested variant. GetProfileAccessories turns a profile length recount into a
 * count of adhesive units. The block name properties refer to each other, so the vertical union
 * element, the slab bracket block and the slab fix point bracket all resolve to one name, and the
 * accessory lists check that equality to avoid listing shared fasteners twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimeto.faCADes_lib
{
    /// <summary>
    /// faCADes configuration for this company
    /// </summary>
    public class CydaRaStandardCompanySettings : GenericCompanySettings
    {
        public override bool SupportsSlabBrackets => false;

        public override bool SupportsProfileLengthCustomisation => true;

        public override bool SupportsCustomProfileFlightDistances => true;

        public override double ProfileLossOnCut => 3.0;

        public CydaRaStandardCompanySettings() : base() { }

        /// <summary>
        /// Built anew on each read, so a caller can change the returned dictionary without
        /// affecting later reads.
        /// </summary>
        public override Dictionary<ProfileCutType, string> ProfileNames => new Dictionary<ProfileCutType, string>() {
                { ProfileCutType.L, "Perfil L 300P"},
                { ProfileCutType.T, "Perfil T 300P"}
            };

        /// <summary>
        /// The bracket names resolve through the block name properties below, so catalogue names
        /// and block names are the same strings here; Bracket_SlabFixPoint, Vertical_Union_Element
        /// and VerticalUnionElementBlock all end up as the 150x65x60x3 bracket.
        /// </summary>
        public override string Bracket_Support => BracketBlock_Support;
        public override string Bracket_WallFixPoint => BracketBlock_WallFixPoint;
        public override string Bracket_SlabFixPoint => BracketBlock_SlabFixPoint;
        public override string Vertical_Union_Element => VerticalUnionElementBlock;
        /// <summary>
        /// Clamp block names prefix the clamp code with "Grapa " and swap any "/" for "_"; for
        /// example "307_8 2D" has no slash and gives "Grapa 307_8 2D". The two bottom stop codes
        /// are not overridden here, so those names come from the inherited codes.
        /// </summary>
        public override string ClampBlock_Single_Stop_Top => "Grapa " + ClampCode_Single_Stop_Top.Replace("/", "_");
        public override string ClampBlock_Single_Stop_Bottom => "Grapa " + ClampCode_Single_Stop_Bottom.Replace("/", "_");
        public override string ClampBlock_Single_Middle => "Grapa " + ClampCode_Single_Middle.Replace("/", "_");
        public override string ClampBlock_Shared_Stop_Top => "Grapa " + ClampCode_Shared_Stop_Top.Replace("/", "_");
        public override string ClampBlock_Shared_Stop_Bottom => "Grapa " + ClampCode_Shared_Stop_Bottom.Replace("/", "_");
        public override string ClampBlock_Shared_Middle => "Grapa " + ClampCode_Shared_Middle.Replace("/", "_");
        /// <summary>
        /// If this pointed at a different name, GetExtraAccessories would also add the slab screws,
        /// washer and DIN 571 screw to the slab bracket block, which it skips while the names
        /// match.
        /// </summary>
        public override string VerticalUnionElementBlock => BracketBlock_SlabFixPoint;
        public override string BracketBlock_Support => "Ménsula Retención 50x50x60x3";
        public override string BracketBlock_WallFixPoint => "Ménsula Sustentación 100x65x60x3";
        public override string BracketBlock_SlabFixPoint => "Ménsula Sustentación 150x65x60x3";
        public override string ClampCode_Single_Stop_Top => "307_8 2D";
        public override string ClampCode_Single_Middle => "306_8 2D";
        public override string ClampCode_Shared_Stop_Top => "303_8 2D";
        public override string ClampCode_Shared_Middle => "301-300P";

        /// <summary>
        /// Returns, per block name, the accessories to list with that block as (accessory, count)
        /// pairs, every selection being read from the named variant.
        /// </summary>
        public override Dictionary<string, List<Tuple<ListingAccessory, long>>> GetExtraAccessories(DataModel dataModel, string variant)
        {
            var extraAccessories = new Dictionary<string, List<Tuple<ListingAccessory, long>>>();
            
            #region Helpers
            // Appends rather than merges: adding the same accessory twice under one key yields two
            // rows, which is why the code checks for coinciding block names before adding again.
            Action<string, ListingAccessory, long> add = (accessory, extra_accessory, count) =>
            {
                if (!extraAccessories.ContainsKey(accessory))
                {
                    extraAccessories.Add(accessory, new List<Tuple<ListingAccessory, long>>());
                }
                extraAccessories[accessory].Add(new Tuple<ListingAccessory, long>(extra_accessory, count));
            };
            #endregion

            #region Clamp Blocks
            add(this.ClampBlock_Shared_Middle, dataModel.ListingSettingsContainer.GetVariant(variant).Clamp_Screws.Selected, 2);

            add(this.ClampBlock_Shared_Stop_Top, dataModel.ListingSettingsContainer.GetVariant(variant).Clamp_Screws.Selected, 2);
            // The bottom stop block is listed only when its name differs from the top one; with
            // equal names the clamp screws would appear twice under one key.
            if (this.ClampBlock_Shared_Stop_Top != this.ClampBlock_Shared_Stop_Bottom)
                add(this.ClampBlock_Shared_Stop_Bottom, dataModel.ListingSettingsContainer.GetVariant(variant).Clamp_Screws.Selected, 2);

            add(this.ClampBlock_Single_Middle, dataModel.ListingSettingsContainer.GetVariant(variant).Clamp_Screws.Selected, 2);

            add(this.ClampBlock_Single_Stop_Top, dataModel.ListingSettingsContainer.GetVariant(variant).Clamp_Screws.Selected, 2);
            if (this.ClampBlock_Single_Stop_Top != this.ClampBlock_Single_Stop_Bottom)
                add(this.ClampBlock_Single_Stop_Bottom, dataModel.ListingSettingsContainer.GetVariant(variant).Clamp_Screws.Selected, 2);
            #endregion

            #region Manual data
            // Looked up once and reused for every bracket block below; the washer is simply the
            // first washer of the variant. First() throws InvalidOperationException when the
            // variant has no washer or no screw with code "DIN 571", so a variant missing either
            // fails the whole method.
            ListingAccessory anillo_pvc = dataModel.ListingSettingsContainer.GetVariant(variant).ByType(AccessoryTypes.Washer).First();
            ListingAccessory tornillo = dataModel.ListingSettingsContainer.GetVariant(variant).ByType(AccessoryTypes.Screw).Where(c => c.Code == "DIN 571").First();
            #endregion

            #region Vertical Union Element
            // VerticalUnionElementBlock equals BracketBlock_SlabFixPoint here, so these rows and
            // the structural slab bracket anchor below land under one key.
            add(this.VerticalUnionElementBlock, dataModel.ListingSettingsContainer.GetVariant(variant).Slab_Bracket_Screws.Selected, 2);

            add(this.VerticalUnionElementBlock, dataModel.ListingSettingsContainer.GetVariant(variant).Vertical_Union_Element_Anchor.Selected, 1);

            // Besides the selected anchor, one stainless anchor is added: the first anchor whose
            // Material is "INOX A2", which also throws if none exists.
            add(this.VerticalUnionElementBlock, dataModel.ListingSettingsContainer.GetVariant(variant).ByType(AccessoryTypes.Anchor).Where(c=>c.Material == "INOX A2").First(), 1);

            add(this.VerticalUnionElementBlock, dataModel.ListingSettingsContainer.GetVariant(variant).Vertical_Union_Element_Screws.Selected, 1);

            add(this.VerticalUnionElementBlock, anillo_pvc, 1);

            add(this.VerticalUnionElementBlock, tornillo, 1);

            // HorizontalUnionElementBlock is inherited; only when it names a different block does
            // it get its own copy of the same six kinds of rows, with the horizontal anchor and
            // screw selections in place of the vertical ones.
            if (VerticalUnionElementBlock != HorizontalUnionElementBlock)
            {
                add(this.HorizontalUnionElementBlock, dataModel.ListingSettingsContainer.GetVariant(variant).Slab_Bracket_Screws.Selected, 2);

                add(this.HorizontalUnionElementBlock, dataModel.ListingSettingsContainer.GetVariant(variant).Horizontal_Union_Element_Anchor.Selected, 1);

                add(this.HorizontalUnionElementBlock, dataModel.ListingSettingsContainer.GetVariant(variant).ByType(AccessoryTypes.Anchor).Where(c => c.Material == "INOX A2").First(), 1);

                add(this.HorizontalUnionElementBlock, dataModel.ListingSettingsContainer.GetVariant(variant).Horizontal_Union_Element_Screws.Selected, 1);

                add(this.HorizontalUnionElementBlock, anillo_pvc, 1);

                add(this.HorizontalUnionElementBlock, tornillo, 1);
            }
            #endregion

            #region Structural Brackets
            // Added unconditionally, so with the shared name the union element block ends with
            // both the union element anchors and this slab anchor.
            add(this.BracketBlock_SlabFixPoint, dataModel.ListingSettingsContainer.GetVariant(variant).Slab_Bracket_Anchor.Selected, 1);

            // The screws, washer and DIN 571 screw that the vertical union element already gave a
            // shared block are not added to it again.
            if (this.BracketBlock_SlabFixPoint != this.VerticalUnionElementBlock)
            {
                add(this.BracketBlock_SlabFixPoint, dataModel.ListingSettingsContainer.GetVariant(variant).Slab_Bracket_Screws.Selected, 2);

                add(this.BracketBlock_SlabFixPoint, anillo_pvc, 1);

                add(this.BracketBlock_SlabFixPoint, tornillo, 1);
            }

            // Wall fix point, support and their _Hole variants each receive two of their own
            // screws, one of their own anchors, the shared washer and the DIN 571 screw; the two
            // _Hole block names are inherited.
            add(this.BracketBlock_WallFixPoint, dataModel.ListingSettingsContainer.GetVariant(variant).Wall_Bracket_Screws.Selected, 2);

            add(this.BracketBlock_WallFixPoint, dataModel.ListingSettingsContainer.GetVariant(variant).Wall_Bracket_Anchor.Selected, 1);

            add(this.BracketBlock_WallFixPoint, anillo_pvc, 1);

            add(this.BracketBlock_WallFixPoint, tornillo, 1);

            add(this.BracketBlock_WallFixPoint_Hole, dataModel.ListingSettingsContainer.GetVariant(variant).Wall_Bracket_Hole_Screws.Selected, 2);

            add(this.BracketBlock_WallFixPoint_Hole, dataModel.ListingSettingsContainer.GetVariant(variant).Wall_Bracket_Hole_Anchor.Selected, 1);

            add(this.BracketBlock_WallFixPoint_Hole, anillo_pvc, 1);

            add(this.BracketBlock_WallFixPoint_Hole, tornillo, 1);

            add(this.BracketBlock_Support, dataModel.ListingSettingsContainer.GetVariant(variant).Support_Bracket_Screws.Selected, 2);

            add(this.BracketBlock_Support, dataModel.ListingSettingsContainer.GetVariant(variant).Support_Bracket_Anchor.Selected, 1);

            add(this.BracketBlock_Support, anillo_pvc, 1);

            add(this.BracketBlock_Support, tornillo, 1);

            add(this.BracketBlock_Support_Hole, dataModel.ListingSettingsContainer.GetVariant(variant).Support_Bracket_Hole_Screws.Selected, 2);

            add(this.BracketBlock_Support_Hole, dataModel.ListingSettingsContainer.GetVariant(variant).Support_Bracket_Hole_Anchor.Selected, 1);

            add(this.BracketBlock_Support_Hole, anillo_pvc, 1);

            add(this.BracketBlock_Support_Hole, tornillo, 1);


            #endregion

            return extraAccessories;
        }

        /// <summary>
        /// Counts adhesive for the profiles in profileRecount, whose inner dictionary maps a cut
        /// length to how many pieces have that length. Only the main variant is searched, for the
        /// first accessory whose description contains SIKATACK in any letter case; without one an
        /// empty list is returned.
        /// </summary>
        public override List<Tuple<ListingAccessory, long>> GetProfileAccessories(DataModel dataModel, Dictionary<ProfileCutType, Dictionary<double, long>> profileRecount)
        {
            var lst = new List<Tuple<ListingAccessory, long>>();

            var adhesive = dataModel.ListingSettingsContainer.MainVariant.AllAccessories.FirstOrDefault(a => a.Description.ToUpperInvariant().Contains("SIKATACK"));
            if (adhesive != null)
            {
                double total_length = 0;
                foreach (var it in profileRecount)
                {

                    // L profiles count double, their length entering the total twice.
                    var factor = (it.Key == ProfileCutType.L) ? 2 : 1;

                    total_length += factor * (it.Value.Select(it => it.Key * it.Value).Sum());
                }
                // Each adhesive unit covers 15000 in the recount's length units, rounded up: T
                // {3000: 4} gives 12000, L {2500: 2} gives 2 × 5000 = 10000, so 22000 / 15000 ≈
                // 1.47 and two units are listed.
                var row_length = 15000.0;

                var total_count = (long)Math.Ceiling(total_length / row_length);

                // An empty recount or one with only zero lengths gives 0, and then no row is
                // added.
                if (total_count > 0)
                    lst.Add(new Tuple<ListingAccessory, long>(adhesive, total_count));

            }

            return lst;
        }

        /// <summary>
        /// Clamp screws are any screw with code "EXTRAPLANO", whatever its size.
        /// </summary>
        public override ListingAccessoryCandidates Clamp_Screws(SystemConfiguration system, ListingVariantSettings ls)
        {
            var candidates = ls.ByType(AccessoryTypes.Screw).Where(c => c.Code == "EXTRAPLANO");
            return new ListingAccessoryCandidates(candidates);
        }

        /// <summary>
        /// Union element, slab bracket and wall bracket screws share code and size; a non-empty
        /// Note is what sets the union element screws apart, and the other two require an empty
        /// one.
        /// </summary>
        public override ListingAccessoryCandidates Vertical_Union_Element_Screws(SystemConfiguration system, ListingVariantSettings ls)
        {
            var candidates = ls.ByType(AccessoryTypes.Screw).Where(c => c.Code == "DIN 7504-K" && c.Dimension == "6.3x25" && !string.IsNullOrEmpty(c.Note));
            return new ListingAccessoryCandidates(candidates);
        }
        public override ListingAccessoryCandidates Slab_Bracket_Screws(SystemConfiguration system, ListingVariantSettings ls)
        {
            var candidates = ls.ByType(AccessoryTypes.Screw).Where(c => c.Code == "DIN 7504-K" && c.Dimension == "6.3x25" && string.IsNullOrEmpty(c.Note));
            return new ListingAccessoryCandidates(candidates);
        }

        public override ListingAccessoryCandidates Wall_Bracket_Screws(SystemConfiguration system, ListingVariantSettings ls)
        {
            var candidates = ls.ByType(AccessoryTypes.Screw).Where(c => c.Code == "DIN 7504-K" && c.Dimension == "6.3x25" && string.IsNullOrEmpty(c.Note));
            return new ListingAccessoryCandidates(candidates);
        }
        public override ListingAccessoryCandidates Support_Bracket_Screws(SystemConfiguration system, ListingVariantSettings ls)
        {
            // Support screws are the smaller DIN 7504-K with dimension "4,8x19", written with a
            // comma, and have no Note condition.
            var candidates = ls.ByType(AccessoryTypes.Screw).Where(c => c.Code == "DIN 7504-K" && c.Dimension == "4,8x19");
            return new ListingAccessoryCandidates(candidates);
        }

        /// <summary>
        /// Union element and slab bracket anchors are limited to nylon; the stainless anchor that
        /// GetExtraAccessories adds is looked up directly and not through these candidates.
        /// </summary>
        public override ListingAccessoryCandidates Vertical_Union_Element_Anchors(SystemConfiguration system, ListingVariantSettings ls)
        {
            var candidates = ls.ByType(AccessoryTypes.Anchor).Where(c => c.Material == "NYLON");
            return new ListingAccessoryCandidates(candidates);
        }

        public override ListingAccessoryCandidates Slab_Bracket_Anchors(SystemConfiguration system, ListingVariantSettings ls)
        {
            var candidates = ls.ByType(AccessoryTypes.Anchor).Where(c => c.Material == "NYLON");
            return new ListingAccessoryCandidates(candidates);
        }
    }
}
