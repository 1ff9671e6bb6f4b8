/*
 * Holds the settings and results of a piece layout over one or more facades. Derived classes
 * override the per-facade Calculate overload to turn a scaled Clipper polygon and its definition
 * lines into pieces. Calculate(IList) gathers those pieces across all facades and hands them to
 * SetPieces, which groups them into OptimisedPiece entries. Every count, length and surface figure
 * is computed on demand from OptimisedPieces, and DependsOn attributes tie those properties'
 * change notifications together. GetPartitionPieces is a helper for derived classes: it clips a
 * candidate piece against the facade outline and fits each resulting region to its bounds.
 */
using ClipperLib;
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimeto.faCADes_lib;

[AddINotifyPropertyChangedInterface]
public abstract class AbstractCalculation
{
    public AbstractCalculation()
    {
    }

    /// <summary>
    /// Copies every setting and the piece list of another calculation. The three standard pieces
    /// keep their own objects, because the setters are private, and take other's values through
    /// CopyFromPiece. The OptimisedPiece references themselves are shared with other, so changing a
    /// group through one calculation shows in both.
    /// </summary>
    public AbstractCalculation(AbstractCalculation other)
    {
        Intersect = other.Intersect;
        LengthenPiecesHorizontally = other.LengthenPiecesHorizontally;
        LengthenPiecesVertically = other.LengthenPiecesVertically;
        CutPiecesHorizontally = other.CutPiecesHorizontally;
        CutPiecesVertically = other.CutPiecesVertically;
        CalculationMeasures = other.CalculationMeasures;
        CalculationType = other.CalculationType;
        // These assignments run after CalculationMeasures and the lengthen flags are copied. A
        // true value makes the setter force CalculationMeasures to One and clear the matching
        // lengthen flag, overriding what was copied just before.
        EquidistantDistributionX = other.EquidistantDistributionX;
        EquidistantDistributionY = other.EquidistantDistributionY;
        StandardPiece.CopyFromPiece(other.StandardPiece);
        StandardPiece2.CopyFromPiece(other.StandardPiece2);
        StandardPiece3.CopyFromPiece(other.StandardPiece3);
        SetPieces(other.OptimisedPieces);
    }

    [DependsOn(nameof(IsManual), nameof(IsManualTwoMeasures), nameof(IsManualThreeMeasures))]
    public CalculationType CalculationType { get; set; } = CalculationType.Automatic;

    [DependsOn(nameof(IsManualTwoMeasures), nameof(IsManualThreeMeasures), nameof(UsesMultipleMeasures), nameof(UsesThreeMeasures))]
    public CalculationMeasures CalculationMeasures { get; set; } = CalculationMeasures.One;

    [DependsOn(nameof(CalculationType))]
    public bool IsManual
    {
        get => CalculationType == CalculationType.Manual;
    }

    [DependsOn(nameof(StandardPiece), nameof(DesignLengthX), nameof(DesignLengthY), nameof(TotalPieces1), nameof(TotalWholePieces1))]
    public Piece StandardPiece { get; private set; } = new Piece();

    [DependsOn(nameof(CalculationType), nameof(CalculationMeasures))]
    public bool IsManualTwoMeasures
    {
        // True for both Two and Three measures, so a three-measure manual calculation also reports
        // IsManualTwoMeasures.
        get => CalculationType == CalculationType.Manual && CalculationMeasures != CalculationMeasures.One;
    }

    [DependsOn(nameof(StandardPiece2), nameof(DesignLengthX), nameof(DesignLengthY), nameof(TotalPieces2), nameof(TotalWholePieces2))]
    public Piece StandardPiece2 { get; private set; } = new Piece();

    [DependsOn(nameof(CalculationType), nameof(CalculationMeasures))]
    public bool IsManualThreeMeasures
    {
        get => CalculationType == CalculationType.Manual && CalculationMeasures == CalculationMeasures.Three;
    }

    /// <summary>
    /// Gets a value indicating whether the calculation uses two or three measures.
    /// </summary>
    public bool UsesMultipleMeasures
    {
        get => CalculationMeasures != CalculationMeasures.One;
    }

