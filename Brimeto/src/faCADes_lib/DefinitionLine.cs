/*
 * An axis-aligned line, either horizontal or vertical, at a single coordinate, with a line type
 * and a facing direction, used to cut and start facade regions. FromPoints turns a drawn segment
 * into such lines, Flipped mirrors their direction, and CompareTo gives them a sort order. Equals
 * and GetHashCode ignore the direction of CUT lines, so one hash set keeps a single CUT line per
 * orientation and position. ExtendedDefinitionLine adds a Min..Max span along the line, and it
 * only matches a facade whose bounding box it overlaps enough.
 */
using System.Collections.Generic;

namespace Brimeto.faCADes_lib
{
	public class DefinitionLine : System.IComparable
	{
		public LineType LineType { get; set; }

		public Orientation Orientation { get; set; }

		public Direction Direction { get; set; }

		public double Position { get; set; }

		public DefinitionLine()
		{ }

		public DefinitionLine(DefinitionLine other)
		{
			this.LineType = other.LineType;
			this.Orientation = other.Orientation;
			this.Direction = other.Direction;
			this.Position = other.Position;
		}

		/// <summary>
		/// Only strictly vertical or strictly horizontal segments give lines. A zero-length or
		/// diagonal segment returns an empty list. For example, (2,0)-(2,5) gives a CUT facing
		/// RIGHT plus START lines facing RIGHT and LEFT, all at X=2.
		/// </summary>
		public static List<DefinitionLine> FromPoints(Point first, Point second)
		{
			List<DefinitionLine> result = new List<DefinitionLine>();
			if (Utils.AreEqual(first.X, second.X, 0) && !Utils.AreEqual(first.Y, second.Y, 0))
			{
				/* Vertical line. */
				result.Add(new DefinitionLine() { LineType = LineType.CUT, Orientation = Orientation.VERTICAL, Direction = Direction.RIGHT, Position = first.X });
				result.Add(new DefinitionLine() { LineType = LineType.START, Orientation = Orientation.VERTICAL, Direction = Direction.RIGHT, Position = first.X });
                result.Add(new DefinitionLine() { LineType = LineType.START, Orientation = Orientation.VERTICAL, Direction = Direction.LEFT, Position = first.X });
            }
			if (!Utils.AreEqual(first.X, second.X, 0) && Utils.AreEqual(first.Y, second.Y, 0))
			{
				/* Horizontal line. */
				result.Add(new DefinitionLine() { LineType = LineType.CUT, Orientation = Orientation.HORIZONTAL, Direction = Direction.UP, Position = first.Y });
                result.Add(new DefinitionLine() { LineType = LineType.START, Orientation = Orientation.HORIZONTAL, Direction = Direction.UP, Position = first.Y });
                result.Add(new DefinitionLine() { LineType = LineType.START, Orientation = Orientation.HORIZONTAL, Direction = Direction.DOWN, Position = first.Y });
            }
			return result;
		}

		/// <summary>
		/// Same line with the opposite direction, kept at this position.
		/// </summary>
		public DefinitionLine Flipped()
		{
			return Flipped(this.Position);
		}

		/// <summary>
		/// LineType and Orientation are copied and the position is replaced. RIGHT, and any value
		/// not listed, becomes LEFT.
		/// </summary>
		public DefinitionLine Flipped(double position)
		{
			var newOne = new DefinitionLine { LineType = this.LineType, Orientation = this.Orientation, Position = position };
			switch (this.Direction)
			{
				case Direction.UP: newOne.Direction = Direction.DOWN; break;
				case Direction.LEFT: newOne.Direction = Direction.RIGHT; break;
				case Direction.DOWN: newOne.Direction = Direction.UP; break;
				default: newOne.Direction = Direction.LEFT; break;
			}
			return newOne;
		}

		/// <summary>
		/// Throws ArgumentException for null or a non-DefinitionLine argument. Horizontal lines
		/// sort before vertical ones, then by position. Direction breaks ties only when the
		/// positions count as equal.
		/// </summary>
		public int CompareTo(object obj)
		{
			var other = obj as DefinitionLine;
			if (other == null)
			{
				throw new System.ArgumentException("Cannot compare to DefinitionLine");
			}
			if (this.Orientation != other.Orientation)
			{
				return (this.Orientation == Orientation.HORIZONTAL) ? -1 : 1;
			}
			else if (!Utils.AreEqual(this.Position, other.Position, 0))
			{
				return this.Position.CompareTo(other.Position);
			}
			else
			{
				return this.Direction.CompareTo(other.Direction);
			}
		}

		/// <summary>
		/// Holds RIGHT and UP, the directions FromPoints gives its CUT lines.
		/// </summary>
		public static readonly Direction[] forwardDirections = new Direction[] { Direction.RIGHT, Direction.UP };

