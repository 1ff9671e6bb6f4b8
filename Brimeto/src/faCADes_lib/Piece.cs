/*
 * Models one rectangular piece laid in a grid with joints: a design size built from nominal
 * dimensions and joint widths, an actual size that may be shorter or longer, and an optional clip
 * polygon. Width and Height fall back to the design size until a positive value is stored, and the
 * cut, lengthened and whole flags, lengths and areas compare actual against design size. Setters
 * raise change events by hand for the computed properties that read them, since getters compute on
 * each read. ClipShape and PieceClipShape keep an outer and an inner polygon in step, offset by
 * half the joint widths.
 */
using PropertyChanged;
using System;
using System.Collections.Generic;
using ClipperLib;
using System.ComponentModel;
using System.Linq;
using YamlDotNet.Serialization;


namespace Brimeto.faCADes_lib {
	public class Piece : INotifyPropertyChanged {
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged(string propertyName) {
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public Piece() { }
		public Piece(Piece o) {
			CopyFromPiece(o);
		}
		/// <summary>
		/// Copies the backing values through the setters so listeners are notified, an unset width
		/// or height staying unset; ClipShape and Colour are not copied.
		/// </summary>
		public void CopyFromPiece(Piece o) {
			NominalSize = o.NominalSize;
			NominalWidth = o.NominalWidth;
			NominalHeight = o.NominalHeight;
			JointHorizontal = o.JointHorizontal;
			JointVertical = o.JointVertical;
			Width = o._width;
			Height = o._height;
			MinNominalWidth = o.MinNominalWidth;
			MinNominalHeight = o.MinNominalHeight;
			Start = o.Start;
		}

		/// <summary>
		/// Static, so one tolerance applies to every piece. IsCutX compares Width with DesignWidth
		/// lowered by it, so a small shortfall does not count as cut: with design width 1530 and
		/// tolerance 5, the width is compared against 1525.
		/// </summary>
		public static long CutTolerance { get; set; }

		[DoNotCheckEquality]
		public bool IsCut {
			get {
				// A clipped piece counts as cut even when its bounding width and height match the
				// design size.
				return IsCutX || IsCutY || IsClipped;
			}
		}

		[DoNotCheckEquality]
		public bool IsCutX {
			get {
				return Utils.IsLT(Width, DesignWidth - CutTolerance);
			}
		}

		[DoNotCheckEquality]
		public bool IsCutY {
			get {
				return Utils.IsLT(Height, DesignHeight - CutTolerance);
			}
		}

		[DoNotCheckEquality]
		public bool IsClipped {
			get {
				// Clipped means the outer polygon has points; the clip setters store an empty
				// polygon for a four-point orthogonal shape, so such an assignment does not mark
				// the piece clipped.
				return ClipShape.Points.Count() > 0;
			}
		}

		[DoNotCheckEquality]
		public bool IsLengthened {
			get {
				return IsLengthenedX || IsLengthenedY;
			}
		}

		[DoNotCheckEquality]
		public bool IsLengthenedX {
			get {
				return Utils.IsGT(Width, DesignWidth);
			}
		}

		[DoNotCheckEquality]
		public bool IsLengthenedY {
			get {
				return Utils.IsGT(Height, DesignHeight);
			}
		}

		[DoNotCheckEquality]
		public double ExtraLengthX {
			get {
				// Width 1600 against DesignWidth 1530 gives 70; a width that is not lengthened
				// gives 0.
				return IsLengthenedX ? Width - DesignWidth : 0;
			}
		}
		[DoNotCheckEquality]
		public double ExtraLengthY {
			get {
				return IsLengthenedY ? Height - DesignHeight : 0;
			}
		}

		[DoNotCheckEquality]
		public bool IsWhole {
			get {
				return IsWholeX && IsWholeY;
			}
		}

		[DoNotCheckEquality]
		public bool IsWholeX {
			get {
				return Utils.AreEqual(Width, DesignWidth, 0);
			}
		}

		[DoNotCheckEquality]
		public bool IsWholeY {
			get {
				return Utils.AreEqual(Height, DesignHeight, 0);
			}
		}

		/// <summary>
		/// Corner from which Contour extends by Width and Height; PieceContour starts half a joint
		/// further in on each axis.
		/// </summary>
		Point _start = new Point();
		public Point Start {
			get => _start;
			set {
				if(Equals(_start, value)) return;
				_start = value;
				RaisePropertyChanged(nameof(Contour));
				RaisePropertyChanged(nameof(PieceContour));
				RaisePropertyChanged(nameof(Start));
			}
		}

		bool _nominalSize = false;
		/// <summary>
		/// In nominal mode NominalWidth and NominalHeight exclude the joints and the design and
		/// minimum sizes add them back; otherwise the nominal values are the design size itself.
		/// Flipping the mode changes nearly every computed size, hence the long list of
		/// notifications.
		/// </summary>
		public bool NominalSize {
			get => _nominalSize;
			set {
				if(_nominalSize == value) return;
				_nominalSize = value;
				RaisePropertyChanged(nameof(DesignWidth));
				RaisePropertyChanged(nameof(IsCutX));
				RaisePropertyChanged(nameof(IsCut));
				RaisePropertyChanged(nameof(CutArea));
				RaisePropertyChanged(nameof(CutLengthX));
				RaisePropertyChanged(nameof(IsLengthenedX));
				RaisePropertyChanged(nameof(IsLengthened));
				RaisePropertyChanged(nameof(ExtraLengthX));
				RaisePropertyChanged(nameof(IsWholeX));
				RaisePropertyChanged(nameof(IsWhole));
				RaisePropertyChanged(nameof(Width));
				RaisePropertyChanged(nameof(PieceWidth));
				RaisePropertyChanged(nameof(PieceContour));
				RaisePropertyChanged(nameof(PieceArea));
				RaisePropertyChanged(nameof(Contour));
				RaisePropertyChanged(nameof(DesignPieceWidth));
				RaisePropertyChanged(nameof(DesignHeight));
				RaisePropertyChanged(nameof(IsCutY));
				RaisePropertyChanged(nameof(CutLengthY));
				RaisePropertyChanged(nameof(IsLengthenedY));
				RaisePropertyChanged(nameof(ExtraLengthY));
				RaisePropertyChanged(nameof(IsWholeY));
				RaisePropertyChanged(nameof(Height));
				RaisePropertyChanged(nameof(PieceHeight));
				RaisePropertyChanged(nameof(DesignPieceHeight));
				RaisePropertyChanged(nameof(MinHeight));
				RaisePropertyChanged(nameof(MinPieceHeight));
				RaisePropertyChanged(nameof(MinWidth));
				RaisePropertyChanged(nameof(MinPieceWidth));
				RaisePropertyChanged(nameof(NominalSize));
			}
		}

		double _width = 0;
		public double Width {
			get {
				// A stored width of zero, the default, or less means unset: the getter then
				// follows DesignWidth, so the piece stays whole until a real width is assigned.
				// Assigning 0 returns to that fallback.
				if(Utils.IsGT(_width, 0)) return _width;
				else return DesignWidth;
			}
			set {
				if(_width == value)
					return;
				_width = value;
				RaisePropertyChanged(nameof(IsCutX));
				RaisePropertyChanged(nameof(IsCut));
				RaisePropertyChanged(nameof(CutArea));
				RaisePropertyChanged(nameof(CutLengthX));
				RaisePropertyChanged(nameof(IsLengthenedX));
				RaisePropertyChanged(nameof(IsLengthened));
				RaisePropertyChanged(nameof(ExtraLengthX));
				RaisePropertyChanged(nameof(IsWholeX));
				RaisePropertyChanged(nameof(IsWhole));
				RaisePropertyChanged(nameof(PieceWidth));
				RaisePropertyChanged(nameof(PieceContour));
				RaisePropertyChanged(nameof(PieceArea));
				RaisePropertyChanged(nameof(Contour));
				RaisePropertyChanged(nameof(Width));
			}
		}

		double _nominalWidth = 1500;
		/// <summary>
		/// With the defaults, NominalWidth 1500 and JointHorizontal 30, this is 1530 in nominal
		/// mode and 1500 otherwise.
		/// </summary>
		public double DesignWidth {
			get {
				if(NominalSize)
					return NominalWidth + JointHorizontal;
				else
					return NominalWidth;
			}
			set {
				if(DesignWidth == value)
					return;
				if(NominalSize) {
					// Stores the nominal part, clamped at zero: assigning 1530 with joint 30
					// stores 1500, but assigning 20 stores 0, after which DesignWidth reads 30
					// rather than 20.
					NominalWidth = Math.Max(0, value - JointHorizontal);
				}
				else {
					NominalWidth = value;
				}
				RaisePropertyChanged(nameof(IsCutX));
				RaisePropertyChanged(nameof(IsCut));
				RaisePropertyChanged(nameof(CutArea));
				RaisePropertyChanged(nameof(CutLengthX));
				RaisePropertyChanged(nameof(IsLengthenedX));
				RaisePropertyChanged(nameof(IsLengthened));
				RaisePropertyChanged(nameof(ExtraLengthX));
				RaisePropertyChanged(nameof(IsWholeX));
				RaisePropertyChanged(nameof(IsWhole));
				RaisePropertyChanged(nameof(Width));
				RaisePropertyChanged(nameof(PieceWidth));
				RaisePropertyChanged(nameof(PieceContour));
				RaisePropertyChanged(nameof(PieceArea));
				RaisePropertyChanged(nameof(Contour));
				RaisePropertyChanged(nameof(DesignPieceWidth));
				RaisePropertyChanged(nameof(DesignWidth));
			}
		}
		[DoNotCheckEquality]
		public double DesignPieceWidth {
			get {
				// Design width minus one joint, clamped at zero. In non-nominal mode the joint
				// comes out of the nominal value: 1500 - 30 gives 1470.
				return Math.Max(0, DesignWidth - JointHorizontal);
			}
		}

		[DoNotCheckEquality]
		public double PieceWidth {
			get {
				return Math.Max(0, Width - JointHorizontal);
			}
		}
		public double NominalWidth {
			get => _nominalWidth;
			set {
				if(_nominalWidth == value)
					return;
				_nominalWidth = value;
				// Besides the width-dependent values, this setter and NominalHeight's announce
				// DesignPieceArea, which multiplies the nominal values and so ignores mode and
				// joints.
				RaisePropertyChanged(nameof(DesignWidth));
				RaisePropertyChanged(nameof(IsCutX));
				RaisePropertyChanged(nameof(IsCut));
				RaisePropertyChanged(nameof(CutArea));
				RaisePropertyChanged(nameof(CutLengthX));
				RaisePropertyChanged(nameof(IsLengthenedX));
				RaisePropertyChanged(nameof(IsLengthened));
				RaisePropertyChanged(nameof(ExtraLengthX));
				RaisePropertyChanged(nameof(IsWholeX));
				RaisePropertyChanged(nameof(IsWhole));
				RaisePropertyChanged(nameof(Width));
				RaisePropertyChanged(nameof(PieceWidth));
				RaisePropertyChanged(nameof(PieceContour));
				RaisePropertyChanged(nameof(PieceArea));
				RaisePropertyChanged(nameof(Contour));
				RaisePropertyChanged(nameof(DesignPieceWidth));
				RaisePropertyChanged(nameof(DesignPieceArea));
				RaisePropertyChanged(nameof(NominalWidth));
			}
		}

		double _height = 0;
		public double Height {
			get {
				if(Utils.IsGT(_height, 0)) return _height;
				else return DesignHeight;
			}
			set {
				if(_height == value)
					return;
				_height = value;
				RaisePropertyChanged(nameof(IsCutY));
				RaisePropertyChanged(nameof(IsCut));
				RaisePropertyChanged(nameof(CutArea));
				RaisePropertyChanged(nameof(CutLengthY));
				RaisePropertyChanged(nameof(IsLengthenedY));
				RaisePropertyChanged(nameof(IsLengthened));
				RaisePropertyChanged(nameof(ExtraLengthY));
				RaisePropertyChanged(nameof(IsWholeY));
				RaisePropertyChanged(nameof(IsWhole));
				RaisePropertyChanged(nameof(PieceHeight));
				RaisePropertyChanged(nameof(PieceContour));
				RaisePropertyChanged(nameof(PieceArea));
				RaisePropertyChanged(nameof(Contour));
				RaisePropertyChanged(nameof(Height));
			}
		}

		double _nominalHeight = 750;
		public double DesignHeight {
			get {
				// Defaults give 750 + 20 = 770 in nominal mode and 750 otherwise.
				if(NominalSize)
					return NominalHeight + JointVertical;
				else
					return NominalHeight;
			}
			set {
				if(DesignHeight == value)
					return;
				if(NominalSize) {
					// Same clamping as DesignWidth: assigning 10 with joint 20 stores 0, so
					// DesignHeight then reads 20.
					NominalHeight = Math.Max(0, value - JointVertical);
				}
				else {
					NominalHeight = value;
				}
				RaisePropertyChanged(nameof(IsCutY));
				RaisePropertyChanged(nameof(IsCut));
				RaisePropertyChanged(nameof(CutArea));
				RaisePropertyChanged(nameof(CutLengthY));
				RaisePropertyChanged(nameof(IsLengthenedY));
				RaisePropertyChanged(nameof(IsLengthened));
				RaisePropertyChanged(nameof(ExtraLengthY));
				RaisePropertyChanged(nameof(IsWholeY));
				RaisePropertyChanged(nameof(IsWhole));
				RaisePropertyChanged(nameof(Height));
				RaisePropertyChanged(nameof(PieceHeight));
				RaisePropertyChanged(nameof(PieceContour));
				RaisePropertyChanged(nameof(PieceArea));
				RaisePropertyChanged(nameof(Contour));
				RaisePropertyChanged(nameof(DesignPieceHeight));
				RaisePropertyChanged(nameof(DesignHeight));
			}
		}
		[DoNotCheckEquality]
		public double DesignPieceHeight {
			get {
				return Math.Max(0, DesignHeight - JointVertical);
			}
		}

		[DoNotCheckEquality]
		public double PieceHeight {
			get {
				return Math.Max(0, Height - JointVertical);
			}
		}

		public double NominalHeight {
			get => _nominalHeight;
			set {
				if(_nominalHeight == value)
					return;
				_nominalHeight = value;
				RaisePropertyChanged(nameof(DesignHeight));
				RaisePropertyChanged(nameof(IsCutY));
				RaisePropertyChanged(nameof(IsCut));
				RaisePropertyChanged(nameof(CutArea));
				RaisePropertyChanged(nameof(CutLengthY));
				RaisePropertyChanged(nameof(IsLengthenedY));
				RaisePropertyChanged(nameof(IsLengthened));
				RaisePropertyChanged(nameof(ExtraLengthY));
				RaisePropertyChanged(nameof(IsWholeY));
				RaisePropertyChanged(nameof(IsWhole));
				RaisePropertyChanged(nameof(Height));
				RaisePropertyChanged(nameof(PieceHeight));
				RaisePropertyChanged(nameof(PieceContour));
				RaisePropertyChanged(nameof(PieceArea));
				RaisePropertyChanged(nameof(Contour));
				RaisePropertyChanged(nameof(DesignPieceHeight));
				RaisePropertyChanged(nameof(DesignPieceArea));
				RaisePropertyChanged(nameof(NominalHeight));
			}
		}

		double _jointHorizontal = 30;
		public double JointHorizontal {
			get => _jointHorizontal;
			set {
				if(_jointHorizontal == value)
					return;
				// A joint change moves the design width only in nominal mode, but in either mode
				// it changes PieceWidth, MinPieceWidth and the inset of PieceContour, so all of
				// those are announced.
				_jointHorizontal = value;
				RaisePropertyChanged(nameof(DesignWidth));
				RaisePropertyChanged(nameof(IsCutX));
				RaisePropertyChanged(nameof(IsCut));
				RaisePropertyChanged(nameof(CutArea));
				RaisePropertyChanged(nameof(CutLengthX));
				RaisePropertyChanged(nameof(IsLengthenedX));
				RaisePropertyChanged(nameof(IsLengthened));
				RaisePropertyChanged(nameof(ExtraLengthX));
				RaisePropertyChanged(nameof(IsWholeX));
				RaisePropertyChanged(nameof(IsWhole));
				RaisePropertyChanged(nameof(Width));
				RaisePropertyChanged(nameof(PieceWidth));
				RaisePropertyChanged(nameof(PieceContour));
				RaisePropertyChanged(nameof(PieceArea));
				RaisePropertyChanged(nameof(Contour));
				RaisePropertyChanged(nameof(DesignPieceWidth));
				RaisePropertyChanged(nameof(MinWidth));
				RaisePropertyChanged(nameof(MinPieceWidth));
				RaisePropertyChanged(nameof(JointHorizontal));
			}
		}

		double _jointVertical = 20;
		public double JointVertical {
			get => _jointVertical;
			set {
				if(_jointVertical == value)
					return;
				_jointVertical = value;
				RaisePropertyChanged(nameof(DesignHeight));
				RaisePropertyChanged(nameof(IsCutY));
				RaisePropertyChanged(nameof(IsCut));
				RaisePropertyChanged(nameof(CutArea));
				RaisePropertyChanged(nameof(CutLengthY));
				RaisePropertyChanged(nameof(IsLengthenedY));
				RaisePropertyChanged(nameof(IsLengthened));
				RaisePropertyChanged(nameof(ExtraLengthY));
				RaisePropertyChanged(nameof(IsWholeY));
				RaisePropertyChanged(nameof(IsWhole));
				RaisePropertyChanged(nameof(Height));
				RaisePropertyChanged(nameof(PieceHeight));
				RaisePropertyChanged(nameof(PieceContour));
				RaisePropertyChanged(nameof(PieceArea));
				RaisePropertyChanged(nameof(Contour));
				RaisePropertyChanged(nameof(DesignPieceHeight));
				RaisePropertyChanged(nameof(MinHeight));
				RaisePropertyChanged(nameof(MinPieceHeight));
				RaisePropertyChanged(nameof(JointVertical));
			}
		}

		double _minNominalHeight = 100;
		public double MinNominalHeight {
			get => _minNominalHeight;
			set {
				if(_minNominalHeight == value)
					return;
				_minNominalHeight = value;
				RaisePropertyChanged(nameof(MinHeight));
				RaisePropertyChanged(nameof(MinPieceHeight));
				RaisePropertyChanged(nameof(MinNominalHeight));
			}
		}
		/// <summary>
		/// Minimum height on the same basis as DesignHeight: defaults give 100 + 20 = 120 in
		/// nominal mode and 100 otherwise, so MinPieceHeight is 100 or 80.
		/// </summary>
		public double MinHeight {
			get {
				if(NominalSize) {
					return MinNominalHeight + JointVertical;
				}
				else
					return MinNominalHeight;
			}
		}
		[DoNotCheckEquality]
		public double MinPieceHeight {
			get {
				return Math.Max(0, MinHeight - JointVertical);
			}
		}

		double _minNominalWidth = 100;
		public double MinNominalWidth {
			get => _minNominalWidth;
			set {
				if(_minNominalWidth == value)
					return;
				_minNominalWidth = value;
				RaisePropertyChanged(nameof(MinWidth));
				RaisePropertyChanged(nameof(MinPieceWidth));
				RaisePropertyChanged(nameof(MinNominalWidth));
			}
		}
		/// <summary>
		/// Horizontal counterpart: defaults give 130 or 100, and MinPieceWidth 100 or 70.
		/// </summary>
		public double MinWidth {
			get {
				if(NominalSize) {
					return MinNominalWidth + JointHorizontal;
				}
				else
					return MinNominalWidth;
			}
		}
		[DoNotCheckEquality]
		public double MinPieceWidth {
			get {
				return Math.Max(0, MinWidth - JointHorizontal);
			}
		}
		[DoNotCheckEquality]
		public Polygon Contour {
			get {
				// A new polygon is built on each read, so edits to the returned polygon are not
				// kept; corners run from Start along X, to the far corner, then back along Y.
				Polygon poly = new Polygon();
				poly.Points.Add(Start);
				poly.Points.Add(new Point(Start.X + Width, Start.Y, Start.Z));
				poly.Points.Add(new Point(Start.X + Width, Start.Y + Height, Start.Z));
				poly.Points.Add(new Point(Start.X, Start.Y + Height, Start.Z));
				return poly;
			}
		}
		[DoNotCheckEquality]
		public Polygon PieceContour {
			get {
				Polygon poly = new Polygon();
				// Inset by half a joint on each side: Start at X 0, Width 1530 and joint 30 give a
				// piece from X 15 to X 1515, which is PieceWidth 1500.
				Point start = new Point(Start.X + JointHorizontal / 2.0, Start.Y +
					JointVertical / 2.0, Start.Z);
				poly.Points.Add(start);
				poly.Points.Add(new Point(start.X + PieceWidth, start.Y, start.Z));
				poly.Points.Add(new Point(start.X + PieceWidth, start.Y + PieceHeight, start.Z));
				poly.Points.Add(new Point(start.X, start.Y + PieceHeight, start.Z));
				return poly;
			}
		}

		Polygon _outerClipShape = new Polygon();
		public Polygon ClipShape {
			get {
				return _outerClipShape;
			}
			set {
				if(Equals(_outerClipShape, value))
					return;
				var offsetPolys = new List<List<IntPoint>>();
				if(value != null) {
					// The bounding box becomes the piece's rectangle first; these setters raise
					// their own notifications before the clip fields below change.
					var bounds = value.BoundingBox;
					Start = bounds.Min;
					Height = bounds.Height;
					Width = bounds.Width;
					// A four-point polygon passing IsOrthogonal is taken as fully given by the
					// bounds just stored, so both clip shapes are cleared and the piece is not
					// clipped.
					if(value.Points.Count == 4 && value.IsOrthogonal) {
						_outerClipShape = new Polygon();
						RaisePropertyChanged(nameof(IsClipped));
						RaisePropertyChanged(nameof(IsCut));
						RaisePropertyChanged(nameof(CutArea));
						RaisePropertyChanged(nameof(PieceArea));
						RaisePropertyChanged(nameof(ClipShape));
						_pieceClipShape = new Polygon();
						return;
					}
					_outerClipShape = value;
					var tempPoly = _outerClipShape.ToScaledClipper();
					// Shrinks the outer shape by half a joint in X and in Y to get the piece
					// outline, the offsets multiplied by ClipperScalingFactor because the shape
					// was converted to Clipper's scaled integer points; joints 30 and 20 give -15
					// and -10 before scaling.
					offsetPolys = Polygon.OffsetClipper(tempPoly, -JointHorizontal / 2.0 * Polygon.ClipperScalingFactor, -JointVertical / 2.0 * Polygon.ClipperScalingFactor);
				}
				else {
					// Null clears both shapes but leaves Start, Width and Height as they were.
					_outerClipShape = new Polygon();
				}
				// Only the first polygon the offset returns is kept; if it returns none, the inner
				// shape is emptied.
				if(offsetPolys.Count > 0)
					_pieceClipShape = new Polygon(offsetPolys.First());
				else
					_pieceClipShape = new Polygon();
				// Announced once both shapes are set, so listeners read the new areas.
				RaisePropertyChanged(nameof(IsClipped));
				RaisePropertyChanged(nameof(IsCut));
				RaisePropertyChanged(nameof(CutArea));
				RaisePropertyChanged(nameof(PieceArea));
				RaisePropertyChanged(nameof(ClipShape));
			}
		}
		Polygon _pieceClipShape = new Polygon();
		public Polygon PieceClipShape {
			get {
				return _pieceClipShape;
			}
			set {
				if(Equals(_pieceClipShape, value))
					return;
				var offsetPolys = new List<List<IntPoint>>();
				if(value != null) {
					var bounds = value.BoundingBox;
					// Reverses the ClipShape mapping: the inner bounds grow by half a joint on
					// each side, so a 1500 by 750 inner box with joints 30 and 20 gives Width
					// 1530, Height 770 and Start moved by -15 and -10.
					Start = new Point(bounds.Min.X - JointHorizontal / 2.0, bounds.Min.Y - JointVertical / 2.0, bounds.Min.Z);
					Height = bounds.Height + JointVertical;
					Width = bounds.Width + JointHorizontal;
					if(value.Points.Count == 4 && value.IsOrthogonal) {
						_outerClipShape = new Polygon();
						_pieceClipShape = new Polygon();
						RaisePropertyChanged(nameof(IsClipped));
						RaisePropertyChanged(nameof(IsCut));
						RaisePropertyChanged(nameof(ClipShape));
						RaisePropertyChanged(nameof(PieceArea));
						RaisePropertyChanged(nameof(CutArea));
						RaisePropertyChanged(nameof(PieceClipShape));
						return;
					}
					_pieceClipShape = value;
					var tempPoly = _pieceClipShape.ToScaledClipper();
					offsetPolys = Polygon.OffsetClipper(tempPoly, JointHorizontal / 2.0 * Polygon.ClipperScalingFactor, JointVertical / 2.0 * Polygon.ClipperScalingFactor);
				}
				else {
					_pieceClipShape = new Polygon();
				}
				if(offsetPolys.Count > 0)
					_outerClipShape = new Polygon(offsetPolys.First());
				else
					_outerClipShape = new Polygon();
				// Announced once both shapes are set, so listeners read the new clipped state.
				RaisePropertyChanged(nameof(IsClipped));
				RaisePropertyChanged(nameof(IsCut));
				RaisePropertyChanged(nameof(ClipShape));
				RaisePropertyChanged(nameof(PieceArea));
				RaisePropertyChanged(nameof(CutArea));
				RaisePropertyChanged(nameof(PieceClipShape));
			}
		}
		Colour _colour = new Colour();
		[DoNotCheckEquality]
		public Colour Colour {
			get => _colour;
			set {
				if(Equals(_colour, value))
					return;
				_colour = value;
				RaisePropertyChanged(nameof(Colour));
			}
		}
		[DoNotCheckEquality]
		public double DesignPieceArea {
			get {
				// Uses the nominal values whatever the mode: 1500 by 750 gives 1,125,000, whether
				// or not those values include the joints.
				return NominalHeight * NominalWidth;
			}
		}
		[DoNotCheckEquality]
		public double PieceArea {
			get {
				// A clipped piece uses the inner polygon's area; otherwise nominal mode multiplies
				// the joint-free sizes and the other mode the full actual sizes.
				if(IsClipped) {
					return PieceClipShape.GetArea();
				}
				else if(NominalSize)
					return PieceWidth * PieceHeight;
				else
					return Width * Height;
			}
		}
		[DoNotCheckEquality]
		public double CutArea {
			get {
				// Design area minus remaining area, only for cut pieces. In nominal mode with
				// default sizes, Width 1030 gives PieceWidth 1000 and PieceHeight 750, so
				// 1,125,000 - 750,000 = 375,000, provided CutTolerance is below 500.
				return IsCut ? DesignPieceArea - PieceArea : 0;
			}
		}

		[DoNotCheckEquality]
		public double CutLengthX {
			// Same example: 1530 - 1000 = 530, measured between the design size and the joint-free
			// actual size.
			get => IsCutX ? DesignWidth - PieceWidth : 0;
		}
		[DoNotCheckEquality]
		public double CutLengthY {
			get => IsCutY ? DesignHeight - PieceHeight : 0;
		}
		public override string ToString() {
			// Produces text such as "1500+30 x 750+20", the form FromString parses; the mode is
			// not part of it.
			return $"{NominalWidth}+{JointHorizontal} x {NominalHeight}+{JointVertical}";
		}

		public static Piece FromString(DataModel dataModel, string data) {
			if(string.IsNullOrWhiteSpace(data))
				return null;
			// Splits on a lowercase x, then each side on '+'; the spaces left around the numbers
			// are accepted by long.Parse. Any other shape, such as an uppercase X or a missing
			// joint, returns null.
			var parts = data.Split('x');
			if(parts.Length != 2)
				return null;
			var widths = parts.First().Split('+');
			var heights = parts.Last().Split('+');
			if(widths.Length != 2 || heights.Length != 2)
				return null;
			try {
				Piece p = new Piece();
				// The mode comes from the data model, not the text; an exception in this chain or
				// in parsing is caught and returns null.
				p.NominalSize = dataModel.SystemConfiguration.Variables.General.NominalSizes;
				// long.Parse rejects decimals, so a size like 1500.5 makes the whole call return
				// null.
				p.NominalWidth = long.Parse(widths.First());
				p.JointHorizontal = long.Parse(widths.Last());
				p.NominalHeight = long.Parse(heights.First());
				p.JointVertical = long.Parse(heights.Last());
				return p;
			}
			catch {
				return null;
			}
		}
		/// <summary>
		/// Copies only the mode, nominal sizes and joints; Width, Height, Start and clip shapes are
		/// kept, and the piece is untouched when parsing fails.
		/// </summary>
		public bool TryCopyFromString(DataModel dataModel, string data) {
			Piece p = FromString(dataModel, data);
			if(p == null) return false;
			NominalSize = p.NominalSize;
			NominalWidth = p.NominalWidth;
			JointHorizontal = p.JointHorizontal;
			NominalHeight = p.NominalHeight;
			JointVertical = p.JointVertical;
			return true;
		}
	}
}
