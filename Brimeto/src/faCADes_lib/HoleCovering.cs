/*
 * Models the covering of one side of a hole, either the lintel on top or a jamb on the left or
 * right, as a small facade of its own. The constructor copies jamb settings from the parent facade
 * and lays out a flat strip as long as that hole side and as wide as the jamb. It lets the model's
 * calculation fill the strip with pieces, then records the L and T structure profiles and counts
 * brackets and clamps for it. Property setters raise OnPropertyChanged only when the value
 * changes.
 */
using Brimeto.faCADes_lib.View;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Brimeto.faCADes_lib
{
    public class HoleCovering : SimpleFacade
    {
        public enum PositionType { TOP, LEFT, RIGHT }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Polygon hole = null;
        public Polygon Hole { get => hole; set { if (object.Equals(hole, value)) return; hole = value; OnPropertyChanged(HoleCoveringProperty.Hole); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double length = 0;
        public double Length { get => length; set { if (length == value) return; length = value; OnPropertyChanged(HoleCoveringProperty.Length); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double supportLProfilesLength = 300d;
        public double SupportLProfilesLength { get => supportLProfilesLength; set { if (supportLProfilesLength == value) return; supportLProfilesLength = value; OnPropertyChanged(HoleCoveringProperty.SupportLProfilesLength); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long supportLProfiles = 0;
        public long SupportLProfiles { get => supportLProfiles; set { if (supportLProfiles == value) return; supportLProfiles = value; OnPropertyChanged(HoleCoveringProperty.SupportLProfiles); } }
        /// <summary>
        /// Plain field, so changing it raises no notification; the constructor sets it to T for
        /// lintels.
        /// </summary>
        public ProfileCutType MainProfileCutType = ProfileCutType.L;


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long anchoredLProfiles = 0;
        public long AnchoredLProfiles { get => anchoredLProfiles; set { if (anchoredLProfiles == value) return; anchoredLProfiles = value; OnPropertyChanged(HoleCoveringProperty.AnchoredLProfiles); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private PositionType position = PositionType.TOP;
        public PositionType Position { get => position; set { if (position == value) return; position = value; OnPropertyChanged(HoleCoveringProperty.Position); } }

        /// <summary>
        /// Variant key under which every accessory of a hole covering is counted.
        /// </summary>
        private static string HoleVariant = "hole";

        /// <summary>
        /// Lintels take the hole's width and a T main profile; jambs take its height and keep L. A
        /// zero or negative length leaves a named covering with no pieces, profiles or accessories.
        /// </summary>
        public HoleCovering(DataModel dataModel, AbstractFacade facade, Polygon hole, PositionType position, long holeId)
        {
            Hole = hole;
            Position = position;
            UseJambs = facade.UseJambs;
            InitialJambWidth = facade.InitialJambWidth;
            ExtraJambWidth = facade.ExtraJambWidth;
            string positionText = Texts.Lintel;
            ProfileCutType profileCut = ProfileCutType.L;
            switch (position)
            {
                case PositionType.TOP:
                    Length = Hole.BoundingBox.Width;
                    MainProfileCutType = ProfileCutType.T;
                    profileCut = ProfileCutType.T;
                    break;
                case PositionType.LEFT:
                    Length = Hole.BoundingBox.Height;
                    positionText = Texts.LeftJamb;
                    break;
                case PositionType.RIGHT:
                    Length = Hole.BoundingBox.Height;
                    positionText = Texts.RightJamb;
                    break;
                default:
                    return;
            }
            Name = string.Format("{0} ({1} {2} - {3})", facade.Name, Texts.Hole, holeId, positionText);
            if (Utils.IsLTE(Length, 0d))
                return;
            long width = InitialJambWidth + ExtraJambWidth;
            // General plan is to build the cover to the hole facing up...
            double xup = Length;
            // Rectangle from the origin, Length along X and the total jamb width along Y, in the
            // same local frame as the profile coordinates below.
            Polygon up = new Polygon();
            up.Points.Add(new Point());
            up.Points.Add(new Point(xup, 0));
            up.Points.Add(new Point(xup, width));
            up.Points.Add(new Point(0, width));
            List<List<ClipperLib.IntPoint>> ups = new List<List<ClipperLib.IntPoint>> { up.ToScaledClipper() };
            HashSet<DefinitionLine> definitions = up.CandidateDefinitionLines();
            // ...and let the calulation do the magic.
            var calculated = dataModel.Calculation.Calculate(ups, definitions);
            // Pieces take the colour of the parent facade's first piece, else the model's first
            // colour, else whatever the calculation gave them.
            foreach (var pc in calculated)
            {
                if (facade.Pieces.Count > 0)
                    pc.Colour = facade.Pieces.First().Colour;
                else if (dataModel.Colours.Count > 0)
                    pc.Colour = dataModel.Colours.First();
                Pieces.Add(pc);
            }

            // Main solid L for the jamb, plus along the bottom 1:600 can be reinforced when needed
            long supportSeparation = 600;
            // One support L per 600 of length, rounded up: Length 1500 gives 3.
            SupportLProfiles = Utils.d2i(Math.Ceiling(Length / supportSeparation));
            // The Length entry starts at 0 and is counted only by the anchoring profiles further
            // down. When the two lengths are equal the entry starts at the support count.
            StructureProfileRecount.Add(ProfileCutType.L, new Dictionary<double, long> {
                [Length] = 0
                , [SupportLProfilesLength] = SupportLProfiles
            });

            for (int i = 0; i < SupportLProfiles; i++)
            {
                // Supports are centred on the length: Length 1500 leaves 300 over, so they start
                // at 150, 750 and 1350, each running SupportLProfilesLength along negative Z.
                double startX = (Length % supportSeparation) / 2d + i * supportSeparation;
                StructureProfiles.Add(new ProfileRecountItem
                {
                    ProfileType = ProfileCutType.L,
                    Start = new Point(startX, 0d, 0d),
                    End = new Point(startX, 0d, -SupportLProfilesLength),
                    InModel = false
                });
            }
            // The smart lintel profile made of a single piece
            if (!StructureProfileRecount.ContainsKey(profileCut))
                StructureProfileRecount.Add(profileCut, new Dictionary<double, long>());
            // For jambs profileCut is L, whose Length entry already exists, so the main profile is
            // added to that count; for lintels a T entry is created.
            if (!StructureProfileRecount[profileCut].ContainsKey(Length))
                StructureProfileRecount[profileCut].Add(Length, 0);
            StructureProfileRecount[profileCut][Length]++;
            StructureProfiles.Add(new ProfileRecountItem
            {
                ProfileType = profileCut,
                Start = new Point(),
                End = new Point(Length, 0d, 0d),
                InModel = false
            });
            // Reinforcement to anchor the lower upright wings of the L profiles
            foreach (int anchorSeparation in new int[] { 80, 600 })
                if (Utils.IsLTE(anchorSeparation, InitialJambWidth))
                {
                    // Zero, one or two anchoring profiles are added, one for each of 80 and 600
                    // that the initial jamb width reaches; width 300 gives one. Each spans the
                    // full Length.
                    AnchoredLProfiles++;
                    StructureProfileRecount[ProfileCutType.L][Length]++;
                    double y = Math.Min(anchorSeparation, Length);
                    StructureProfiles.Add(new ProfileRecountItem
                    {
                        ProfileType = ProfileCutType.L,
                        Start = new Point(0d, y, 0d),
                        End = new Point(Length, y, 0d),
                        InModel = false
                    });
                }

            GenericCompanySettings cs = dataModel.SystemConfiguration.CompanySettings;
            if (AnchoredLProfiles > 0)
            {
                // Brackets per anchored wing cover the length between the maximum extreme
                // distances at MaxSupportDistance spacing, minus one: Length 2000, extremes 200
                // each and distance 800 give ceil(1601 / 800) - 1 = 2.
                int maxBottomDistanceSupportProfileExtreme = dataModel.SystemConfiguration.Variables.General.MaxBottomDistanceSupportProfileExtreme_mm;
                int maxTopDistanceSupportProfileExtreme = dataModel.SystemConfiguration.Variables.General.MaxTopDistanceSupportProfileExtreme_mm;
                // apply the formulas
                long nBracketsPerWing = Utils.d2i(Math.Max(
                    0,
                    Math.Ceiling(
                        (Length + 1
                        - maxBottomDistanceSupportProfileExtreme - maxTopDistanceSupportProfileExtreme)
                        / dataModel.SystemConfiguration.Variables.General.MaxSupportDistance_mm
                    )
                    - 1
                ));
                // Each anchored profile gets one wall fix point and nBracketsPerWing supports.
                CountAccessory(cs.BracketBlock_WallFixPoint_Hole, HoleVariant, AnchoredLProfiles);
                CountAccessory(cs.BracketBlock_Support_Hole, HoleVariant, AnchoredLProfiles * nBracketsPerWing);
            }

            // Counts scale with 1 + AnchoredLProfiles: one top and one bottom stop each, and
            // Pieces.Count - 1 middle clamps each. For example 4 pieces and one anchor give 2 top,
            // 2 bottom and 6 middle clamps. The setting only picks shared or single clamp
            // variants.
            if (dataModel.SystemConfiguration.Variables.General.CanShareClampsHorizontally)
            {
                CountAccessory(cs.ClampBlock_Shared_Stop_Top, HoleVariant, 1 + AnchoredLProfiles);
                CountAccessory(cs.ClampBlock_Shared_Stop_Bottom, HoleVariant, 1 + AnchoredLProfiles);
                CountAccessory(cs.ClampBlock_Shared_Middle, HoleVariant, (Pieces.Count - 1) * (1 + AnchoredLProfiles));
            }
            else
            {
                CountAccessory(cs.ClampBlock_Single_Stop_Top, HoleVariant, 1 + AnchoredLProfiles);
                CountAccessory(cs.ClampBlock_Single_Stop_Bottom, HoleVariant, 1 + AnchoredLProfiles);
                CountAccessory(cs.ClampBlock_Single_Middle, HoleVariant, (Pieces.Count - 1) * (1 + AnchoredLProfiles));
            }
        }
    }
}
