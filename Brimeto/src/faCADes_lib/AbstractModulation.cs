/*
 * Works out how pieces fill the segment between two parallel definition lines. The constructor
 * orders the lines so First has the lower position and fixes SegmentLength. Modulate reads the
 * lines' types and directions to pick one of four strategies, three of which derived classes
 * implement. Backwards modulation temporarily replaces First and Second with flipped lines, runs
 * the forward solver and mirrors its items back. GetModulationVariables gives solvers the piece
 * sizes for the line orientation, how many maximum-size pieces fit whole, and the cut and lengthen
 * permissions read from Calculation.
 */
using ClipperLib;
using System;
using System.Linq;

namespace Brimeto.faCADes_lib
{
    /// <summary>
    /// Abstrae la operación de generación de modulaciones.
    /// </summary>
    public abstract class AbstractModulation
    {
        /// <summary>
        /// Resuelve el problema de modulación.
        /// </summary>
        /// <returns>La modulación resuelta.</returns>
        public abstract LinearModulation ModulateForwards();

        /// <summary>
        /// Resuelve el problema de modulación, empezando por las rectas interiores.
        /// </summary>
        /// <returns>La modulación resuelta.</returns>
        public abstract LinearModulation ModulateInsideOut();

        /// <summary>
        /// Resuelve el problema de modulación, empezando por los extremos.
        /// </summary>
        /// <returns>La modulación resuelta.</returns>
        public abstract LinearModulation ModulateOutsideIn();

        /// <summary>
        /// Horizontal lines take the piece heights and any other orientation takes the widths.
        /// wholeCount is how many maximum-size pieces fit entirely and delta is the leftover:
        /// SegmentLength 1000 with maxL 300 gives wholeCount 3, wholeRunLength 900 and delta 100.
        /// </summary>
        internal AbstractModulation.ModulationVariables GetModulationVariables(Piece standardPiece)
        {
            ModulationVariables r = new ModulationVariables();
            r.mayCut = MayCutPieces;
            r.mayLengthen = MayLengthenPieces;
            if (First.Orientation == Orientation.HORIZONTAL)
            {
                r.designL = standardPiece.DesignHeight;
                r.maxL = standardPiece.Height;
                r.minL = standardPiece.MinHeight;
            }
            else
            {
                r.designL = standardPiece.DesignWidth;
                r.maxL = standardPiece.Width;
                r.minL = standardPiece.MinWidth;
            }
            r.wholeCount = (long)Math.Floor(1d * SegmentLength / r.maxL);
            r.wholeRunLength = r.wholeCount * r.maxL;
            r.delta = SegmentLength - r.wholeRunLength;
            return r;
        }

        /// <summary>
        /// Value bundle filled by GetModulationVariables. The three L fields hold the design,
        /// maximum and minimum piece sizes chosen there, and delta equals SegmentLength minus
        /// wholeRunLength.
        /// </summary>
        internal struct ModulationVariables
        {
            internal double designL;
            internal double maxL;
            internal double minL;
            internal double delta;
            internal long wholeCount;
            internal double wholeRunLength;
            internal bool mayCut;
            internal bool mayLengthen;
        }

        public AbstractCalculation Calculation { get; set; }
        /// <summary>
        /// Lado de la recta. Será el que da al exterior que queda a su izquierda (Orientation.HORIZONTAL) o al interior que queda a su izquierda (Orientation.VERTICAL).
        /// </summary>
        public DefinitionLine First { get; set; }
        /// <summary>
        /// Lado de la recta. Será el que da al exterior que queda a su derecha (Orientation.HORIZONTAL) o al interior que queda a su derecha (Orientation.VERTICAL).
        /// </summary>
        public DefinitionLine Second { get; set; }
        public ModulationType ModulationType { get => GetModulationType(First, Second); }
        public double SegmentLength { get; private set; }

