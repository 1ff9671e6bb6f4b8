/*
 * Models a straight structure run: an axis coordinate, a start and an end position along it, and
 * ceramic flags for its sides and corners. Derived classes map these onto horizontal or vertical
 * geometry. This base holds the tolerance-based comparisons, merging and copying, and picks the
 * profile cut, which in turn sets the beam width. Design axis and extreme placement depend on the
 * custom-axis flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimeto.faCADes_lib
{
    public abstract class AbstractStructureRun
    {

        public CornerSolutionType CornerSolution { get; set; } = CornerSolutionType.None;
        public abstract bool AxisPlacedBetweenPieces { get; }
        public bool HasCustomAxisPosition { get; set; } = false;
        private double _designAxisPosition = 0;
        /// <summary>
        /// DoubleComparer treats positions within 0.1 as equal, so near-duplicate edge positions
        /// collapse into one entry.
        /// </summary>
        public SortedSet<double> CeramicEdgePositions { get; private set; } = new SortedSet<double>(new DoubleComparer());

        public AbstractStructureRun() {



        }

        /// <summary>
        /// AxisPosition is copied before DesignAxisPosition because the latter's setter compares
        /// against it, and HasCustomAxisPosition is then copied outright. With copyCeramicData
        /// false, the ceramic flags stay false and the edge set stays empty.
        /// </summary>
        public AbstractStructureRun(AbstractStructureRun other, bool copyCeramicData = true)
        {



            AxisPosition = other.AxisPosition;
            DesignAxisPosition = other.DesignAxisPosition;
            HasCustomAxisPosition = other.HasCustomAxisPosition;

            // This copies the effective value, which is false whenever the source has a custom
            // axis.
            AxisPlacedAtExtreme = other.AxisPlacedAtExtreme;

            StartPosition = other.StartPosition;
            EndPosition = other.EndPosition;

            if (copyCeramicData)
            {

                HasCeramicTopLeft = other.HasCeramicTopLeft;
                HasCeramicTopRight = other.HasCeramicTopRight;
                HasCeramicBottomLeft = other.HasCeramicBottomLeft;
                HasCeramicBottomRight = other.HasCeramicBottomRight;
                HasCeramicLeft = other.HasCeramicLeft;
                HasCeramicRight = other.HasCeramicRight;
                HasCeramicTop = other.HasCeramicTop;
                HasCeramicBottom = other.HasCeramicBottom;

                // The setter is private, so the positions go into this run's own set instead of
                // sharing the source's set.
                CeramicEdgePositions.UnionWith(other.CeramicEdgePositions);

            }

            ForcedProfileCut = other.ForcedProfileCut;
            IsForcedProfileCut = other.IsForcedProfileCut;

            CornerSolution = other.CornerSolution;

            BuildingAxisPosition = other.BuildingAxisPosition;
        }

        public double BuildingAxisPosition { get; set; }
        public double AxisPosition { get; set; }
        public double DesignAxisPosition
        {
            get
            {
                return HasCustomAxisPosition ? _designAxisPosition : AxisPosition;
            }
            set
            {
                // A design axis within 0.1 of AxisPosition is not custom, so the getter follows
                // AxisPosition after that.
                if (!Utils.AreEqual(value, AxisPosition))
                {
                    HasCustomAxisPosition = true;
                    _designAxisPosition = value;
                }
                else
                {
                    HasCustomAxisPosition = false;
                }
            }
        }

        public double StartPosition { get; set; }
        public double EndPosition { get; set; }

        public double Length => Math.Abs(EndPosition - StartPosition);

        public bool HasCeramicTopLeft { get; set; }
        public bool HasCeramicTopRight { get; set; }
        public bool HasCeramicBottomLeft { get; set; }

        public bool HasCeramicBottomRight { get; set; }

        public bool HasCeramicLeft { get; set; }

        public bool HasCeramicRight { get; set; }

        public bool HasCeramicTop { get; set; }

        public bool HasCeramicBottom { get; set; }

        private bool _axisPlacedAtExtreme = true;
        public bool AxisPlacedAtExtreme
        {
            get { return !HasCustomAxisPosition && _axisPlacedAtExtreme; }
            set { _axisPlacedAtExtreme = value; }
        }

        public bool IsForcedProfileCut { get; set; } = false;
        public ProfileCutType ForcedProfileCut { get; set; }

        public ProfileCutType ProfileCut
        {
            get
            {
                // Put simply, the second test gives T when the axis sits between pieces or the
                // corner is Reinforced or Error. Otherwise Extended gives Square and anything else
                // gives L.
                if (IsForcedProfileCut) return ForcedProfileCut;
                else if (!(!AxisPlacedBetweenPieces && CornerSolution != CornerSolutionType.Reinforced) ||
                    CornerSolution == CornerSolutionType.Error) return ProfileCutType.T;
                else if (CornerSolution == CornerSolutionType.Extended) return ProfileCutType.Square;
                else return ProfileCutType.L;
            }
        }

        public long GetWidth(DataModel dataModel)
        {
            return dataModel.SystemConfiguration.Variables.General.GetBeamWidth_mm(ProfileCut);
        }

        /** Merge a second structure run into this one. */
        public void MergeWith(DataModel dataModel, AbstractStructureRun run)
        {

            // Edge positions from the other run are kept only within this run's extent, widened by
            // the profile gap and by 0.1. With a gap of 10 on a run from 0 to 1000, positions from
            // -10.1 to 1010.1 pass. Start and end stay unchanged.
            int profileGap = dataModel.SystemConfiguration.Variables.General.GapBetweenConsecutiveProfiles_mm;

            // Flags are OR-ed, so a side counts as ceramic if either run has it.
            HasCeramicBottom |= run.HasCeramicBottom;
            HasCeramicTop |= run.HasCeramicTop;
            HasCeramicBottomLeft |= run.HasCeramicBottomLeft;
            HasCeramicBottomRight |= run.HasCeramicBottomRight;
            HasCeramicLeft |= run.HasCeramicLeft;
            HasCeramicRight |= run.HasCeramicRight;
            HasCeramicTopLeft |= run.HasCeramicTopLeft;
            HasCeramicTopRight |= run.HasCeramicTopRight;

            CeramicEdgePositions.UnionWith(run.CeramicEdgePositions.Where(ep => Utils.IsLTE(StartPosition - profileGap, ep) && Utils.IsLTE(ep, EndPosition + profileGap)));
        }

        protected void FlipCeramicPositionsInY()
        {
            // Swaps top and bottom in each column and leaves the left and right flags unchanged.
            var s = HasCeramicTopLeft;
            HasCeramicTopLeft = HasCeramicBottomLeft;
            HasCeramicBottomLeft = s;

            s = HasCeramicTop;
            HasCeramicTop = HasCeramicBottom;
            HasCeramicBottom = s;
            
            s = HasCeramicTopRight;
            HasCeramicTopRight = HasCeramicBottomRight;
            HasCeramicBottomRight = s;
        }

        public bool PositionIntersectsAlongStripe(double pos, bool matchExtremes = true)
        {
            double len = Length;
            double diff = pos - StartPosition;

            // Measured from StartPosition, so start is expected not to be above end. With
            // extremes, a run from 100 to 200 accepts 200.05. Without them, a position must lie
            // more than 0.1 inside both ends, so 200.05 fails.
            if (matchExtremes) return Utils.IsLTE(0, diff) && Utils.IsLTE(diff, len);
            else return Utils.ZERO < diff && diff + Utils.ZERO < len;
        }

        public bool PositionsIntersectAlongStripe(AbstractStructureRun run, bool matchExtremes = true)
        {
            // This is the overlap length: negative for separate runs and zero when they touch.
            // Touching counts only with matchExtremes, which also allows a gap of up to 0.1.
            double posDiff = Math.Min(run.EndPosition, this.EndPosition) - Math.Max(run.StartPosition, this.StartPosition);

            if (matchExtremes) return Utils.IsLTE(0, posDiff);
            else return Utils.ZERO < posDiff;
        }

        public List<ClipperLib.IntPoint> ToScaledClipper()
        {

            // Builds a two-point polygon from start to end so the polygon's scaled Clipper
            // conversion can be reused.
            var run = new Polygon();
            run.Points.Add(StartPoint);
            run.Points.Add(EndPoint);

            return run.ToScaledClipper();
        }

        /** Checks if this run is directly before the other run. */
        public bool IsPrecursorTo(AbstractStructureRun other)
        {
            // Both runs must share the axis, and this run's end must meet the other's start, each
            // within 0.1.
            return Utils.AreEqual(AxisPosition, other.AxisPosition) && Utils.AreEqual(EndPosition, other.StartPosition);
        }

        public abstract BoundingBox GetBoundingBox(DataModel dataModel);
        public abstract Point AccessoryInsertionPoint(StructurePiece accessory);
        public abstract bool IsEquivalentTo(AbstractStructureRun other);
        public abstract Point StartPoint { get; }
        public abstract Point EndPoint { get; }

        /** Check if this run is directly before the other run, and if so propagates the necessary ceramic data. */
        public abstract void PropagateCeramicPlacementFromSuccessor(AbstractStructureRun other);

        public bool MayAddUnionElement(AbstractStructureRun r, double gapDistance)
        {
            // Each inner array lists different cuts that may still be joined to each other.
            ProfileCutType[][] exchangeableCuts = new ProfileCutType[][]{
                new [] {ProfileCutType.HPL_P, ProfileCutType.HPL_TI}
            };

            // The run r must end where this one starts, within 0.1 plus gapDistance. A start of
            // 3000, an end of 2990 and a gap of 10 give a difference of 10, which passes.
            return (ProfileCut == r.ProfileCut || exchangeableCuts.Any(ec => ec.Contains(ProfileCut) && ec.Contains(r.ProfileCut))) &&
            Utils.AreEqual(r.AxisPosition, this.AxisPosition) &&
            Utils.AreEqual(r.EndPosition, this.StartPosition, gapDistance);
        }

    }
}