    /// <summary>
    /// Gets a value indicating whether the calculation exactly three measures.
    /// </summary>
    public bool UsesThreeMeasures
    {
        get => CalculationMeasures == CalculationMeasures.Three;
    }

    public bool EquidistantDistribution
    {
        get { return (EquidistantDistributionX || EquidistantDistributionY); }
    }

    private bool _equidistantDistributionX = false;

    [DependsOn(nameof(EquidistantDistribution), nameof(EquidistantDistributionX))]
    public bool EquidistantDistributionX
    {
        get
        {
            return _equidistantDistributionX;
        }
        set
        {
            // The early return keeps the side effects below from running again when the value does
            // not change.
            if (_equidistantDistributionX == value) return;
            _equidistantDistributionX = value;
            // Turning equidistant distribution on forces a single measure and turns off horizontal
            // lengthening. Turning it off restores neither setting.
            if (_equidistantDistributionX)
            {
                CalculationMeasures = CalculationMeasures.One;
                LengthenPiecesHorizontally = false;
            }
        }
    }

    private bool _equidistantDistributionY = false;

    [DependsOn(nameof(EquidistantDistribution), nameof(EquidistantDistributionY))]
    public bool EquidistantDistributionY
    {
        get
        {
            return _equidistantDistributionY;
        }
        set
        {
            if (_equidistantDistributionY == value) return;
            _equidistantDistributionY = value;
            // Mirrors the X setter, but clears vertical lengthening instead.
            if (_equidistantDistributionY)
            {
                CalculationMeasures = CalculationMeasures.One;
                LengthenPiecesVertically = false;
            }
        }
    }

    [DependsOn(nameof(StandardPiece3), nameof(DesignLengthX), nameof(DesignLengthY), nameof(TotalPieces3), nameof(TotalWholePieces3))]
    public Piece StandardPiece3 { get; private set; } = new Piece();

    /// <summary>
    /// Yields one, two or three pieces according to CalculationMeasures; for example, Two yields
    /// StandardPiece and StandardPiece2. The check runs when the sequence is enumerated, not when
    /// the method is called.
    /// </summary>
    public IEnumerable<Piece> AllStandardPieces()
    {
        yield return StandardPiece;
        if (UsesMultipleMeasures)
            yield return StandardPiece2;
        if (UsesThreeMeasures)
            yield return StandardPiece3;
    }

    public bool LengthenPiecesHorizontally { get; set; } = false;

    public bool LengthenPiecesVertically { get; set; } = false;

    public bool CutPiecesHorizontally { get; set; } = true;
    public bool CutPiecesVertically { get; set; } = true;
    public bool Intersect { get; set; } = true;

    /// <summary>
    /// Counts individual pieces across all groups, whereas TotalWholePieces counts the groups
    /// themselves.
    /// </summary>
    [DependsOn(nameof(SinglePieces))]
    public long TotalPieces { get => SinglePieces.Count(); }

    [DependsOn(nameof(OptimisedPieces), nameof(StandardPiece))]
    public long TotalPieces1 { get => PieceRecount(StandardPiece); }

    [DependsOn(nameof(OptimisedPieces), nameof(StandardPiece2))]
    public long TotalPieces2 { get => PieceRecount(StandardPiece2); }

    [DependsOn(nameof(OptimisedPieces), nameof(StandardPiece3))]
    public long TotalPieces3 { get => PieceRecount(StandardPiece3); }

    [DependsOn(nameof(OptimisedPieces))]
    public long TotalWholePieces { get => OptimisedPieces.Count(); }

    [DependsOn(nameof(OptimisedPieces), nameof(StandardPiece))]
    public long TotalWholePieces1 { get => WholePieceRecount(StandardPiece); }

    [DependsOn(nameof(OptimisedPieces), nameof(StandardPiece2))]
    public long TotalWholePieces2 { get => WholePieceRecount(StandardPiece2); }

    [DependsOn(nameof(OptimisedPieces), nameof(StandardPiece3))]
    public long TotalWholePieces3 { get => WholePieceRecount(StandardPiece3); }

