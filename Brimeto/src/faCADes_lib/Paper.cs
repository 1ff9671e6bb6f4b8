/*
 * Paper layout math for drafts. Two fixed orientation instances are compared by reference. Each
 * PaperSize stores its size landscape-wise, in millimetres, and swaps width and height for
 * portrait. The drawing area is the working size minus dimension space, offset and margin.
 * FromSize matches arbitrary dimensions to the nearest standard sheet after guessing the unit.
 */
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimeto.faCADes_lib
{
	public class PaperOrientation
	{
		public static PaperOrientation Landscape { get; private set; } = new PaperOrientation() { Name = "Landscape" };

		public static PaperOrientation Portrait { get; private set; } = new PaperOrientation() { Name = "Portrait" };

		/// <summary>
		/// The private constructor limits orientations to the two static instances, so the ==
		/// checks in PaperSize work by reference.
		/// </summary>
		private PaperOrientation() { }

		public string Name { get; private set; }

		public static PaperOrientation[] AllOrientations => new PaperOrientation[] { Landscape, Portrait };

		public override string ToString()
		{
			return Name;
		}
	}

	[AddINotifyPropertyChangedInterface]
	public class PaperSize
	{
		/// <summary>
		/// Width is always the longer side here, which FromSize relies on when it compares against
		/// the larger dimension.
		/// </summary>
		public static List<PaperSize> StandardPapers { get; private set; } = new List<PaperSize>
		{
			new PaperSize { Width = 841, Height = 594, Name = "A1" },
			new PaperSize { Width = 594, Height = 420, Name = "A2" },
			new PaperSize { Width = 420, Height = 297, Name = "A3" },
		};

		/// <summary>
		/// Private, so only the initializers inside this class set it. Callers read sizes through
		/// the orientation-aware methods.
		/// </summary>
		private double Width { get; set; }

		private double Height { get; set; }

		public double WorkingWidth(PaperOrientation orientation)
		{
			return (orientation == PaperOrientation.Landscape) ? Width : Height;
		}

		public double WorkingHeight(PaperOrientation orientation)
		{
			return (orientation == PaperOrientation.Landscape) ? Height : Width;
		}

		public static double DimensionSpace => 15;  //<! The space occupied by view stamp and bottom dimensions.

		public static double ContextProportion => 0.2; //<! The part of dimension space reserved for context stamp.

		/// <summary>
		/// For A3 landscape this is 420 - 15 - 85 - 15 = 305. DrawingHeight gives 297 - 15 - 50 -
		/// 15 = 217.
		/// </summary>
		public double DrawingWidth(PaperOrientation orientation) { return WorkingWidth(orientation) - DimensionSpace - OffsetX(orientation) - MarginX; }

		public double DrawingHeight(PaperOrientation orientation) { return WorkingHeight(orientation) - DimensionSpace - OffsetY(orientation) - MarginY; }

		public double LegendBaseX => 15;
		public double LegendBaseY(PaperOrientation orientation) { return (orientation == PaperOrientation.Landscape) ? 50 : 15; }

		public double OffsetX(PaperOrientation orientation) { return (orientation == PaperOrientation.Landscape) ? 85 : 15; }
		public double OffsetY(PaperOrientation orientation) { return (orientation == PaperOrientation.Landscape) ? 50 : 85; }

		public double MarginX => 15;
		public double MarginY => 15;

		public string Name { get; private set; }

		public Point ViewPortBase(PaperOrientation orientation)
		{
			// For landscape this is (0.8*15 + 85, 50) = (97, 50).
			return new Point((1 - ContextProportion) * DimensionSpace + OffsetX(orientation), OffsetY(orientation));
		}

		public Point Center { get { return new Point(Width / 2, Height / 2, 0); } }

		/// <summary>
		/// The dimensions are ordered as larger and smaller, scaled to millimetres by the larger
		/// side, and the sheet with the smallest squared distance is picked. For example, 29.7 x 42
		/// becomes 420 x 297 after scaling by 10, which gives A3. Ties go to the earlier entry in
		/// StandardPapers.
		/// </summary>
		public static PaperSize FromSize(double width, double height)
		{
			var maxDimension = width;
			var minDimension = height;
			if (height > width)
			{
				maxDimension = height;
				minDimension = width;
			}
			var scaleFactor = ScaleFactor(maxDimension);
			maxDimension *= scaleFactor;
			minDimension *= scaleFactor;
			return StandardPapers
				.OrderBy(p => (p.Height - minDimension) * (p.Height - minDimension) + (p.Width - maxDimension) * (p.Width - maxDimension))
				.First();
		}

		/// <summary>
		/// The bounds are strict: a width of exactly 5 gives 10, and exactly 150 gives 1.
		/// </summary>
		public static double ScaleFactor(double width)
		{
			// In case this smaller then 5, that means the dimensions are most likely in meters.
			if (width < 5)
			{
				// Convert from meters to millimeters.
				return 1000;
			}
			// In case this smaller then 150, that means the dimensions are most likely in centimeters.
			else if (width < 150)
			{
				// Convert from centimeters to millimeters.
				return 10;
			}
			else return 1;
		}

		public override string ToString()
		{
			return String.Format("{0} ({1} x {2})", this.Name, this.Width, this.Height);
		}
	}
}