		/// <summary>
		/// For CUT lines the direction is normalised to DOWN for horizontal and RIGHT for vertical
		/// lines. This keeps the hash in line with Equals, which ignores direction for CUT lines,
		/// so equal CUT lines facing opposite ways land in the same bucket.
		/// </summary>
		public override int GetHashCode()
		{
			Direction tmpDirection = Direction;
			if (LineType == LineType.CUT)
			{
				tmpDirection = (Orientation == Orientation.HORIZONTAL) ? Direction.DOWN : Direction.RIGHT;
			}
			return
				(int)this.Orientation +
				(((int)this.LineType) << 1) +
				(((int)tmpDirection) << 2) +
				(Utils.GetHashCode(Utils.d2i(Position)) << 4);
		}

		public override bool Equals(object obj)
		{
			DefinitionLine other = obj as DefinitionLine;
			if (other == null)
				return false;
			else return
				this.Orientation == other.Orientation &&
				this.LineType == other.LineType &&
				(this.LineType == LineType.CUT || this.Direction == other.Direction) &&
				Utils.AreEqual(this.Position, other.Position, 0);
		}

		/// <summary>
		/// Inclusive range test of the position against the facade bounding box on the axis the
		/// line crosses: Y for horizontal lines, X for vertical lines.
		/// </summary>
		public virtual bool MatchesFacade(AbstractFacade facade)
		{
			BoundingBox bbox = facade.Contour.BoundingBox;
			if (this.Orientation == Orientation.HORIZONTAL)
			{
				return Utils.IsLTE(bbox.Min.Y, Position) && Utils.IsLTE(Position, bbox.Max.Y);
			}
			else
			{
				return Utils.IsLTE(bbox.Min.X, Position) && Utils.IsLTE(Position, bbox.Max.X);
			}
		}
	}

	/// <summary>
	/// Adds the extent Min..Max along the line, so the line only affects facades it really spans.
	/// </summary>
	public class ExtendedDefinitionLine : DefinitionLine
	{
		/// <summary>
		/// Overlap needed, in percent of the facade's width or height, and it must be exceeded.
		/// </summary>
		private const double minOverlapPercentage = 30;

		public double Min { get; set; }

		public double Max { get; set; }

		/// <summary>
		/// Same direction normalisation as the base class. Min and Max are mixed into the hash with
		/// different weights, so spans that differ only by swapped ends tend to hash apart.
		/// </summary>
		public override int GetHashCode()
		{
			Direction tmpDirection = Direction;
			if (LineType == LineType.CUT)
			{
				tmpDirection = (Orientation == Orientation.HORIZONTAL) ? Direction.DOWN : Direction.RIGHT;
			}
			return
				(int)this.Orientation +
				((int)this.LineType << 1) +
				((int)tmpDirection << 2) +
				(Utils.GetHashCode(2 * Utils.d2i(Position) + 3 * Utils.d2i(Min) + 5 * Utils.d2i(Max)) << 4);
		}

		/// <summary>
		/// Equal only to another ExtendedDefinitionLine whose span also matches.
		/// </summary>
		public override bool Equals(object obj)
		{
			ExtendedDefinitionLine other = obj as ExtendedDefinitionLine;
			if (other == null)
				return false;
			else return
				this.Orientation == other.Orientation &&
				this.LineType == other.LineType &&
				(this.LineType == LineType.CUT || this.Direction == other.Direction) &&
				Utils.AreEqual(this.Position, other.Position, 0) &&
				Utils.AreEqual(this.Min, other.Min, 0) &&
				Utils.AreEqual(this.Max, other.Max, 0);
		}

		/// <summary>
		/// The position must lie inside the box and the span must touch the box on the other axis.
		/// Then the overlap must exceed 30 percent of the box size. For example, horizontal Min=0,
		/// Max=60 against a box with X from 10 to 110: overlap is 60-10=50, and 100*50/100=50 &gt;
		/// 30, so the line matches. A box of zero width or height never matches.
		/// </summary>
		public override bool MatchesFacade(AbstractFacade facade)
		{
			BoundingBox bbox = facade.Contour.BoundingBox;
			if (this.Orientation == Orientation.HORIZONTAL)
			{
				if (Utils.IsLTE(bbox.Min.Y, Position) && Utils.IsLTE(Position, bbox.Max.Y) && Utils.IsLTE(bbox.Min.X, Max) && Utils.IsLTE(Min, bbox.Max.X))
				{
					double width = System.Math.Min(Max, bbox.Max.X) - System.Math.Max(Min, bbox.Min.X);
					return !Utils.AreEqual(bbox.Width, 0, 0) && Utils.IsGT(100 * width / bbox.Width, minOverlapPercentage);
				}
			}
			else
			{
				if (Utils.IsLTE(bbox.Min.X, Position) && Utils.IsLTE(Position, bbox.Max.X) && Utils.IsLTE(bbox.Min.Y, Max) && Utils.IsLTE(Min, bbox.Max.Y))
				{
					double heightOverlap = System.Math.Min(Max, bbox.Max.Y) - System.Math.Max(Min, bbox.Min.Y);
					return !Utils.AreEqual(bbox.Height, 0, 0) && Utils.IsGT(100 * heightOverlap / bbox.Height, minOverlapPercentage);
				}
			}
			return false;
		}
	}
}
