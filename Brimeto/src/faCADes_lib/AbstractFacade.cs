/*
 * Stores a facade's geometry (outer contour, holes, slab lines, structure contour lines, profile
 * cutting lines), its definition lines and its drawing settings, and raises a property
 * notification when one of these is replaced. From that data it derives completed definition
 * lines, integer Clipper polygons, sheet counts and piece recounts. DesignStructure drives the
 * structure design: it takes runs from the subclass's GetStructureRuns, flips Y when the support
 * style is not traction, picks a fixation for each vertical run from slab and limit crossings,
 * then adds horizontal profiles, supports, clamps and flips the results back. Jambs and lintels
 * are built per orthogonal hole, and JambSettings reads and writes their widths as text.
 */
using ClipperLib;
using System.Collections.ObjectModel;
using static Brimeto.faCADes_lib.SystemVariables;
using static Brimeto.faCADes_lib.Utils;

namespace Brimeto.faCADes_lib
{
    public abstract class AbstractFacade : SimpleFacade
    {
        /// <summary>
        /// Subclasses supply the vertical and horizontal runs; DesignStructure calls this first and
        /// works on the returned container, which FlipY may replace run lists in.
        /// </summary>
        public abstract StructureRunDataContainer GetStructureRuns(DataModel dataModel);

        Polygon _contour = new Polygon();
        /// <summary>
        /// The setter also raises DraftCount, because DraftCount is computed from the contour's
        /// bounding box; assigning a value that Equals the current one raises nothing.
        /// </summary>
        public Polygon Contour
        {
            get { return _contour; }
            set
            {
                if (Equals(_contour, value))
                    return;
                _contour = value;
                OnPropertyChanged(Property.DraftCount);
                OnPropertyChanged(Property.Contour);
            }
        }

        ObservableCollection<Polygon> _holes = new ObservableCollection<Polygon>();
        /// <summary>
        /// The setter is private, so callers change holes through the collection itself; those
        /// edits raise collection events, not a Holes property notification.
        /// </summary>
        public ObservableCollection<Polygon> Holes
        {
            get { return _holes; }
            private set
            {
                if (Equals(_holes, value))
                    return;
                _holes = value;
                OnPropertyChanged(Property.Holes);
            }
        }

        ObservableCollection<DefinitionLine> _definitionLines = new ObservableCollection<DefinitionLine>();
        public ObservableCollection<DefinitionLine> DefinitionLines
        {
            get { return _definitionLines; }
            private set
            {
                if (Equals(_definitionLines, value))
                    return;
                _definitionLines = value;
                OnPropertyChanged(Property.DefinitionLines);
            }
        }
        /// <summary>
        /// Refills the existing collection instead of replacing it, so anything bound to
        /// DefinitionLines keeps the same instance and sees a Clear followed by one Add per line.
        /// </summary>
        public void SetDefinitionLines(IEnumerable<DefinitionLine> definitionLines)
        {
            DefinitionLines.Clear();
            foreach (DefinitionLine dl in definitionLines)
                DefinitionLines.Add(dl);
        }

        ObservableCollection<Polygon> _slabLines = new ObservableCollection<Polygon>();
        public ObservableCollection<Polygon> SlabLines
        {
            get { return _slabLines; }
            private set
            {
                if (Equals(_slabLines, value))
                    return;
                _slabLines = value;
                OnPropertyChanged(Property.SlabLines);
            }
        }

        ObservableCollection<Polygon> _structureContourLines = new ObservableCollection<Polygon>();
        public ObservableCollection<Polygon> StructureContourLines
        {
            get { return _structureContourLines; }
            private set
            {
                if (Equals(_structureContourLines, value))
                    return;
                _structureContourLines = value;
                OnPropertyChanged(Property.StructureContourLines);
            }
        }

        ObservableCollection<Polygon> _profileCuttingLines = new ObservableCollection<Polygon>();
        public ObservableCollection<Polygon> ProfileCuttingLines
        {
            get { return _profileCuttingLines; }
            private set
            {
                if (Equals(_profileCuttingLines, value))
                    return;
                _profileCuttingLines = value;
                OnPropertyChanged(Property.ProfileCuttingLines);
            }
        }

        List<VerticalStructureDefinition> _verticalStructure = new List<VerticalStructureDefinition>();
        /// <summary>
        /// Plain list with no change events; DesignStructure clears and refills it, and
        /// FlipBackStructure replaces its contents with flipped copies.
        /// </summary>
        public List<VerticalStructureDefinition> VerticalStructure
        {
            get { return _verticalStructure; }
            private set
            {
                if (Equals(_verticalStructure, value))
                    return;
                _verticalStructure = value;
                OnPropertyChanged(Property.VerticalStructure);
            }
        }

        List<HorizontalStructureDefinition> _horizontalStructure = new List<HorizontalStructureDefinition>();
        /// <summary>
        /// Also refilled in place by FlipBackStructure; DesignStructure does not clear it.
        /// </summary>
        public List<HorizontalStructureDefinition> HorizontalStructure
        {
            get { return _horizontalStructure; }
            private set
            {
                if (Equals(_horizontalStructure, value))
                    return;
                _horizontalStructure = value;
                OnPropertyChanged(Property.HorizontalStructure);
            }
        }

        /// <summary>
        /// Rebuilds StructureProfileRecount as profile type to (length to count). For example, type
        /// A profiles of lengths 1200, 900 and 1200 give A -&gt; {900: 1, 1200: 2}. Types and
        /// lengths are added in ascending order, and each type key appears once because it comes
        /// from GroupBy.
        /// </summary>
        public void UpdateStructureSimpleRecount()
        {
            StructureProfileRecount.Clear();
            foreach (IGrouping<ProfileCutType, ProfileRecountItem> g in StructureProfiles
                .OrderBy(p => p.ProfileType)
                .GroupBy(p => p.ProfileType))
            {
                StructureProfileRecount.Add(g.Key, g
                    .Select(p => p.Length)
                    .OrderBy(l => l)
                    .GroupBy(l => l)
                    .ToDictionary(i => i.Key, i => (long)i.Count()));
            }
        }

