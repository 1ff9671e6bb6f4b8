using System;
using System.Linq;

namespace Brimeto.faCADes_lib
{
    public class StructurePiece
    {
        /** The offset from the run's axis. */
        public double AxisOffset { get; set; } = 0;

        /** Dependent on the brackets's use.
         * When 0: the bracket is inserted in the 0th position.
         * When 180: the bracket is inserted in the 180th position.
         * For clamps: clamp to bottom line (0) or top line (180).
         * For the L profile corner holder: the long side is inserted in the 0th position.
         * For the L profile square holder: the right side (x > 0) is inserted in the 0th position.
         */
        public bool Orientation { get; set; } = false;
        public bool IsForcedOrientation { get; set; } = false;

        /** Whether the bracket or clamp is placed on the last inserted piece (on top). */
        public bool OnSlab { get; set; } = false;

        public bool HasCustomInsertion { get; set; } = false;

        public double Length { get; set; } = 0;

        public StructurePiece() { }
        /// <summary>
        /// Orientation and IsForcedOrientation are not copied and return to false.
        /// </summary>
        public StructurePiece(StructurePiece other)
        {
            Type = other.Type;
            AxisOffset = other.AxisOffset;
            Position = other.Position;
            InsertionPosition = other.InsertionPosition;
            HasCustomInsertion = other.HasCustomInsertion;
            OnSlab = other.OnSlab;
            Length = other.Length;
        }

        public double Position { get; set; }

        double _insertionPosition = 0;
        /// <summary>
        /// Falls back to Position until set to a value more than 0.1 away from it.
        /// </summary>
        public double InsertionPosition
        {
            get { return HasCustomInsertion ? _insertionPosition : Position; }
            set
            {
                if (!Utils.AreEqual(value, Position))
                {
                    HasCustomInsertion = true;
                    _insertionPosition = value;
                }
                else
                {
                    HasCustomInsertion = false;
                }
            }
        }

        public PieceType Type { get; set; }

        /// <summary>
        /// Groups start at 0, 10, 20 and 30, so the First members mark the lower bound of each
        /// group.
        /// </summary>
        public enum PieceType
        {
            FirstBracket,
            SlabBracket = FirstBracket,
            WallBracket,
            MobileBracket,
            UnionElement,
            UnionElementOnNextProfile,
            SharedFixation,
            Fixation,


            FirstClamp = 10,
            VerticalIntersectionClamp = FirstClamp,
            VerticalExtremeBottomClamp,
            VerticalExtremeTopClamp,
            VerticalHoleClamp,
            VerticalSharedMiddleClamp,
            VerticalLeftMiddleClamp,
            VerticalRightMiddleClamp,
            VecticalTopCutClamp,
            VerticalSharedBracket,

            FirstReinforcement = 20,
            LProfileReinforcedCornerHolder = FirstReinforcement,
            LProfileSquareProfileHolder,
            
            HorizontalProfiles,



            FirstScrewSet = 30,
            ProfileCrossingScrews = FirstScrewSet,
            RubberProfile,
            SealingProfile,

            Deviato = 40,
            BackVent,


        }

        /// <summary>
        /// Extreme top and bottom clamps swap roles because the run is mirrored vertically.
        /// </summary>
        public StructurePiece FlippedY()
        {

            PieceType type = Type;
            if (type == PieceType.VerticalExtremeBottomClamp) type = PieceType.VerticalExtremeTopClamp;
            else if (type == PieceType.VerticalExtremeTopClamp) type = PieceType.VerticalExtremeBottomClamp;

            return new StructurePiece()
            {
                Type = type,
                AxisOffset = AxisOffset,
                Position = -Position,
                InsertionPosition = -InsertionPosition,
                HasCustomInsertion = HasCustomInsertion,
                OnSlab = OnSlab,
                Length = Length
            };
        }
    }
}
