/*
 * Computes a staggered grid of panels for one facade type and, from the grid lines it records, the
 * vertical support runs and their brackets. The calculation turns vertical and horizontal
 * definition lines into sorted X and Y coordinates. It walks the grid row by row and clips each
 * panel against the facade outline. While doing so it fills six coordinate sets on the facade
 * object, which the facade's structure methods later read, so the calculation has to run first.
 * FactoryProfile separately sums the placed pieces, cuts and cut losses on one stock bar.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using ClipperLib;

namespace Brimeto.faCADes_lib
{
    public class STOVentecRCalculation : AbstractCalculation
    {
        public STOVentecRCalculation()
        {
        }
        public STOVentecRCalculation(AbstractCalculation other) : base(other)
        {
        }

        /// <summary>
        /// Returns an empty sequence for any other facade type. Even rows (index 0, 2, …) use
        /// panels spanning two X intervals from the left edge, while odd rows start with a
        /// one-interval panel, so vertical joints shift by one interval between rows.
        /// GetPartitionPieces cuts each panel to the facade shape and may return several pieces or
        /// none.
        /// </summary>
        internal override IEnumerable<Piece> Calculate(AbstractFacade facade)
        {
            if(facade is not STOVentecRFacade stoVentecRFacade)
                return [];
            
            var defLines = stoVentecRFacade.DefinitionLines;
            var hLines = defLines.Where(l => l.Orientation == Orientation.HORIZONTAL);
            var vLines = defLines.Where(l => l.Orientation == Orientation.VERTICAL);
            var mmXs = GetModulatedCoordinates(vLines);
            var mmYs = GetModulatedCoordinates(hLines);
            var clips = stoVentecRFacade.ToScaledClipper();

            var result = new List<Piece>();
            // prevY holds the top of the last processed row; with ascending coordinates the next
            // row starts exactly there, so the skip only drops a row that would begin below it.
            double prevY = mmYs[0];
            for (int iy = 0; iy < mmYs.Count - 1; iy++)
            {
                double y1 = mmYs[iy];
                if(y1 < prevY)
                    continue;

                bool isEven = iy % 2 == 0;

                prevY = mmYs[iy + 1];
                // Even rows go into the even sets and odd rows into the odd sets. The first row is
                // also added to the odd sets and the last row to both, so both patterns cover the
                // full height.
                if (isEven || iy == mmYs.Count - 2)
                {
                    stoVentecRFacade.EvenTopYs.Add(prevY);
                    stoVentecRFacade.EvenBottomYs.Add(y1);
                }
                if (!isEven || iy == 0 || iy == mmYs.Count - 2)
                {
                    stoVentecRFacade.NotEvenTopYs.Add(prevY);
                    stoVentecRFacade.NotEvenBottomYs.Add(y1);
                }

                double h = prevY - y1;

                // First-panel span is 2 intervals on even rows and 1 on odd rows, capped so a grid
                // with a single interval still indexes inside the list.
                int offset = Math.Min(isEven ? 2 : 1, mmXs.Count - 1);
                double prevX = mmXs[0];
                for (int ix = 0; ix < mmXs.Count; ix++)
                {
                    double x1 = mmXs[ix];
                    // Columns inside the panel just placed are skipped, so the next panel starts
                    // at its right edge.
                    if(x1 < prevX)
                        continue;

                    // With mmXs = 0, 300, 600, 900, 1200, an even row gives panels 0–600 and
                    // 600–1200, and an odd row gives 0–300, 300–900 and 900–1200; the last
                    // coordinate gives w = 0 and no panel.
                    int addIndex = ix == 0 ? offset : Math.Min(mmXs.Count - 1, ix + 2);
                    prevX = mmXs[addIndex];
                    var w = prevX - x1;

                    // Starts are recorded before the width check, so the right edge is included. A
                    // panel reaching the right edge adds its start to both sets, and the left edge
                    // enters the odd set from every row. In the example above the even set gets 0,
                    // 600, 900, 1200 and the odd set 0, 300, 600, 900, 1200.
                    if (isEven || addIndex == mmXs.Count - 1)
                    {
                        stoVentecRFacade.EvenXs.Add(x1);
                    }
                    if (!isEven || ix == 0 || addIndex == mmXs.Count - 1)
                    {
                        stoVentecRFacade.NotEvenXs.Add(x1);
                    }

                    if(!(w > 0))
                        continue;
                    var p = new Piece(StandardPiece)
                    {
                        Width = w,
                        Height = h,
                        Start = new Point(x1, y1),
                    };

                    result.AddRange(GetPartitionPieces(clips, p));
                }
            }

            return result;
        }

        /// <summary>
        /// Turns the definition lines of one axis into ascending grid coordinates. Each pair of
        /// consecutive lines forms a span, modulated with one test piece of standard design height,
        /// half the standard design width and no joints. The item starts and the span end become
        /// coordinates. Returns an empty list when there are no lines.
        /// </summary>
        private List<double> GetModulatedCoordinates(IEnumerable<DefinitionLine> dlines)
        {
            var coordinates = new List<double>();
            if (dlines.Count() < 1)
                return coordinates;

            var hTestPieces = new List<Piece>
            {
                new (StandardPiece) { JointHorizontal = 0, JointVertical = 0, DesignHeight = StandardPiece.DesignHeight, DesignWidth = StandardPiece.DesignWidth / 2 }
            };

            var dlinesOrdered = dlines.OrderBy(l => l.Position).ToList();
            var hSmall = dlinesOrdered.First();
            var hBig = dlinesOrdered.Last().Position;
            // For vertical lines the outer ends are forced to LEFT and RIGHT with line type START,
            // while horizontal lines keep the first and last lines' own values; inner lines always
            // keep theirs.
            bool isVBounds = hSmall.Orientation == Orientation.VERTICAL;
            var dirSmall = isVBounds ? Direction.LEFT : hSmall.Direction;
            var dirBig = isVBounds ? Direction.RIGHT : dlinesOrdered.Last().Direction;
            var lTypeSmall = isVBounds ? LineType.START : hSmall.LineType;
            var lTypeBig = isVBounds ? LineType.START : dlinesOrdered.Last().LineType;

            DefinitionLine hockeyStickDefLine = new()
            {
                Direction = dirSmall,
                LineType = lTypeSmall,
                Orientation = hSmall.Orientation,
                Position = hSmall.Position
            };

            foreach (var dl in dlinesOrdered)
            {
                // Lines at or before the current start add no span, including the first line and
                // any that share its position.
                if (dl.Position <= hockeyStickDefLine.Position)
                    continue;

                // The last position, and any line sharing it, takes the end direction and type.
                var force = dl.Position >= hBig;
                DefinitionLine hockeyBlade = new()
                {
                    Direction = force ? dirBig : dl.Direction,
                    LineType = force ? lTypeBig : dl.LineType,
                    Orientation = dl.Orientation,
                    Position = force ? hBig : dl.Position,
                };

                SingleMeasureModulation controller = new SingleMeasureModulation(this, hockeyStickDefLine, hockeyBlade, hTestPieces);

                LinearModulation mres = controller.Modulate();

                // A span at 1000 with items at offsets 0 and 300 and length 600 yields 1000, 1300
                // and 1600.
                var modulatedCoordinates = mres.Items.Select(i => mres.Position + i.MinPosition).ToList();
                modulatedCoordinates.Add(mres.Position + mres.ModulationLength);

                // Exact equality drops a coordinate that is already present, such as a span end
                // equal to the next span's first item.
                coordinates.AddRange(modulatedCoordinates.Where(p => !coordinates.Contains(p)));

                // The blade becomes the next span's start, so the spans chain without gaps.
                hockeyStickDefLine = hockeyBlade;
            }

            return coordinates.OrderBy(x => x).ToList();
        }
    }

    internal class STOVentecRFacade : AbstractFacade
    {
        /// <summary>
        /// Panel start Xs from the even pattern; a vertical run at an X in this set treats the even
        /// rows' top and bottom Ys as joints.
        /// </summary>
        internal SortedSet<double> EvenXs { get; private set; } = new SortedSet<double>(new DoubleComparer());

        internal SortedSet<double> NotEvenXs { get; private set; } = new SortedSet<double>(new DoubleComparer());

        /// <summary>
        /// Even-row tops; together with the bottoms these are the joints that run cuts are kept
        /// away from.
        /// </summary>
        internal SortedSet<double> EvenTopYs { get; private set; } = new SortedSet<double>(new DoubleComparer());

        internal SortedSet<double> EvenBottomYs { get; private set; } = new SortedSet<double>(new DoubleComparer());

        internal SortedSet<double> NotEvenTopYs { get; private set; } = new SortedSet<double>(new DoubleComparer());

        internal SortedSet<double> NotEvenBottomYs { get; private set; } = new SortedSet<double>(new DoubleComparer());

        /// <summary>
        /// Builds vertical runs at every recorded panel X and along the vertical sides of the
        /// widened holes. Clipping happens in Clipper's scaled integer space: panel Xs are scaled
        /// before clipping, and hole edges are unscaled back.
        /// </summary>
        public override StructureRunDataContainer GetStructureRuns(DataModel dataModel)
        {
            int maxLen = dataModel.SystemConfiguration.Variables.General.MaxProfileLength_mm;
            var result = new List<VerticalStructureRun>();

            var bounds = Contour.BoundingBox;
            double boundsYmin = bounds.Min.Y * Polygon.ClipperScalingFactor;
            double boundsYmax = bounds.Max.Y * Polygon.ClipperScalingFactor;

            var toClip = new List<List<IntPoint>>();
            toClip.AddRange(ScaledClipperContourWithOffset(1, false));

            // Each hole is unioned with copies of itself shifted 100 units left and right, so the
            // clip region also excludes a band beside the left and right edges of every opening.
            long halfDivWidthScaled = 100 * Polygon.ClipperScalingFactor;
            var holesClip0 = Holes.Select(h => h.ToScaledClipper()).ToList();
            var holesClip1 = Holes.Select(h => h.ToScaledClipper().Select(p => new IntPoint(p.X - halfDivWidthScaled, p.Y)).ToList()).ToList();
            var holesClip2 = Holes.Select(h => h.ToScaledClipper().Select(p => new IntPoint(p.X + halfDivWidthScaled, p.Y)).ToList()).ToList();

            Clipper clip = new();
            clip.AddPaths(holesClip0, PolyType.ptSubject, true);
            clip.AddPaths(holesClip1, PolyType.ptSubject, true);
            clip.AddPaths(holesClip2, PolyType.ptSubject, true);

            var holesResult = new List<List<IntPoint>>();
            clip.Execute(ClipType.ctUnion, holesResult, PolyFillType.pftNonZero, PolyFillType.pftNonZero);
            holesResult.ForEach(h => h.Reverse());

            toClip.AddRange(holesResult);

            var xs = new SortedSet<double>(EvenXs.Union(NotEvenXs), new DoubleComparer());
            // FirstOrDefault gives 0 on an empty set, but in that case the loop below does not
            // run.
            double globalMinX = xs.FirstOrDefault();
            double globalMaxX = xs.LastOrDefault();
            foreach (double x in xs)
            {
                var ys = new List<double>();
                var yTops = new List<double>();

                // An X can belong to both sets, and then the Ys of both row patterns are joint
                // candidates.
                if (EvenXs.Contains(x))
                {
                    yTops.AddRange(EvenTopYs);
                    ys.AddRange(EvenBottomYs);
                }
                if (NotEvenXs.Contains(x))
                {
                    yTops.AddRange(NotEvenTopYs);
                    ys.AddRange(NotEvenBottomYs);
                }

                var vcutYs = new SortedSet<double>(ys.Union(yTops), new DoubleComparer());

                Clipper clipper = new();
                // Open vertical segment spanning the full height of the bounding box at this X.
                List<IntPoint> cut = new() { new IntPoint(x * Polygon.ClipperScalingFactor, boundsYmin), new IntPoint(x * Polygon.ClipperScalingFactor, boundsYmax), };
                clipper.AddPath(cut, PolyType.ptSubject, false);

                clipper.AddPaths(toClip, PolyType.ptClip, closed: true);

                PolyTree solution = new();

                // An open subject path needs PolyTree output. Each child is one part of the
                // segment that lies inside the contour and outside the widened holes. Under the
                // even-odd clip fill, a point inside both the contour and a hole lies in two paths
                // and is excluded.
                clipper.Execute(ClipType.ctIntersection, solution, PolyFillType.pftNonZero, PolyFillType.pftEvenOdd);

                // The leftmost and rightmost Xs get a U profile, and every inner X gets an L
                // profile.
                ProfileCutType profileCut = (Utils.AreEqual(x, globalMinX) || Utils.AreEqual(x, globalMaxX))
                    ? ProfileCutType.U 
                    : ProfileCutType.L;

                foreach (PolyNode child in solution.Childs)
                {
                    Polygon subPoly = new(child.Contour);
                    double minY = subPoly.BoundingBox.Min.Y;
                    double maxY = subPoly.BoundingBox.Max.Y;
                    result.AddRange(GetPartRuns(x, minY, maxY, maxLen, vcutYs, profileCut));
                }
            }

            // Row Ys from both patterns, used as joints for the runs along the hole sides.
            var csSet = new SortedSet<double>(EvenTopYs.Union(EvenBottomYs).Union(NotEvenTopYs).Union(NotEvenBottomYs), new DoubleComparer());
            foreach (var p in holesResult)
            {
                if (p == null || p.Count == 0)
                    continue;
                var first = p.First();
                var prev = first;
                bool isFirst = true;
                // Appending the first point again makes the closing edge get checked too; the
                // first point itself only seeds prev.
                foreach (var p0 in new List<IntPoint>(p) { first })
                {
                    if(isFirst) { isFirst = false; } else
                    {
                        // Only vertical edges of a widened hole produce runs, each an L profile
                        // from the edge's lower end to its upper end.
                        if (Utils.AreEqual(prev.X, p0.X) && !Utils.AreEqual(prev.Y, p0.Y))
                        {
                            result.AddRange(GetPartRuns(Polygon.UnscaleClipperDistance(p0.X), 
                                Polygon.UnscaleClipperDistance(Math.Min(prev.Y, p0.Y)), 
                                Polygon.UnscaleClipperDistance(Math.Max(prev.Y, p0.Y)), 
                                maxLen, csSet, ProfileCutType.L));
                        }
                    }
                    prev = p0;
                }
            }

            var container = new StructureRunDataContainer
            {
                VerticalStructureRuns = result
            };

            return container;
        }

        /// <summary>
        /// Splits y1..topY into consecutive runs no longer than maxH. Each intermediate cut within
        /// 200 of the nearest joint in ys is moved 200 away from it. Returns an empty list when y1
        /// is not below topY.
        /// </summary>
        private List<VerticalStructureRun> GetPartRuns(double x, double y1, double topY, double maxH, SortedSet<double> ys, ProfileCutType profileCut)
        {
            const int vCutEpsilon = 200;
            List<VerticalStructureRun> result = new();
            while (y1 < topY)
            {
                var y2 = topY;
                if (y2 - y1 > maxH)
                {
                    y2 = y1 + maxH;
                }
                // The final run ends at topY and is never shifted.
                if (y2 < topY)
                {
                    List<double> byDist = ys.OrderBy(y => Math.Abs(y - y2)).ToList();
                    if (byDist.Count > 0)
                    {
                        var closest = byDist.First();
                        if (Math.Abs(closest - y2) < vCutEpsilon)
                        {
                            // The cut moves 200 above the joint if the run still stays under maxH,
                            // otherwise 200 below it if that stays above y1. Example: y1 = 0, topY
                            // = 5000, maxH = 3000, joint 2950: y2 = 3000, and 3150 exceeds maxH,
                            // so the cut moves to 2750 and the next run is 2750–5000.
                            if (closest < y2 && closest + vCutEpsilon - y1 < maxH)
                            {
                                y2 = closest + vCutEpsilon;
                            }
                            else if (y1 < closest - vCutEpsilon)
                            {
                                y2 = closest - vCutEpsilon;
                            }
                        }
                    }
                }

                result.Add(new VerticalStructureRun
                {
                    X = x,
                    Y1 = y1,
                    Y2 = y2,
                    IsForcedProfileCut = true,
                    ForcedProfileCut = profileCut
                });

                // The next run starts at this cut, so the runs share endpoints and cover the whole
                // range.
                y1 = y2;
            }
            return result;
        }

        /// <summary>
        /// Replaces the existing vertical structure with definitions built from freshly computed
        /// runs. If the panel calculation has not filled the coordinate sets, only runs along hole
        /// sides are produced.
        /// </summary>
        public override void DesignStructure(DataModel dataModel)
        {
            VerticalStructure.Clear();
            VerticalStructure.AddRange(GetStructureRuns(dataModel).VerticalStructureRuns.Select(r => FromRun(r, dataModel)).ToList());
        }

        /// <summary>
        /// Runs whose ProfileCut is L get no brackets. Other runs get a wall bracket at the
        /// midpoint. On each side where the midpoint is at least the minimum support distance from
        /// the run end, a mobile bracket is added at most the maximum support distance away and at
        /// least the extreme distance from that end. Example: run 0–3000, maximum 1200, end
        /// distance 100: brackets at 1500, 300 and 2700.
        /// </summary>
        private VerticalStructureDefinition FromRun(VerticalStructureRun run, DataModel dataModel)
        {
            var def = new VerticalStructureDefinition()
            {
                StructureRun = run,
            };

            if(run.ProfileCut == ProfileCutType.L) 
                return def;
            
            def.Fixation = new StructurePiece()
            {
                Position = (run.Y1 + run.Y2) / 2,
                Type = StructurePiece.PieceType.WallBracket
            };

            long maxSupportDistance = dataModel.SystemConfiguration.Variables.General.MaxSupportDistance_mm;
            long minSupportDistance = dataModel.SystemConfiguration.Variables.General.MinSupportDistance_mm;
            long minBottom = dataModel.MinBottomDistanceSupportProfileExtreme_mm;
            long minTop = dataModel.MinTopDistanceSupportProfileExtreme_mm;
            if (Utils.IsLTE(minSupportDistance, def.Fixation.Position - def.StructureRun.Y1))
                def.Accessories.Add(new StructurePiece()
                {
                    Position = def.Fixation.Position - Math.Min(maxSupportDistance, def.Fixation.Position - def.StructureRun.Y1 - minBottom),
                    Type = StructurePiece.PieceType.MobileBracket
                });
            if (Utils.IsLTE(minSupportDistance, def.StructureRun.Y2 - def.Fixation.Position))
                def.Accessories.Add(new StructurePiece()
                {
                    Position = def.Fixation.Position + Math.Min(maxSupportDistance, def.StructureRun.Y2 - def.Fixation.Position - minTop),
                    Type = StructurePiece.PieceType.MobileBracket
                });

            return def;
        }
    }

    /// <summary>
    /// One stock profile bar of FullLength and the sub-profiles placed on it; the length lost to
    /// cuts is taken from what remains.
    /// </summary>
    public class FactoryProfile : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string TypeCode { get; set; }
        public long Code { get; set; }
        public List<ProfileRecountItem> SubProfiles { get; private set; } = new List<ProfileRecountItem>();

        public double FullLength { get; set; }
        public double PlacedLength => SubProfiles.Sum(p => p.Length);
        public double AvailableLength => FullLength - PlacedLength - TotalLossOnCut;
        /// <summary>
        /// Share of the bar that is placed or lost to cuts, rounded to two decimals; the 6000 bar
        /// in the example below is 83.5 used.
        /// </summary>
        public decimal UsedPercentage => decimal.Round((decimal)(100 * (1 - AvailableLength / FullLength)), 2);

        public double LossOnCut { get; set; } = 0;
        public long TotalCuts
        {
            get
            {
                // N pieces need N−1 cuts between them, and an empty bar none. One more cut is
                // counted when a remainder is left after them. For a 6000 bar holding two 2500
                // pieces with a 5 loss, there are 2 cuts, 10 is lost and 990 is still available.
                long result = Math.Max(0, SubProfiles.Count - 1);
                if (SubProfiles.Count > 0)
                {
                    double availLength = FullLength - PlacedLength - result * LossOnCut;
                    if (Utils.IsGT(availLength, 0))
                    {
                        result++;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// No loss is counted when LossOnCut is zero or negative.
        /// </summary>
        public double TotalLossOnCut => Utils.IsGT(LossOnCut, 0) ? LossOnCut * TotalCuts : 0;

        /// <summary>
        /// Compares against the current available length only; placing the piece can add a cut, and
        /// its loss, that this check leaves out.
        /// </summary>
        public bool CanFitLength(double length)
        {
            return Utils.IsGTE(AvailableLength, length);
        }

        public override string ToString()
        {
            // Code is padded to five digits, so TypeCode AB and Code 42 give AB-00042.
            return $"{TypeCode}-{Code,5:00000}";
        }
    }
}