        /// <summary>
        /// Recomputed on every get: pieces are sorted by height, width and colour name, then
        /// grouped by that same triple, so each group is one distinct piece size and colour with
        /// its members.
        /// </summary>
        public List<IGrouping<Tuple<double, double, string>, Piece>> CeramicPiecesRecount
        {
            get
            {
                IOrderedEnumerable<Piece> orderedpieces = Pieces
                    .OrderBy(x => x.DesignPieceHeight)
                    .ThenBy(x => x.DesignPieceWidth)
                    .ThenBy(x => x.Colour.Name);
                return orderedpieces
                    .GroupBy(x => new Tuple<double, double, string>(x.DesignPieceHeight, x.DesignPieceWidth, x.Colour.Name))
                    .ToList();
            }
        }

        /// <summary>
        /// Gathers the contour's and every hole's candidate lines into one set, with duplicates
        /// collapsed by DefinitionLine equality. It then completes them through
        /// CleanupDefinitionLines while keeping CUT lines that coincide with START lines.
        /// </summary>
        public HashSet<DefinitionLine> CandidateDefinitionLines()
        {
            HashSet<DefinitionLine> dls = new HashSet<DefinitionLine>();
            dls.UnionWith(Contour.CandidateDefinitionLines());
            dls.UnionWith(Holes.SelectMany((hole) => { return hole.CandidateDefinitionLines(); }));
            return CleanupDefinitionLines(dls, false);
        }

        /// <summary>
        /// Works on a copy, so the caller's set is left unchanged. It filters lines in three
        /// passes, then makes sure every bounding-box edge has a line of its orientation.
        /// </summary>
        public HashSet<DefinitionLine> CleanupDefinitionLines(HashSet<DefinitionLine> dls, bool removeRedundantCutLines = true)
        {
            HashSet<DefinitionLine> cleanupDls = new HashSet<DefinitionLine>(dls);
            BoundingBox boundingBox = Contour.BoundingBox;
            // Drops every line that does not match this facade.
            cleanupDls.RemoveWhere((dl) => { return !dl.MatchesFacade(this); });
            // Drops START lines at a bounding-box edge that point outward: a horizontal line at
            // min Y going DOWN or at max Y going UP, and a vertical line at min X going LEFT or at
            // max X going RIGHT. Positions are compared with the tolerant AreEqual.
            cleanupDls.RemoveWhere((dl) =>
            {
                return dl.LineType == LineType.START && ((dl.Orientation == Orientation.HORIZONTAL && ((dl.Direction == Direction.DOWN && AreEqual(dl.Position, boundingBox.Min.Y)) || (dl.Direction == Direction.UP && AreEqual(dl.Position, boundingBox.Max.Y)))) || (dl.Orientation == Orientation.VERTICAL && ((dl.Direction == Direction.LEFT && AreEqual(dl.Position, boundingBox.Min.X)) || (dl.Direction == Direction.RIGHT && AreEqual(dl.Position, boundingBox.Max.X)))));
            });
            // When two lines share orientation and position, the START line is kept and the CUT
            // line is removed.
            if (removeRedundantCutLines)
                cleanupDls.RemoveWhere((dl) => { return dl.LineType == LineType.CUT && cleanupDls.Where((odl) => odl.LineType == LineType.START && odl.Orientation == dl.Orientation && AreEqual(odl.Position, dl.Position)).Count() > 0; });
            // Fills missing edges. With a bounding box of X 0..10000 and Y 0..3000 and only a
            // vertical line at 5000, this adds a START going UP at Y 0, a CUT at Y 3000, and
            // vertical CUTs going RIGHT at X 0 and X 10000. Only the bottom edge gets a START
            // line.
            if (cleanupDls.Where((dl) => { return dl.Orientation == Orientation.HORIZONTAL && AreEqual(dl.Position, boundingBox.Min.Y); }).Count() == 0)
            {
                cleanupDls.Add(new DefinitionLine
                {
                    LineType = LineType.START,
                    Orientation = Orientation.HORIZONTAL,
                    Direction = Direction.UP,
                    Position = boundingBox.Min.Y,
                });
            }
            if (cleanupDls.Where((dl) => { return dl.Orientation == Orientation.HORIZONTAL && AreEqual(dl.Position, boundingBox.Max.Y); }).Count() == 0)
            {
                cleanupDls.Add(new DefinitionLine
                {
                    LineType = LineType.CUT,
                    Orientation = Orientation.HORIZONTAL,
                    Direction = Direction.UP,
                    Position = boundingBox.Max.Y,
                });
            }
            if (cleanupDls.Where((dl) => { return dl.Orientation == Orientation.VERTICAL && AreEqual(dl.Position, boundingBox.Min.X); }).Count() == 0)
            {
                cleanupDls.Add(new DefinitionLine
                {
                    LineType = LineType.CUT,
                    Orientation = Orientation.VERTICAL,
                    Direction = Direction.RIGHT,
                    Position = boundingBox.Min.X,
                });
            }
            if (cleanupDls.Where((dl) => { return dl.Orientation == Orientation.VERTICAL && AreEqual(dl.Position, boundingBox.Max.X); }).Count() == 0)
            {
                cleanupDls.Add(new DefinitionLine
                {
                    LineType = LineType.CUT,
                    Orientation = Orientation.VERTICAL,
                    Direction = Direction.RIGHT,
                    Position = boundingBox.Max.X,
                });
            }
            // Returns copies made with the copy constructor, so editing the returned lines does
            // not change the objects held in the input set.
            return new HashSet<DefinitionLine>(cleanupDls.Select((dl) => { return new DefinitionLine(dl); }));
        }

        /// <summary>
        /// Produces the facade's solid area as integer Clipper paths. With no offset, holes are
        /// subtracted from the contour. With a positive offset, the dilated contour and shrunk,
        /// reversed holes are all subjects: the reversed holes wind opposite to the contour, so
        /// non-zero filling leaves them empty. A zero or negative offset takes the no-offset
        /// branch.
        /// </summary>
        public List<List<IntPoint>> ToScaledClipper(long contourOffset = 0)
        {
            Clipper c = new Clipper();
            if (contourOffset > 0)
                c.AddPaths(ScaledClipperContourWithOffset(contourOffset), PolyType.ptSubject, true);
            else
            {
                c.AddPath(Contour.ToScaledClipper(), PolyType.ptSubject, true);
                c.AddPaths(Holes.Select((hole) => { return hole.ToScaledClipper(); }).ToList(), PolyType.ptClip, true);
            }
            List<List<IntPoint>> solution = [];
            // A difference with no clip paths in the offset branch just resolves the subject paths
            // under non-zero filling.
            c.Execute(ClipType.ctDifference, solution, PolyFillType.pftNonZero);
            return solution;
        }


