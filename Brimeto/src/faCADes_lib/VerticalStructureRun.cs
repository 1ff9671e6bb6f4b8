/*
 * Vertical run: the axis is an X coordinate and positions run along Y from Y1 to Y2. X, Y1, Y2,
 * BuildingX and DesignX are aliases for the base properties. Left and right ceramic decide whether
 * the axis sits between pieces, and flipping in Y mirrors the run across the X axis.
 */
using System.Linq;

namespace Brimeto.faCADes_lib
{
    public class VerticalStructureRun : AbstractStructureRun
    {

        public VerticalStructureRun() { }

        public double X { get { return AxisPosition; } set { AxisPosition = value; } }
        public double Y1 { get { return StartPosition; } set { StartPosition = value; } }
        public double Y2 { get { return EndPosition; } set { EndPosition = value; } }

        public double BuildingX { get { return BuildingAxisPosition; } set { BuildingAxisPosition = value; } }

        public double DesignX { get { return DesignAxisPosition; } set { DesignAxisPosition = value; } }

        public VerticalStructureRun(VerticalStructureRun other, bool copyCeramicData = true) : base(other, copyCeramicData) { }

        public override bool AxisPlacedBetweenPieces => AxisPlacedAtExtreme && HasCeramicLeft && HasCeramicRight;

        public override BoundingBox GetBoundingBox(DataModel dataModel)
        {
            var width = GetWidth(dataModel);

            return new BoundingBox
            {

                Min = new Point(AxisPosition - (width / 2), StartPosition),
                Max = new Point(AxisPosition + (width / 2), EndPosition)
            };
        }

        public VerticalStructureRun FlippedY()
        {
            var structureRun = new VerticalStructureRun(this);
            structureRun.FlipCeramicPositionsInY();

            // Start and end are negated and swapped so the start stays the lower value: 0 to 3000
            // becomes -3000 to 0.
            structureRun.StartPosition = -EndPosition;
            structureRun.EndPosition = -StartPosition;
            
            // The copy constructor already copied the unflipped positions, so they are cleared
            // before the negated ones go in.
            structureRun.CeramicEdgePositions.Clear();
            structureRun.CeramicEdgePositions.UnionWith(this.CeramicEdgePositions.Select(y => -y));

            return structureRun;
        }

        public override Point StartPoint => new Point(AxisPosition, StartPosition);
        public override Point EndPoint => new Point(AxisPosition, EndPosition);

        public override Point AccessoryInsertionPoint(StructurePiece accessory) => new Point(
            AxisPosition + accessory.AxisOffset,
            accessory.InsertionPosition,
            0);

        public override bool IsEquivalentTo (AbstractStructureRun other)
        {
            // The runs are equivalent when the other continues from this run's end with the same
            // left and right ceramic, or when both share start and end within 0.1.
            return (Utils.AreEqual(other.StartPosition, this.EndPosition) &&
                        other.HasCeramicLeft == this.HasCeramicLeft &&
                        other.HasCeramicRight == this.HasCeramicRight) ||
                    (Utils.AreEqual(other.StartPosition, this.StartPosition) &&
                        Utils.AreEqual(other.EndPosition, this.EndPosition));
        }

        public override void PropagateCeramicPlacementFromSuccessor(AbstractStructureRun other)
        {
            if (IsPrecursorTo(other))
            {
                // The successor starts at this run's end, so this run's top corners take the
                // successor's sides, and the successor's bottom corners take this run's sides.
                HasCeramicTopLeft = other.HasCeramicLeft;
                HasCeramicTopRight = other.HasCeramicRight;

                other.HasCeramicBottomLeft = HasCeramicLeft;
                other.HasCeramicBottomRight = HasCeramicRight;
            }
        }
    }
}
