/*
 * Lays out pieces along the segment between two definition lines in three ways: forwards from the
 * start, inside-out and outside-in, trying every candidate piece and keeping the best. Each public
 * method maps each piece to its ModulationVariables, builds one LinearModulation per piece, and
 * lets PickBestModulation choose by smallest SizeDeviation, then smallest CutLength. Every layout
 * is assembled from WholeRun calls, which append standard pieces between two positions measured
 * from the segment start and resize the last one to fit.
 */
using System.Collections.Generic;
using System.Linq;


namespace Brimeto.faCADes_lib
{
    public class SingleMeasureModulation : AbstractModulation
    {
        /// <summary>
        /// Candidate pieces; each public modulation builds one layout per item and enumerates the
        /// sequence each time it runs.
        /// </summary>
        private readonly IEnumerable<Piece> pieces;

        public SingleMeasureModulation(AbstractCalculation calculation, 
                                       DefinitionLine first, DefinitionLine second, 
                                       IEnumerable<Piece> pieces) : base(calculation, first, second)
        {
            this.pieces = pieces;
        }

        /// <summary>
        /// Appends a piece at currentPosition with its design size and an actual size of maxL, and
        /// returns it so the caller can resize it.
        /// </summary>
        private static LinearModulation.ModulationItem AddStandardPiece(LinearModulation modulation, ModulationVariables v, double currentPosition)
        {
            var current = new LinearModulation.ModulationItem
            {
                DesignSize = v.designL,
                MinPosition = currentPosition,
                ActualSize = v.maxL
            };
            modulation.Items.Add(current);
            return current;
        }

        /// <summary>
        /// Adds pieces stepping by designL while another minL still fits, always at least one, then
        /// resizes the last to end at finalPosition. With designL = maxL = 100 and minL = 30, from
        /// 0 to 320 the pieces start at 0, 100 and 200, and the last is sized 120; without
        /// mayLengthen it is clamped to 100 and 300 is returned. From 0 to 250 the last piece is
        /// 50; without mayCut it is removed and 200 is returned.
        /// </summary>
        private static double WholeRun(LinearModulation modulation, ModulationVariables v, double currentPosition, double finalPosition)
        {
            if (Utils.IsGTE(currentPosition, finalPosition)) return currentPosition;

            LinearModulation.ModulationItem current;
            do
            {
                current = AddStandardPiece(modulation, v, currentPosition);
                currentPosition += current.DesignSize;
            }
            while(Utils.IsLTE(currentPosition + v.minL, finalPosition));
            current.ActualSize = finalPosition - current.MinPosition;

            if (Utils.IsLT(current.ActualSize, v.maxL) && !v.mayCut) 
            {
                modulation.Items.Remove(current);
                if (modulation.Items.Count == 0) return currentPosition;
                current = modulation.Items.Last();
            }

            if (Utils.IsGT(current.ActualSize, v.maxL) && !v.mayLengthen)
            {
                current.ActualSize = v.maxL;
                
            }

            return current.MinPosition + current.ActualSize;
        }

        /// <summary>
        /// Throws InvalidOperationException when there are no candidates. Ties on both keys go to
        /// the earliest piece, since OrderBy and GroupBy keep input order.
        /// </summary>
        private LinearModulation PickBestModulation(IEnumerable<LinearModulation> candidates)
        {
            // metric for possible "edge cases": 
            // minimize deviation from target dimension FIRST; 
            // pick the one with the least cut length
            var list = candidates.OrderBy(x => x.SizeDeviation).ToList();
            var first = list.GroupBy(x => x.SizeDeviation).First();
            return first.OrderBy(x => x.CutLength).First();
        }

        public override LinearModulation ModulateForwards()
        {
            return PickBestModulation(pieces.Select(x => ModulateForwards(GetModulationVariables(x))));
        }

        /// <summary>
        /// When delta lies strictly between 0 and minL and pieces may be cut but not lengthened,
        /// this hands over to the public ModulateInsideOut. That method evaluates every piece again
        /// and returns its own best, not a layout for v alone.
        /// </summary>
        private LinearModulation ModulateForwards(ModulationVariables v)
        {
            var modulation = new LinearModulation(First.Position, Second.Position);

            if (Utils.IsLT(0, v.delta) && Utils.IsLT(v.delta, v.minL) 
                                       && !MayLengthenPieces && MayCutPieces)
            {
                return ModulateInsideOut();
            }

            WholeRun(modulation, v, 0, SegmentLength);
            return modulation;
        }