        /// <summary>
        /// The offset is given in drawing units and multiplied by Polygon.ClipperScalingFactor, so
        /// the value 1 means one unscaled unit. The contour grows outward with square corners, and
        /// each hole shrinks by the same amount, so the solid area grows on both sides. A hole
        /// narrower than twice the offset collapses and yields no path.
        /// </summary>
        internal List<List<IntPoint>> ScaledClipperContourWithOffset(long unscaledOffset = 1, bool holes = true)
        {
            ClipperOffset co = new ClipperOffset();
            long offset = Polygon.ClipperScalingFactor * unscaledOffset;
            co.AddPath(Contour.ToScaledClipper(), JoinType.jtSquare, EndType.etClosedPolygon);
            List<List<IntPoint>> solution = [];
            co.Execute(ref solution, offset);
            if (holes)
            {
                co = new ClipperOffset();
                List<List<IntPoint>> negativesolution = [];
                co.AddPaths(Holes.Select((hole) => { return hole.ToScaledClipper(); }).ToList(), JoinType.jtSquare, EndType.etClosedPolygon);
                co.Execute(ref negativesolution, -offset);
                // Reversing the shrunk holes gives them the opposite winding, which
                // ToScaledClipper's non-zero fill reads as empty space.
                foreach (List<IntPoint> ip in negativesolution) ip.Reverse();
                solution.AddRange(negativesolution);
            }
            return solution;
        }

        /// <summary>
        /// Grows each structure contour line by the scaled offset as a closed polygon, with no
        /// holes subtracted.
        /// </summary>
        internal List<List<IntPoint>> ScaledClipperStructureContourWithOffset(long unscaledOffset = 1)
        {
            ClipperOffset co = new ClipperOffset();
            long offset = Polygon.ClipperScalingFactor * unscaledOffset;
            foreach (List<IntPoint> c in StructureContourLines.Select((pl) => pl.ToScaledClipper())) co.AddPath(c, JoinType.jtSquare, EndType.etClosedPolygon);
            List<List<IntPoint>> solution = [];
            co.Execute(ref solution, offset);
            return solution;
        }

        /// <summary>
        /// Changing paper size, orientation or scale also raises DraftCount, because the sheet
        /// count depends on all three.
        /// </summary>
        PaperSize _paperSize = PaperSize.StandardPapers[2];
        public PaperSize PaperSize
        {
            get { return _paperSize; }
            set
            {
                if (Equals(_paperSize, value))
                    return;
                _paperSize = value;
                OnPropertyChanged(Property.DraftCount);
                OnPropertyChanged(Property.PaperSize);
            }
        }
        PaperOrientation _paperOrientation = PaperOrientation.Landscape;
        public PaperOrientation PaperOrientation
        {
            get { return _paperOrientation; }
            set
            {
                if (Equals(_paperOrientation, value))
                    return;
                _paperOrientation = value;
                OnPropertyChanged(Property.DraftCount);
                OnPropertyChanged(Property.PaperOrientation);
            }
        }
        DraftScale _scale = Draft.StandardScales[0];
        public DraftScale Scale
        {
            get { return _scale; }
            set
            {
                if (Equals(_scale, value))
                    return;
                _scale = value;
                OnPropertyChanged(Property.DraftCount);
                OnPropertyChanged(Property.Scale);
            }
        }
        /// <summary>
        /// Sets landscape when the bounding box is at least as wide as it is tall, otherwise
        /// portrait. It then tries A3, A2 and A1 in that order and, for each, the standard scales
        /// in list order, stopping at the first pair whose scaled width and height fit the drawing
        /// area. If nothing fits, paper size and scale stay as they were, but the orientation has
        /// already changed.
        /// </summary>
        public void ResetGeometricDefaults()
        {
            BoundingBox bBox = Contour.BoundingBox;
            PaperOrientation = IsGTE(bBox.Width, bBox.Height) ? PaperOrientation.Landscape : PaperOrientation.Portrait;
            // First throws if StandardPapers has no entry with that exact name.
            PaperSize A3 = PaperSize.StandardPapers.Where(p => p.Name == "A3").First();
            PaperSize A2 = PaperSize.StandardPapers.Where(p => p.Name == "A2").First();
            PaperSize A1 = PaperSize.StandardPapers.Where(p => p.Name == "A1").First();
            bool success = false;
            foreach (PaperSize ps in new[] { A3, A2, A1 })
            {
                foreach (DraftScale scale in Draft.StandardScales.AsEnumerable())
                {
                    if (IsLTE(bBox.Width * scale.Value, ps.DrawingWidth(PaperOrientation)) && IsLTE(bBox.Height * scale.Value, ps.DrawingHeight(PaperOrientation)))
                    {
                        PaperSize = ps;
                        Scale = scale;
                        success = true;
                        // The break only leaves the scale loop; the success check below ends the
                        // paper loop.
                        break;
                    }
                }
                if (success)
                    return;
            }
        }

        /// <summary>
        /// Sheets needed to tile the scaled contour: ceil(width·scale / drawing width) ×
        /// ceil(height·scale / drawing height). For example, scaled sizes 500 × 200 on a 380 × 260
        /// drawing area give 2 × 1 = 2. An empty bounding box gives 0.
        /// </summary>
        public int DraftCount
        {
            get
            {
                BoundingBox bBox = Contour.BoundingBox;
                return (int)Math.Ceiling(bBox.Width * Scale.Value / PaperSize.DrawingWidth(PaperOrientation)) * (int)Math.Ceiling(bBox.Height * Scale.Value / PaperSize.DrawingHeight(PaperOrientation));
            }
        }

