/*
 * Holds the placement limits and accessories for one structure run, with horizontal and vertical
 * variants. MinViablePosition and MaxViablePosition fall back to the run's start and end unless
 * set to a different value, so AbstractStructureRun must be assigned before either is read or
 * written. FixStructureLimits narrows both limits to the structure limits nearest the fixation,
 * and the vertical FlippedY mirrors the whole definition by negating positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimeto.faCADes_lib
{
    public class AbstractStructureDefinition
    {
        public AbstractStructureRun AbstractStructureRun { get; set; }
        public StructurePiece Fixation { get; set; }

        /// <summary>
        /// Fixation comes first, and Union drops repeats by reference because StructurePiece does
        /// not override equality. Without a fixation the list is copied to an array.
        /// </summary>
        public IEnumerable<StructurePiece> AllAccessories()
        {
            return Fixation != null ? new[] { Fixation }.Union(Accessories) : Accessories.ToArray();
        }

        double _minPosition;
        public double MinViablePosition
        {
            get
            {
                return HasCustomMinPosition ? _minPosition : AbstractStructureRun.StartPosition;
            }
            set
            {
                // A value within 0.1 of the run start clears the custom flag, so the getter
                // follows the start again and the stored _minPosition is ignored.
                if (!Utils.AreEqual(value, AbstractStructureRun.StartPosition))
                {
                    HasCustomMinPosition = true;
                    _minPosition = value;
                }
                else
                {
                    HasCustomMinPosition = false;
                }
            }
        }

        double _maxPosition;
        public double MaxViablePosition
        {
            get
            {
                return HasCustomMaxPosition ? _maxPosition : AbstractStructureRun.EndPosition;
            }
            set
            {
                if (!Utils.AreEqual(value, AbstractStructureRun.EndPosition))
                {
                    HasCustomMaxPosition = true;
                    _maxPosition = value;
                }
                else
                {
                    HasCustomMaxPosition = false;
                }
            }
        }

        public bool HasErrors
        {
            get
            {
                // An Error corner solution on the run reports errors even after HasErrors is set
                // to false.
                return _hasErrors || AbstractStructureRun.CornerSolution == CornerSolutionType.Error;
            }
            set
            {
                _hasErrors = value;
            }
        }

        public List<StructurePiece> Accessories { get; set; } = new List<StructurePiece>();
        public bool HasCustomMinPosition { get; set; } = false;
        public bool HasCustomMaxPosition { get; set; } = false;

        /**
         * Currently only affects vertical clamps, places them up to the next structure limit instead of the previous one.
         */
        internal void FixStructureLimits(IEnumerable<double> structureLimits)
        {

            // Without a fixation the midpoint is the reference, so a run from 0 to 3000 gives
            // 1500.
            double referenceHeight = Fixation == null ? (AbstractStructureRun.StartPosition + AbstractStructureRun.EndPosition) / 2 : Fixation.InsertionPosition;

            // Prior limits lie more than 0.1 below the reference and below the run end. Following
            // limits lie at or above the reference and above the run start. With limits 1000, 2800
            // and 3500 on that run, prior is {1000} and following is {2800, 3500}.
            var priorPoints = structureLimits.Where(h => Utils.IsLT(h, referenceHeight) && Utils.IsLT(h, AbstractStructureRun.EndPosition)).ToList();
            var follPoints = structureLimits.Where(h => Utils.IsLTE(referenceHeight, h) && Utils.IsLT(AbstractStructureRun.StartPosition, h)).ToList();

            if (priorPoints.Count() > 0)
            {
                MinViablePosition = Math.Max(AbstractStructureRun.StartPosition, priorPoints.Max());
            }

            if (follPoints.Count() > 0)
            {
                // Nearest limit above, capped at the run end: the example gives min(3000, 2800) =
                // 2800. The minimum above likewise becomes 1000.
                MaxViablePosition = Math.Min(AbstractStructureRun.EndPosition, follPoints.Min());
            }
        }

        bool _hasErrors = false;


    }

    public class HorizontalStructureDefinition : AbstractStructureDefinition
    {

        public HorizontalStructureRun StructureRun { get { return AbstractStructureRun as HorizontalStructureRun; } set { AbstractStructureRun = value; } }

        public HorizontalStructureDefinition FlippedY()
        {
            return new HorizontalStructureDefinition()
            {
                AbstractStructureRun = StructureRun.FlippedY()
            };
        }
    }

    public class VerticalStructureDefinition : AbstractStructureDefinition
    {
        public VerticalStructureRun StructureRun { get { return AbstractStructureRun as VerticalStructureRun; } set { AbstractStructureRun = value; } }

        /**
         * The biggest distance from the ends of the structure run to the maximum viable distance from that end to the same direction
         */
        public double MaxVerticalFlight { get => Math.Max(Math.Abs(MinViablePosition - StructureRun.Y1), Math.Abs(StructureRun.Y2 - MaxViablePosition)); }

        /// <summary>
        /// The run is assigned first so the position setters compare against the flipped run, and
        /// the flags are then copied swapped, replacing what the setters set. A run from 0 to 3000
        /// with minimum 500 becomes a run from -3000 to 0 with maximum -500.
        /// </summary>
        public VerticalStructureDefinition FlippedY()
        {
            return new VerticalStructureDefinition()
            {
                AbstractStructureRun = StructureRun.FlippedY(),
                Fixation = Fixation?.FlippedY(),
                Accessories = Accessories.Select(x => x.FlippedY()).ToList(),
                MinViablePosition = -MaxViablePosition,
                MaxViablePosition = -MinViablePosition,
                HasCustomMinPosition = HasCustomMaxPosition,
                HasCustomMaxPosition = HasCustomMinPosition
            };
        }
    }

}
