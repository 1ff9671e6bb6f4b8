/*
 * Horizontal run: the axis is a Y coordinate and positions run along X, so top and bottom ceramic
 * decide whether the axis sits between pieces. Flipping in Y keeps all coordinates and only swaps
 * the top and bottom ceramic flags.
 */
namespace Brimeto.faCADes_lib
{
    public class HorizontalStructureRun : AbstractStructureRun
    {

        public HorizontalStructureRun() { }
        public HorizontalStructureRun(HorizontalStructureRun other, bool copyCeramicData = true) : base(other, copyCeramicData) { }

        public override bool AxisPlacedBetweenPieces => AxisPlacedAtExtreme && HasCeramicBottom && HasCeramicTop;

        public override BoundingBox GetBoundingBox(DataModel dataModel)
        {
            var width = GetWidth(dataModel);
            // Spans half the beam width above and below the axis over the run's X range.
            return new BoundingBox
            {

                Min = new Point(StartPosition, AxisPosition - (width / 2)),
                Max = new Point(EndPosition, AxisPosition + (width / 2))
            };
        }

        public HorizontalStructureRun FlippedY()
        {
            var structureRun = new HorizontalStructureRun(this);
            structureRun.FlipCeramicPositionsInY();
            return structureRun;
        }

        public override Point StartPoint => new Point(StartPosition, AxisPosition);
        public override Point EndPoint => new Point(EndPosition, AxisPosition);

        public override Point AccessoryInsertionPoint(StructurePiece accessory) => new Point(
            accessory.InsertionPosition,
            AxisPosition + accessory.AxisOffset,
            0);

        public override bool IsEquivalentTo(AbstractStructureRun other)
        {
            // The runs are equivalent when the other continues from this run's end with the same
            // top and bottom ceramic, or when both share start and end within 0.1.
            return (Utils.AreEqual(other.StartPosition, this.EndPosition) &&
                        other.HasCeramicBottom == this.HasCeramicBottom &&
                        other.HasCeramicTop == this.HasCeramicTop) ||
                   (Utils.AreEqual(other.StartPosition, this.StartPosition) &&
                        Utils.AreEqual(other.EndPosition, this.EndPosition));
        }

        public override void PropagateCeramicPlacementFromSuccessor(AbstractStructureRun other)
        {
            if (IsPrecursorTo(other))
            {
                // This run's right corners take the successor's top and bottom flags, and the
                // successor's left corners take this run's. Nothing changes unless the runs meet
                // on one axis.
                HasCeramicTopRight = other.HasCeramicTop;
                HasCeramicBottomRight = other.HasCeramicBottom;

                other.HasCeramicTopLeft = HasCeramicTop;
                other.HasCeramicBottomLeft = HasCeramicBottom;
            }
        }
    }


}