        /// <summary>
        /// Builds a vertical segment at x spanning the contour's height. It walks every edge of
        /// each line whose box meets that segment and collects ProjectXOnSegment's value for each
        /// edge whose X range contains x; callers use these values as Y positions along the run.
        /// Values the DoubleComparer treats as equal are stored once.
        /// </summary>
        private SortedSet<double> GetXIntersections(double x, IEnumerable<Polygon> lines)
        {
            SortedSet<double> xs = new SortedSet<double>(new DoubleComparer());
            BoundingBox bBox = Contour.BoundingBox;
            Polygon verticalLine = new Polygon();
            verticalLine.Points.Add(new Point(x, bBox.Min.Y));
            verticalLine.Points.Add(new Point(x, bBox.Max.Y));
            foreach (Polygon pl in lines.Where((l) => { return l.BoundingBox.IntersectsWith2D(verticalLine.BoundingBox); }))
            {
                // For a closed polygon the walk starts at the last point, so the closing edge from
                // last to first is checked. For an open line the first pair is the first point
                // with itself, which is skipped as a zero-width edge.
                Point plStart = pl.IsClosed ? pl.Points.Last() : pl.Points.First();
                foreach (Point plEnd in pl.Points)
                {
                    // Edge ends are sorted by X so the range test and the projection do not depend
                    // on the edge's direction.
                    List<Point> plEdge = new Point[] { plStart, plEnd }.OrderBy((p) => p.X).ToList();
                    double minx = plEdge.First().X;
                    double maxx = plEdge.Last().X;
                    // Vertical edges are skipped because they have no single value at x. The
                    // bounds are inclusive, so a vertex hit by two edges can yield the same value
                    // twice, and the sorted set keeps only one.
                    if (!AreEqual(minx, maxx) && IsLTE(minx, x) && IsLTE(x, maxx))
                    {
                        xs.Add(verticalLine.Points.First().ProjectXOnSegment(plEdge.First(), plEdge.Last()));
                    }
                    plStart = plEnd;
                }
            }
            return xs;
        }

        private protected SortedSet<double> GetSlabsAtX(double x)
        {
            return GetXIntersections(x, SlabLines);
        }
        private protected SortedSet<double> GetStructureLimitsAtX(double x)
        {
            return GetXIntersections(x, StructureContourLines);
        }
        /// <summary>
        /// Profile cutting lines count only when the company setting allows them; otherwise the
        /// result is an empty set.
        /// </summary>
        private protected SortedSet<double> GetProfileCuttingsAtX(DataModel dataModel, double x)
        {
            if (dataModel.SystemConfiguration.CompanySettings.SupportsProfileCuttingLines)
                return GetXIntersections(x, ProfileCuttingLines);
            return [];
        }

        /// <summary>
        /// Sums the squared length of each edge, not the square of the total length. For a closed
        /// polygon the first point is paired with the last to include the closing edge; an open
        /// path skips it. A closed square with corners (0,0), (10,0), (10,10), (0,10) gives 4 × 100
        /// = 400.
        /// </summary>
        private protected static long ClipperSquareLength(PolyNode poly)
        {
            long length = 0;
            if (poly.Contour.Count == 0)
                return length;
            IntPoint firstPoint = poly.Contour.First();
            IntPoint previousPoint = firstPoint;
            foreach (IntPoint p in poly.Contour)
            {
                if (p == firstPoint)
                {
                    if (poly.IsOpen)
                        continue;
                    else
                        previousPoint = poly.Contour.Last();
                }
                length += (p.X - previousPoint.X) * (p.X - previousPoint.X) + (p.Y - previousPoint.Y) * (p.Y - previousPoint.Y);
                previousPoint = p;
            }
            return length;
        }


        /// <summary>
        /// Without wind zones, or with an empty floor list, the general maximum support distance is
        /// used. Otherwise the floor is found by stacking floor heights upward from the box bottom,
        /// and the horizontal position picks the left, middle or right distance of that floor.
        /// </summary>
        internal static long MaxSupportSeparation(DataModel dataModel, BoundingBox bbox, IEnumerable<WindStressFloor> windStressFloors, double x, double y)
        {
            bool useWindFloors = dataModel.UseWindZones && windStressFloors.Count() > 0;
            if (!useWindFloors)
                return dataModel.SystemConfiguration.Variables.General.MaxSupportDistance_mm;

            long windFloorHeight = 0;
            double SPy = y - bbox.Min.Y;
            WindStressFloor floor = windStressFloors.First();
            // Heights 3000 and 3000 with y 4500 above the bottom: the first floor ends at 3000,
            // which is below 4500; the second ends at 6000, so the second floor is used. A point
            // above every floor keeps the last floor.
            foreach (WindStressFloor wsf in windStressFloors)
            {
                floor = wsf;
                long nextH = windFloorHeight + wsf.Height_mm;
                if (IsLTE(SPy, nextH))
                    break;
                windFloorHeight = nextH;
            }
            // X as a percentage of box width. With left 20 and middle 60, Xp 25 is not below 20
            // but is at most 80, so the middle distance applies; Xp 85 falls to the right case.
            double Xp = (x - bbox.Min.X) * 100 / bbox.Width;
            if (Xp < dataModel.SystemConfiguration.Variables.General.WindLeftCasePercentageX)
                return floor.LeftCaseMaxDistanceSupport_mm;
            else if (IsLTE(Xp, dataModel.SystemConfiguration.Variables.General.WindLeftCasePercentageX + dataModel.SystemConfiguration.Variables.General.WindMiddleCasePercentageX))
                return floor.MiddleCaseMaxDistanceSupport_mm;
            return floor.RightCaseMaxDistanceSupport_mm;
        }

        /// <summary>
        /// Runs after both AddSupport calls. If they added no accessory, one support is placed at
        /// the end farther from the fixation. With viable range 0..3000 and the fixation at 2800,
        /// it lands at 0 plus MaxBottomDistanceSupportProfileExtreme_mm; a fixation nearer the top
        /// end places it at 3000 minus MaxTopDistanceSupportProfileExtreme_mm.
        /// </summary>
        public virtual void EnsureTwoSupportPoints(DataModel dataModel, VerticalStructureDefinition structure)
        {
            if (structure.Accessories.Count() == 0)
            {
                long supportProfileMaxTopDistance = dataModel.MaxBottomDistanceSupportProfileExtreme_mm;
                long supportProfileMaxBottomDistance = dataModel.MaxTopDistanceSupportProfileExtreme_mm;
                StructurePiece.PieceType accType = GetSupportAccessoryType(structure.StructureRun);
                double position = structure.MinViablePosition + supportProfileMaxTopDistance;
                if (IsLT(Math.Abs(structure.Fixation.Position - structure.MinViablePosition), Math.Abs(structure.MaxViablePosition - structure.Fixation.Position)))
                {
                    position = structure.MaxViablePosition - supportProfileMaxBottomDistance;
                }
                structure.Accessories.Add(new StructurePiece
                {
                    Position = position,
                    Type = accType,
                });
            }
        }

