/*
 * Divides the segment between two definition lines into equal pieces. No piece is longer than the
 * maximum length taken from the first piece's modulation variables. Both the inside-out and the
 * outside-in entry points delegate to the forwards pass, so the two give identical results.
 */
using System.Collections.Generic;
using System.Linq;

namespace Brimeto.faCADes_lib
{
	public class EquidistantModulation : AbstractModulation
	{
		private readonly IEnumerable<Piece> pieces;

		public EquidistantModulation(StandardCalculation calculation, DefinitionLine first, DefinitionLine second, IEnumerable<Piece> pieces)
			: base(calculation, first, second)
		{
			this.pieces = pieces;
		}

		public override LinearModulation ModulateInsideOut()
		{
			return ModulateForwards();
		}

		public override LinearModulation ModulateOutsideIn()
		{
			return ModulateForwards();
		}

		private static LinearModulation.ModulationItem AddPiece(LinearModulation modulation, ModulationVariables v, double currentPosition, double actualL)
		{
			LinearModulation.ModulationItem item = new LinearModulation.ModulationItem
			{
				DesignSize = v.designL,
				MinPosition = currentPosition,
				ActualSize = actualL
			};
			modulation.Items.Add(item);
			return item;
		}

		public override LinearModulation ModulateForwards()
		{
			// First() throws InvalidOperationException if no pieces were supplied.
			var v = GetModulationVariables(pieces.First());

			LinearModulation modulation = new LinearModulation(this.First.Position, this.Second.Position);

			// The number of parts is rounded up so that no part exceeds maxL. For example,
			// SegmentLength 1000 with maxL 300 gives ceil(3.33)=4 parts of 250 each.
			var parts = Utils.d2i(System.Math.Ceiling(SegmentLength * 1.0 / v.maxL));
			var equidistantL = SegmentLength / parts;
			double currentPosition = 0;
			// Adds parts-1 equal items at positions 0, 250 and 500 in the example. The last item
			// is added after the loop and takes whatever length remains, 1000-750=250, which
			// absorbs rounding differences.
			for (long k = 1; k < parts; k++)
			{
				AddPiece(modulation, v, currentPosition, equidistantL);
				currentPosition = k * equidistantL;
			}
			AddPiece(modulation, v, currentPosition, SegmentLength - currentPosition);

			return modulation;
		}
	}
}