    [DependsOn(nameof(OptimisedPieces), nameof(StandardPiece), nameof(StandardPiece2), nameof(StandardPiece3), nameof(TotalPieces1), nameof(TotalPieces2), nameof(TotalPieces3))]
    public double DesignLengthX
    {
        // Sums count times width over all three standard pieces, whatever CalculationMeasures is.
        // For example, 4 pieces of width 50 and 2 of width 30 give 260. Counts are matched by
        // size, so two standard pieces of equal size both count the same pieces.
        get => TotalPieces1 * StandardPiece.DesignWidth + TotalPieces2 * StandardPiece2.DesignWidth + TotalPieces3 * StandardPiece3.DesignWidth;
    }

    [DependsOn(nameof(OptimisedPieces), nameof(StandardPiece), nameof(StandardPiece2), nameof(StandardPiece3), nameof(TotalPieces1), nameof(TotalPieces2), nameof(TotalPieces3))]
    public double DesignLengthY
    {
        get => TotalPieces1 * StandardPiece.DesignHeight + TotalPieces2 * StandardPiece2.DesignHeight + TotalPieces3 * StandardPiece3.DesignHeight;
    }

    [DependsOn(nameof(SinglePieces))]
    public long CutPiecesX { get => SinglePieces.Where(piece => piece.IsCutX).Count(); }

    [DependsOn(nameof(SinglePieces))]
    public long LongPiecesX { get => SinglePieces.Where(piece => piece.IsLengthenedX).Count(); }

    [DependsOn(nameof(SinglePieces))]
    public long CutPiecesY { get => SinglePieces.Where(piece => piece.IsCutY).Count(); }

    [DependsOn(nameof(SinglePieces))]
    public long SpecialPieces { get => SinglePieces.Where(piece => piece.IsClipped).Count(); }

    [DependsOn(nameof(SinglePieces))]
    public double ExtraLengthX { get => SinglePieces.Sum(piece => piece.ExtraLengthX); }

    [DependsOn(nameof(OptimisedPieces))]
    public double DesignSurface
    {
        // Adds the design area of each group's first piece only, then divides by 10000 and by 100.
        // For example, a sum of 2,000,000 gives 2.
        get => OptimisedPieces.Sum(piece => piece.Piece1.DesignPieceArea) / 10000F / 100F;
    }

    [DependsOn(nameof(OptimisedPieces))]
    public double CutSurface
    {
        get => OptimisedPieces.Sum(piece => piece.CutArea) / 10000F / 100F;
    }

    [DependsOn(nameof(CutSurface), nameof(DesignSurface))]
    public double CutSurfacePercentage
    {
        // Multiplies the cut-to-design ratio by 10000 before Utils.d2i and divides the result by
        // 100d, giving a percentage. For example, a cut surface of 0.5 over 2 gives 2500 before
        // d2i. A zero design surface returns 0 instead of dividing.
        get => (DesignSurface > 0) ? Utils.d2i(CutSurface * 10000 / (DesignSurface)) / 100d : 0;
    }

    /// <summary>
    /// Removes calculated pieces but keeps calculation parameters.
    /// </summary>
    public void ClearPieces()
    {
        OptimisedPieces.Clear();
    }

    /// <summary>
    /// Sets calculated pieces without recalculation.
    /// </summary>
    public void SetPieces(IEnumerable<OptimisedPiece> inPieces)
    {
        ClearPieces();
        OptimisedPieces.AddRange(inPieces);
    }