        /// <summary>
        /// Spreads supports evenly from the fixation (startingSupportY) toward one viable end
        /// (endingSupportY). DesignStructure calls it once toward each end.
        /// </summary>
        public virtual void AddSupport(DataModel dataModel, BoundingBox bbox, IEnumerable<WindStressFloor> windStressFloors, VerticalStructureDefinition structure, double startingSupportY, double endingSupportY)
        {
            long supportProfileMaxTopDistance = dataModel.MaxBottomDistanceSupportProfileExtreme_mm;
            long supportProfileMaxBottomDistance = dataModel.MaxTopDistanceSupportProfileExtreme_mm;
            StructurePiece.PieceType accType = GetSupportAccessoryType(structure.StructureRun);
            bool mustAddLastPiece = true;
            double lastPosition = endingSupportY;
            double startingHeight = structure.StructureRun.StartPosition;
            long cornerDistance = supportProfileMaxTopDistance;
            // Going down: the last support sits above the end by the top distance. If fixations
            // are shared at extremes and another structure on the same X has its fixation
            // insertion within the profile gap of that end, the last point is set to the run start
            // and not added, because that fixation already supports it.
            if (IsLT(endingSupportY, startingSupportY))
            {
                bool anchorAtEnd = dataModel.SystemConfiguration.Variables.General.ShareProfileFixationOnExtremes;
                if (anchorAtEnd)
                {
                    List<VerticalStructureDefinition> structureRuns = VerticalStructure.Where(r => AreEqual(r.StructureRun.X, structure.StructureRun.X) && r.Fixation != null && AreEqual(r.Fixation.InsertionPosition, endingSupportY, dataModel.SystemConfiguration.Variables.General.GapBetweenConsecutiveProfiles_mm)).ToList();
                    anchorAtEnd &= structureRuns.Count != 0;
                }
                if (!anchorAtEnd)
                    lastPosition += supportProfileMaxTopDistance;
                else
                {
                    lastPosition = structure.StructureRun.StartPosition;
                    mustAddLastPiece = false;
                }
            }
            else
            {
                lastPosition -= supportProfileMaxBottomDistance;
                startingHeight = structure.StructureRun.EndPosition;
                cornerDistance = supportProfileMaxBottomDistance;
            }
            // The wind-based spacing is read at the run's X and at the fixation height.
            long maxDistance = MaxSupportSeparation(dataModel, bbox, windStressFloors, structure.StructureRun.X, startingSupportY);
            // Supports are added only when the fixation is at least min(1.5·d, d+50) from that run
            // extreme; d 100 gives 150, and d 200 gives 250.
            double cornerDistanceLimit = Math.Min(1.5 * cornerDistance, cornerDistance + 50);
            if (maxDistance > 0 && IsGTE(Math.Abs(startingSupportY - startingHeight), cornerDistanceLimit))
            {
                double originToEndDistance = Math.Abs(lastPosition - startingSupportY);
                // n = ceil(distance / max spacing) equal steps, with the last point exactly on
                // lastPosition. Start 3000, last 200 and spacing 1200 give n 3 and points about
                // 2066.7, 1133.3 and 200. A zero distance gives n 0 and no supports.
                long n = Utils.d2i(Math.Ceiling(originToEndDistance / maxDistance));
                double step = (lastPosition - startingSupportY) / n;
                for (int i = 1; i <= n; ++i)
                {
                    double position = (i == n ? lastPosition : startingSupportY + step * i);
                    // Skips positions already taken by any accessory, using the tolerant AreEqual,
                    // so the second call and earlier horizontal profiles are not duplicated.
                    if (structure.AllAccessories().Any(a => AreEqual(a.Position, position)))
                        continue;
                    if (i == n && !mustAddLastPiece)
                        continue;
                    structure.Accessories.Add(new StructurePiece { Position = position, Type = accType });
                }
            }
        }