        public override LinearModulation ModulateInsideOut()
        {
            return PickBestModulation(pieces.Select(x => ModulateInsideOut(GetModulationVariables(x))));
        }
        /// <summary>
        /// When delta is positive and the length exceeds maxL, the first piece is sized from half
        /// of delta before the standard run. With maxL 100 and minL 30, delta 80 gives a first
        /// piece of 40 if cutting is allowed. With delta 40 the half is 20, below minL, so the
        /// first piece is 120 when lengthening is allowed, or (100 + 40) / 2 = 70 when only cutting
        /// is.
        /// </summary>
        private LinearModulation ModulateInsideOut(ModulationVariables v)
        {
            var modulation = new LinearModulation(First.Position, Second.Position);

            double currentPosition = 0;
            if (Utils.IsLT(0, v.delta) && Utils.IsGT(modulation.ModulationLength, v.maxL))
            {
                var current = AddStandardPiece(modulation, v, currentPosition);
                double cutLen = v.delta / 2;
                double newL = MayCutPieces ? cutLen : v.maxL;
                
                if(Utils.IsLT(cutLen, v.minL))
                {
                    if (MayLengthenPieces)
                    {
                        newL = v.maxL + cutLen; // this ignores the maximum allowed length, if any
                    }
                    else if (MayCutPieces) 
                    {
                        // don't cut less than max
                        newL = (v.maxL + v.delta) / 2;
                    }
                }
                current.ActualSize = newL;
                currentPosition += newL;
            }
            WholeRun(modulation, v, currentPosition, SegmentLength);
            return modulation;
        }

        public override LinearModulation ModulateOutsideIn()
        {
            return PickBestModulation(pieces.Select(x => ModulateOutsideIn(GetModulationVariables(x))));
        }

        /// <summary>
        /// Fills a leading run up to midPiece, optional middle runs, an end run, and a last run to
        /// SegmentLength. midPiece starts at midBlock and moves to the segment centre for an odd
        /// whole count when pieces can't be lengthened or delta reaches minL, and for an even count
        /// when lengthening is allowed and delta is below 2 * minL. With an even count, no
        /// lengthening and delta below minL, it ends one maxL before midBlock; with no whole
        /// pieces, the first run targets the whole segment.
        /// </summary>
        private LinearModulation ModulateOutsideIn(ModulationVariables v)
        {
            var modulation = new LinearModulation(First.Position, Second.Position);

            double currentPosition = 0;
            double midBlock = (v.wholeCount / 2) * v.maxL;
            double midPiece = midBlock;

            if (v.wholeCount > 0 && Utils.IsLT(0, v.delta))
            {
                if ((v.wholeCount % 2 == 1 && (!MayLengthenPieces || Utils.IsGTE(v.delta, v.minL))) ||
                    (v.wholeCount % 2 == 0 && (MayLengthenPieces && Utils.IsLT(v.delta, 2 * v.minL))))
                {
                    midPiece = SegmentLength / 2;
                }
                if(!MayLengthenPieces && v.wholeCount % 2 == 0 && Utils.IsLT(v.delta, v.minL))
                {
                    midPiece = midBlock - v.maxL;
                }
            }

            if (v.wholeCount == 0) midPiece = SegmentLength;

            // start
            currentPosition = WholeRun(modulation, v, currentPosition, midPiece);

            // middle
            if (Utils.IsLT(midPiece, midBlock))
            {
                // Reached only when the first run stops before midBlock: the length left after two
                // midPiece-sized stretches is split into thirds, two of which are filled here, and
                // midPiece then stands in for midBlock in the end calculation.
                double nonCutPieces = (SegmentLength - 2 * midPiece) / 3;
                currentPosition = WholeRun(modulation, v, currentPosition, currentPosition + nonCutPieces);
                currentPosition = WholeRun(modulation, v, currentPosition, currentPosition + nonCutPieces);

                midBlock = midPiece; // will get packed as one solid block
            }

            // end
            double endPiece = SegmentLength - currentPosition - midBlock;
            // The end run covers what remains after reserving midBlock; the final run then closes
            // any gap to SegmentLength that trimming left.
            if(Utils.IsLT(0, endPiece))
            {
                currentPosition = WholeRun(modulation, v, currentPosition, currentPosition + endPiece);
            }

            // remainder

            if (Utils.IsLT(currentPosition, SegmentLength))
                WholeRun(modulation, v, currentPosition, SegmentLength);

            return modulation;
        }
    }
}