    /// <summary>
    /// Sets calculated pieces without recalculation.
    /// </summary>
    public void SetPieces(IEnumerable<Piece> inPieces, bool isOptimised = false)
    {
        // Both branches start from an empty list, so any earlier result is replaced.
        ClearPieces();
        // When isOptimised is true, every piece becomes its own group with no packing.
        if (isOptimised)
        {
            OptimisedPieces.AddRange(inPieces.Select(p => new OptimisedPiece(p)));
        }
        else
        {
            // Add lengthened pieces first since they have dedicated lengthening lines, while the remaining pieces can be fitted into piece partitions perpendicular to their lengthening lines.
            OptimisedPieces.AddRange(inPieces.Where(p => p.IsLengthened).Select(p => new OptimisedPiece(p)));

            // Optimise packing by filling the biggest unfitted pieces first and inserting pieces into gaps that have the least amount of space left.
            var unfittedPieces = new Queue<Piece>(inPieces.Where(p => !p.IsLengthened).OrderByDescending(p => p.PieceArea));
            // Holds the groups still offered as gaps. It is kept apart from OptimisedPieces so
            // that full groups can drop out of the search while staying in the result.
            var alreadyFittedPieces = new List<OptimisedPiece>();
            // The cache is keyed by the Piece. A value computed once is reused for every later
            // candidate tested against that group.
            var _cachedCutAreas = new Dictionary<Piece, double>();
            double cutArea(Piece cutPiece)
            {
                // Calculating cut area of pieces every time a piece is tested against the fitment is slow, so use a cache Dictionary to store calculated areas.
                if (!_cachedCutAreas.ContainsKey(cutPiece))
                {
                    _cachedCutAreas.Add(cutPiece, cutPiece.CutArea);
                }
                return _cachedCutAreas[cutPiece];
            }
            // Pieces arrive largest area first. For example, with areas 6, 4 and 1, the 6 opens a
            // group. The 4 joins that group if CanFitPiece allows it, and otherwise opens its own.
            while (unfittedPieces.Count > 0)
            {
                var curPiece = unfittedPieces.Dequeue();
                // Among the groups that can take the piece, picks the one whose first piece has
                // the smallest cut area. The result is null when no group fits or none exist yet.
                var bestFittingGap = alreadyFittedPieces.Where(p => p.CanFitPiece(curPiece)).OrderBy(p => cutArea(p.Piece1)).FirstOrDefault();
                if (bestFittingGap == null)
                {
                    var newPiece = new OptimisedPiece(curPiece);
                    OptimisedPieces.Add(newPiece);
                    alreadyFittedPieces.Add(newPiece);
                }
                else
                {
                    // Once a group holds three or more pieces, the check below drops it from the
                    // gap search. It still stays in OptimisedPieces.
                    bestFittingGap.AddPiece(curPiece);
                    // If the refitted piece holds more than two pieces, stop offering it as a gap for the remaining pieces.
                    if (bestFittingGap.SinglePieces.Count() > 2)
                        alreadyFittedPieces.Remove(bestFittingGap);
                }
            }
        }
    }

    /// <summary>
    /// Each entry groups one or more single pieces, and its Piece1 serves as the size key for the
    /// recounts below.
    /// </summary>
    [DependsOn(nameof(SinglePieces), nameof(DesignLengthX), nameof(DesignLengthY), nameof(TotalPieces1), nameof(TotalPieces2), nameof(TotalPieces3), nameof(TotalWholePieces), nameof(TotalWholePieces1), nameof(TotalWholePieces2), nameof(TotalWholePieces3), nameof(DesignSurface), nameof(CutSurfacePercentage), nameof(CutSurface), nameof(TotalPieces), nameof(CutPiecesX), nameof(LongPiecesX), nameof(CutPiecesY), nameof(SpecialPieces), nameof(ExtraLengthX))]
    internal List<OptimisedPiece> OptimisedPieces { get; set; } = new List<OptimisedPiece>(); // Try to avoid using it outside of derived classes - use SinglePieces instead.

    public long PieceRecount(Piece referencePiece)
    {
        // Matches groups whose first piece has the reference's design height and width under
        // Utils.AreEqual, then counts all pieces in those groups. For example, matching groups
        // holding 1 and 3 pieces give 4, while WholePieceRecount gives 2.
        var piecesOfEqualSize = OptimisedPieces.Where(piece => Utils.AreEqual(piece.Piece1.DesignHeight, referencePiece.DesignHeight) && Utils.AreEqual(piece.Piece1.DesignWidth, referencePiece.DesignWidth));
        return piecesOfEqualSize.Sum(p => p.SinglePieces.Count());
    }

    public long WholePieceRecount(Piece referencePiece)
    {
        var piecesOfEqualSize = OptimisedPieces.Where(piece => Utils.AreEqual(piece.Piece1.DesignHeight, referencePiece.DesignHeight) && Utils.AreEqual(piece.Piece1.DesignWidth, referencePiece.DesignWidth));
        return piecesOfEqualSize.LongCount();
    }