        internal void AddClamps(DataModel dataModel, VerticalStructureDefinition structure)
        {
            // With exclusive clamps, a run whose axis is not between pieces but has ceramic on
            // both sides gets no clamps.
            bool usesExclusiveClamps = !dataModel.SystemConfiguration.CompanySettings.SupportsClampsOnReinforcement;
            if (usesExclusiveClamps && !structure.StructureRun.AxisPlacedBetweenPieces && structure.StructureRun.HasCeramicLeft && structure.StructureRun.HasCeramicRight)
                return;
            int profileGap = dataModel.SystemConfiguration.Variables.General.GapBetweenConsecutiveProfiles_mm;
            bool useSharedTopBottomClamps = dataModel.SystemConfiguration.CompanySettings.SupportsSharedVerticallyClamps;
            // This flag is on only when the configuration's full name contains a particular
            // marker; it makes the first and last ceramic edges count as bottom and top extremes,
            // and enables the cut clamp type.
            bool supportCeramicPieceCutHorizontalClamp = dataModel.SystemConfiguration.FullName.Contains("Torladex");
            // Heights of all standard pieces, compared with the DoubleEqualityComparer, used to
            // tell whether the span below a top edge is a whole piece.
            HashSet<double> validHeights = new HashSet<double>(dataModel.Calculation.AllStandardPieces().Select((sp) => { return sp.Height; }), new DoubleEqualityComparer());
            VerticalStructureRun run = structure.StructureRun;
            // Ceramic edges inside the run, widened by one profile gap at each end, so edges just
            // outside Y1 or Y2 still get clamps.
            List<double> ys = run.CeramicEdgePositions.Where((y) => IsLTE(run.Y1 - profileGap, y) && IsLTE(y, run.Y2 + profileGap)).ToList();
            double firstCeramicEdgeY = ys.FirstOrDefault(), lastCeramicEdgeY = ys.LastOrDefault();
            double previousY = run.Y1;

            foreach (double fy in ys)
            {
                List<StructurePiece> clampsPositions = new List<StructurePiece>();
                StructurePiece.PieceType type = StructurePiece.PieceType.FirstClamp;
                long axisOffset = 0;
                // An edge within one gap of Y1 is a bottom extreme and one within a gap of Y2 is a
                // top extreme; when both hold, the top check runs second and wins. Other edges
                // stay FirstClamp.
                if (AreEqual(run.Y1, fy, profileGap) || (supportCeramicPieceCutHorizontalClamp && AreEqual(firstCeramicEdgeY, fy, profileGap)))
                    type = StructurePiece.PieceType.VerticalExtremeBottomClamp;
                if (AreEqual(run.Y2, fy, profileGap) || (supportCeramicPieceCutHorizontalClamp && AreEqual(lastCeramicEdgeY, fy, profileGap)))
                {
                    type = StructurePiece.PieceType.VerticalExtremeTopClamp;
                    if (supportCeramicPieceCutHorizontalClamp && IsLT(previousY, fy))
                    {
                        // If the previous edge is 1000 and this one is 1600, a span of 600 that
                        // matches a standard height keeps the top clamp; a span of 450 that
                        // matches none selects the cut clamp type.
                        bool shorterCeramicPieceAbove = !validHeights.Contains(fy - previousY);
                        if (shorterCeramicPieceAbove)
                            type = StructurePiece.PieceType.VecticalTopCutClamp;
                    }
                }
                // When SupportsSharedVerticallyClamps is on, one clamp of the chosen type is
                // added. Otherwise a VerticalSharedBracket is added, plus a
                // VerticalExtremeTopClamp at the same height unless this is the bottom extreme.
                clampsPositions.Add(new StructurePiece { Position = fy, Type = useSharedTopBottomClamps ? type : StructurePiece.PieceType.VerticalSharedBracket, AxisOffset = axisOffset });
                if (!useSharedTopBottomClamps && type != StructurePiece.PieceType.VerticalExtremeBottomClamp)
                {
                    clampsPositions.Add(new StructurePiece { Position = fy, Type = StructurePiece.PieceType.VerticalExtremeTopClamp, AxisOffset = axisOffset });
                }
                // A middle clamp goes halfway between the previous edge and this one (1000 and
                // 1600 give 1300), only above Y1 and only for axes between pieces. If one side
                // lacks ceramic it becomes the side-specific type; if both lack it, the left type
                // is kept because that assignment comes last.
                bool addMiddleClamps = dataModel.SystemConfiguration.Variables.General.HasMiddleClamps && run.AxisPlacedBetweenPieces && run.Y1 < fy;
                StructurePiece? middleClampPosition = null;
                if (addMiddleClamps)
                {
                    StructurePiece.PieceType mcType = StructurePiece.PieceType.VerticalSharedMiddleClamp;
                    if (!run.HasCeramicLeft) mcType = StructurePiece.PieceType.VerticalRightMiddleClamp;
                    if (!run.HasCeramicRight) mcType = StructurePiece.PieceType.VerticalLeftMiddleClamp;
                    middleClampPosition = new StructurePiece { Position = (previousY + fy) / 2, Type = mcType, AxisOffset = axisOffset };
                }

                // Updated only after the middle clamp position has used the previous value.
                previousY = fy;

                // Only axes placed between pieces get the ±25 split below.
                if (run.AxisPlacedBetweenPieces && type != StructurePiece.PieceType.VerticalHoleClamp)
                {
                    if (!dataModel.SystemConfiguration.Variables.General.CanShareClampsHorizontally)
                    {
                        // Iterating a snapshot is needed because clamps are appended inside the
                        // loop. Each clamp is placed at +25 and a copy at -25 from the axis; both
                        // are added with the rest below.
                        foreach (StructurePiece cl in clampsPositions.ToArray())
                        {
                            cl.AxisOffset = 25;
                            clampsPositions.Add(new StructurePiece(cl) { AxisOffset = -25 });
                        }
                    }
                }
                structure.Accessories.AddRange(clampsPositions);
                // Add middle clamp after top clamps to take into account the alignment in case of cut
                if (middleClampPosition != null)
                {
                    structure.Accessories.Add(middleClampPosition);
                }
            }
        }


        /// <summary>
        /// Adds horizontal profile accessories to the right of a run at each qualifying ceramic
        /// edge. This happens only when horizontal profiles are enabled, the run has at least two
        /// edges and right-side ceramic, and its axis sits at an extreme or at a custom position
        /// with no left ceramic.
        /// </summary>
        internal void AddHorizontalCut(DataModel dataModel, VerticalStructureDefinition structure)
        {
            VerticalStructureRun fullRun = structure.StructureRun;
            if (dataModel.SystemConfiguration.Variables.General.UseHorizontalProfiles && fullRun.CeramicEdgePositions.Count > 1 && fullRun.HasCeramicRight && (fullRun.AxisPlacedAtExtreme || (fullRun.HasCustomAxisPosition && !fullRun.HasCeramicLeft)))
            {
                // Starts from the second edge, so the first edge's span runs between the first and
                // second edges; later spans run from the previous edge to the current one.
                double currentY = fullRun.CeramicEdgePositions.Skip(1).First();
                foreach (double y in fullRun.CeramicEdgePositions)
                {
                    // The run's top edge qualifies only when there is no ceramic at the top right.
                    if (IsLTE(fullRun.Y1, y) && (y < fullRun.Y2 || (AreEqual(y, fullRun.Y2) && !fullRun.HasCeramicTopRight)))
                    {
                        VerticalStructureRun subrun = new VerticalStructureRun { Y1 = Math.Min(currentY, y), Y2 = Math.Max(currentY, y) };
                        // Neighbours are runs to the right whose conditions mirror this run's
                        // (left ceramic, axis at an extreme or custom with no right ceramic) and
                        // whose positions meet the span; the nearest one by X sets the profile's
                        // end.
                        List<VerticalStructureRun> neighbourRunsRight = VerticalStructure
                            .Select(s => s.StructureRun)
                            .Where(r => r.X > fullRun.X && r.HasCeramicLeft && (r.AxisPlacedAtExtreme || (r.HasCustomAxisPosition && !r.HasCeramicRight)) && subrun.PositionsIntersectAlongStripe(r, true))
                            .OrderBy(rrun => rrun.X).ToList();
                        if (neighbourRunsRight.Count < 1)
                        {
                            continue;
                        }
                        // The gap is an int, so the division truncates: a gap of 5 gives 2. With
                        // DesignX 0, neighbour DesignX 1200 and gap 10, the profile starts at 5
                        // and is 1190 long; lengths below MinCutHorizontal_mm are skipped.
                        double profileStartX = fullRun.DesignX + dataModel.SystemConfiguration.Variables.General.GapBetweenConsecutiveProfiles_mm / 2;
                        double profileLength = neighbourRunsRight.First().DesignX - fullRun.DesignX - dataModel.SystemConfiguration.Variables.General.GapBetweenConsecutiveProfiles_mm;
                        if (profileLength < dataModel.SystemConfiguration.Variables.General.MinCutHorizontal_mm)
                        {
                            continue;
                        }
                        structure.Accessories.Add(new StructurePiece
                        {
                            Type = StructurePiece.PieceType.HorizontalProfiles,
                            AxisOffset = profileStartX - fullRun.X,
                            Position = y,
                            Length = profileLength,
                        });
                    }
                    currentY = y;
                }
            }
        }

