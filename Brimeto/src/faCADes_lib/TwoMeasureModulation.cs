/*
 * Each of the three modulation directions builds a new SingleMeasureModulation from the same
 * calculation, definition lines and pieces and returns its result. The outcome therefore matches
 * single-measure modulation.
 */
using System.Collections.Generic;

namespace Brimeto.faCADes_lib
{
    public class TwoMeasureModulation : AbstractModulation
    {
        /// <summary>
        /// Kept only to pass on to each SingleMeasureModulation.
        /// </summary>
        private readonly IEnumerable<Piece> pieces;

        public TwoMeasureModulation(StandardCalculation calculation, DefinitionLine first, DefinitionLine second, IEnumerable<Piece> pieces) : base(calculation, first, second)
        {
            this.pieces = pieces;
        }

        public override LinearModulation ModulateForwards() => new SingleMeasureModulation(Calculation, First, Second, pieces).ModulateForwards();

        public override LinearModulation ModulateInsideOut() => new SingleMeasureModulation(Calculation, First, Second, pieces).ModulateInsideOut();

        public override LinearModulation ModulateOutsideIn() => new SingleMeasureModulation(Calculation, First, Second, pieces).ModulateOutsideIn();
    }
}