    /// <summary>
    /// Flattens all groups lazily, so each statistic that reads it enumerates OptimisedPieces
    /// again.
    /// </summary>
    public IEnumerable<Piece> SinglePieces { get => OptimisedPieces.SelectMany(p => p.SinglePieces); }

    internal virtual IEnumerable<Piece> Calculate(AbstractFacade facade)
    {
        // Converts the facade to scaled Clipper paths and dispatches to the virtual overload that
        // derived classes implement.
        return Calculate(facade.ToScaledClipper(), facade.DefinitionLines);
    }

    public virtual void Calculate(IList<AbstractFacade> facades)
    {
        // ToList runs each facade's calculation once. SetPieces enumerates its input several
        // times, and a lazy sequence would recalculate on every pass.
        var pieces = facades.SelectMany(facade => Calculate(facade)).ToList();
        SetPieces(pieces); // Does not always optimize packing; uses greedy approach.
    }

    internal virtual IEnumerable<Piece> Calculate(List<List<IntPoint>> polyFacade, IEnumerable<DefinitionLine> definitionLines)
    {
        // The base version yields no pieces, so without an override Calculate leaves the
        // calculation empty.
        return new List<Piece>();
    }

    internal IEnumerable<Piece> GetPartitionPieces(List<List<IntPoint>> polyFacade, Piece piece)
    {
        var partitions = new List<Piece>();
        // When Intersect is false, the piece is returned unchanged as the only partition.
        if (Intersect) // Intersects pieces with facade contour.
        {
            var cl = new Clipper();
            // The facade paths are the subject and the piece contour is the clip, so the
            // intersection keeps the parts of the piece that lie on the facade.
            cl.AddPaths(polyFacade, PolyType.ptSubject, true);
            cl.AddPath(piece.Contour.ToScaledClipper(), PolyType.ptClip, true);

            var solution = new List<List<IntPoint>>();
            cl.Execute(ClipType.ctIntersection, solution);

            // Keeps only the polygons for which Clipper.Orientation is true, which drops the hole
            // paths of the intersection. If nothing overlaps, an empty list is returned.
            var filteredSolution = solution.Where(poly => Clipper.Orientation(poly)).ToList();
            if (filteredSolution.Count() == 0)
                return partitions;
            // Offsets each region by minus half the horizontal and vertical joint, scaled into
            // Clipper units. One region may yield several polygons or none.
            filteredSolution = filteredSolution.SelectMany(poly => Polygon.OffsetInOutClipper(poly, -Polygon.ClipperScalingFactor * piece.JointHorizontal / 2, -Polygon.ClipperScalingFactor * piece.JointVertical / 2)).ToList();

            foreach (var pol in filteredSolution)
            {
                var bounds = Clipper.GetBounds(new List<List<IntPoint>>() { pol });
                // The bounds are in Clipper units and are unscaled before use. The left and top
                // edges set the start, and the spans set width and height.
                piece.Start = new Point(Polygon.UnscaleClipperDistance(bounds.left), Polygon.UnscaleClipperDistance(bounds.top));
                piece.Width = Polygon.UnscaleClipperDistance(bounds.right - bounds.left);
                piece.Height = Polygon.UnscaleClipperDistance(bounds.bottom - bounds.top);
                // Compares the bounding-box area, scaled back by the factor squared, with the
                // polygon's area. A difference above 10 square Clipper units marks a
                // non-rectangular region, such as an L shape, whose outline is then kept as
                // ClipShape.
                if (Math.Abs(piece.Height * piece.Width * Polygon.ClipperScalingFactor * Polygon.ClipperScalingFactor - Clipper.Area(pol)) > 10)
                {
                    piece.ClipShape = new Polygon(pol);
                }
                else
                {
                    piece.ClipShape = null;
                }
                // The current object is added and a copy becomes the template for the next region,
                // so every entry is a distinct object. The caller's piece is the first entry and
                // is changed in place.
                partitions.Add(piece);
                piece = new Piece(piece);
            }
        }
        else // No intersection with facade contour.
        {
            partitions.Add(piece);
        }
        return partitions;
    }
}