        /// <summary>
        /// Undoes FlipY: in non-traction mode every vertical and horizontal definition is replaced
        /// by its FlippedY copy, and traction leaves them as they are.
        /// </summary>
        internal void FlipBackStructure(DataModel dataModel)
        {
            if (dataModel.SupportStyle != SupportStyleType.Traction)
            {
                List<VerticalStructureDefinition> values = VerticalStructure.Select(r => r.FlippedY()).ToList();
                VerticalStructure.Clear();
                VerticalStructure.AddRange(values);
                List<HorizontalStructureDefinition> heights = HorizontalStructure.Select(r => r.FlippedY()).ToList();
                HorizontalStructure.Clear();
                HorizontalStructure.AddRange(heights);
            }
        }

        /// <summary>
        /// Rebuilds VerticalStructure from scratch in two passes. The first pass picks a fixation
        /// for each run; the second adds accessories in a fixed order. Horizontal cuts come first,
        /// then supports down and up, which skip occupied positions. The fallback support comes
        /// next, because it requires the accessory list to still be empty, and clamps come last.
        /// </summary>
        public virtual void DesignStructure(DataModel dataModel)
        {
            var structureRuns = GetStructureRuns(dataModel);
            bool traction = dataModel.SupportStyle == SupportStyleType.Traction;
            // In non-traction mode FlipY has replaced the runs with their FlippedY copies, so slab
            // and limit heights are negated to compare with them.
            Func<double, double> flipPosition = (h) => traction ? h : -h;
            long supportProfileMaxBottomDistance = dataModel.MaxTopDistanceSupportProfileExtreme_mm;
            // With shared fixations at extremes, the anchor sits on the slab line itself;
            // otherwise it is set back by the maximum distance.
            long anchorDistance = dataModel.SystemConfiguration.Variables.General.ShareProfileFixationOnExtremes ? 0 : supportProfileMaxBottomDistance;
            StructurePiece.PieceType anchorType = dataModel.SystemConfiguration.Variables.General.ShareProfileFixationOnExtremes ? StructurePiece.PieceType.SharedFixation : StructurePiece.PieceType.Fixation;
            VerticalStructure.Clear();
            List<WindStressFloor> windStressFloors;
            structureRuns.FlipY(dataModel, out windStressFloors);
            foreach (VerticalStructureRun run in structureRuns.VerticalStructureRuns)
            {
                var slabs = GetSlabsAtX(run.X).Select((h) => flipPosition(h));
                var limits = GetStructureLimitsAtX(run.X).Select((h) => flipPosition(h));
                VerticalStructureDefinition structure = new VerticalStructureDefinition { StructureRun = run };
                List<double> auxSlabs = slabs.Where(h => run.Y1 < h && h < run.Y2).OrderBy(h => h).ToList();
                double fixationY = run.Y2;
                List<double> securityLimits = limits.Where(h => IsLTE(run.Y1, h) && IsLTE(h, run.Y2)).OrderBy(h => h).ToList();
                // Contains here is exact double equality, not the tolerant AreEqual. A run ending
                // on a slab at Y2 is fixed there, minus the anchor distance; the both-ends case
                // gives the same result.
                if (slabs.Contains(run.Y1) && slabs.Contains(run.Y2))
                {
                    structure.Fixation = new StructurePiece
                    {
                        Position = fixationY - anchorDistance,
                        Type = anchorType,
                        OnSlab = true
                    };
                }
                else if (slabs.Contains(fixationY))
                {
                    structure.Fixation = new StructurePiece
                    {
                        Position = fixationY - anchorDistance,
                        Type = anchorType,
                        OnSlab = true
                    };
                }
                else if (auxSlabs.Count() > 0)
                {
                    // Uses the highest slab strictly inside the run, moved away from the ends when
                    // it is closer than 1.5 anchor distances. With Y1 0, Y2 3000 and anchor 100, a
                    // slab at 2860 moves to 2900, and one at 120 moves to 100.
                    fixationY = auxSlabs.Last();
                    if (anchorDistance > 0)
                    {
                        if (IsGT(fixationY, run.Y2 - 1.5 * anchorDistance))
                            fixationY = run.Y2 - anchorDistance;
                        else if (IsLT(fixationY, run.Y1 + 1.5 * anchorDistance))
                            fixationY = run.Y1 + anchorDistance;
                    }
                    structure.Fixation = new StructurePiece
                    {
                        Position = fixationY,
                        Type = anchorType,
                        OnSlab = true
                    };
                }
                else
                {
                    List<double> topSlabs = slabs.Where(h => IsGTE(h, run.Y2)).OrderBy(h => h).ToList();
                    List<double> bottomSlabs = slabs.Where(h => IsLTE(h, run.Y1)).OrderByDescending(h => h).ToList();
                    // A wall bracket is used when no slab exists above or below, or when the run
                    // is shorter than min(0.75 × the gap between slabs,
                    // MaxProfileLengthWithoutSlab_mm), or when no structure limit lies between Y2
                    // and the slab above. Otherwise the run is stretched up to that slab and fixed
                    // on it.
                    if (topSlabs.Count == 0 || bottomSlabs.Count == 0 || run.Y2 - run.Y1 < Math.Min((topSlabs.First() - bottomSlabs.First()) * 0.75, dataModel.SystemConfiguration.Variables.General.MaxProfileLengthWithoutSlab_mm) || limits.Count(y => run.Y2 < y && y < topSlabs.First()) == 0)
                    {
                        // The bracket goes at the highest security limit in (Y1, Y2], or at Y2
                        // when there is none, and its insertion point is lowered by the bottom
                        // distance.
                        IEnumerable<double> referenceLimits = securityLimits.Where((h) => run.Y1 < h && IsLTE(h, run.Y2));
                        if (referenceLimits.Count() == 0)
                        {
                            structure.Fixation = new StructurePiece
                            {
                                Position = fixationY,
                                Type = StructurePiece.PieceType.WallBracket,
                            };
                        }
                        else
                        {
                            structure.Fixation = new StructurePiece
                            {
                                Position = referenceLimits.Max(),
                                Type = StructurePiece.PieceType.WallBracket,
                            };
                        }
                        structure.Fixation.InsertionPosition -= supportProfileMaxBottomDistance;
                    }
                    else
                    {
                        run.Y2 = topSlabs.First();
                        fixationY = run.Y2;
                        structure.Fixation = new StructurePiece
                        {
                            Position = fixationY - anchorDistance,
                            Type = anchorType,
                            OnSlab = true
                        };
                    }
                }
                // Reinforced and extended corner runs replace the fixation type with their own
                // support accessory type.
                StructurePiece.PieceType accType = GetSupportAccessoryType(structure.StructureRun);
                if (accType != StructurePiece.PieceType.MobileBracket)
                {
                    structure.Fixation.Type = accType;
                }

                structure.FixStructureLimits(limits);
                VerticalStructure.Add(structure);
            }
            BoundingBox bbox = Contour.BoundingBox;
            foreach (VerticalStructureDefinition structure in VerticalStructure)
            {
                AddHorizontalCut(dataModel, structure);
                AddSupport(dataModel, bbox, windStressFloors, structure, structure.Fixation.InsertionPosition, structure.MinViablePosition);
                AddSupport(dataModel, bbox, windStressFloors, structure, structure.Fixation.InsertionPosition, structure.MaxViablePosition);
                EnsureTwoSupportPoints(dataModel, structure);
                AddClamps(dataModel, structure);
            }
            FlipBackStructure(dataModel);
        }