        /// <summary>
        /// Lines of different orientation raise ArgumentException and lines at the same position
        /// raise DivideByZeroException. Whichever line lies lower becomes First, so SegmentLength
        /// is positive and callers may pass the lines in either order.
        /// </summary>
        public AbstractModulation(AbstractCalculation calculation, DefinitionLine first, DefinitionLine second)
        {
            Calculation = calculation;
            if (first.Orientation != second.Orientation)
            {
                throw new ArgumentException("Can't calculate with different orientations");
            }
            if (Utils.AreEqual(first.Position, second.Position))
            {
                throw new DivideByZeroException("Can't calculate with a zero lenght segment");
            }
            if (Utils.IsLT(first.Position, second.Position))
            {
                First = first;
                Second = second;
            }
            else
            {
                First = second;
                Second = first;
            }
            SegmentLength = Second.Position - First.Position;
        }

        /// <summary>
        /// A CUT line counts as outside at either end, but directions are read in opposite senses:
        /// a direction not in forwardDirections marks first as outside, while one in
        /// forwardDirections marks second as outside. Inside then outside gives FORWARDS, outside
        /// then inside BACKWARDS, both inside OUTSIDE_IN and both outside INSIDE_OUT.
        /// </summary>
        public static ModulationType GetModulationType(DefinitionLine first, DefinitionLine second)
        {
            bool isOutsideFirst = first.LineType == LineType.CUT || !DefinitionLine.forwardDirections.Contains(first.Direction);
            bool isOutsideSecond = second.LineType == LineType.CUT || DefinitionLine.forwardDirections.Contains(second.Direction);
            if (!isOutsideFirst && isOutsideSecond)
                return ModulationType.FORWARDS;
            if (isOutsideFirst && !isOutsideSecond)
                return ModulationType.BACKWARDS;
            if (!isOutsideFirst && !isOutsideSecond)
                return ModulationType.OUTSIDE_IN;
            return ModulationType.INSIDE_OUT;
        }

        /// <summary>
        /// FORWARDS and any value not listed fall to the default branch and use the forward solver.
        /// </summary>
        public LinearModulation Modulate()
        {
            switch (ModulationType)
            {
                case ModulationType.OUTSIDE_IN:
                    return ModulateOutsideIn();
                case ModulationType.INSIDE_OUT:
                    return ModulateInsideOut();
                case ModulationType.BACKWARDS:
                    return ModulateBackwards();
                default:
                    return ModulateForwards();
            }
        }

        public virtual LinearModulation ModulateBackwards()
        {
            // The forward solver sees the swapped, flipped lines; SegmentLength is not recomputed,
            // so the mirroring below uses the original length.
            DefinitionLine originalFirst = First;
            DefinitionLine originalSecond = Second;
            First = originalSecond.Flipped(originalFirst.Position);
            Second = originalFirst.Flipped(originalSecond.Position);
            LinearModulation forwardsModulation = ModulateForwards();
            LinearModulation lm = new LinearModulation(originalFirst.Position, originalSecond.Position);
            foreach (LinearModulation.ModulationItem i in forwardsModulation.Items)
            {
                LinearModulation.ModulationItem ni = new LinearModulation.ModulationItem(i);
                // Each item is reflected across the segment: with SegmentLength 1000, an item at
                // MinPosition 0 of ActualSize 300 moves to 700, so its far edge meets the segment
                // end.
                ni.MinPosition = SegmentLength - ni.MinPosition - ni.ActualSize;
                lm.Items.Add(ni);
            }
            // Putting the original lines back keeps ModulationType, the permissions and later
            // calls working on the segment as constructed.
            First = originalFirst;
            Second = originalSecond;
            return lm;
        }

        /// <summary>
        /// Horizontal lines map to the vertical lengthen setting and other orientations to the
        /// horizontal one, the same split that picks heights or widths in GetModulationVariables.
        /// </summary>
        public bool MayLengthenPieces
        {
            get
            {
                switch (First.Orientation)
                {
                    case Orientation.HORIZONTAL:
                        return Calculation.LengthenPiecesVertically;
                    default:
                        return Calculation.LengthenPiecesHorizontally;
                }
            }
        }

        /// <summary>
        /// Same orientation split as MayLengthenPieces, applied to the cut settings.
        /// </summary>
        public bool MayCutPieces
        {
            get
            {
                switch (First.Orientation)
                {
                    case Orientation.HORIZONTAL:
                        return Calculation.CutPiecesVertically;
                    default:
                        return Calculation.CutPiecesHorizontally;
                }
            }
        }
    }
}