        /// <summary>
        /// Defaults to MobileBracket; Reinforced corners map to FirstReinforcement and Extended
        /// corners to LProfileSquareProfileHolder. Subclasses may override this.
        /// </summary>
        public virtual StructurePiece.PieceType GetSupportAccessoryType(VerticalStructureRun run)
        {
            StructurePiece.PieceType accType = StructurePiece.PieceType.MobileBracket;
            if (run.CornerSolution == CornerSolutionType.Reinforced)
                accType = StructurePiece.PieceType.FirstReinforcement;
            if (new[] { CornerSolutionType.Extended }.Contains(run.CornerSolution))
                accType = StructurePiece.PieceType.LProfileSquareProfileHolder;
            return accType;
        }

        public class StructureRunDataContainer
        {
            public List<VerticalStructureRun> VerticalStructureRuns { get; set; } = [];
            public List<HorizontalStructureRun> HorizontalStructureRuns { get; set; } = [];

            /// <summary>
            /// Copies the configured wind floors, so reversing them does not touch the
            /// configuration. Traction reverses only the floor order. Other styles flip every run
            /// and keep the floors in order, and MaxSupportSeparation stacks them upward from the
            /// box bottom.
            /// </summary>
            internal void FlipY(DataModel dataModel, out List<WindStressFloor> windStressFloors)
            {
                bool traction = dataModel.SupportStyle == SupportStyleType.Traction;
                windStressFloors = new List<WindStressFloor>(dataModel.SystemConfiguration.Variables.General.WindStressFloors);
                if (traction)
                {
                    windStressFloors.Reverse();
                }
                else
                {
                    VerticalStructureRuns = VerticalStructureRuns.Select(r => r.FlippedY()).ToList();
                    HorizontalStructureRuns = HorizontalStructureRuns.Select(r => r.FlippedY()).ToList();
                }
            }
        }

        ObservableCollection<SimpleFacade> _jambs = new ObservableCollection<SimpleFacade>();
        public ObservableCollection<SimpleFacade> Jambs
        {
            get { return _jambs; }
            private set
            {
                if (Equals(_jambs, value))
                    return;
                _jambs = value;
                OnPropertyChanged(Property.Jambs);
            }
        }
        ObservableCollection<SimpleFacade> _lintels = new ObservableCollection<SimpleFacade>();
        public ObservableCollection<SimpleFacade> Lintels
        {
            get { return _lintels; }
            private set
            {
                if (Equals(_lintels, value))
                    return;
                _lintels = value;
                OnPropertyChanged(Property.Lintels);
            }
        }
        /// <summary>
        /// Both lists are cleared first, so with jambs off they stay empty. Holes with fewer than
        /// four points or non-orthogonal edges are skipped.
        /// </summary>
        public void SetJambs(DataModel dataModel)
        {
            Jambs.Clear();
            Lintels.Clear();
            if (!UseJambs)
                return;
            int holeIdx = 0;
            foreach (Polygon hole in Holes)
            {
                if (hole.Points.Count < 4 || !hole.IsOrthogonal)
                    continue;
                // Each accepted hole gets a left and a right jamb and a top lintel, sharing a
                // 1-based index that counts only accepted holes: holes [triangle, rectangle,
                // rectangle] get 1 and 2.
                Jambs.Add(new HoleCovering(dataModel, this, hole, HoleCovering.PositionType.LEFT, ++holeIdx));
                Jambs.Add(new HoleCovering(dataModel, this, hole, HoleCovering.PositionType.RIGHT, holeIdx));
                Lintels.Add(new HoleCovering(dataModel, this, hole, HoleCovering.PositionType.TOP, holeIdx));
            }
        }
        /// <summary>
        /// Reads as "J: initial + extra" when jambs are on and as an empty string when they are
        /// off.
        /// </summary>
        public string JambSettings
        {
            get
            {
                if (UseJambs)
                    return $"J: {InitialJambWidth} + {ExtraJambWidth}";
                return "";
            }
            set
            {
                // Text equal to the current form does nothing; with jambs off, an empty string
                // returns here, while whitespace goes on to turn jambs off.
                if (string.Equals(JambSettings, value, StringComparison.Ordinal))
                    return;
                if (string.IsNullOrWhiteSpace(value))
                    UseJambs = false;
                else
                {
                    // Only the first two parts are read, and turn jambs on. A blank value, fewer
                    // than two parts, or a value that fails to parse turns jambs off and keeps the
                    // old widths.
                    string[] chunks = value.Replace("J:", "").Trim().Split('+');
                    // "J: 40 + 20" becomes "40 + 20" and splits into "40 " and " 20"; long.Parse
                    // accepts the surrounding spaces, giving 40 and 20.
                    if (chunks.Length < 2)
                        UseJambs = false;
                    else
                        try
                        {
                            InitialJambWidth = long.Parse(chunks[0]);
                            ExtraJambWidth = long.Parse(chunks[1]);
                            UseJambs = true;
                        }
                        catch
                        {
                            UseJambs = false;
                        }
                }
                // Raised whenever the text differed, including when parsing failed.
                OnPropertyChanged(Property.JambSettings);
            }
        }
    }
}
