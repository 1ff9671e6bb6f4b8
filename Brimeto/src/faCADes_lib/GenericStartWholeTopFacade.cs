/*
 * Builds the vertical support structure for a facade whose profile runs are split starting from
 * their end position. SimplifiedRuns works axis by axis: it merges equivalent runs on one axis,
 * cuts the result into pieces no longer than the maximum profile length, and offsets vertical runs
 * that lack ceramic on a side. DesignStructure flips the collected runs in Y, lets
 * CompleteVerticalStructure add slab brackets, supports, clamps and union elements to each
 * vertical run, then flips back. AddSupport handles short runs directly and hands each span
 * between brackets to FillWithSupports.
 */
using System.Collections.Generic;
using System.Linq;

namespace Brimeto.faCADes_lib
{
    internal class GenericStartWholeTopFacade : GenericStandardFacade
    {
        /// <summary>
        /// Input runs are changed in place (start positions, X) and may appear in the returned
        /// list. Runs absorbed into an equivalent neighbour are left out.
        /// </summary>
        internal override List<AbstractStructureRun> SimplifiedRuns(DataModel dataModel, IEnumerable<AbstractStructureRun> runsToSimplify, bool addReinforcements = true)
        {
            int maxProfileL = dataModel.SystemConfiguration.Variables.General.MaxProfileLength_mm;
            List<AbstractStructureRun> simplifiedRuns = new List<AbstractStructureRun>();
            SortedSet<double> xPositions = new SortedSet<double>(runsToSimplify.Select(r => r.AxisPosition), new DoubleComparer());
            foreach (double xPosition in xPositions)
            {
                SortedSet<double> cutsAtX = GetProfileCuttingsAtX(dataModel, xPosition);
                // Sorted by descending EndPosition, so each run is compared with the last piece
                // emitted before it on this axis.
                List<AbstractStructureRun> verticalStructureRunsAtX = runsToSimplify
                    .Where(r => Utils.AreEqual(r.AxisPosition, xPosition))
                    .OrderByDescending(r => r.EndPosition)
                    .ToList();
                AbstractStructureRun prevRun = verticalStructureRunsAtX.First();
                foreach (AbstractStructureRun run in verticalStructureRunsAtX)
                {
                    List<AbstractStructureRun> tmpRun = new List<AbstractStructureRun>();
                    // An equivalent run is absorbed: prevRun is stretched to the run's start and
                    // merged with it, and the absorbed run itself is not added.
                    if (run.IsEquivalentTo(prevRun))
                    {
                        if (!simplifiedRuns.Contains(prevRun) && !tmpRun.Contains(prevRun))
                        {
                            tmpRun.Add(prevRun);
                        }
                        prevRun.StartPosition = run.StartPosition;
                        // yEnd keeps the merged start, because each cut below moves
                        // prevRun.StartPosition and the lowest piece must still reach it.
                        double yEnd = run.StartPosition;
                        prevRun.MergeWith(dataModel, run);
                        bool cut;
                        // Cut positions strictly inside the run become distances from its end; the
                        // shortest of those within maxProfileL is used, or maxProfileL if none
                        // qualify. With no cuts, maxProfileL 3000 and gap 10, a run from 0 to 7000
                        // yields 4000 to 7000, 990 to 3990 and 0 to 980.
                        do
                        {
                            var availableCuts = cutsAtX.Where(cutPos => Utils.IsLT(prevRun.StartPosition, cutPos) && Utils.IsLT(cutPos, prevRun.EndPosition))
                                .Select(cutPos => prevRun.EndPosition - cutPos)
                                .Where(cut2 => Utils.IsLTE(cut2, maxProfileL))
                                .OrderBy(y => y);
                            var availableCut = availableCuts.Any() ? availableCuts.FirstOrDefault() : maxProfileL;
                            cut = Utils.IsGT(prevRun.Length, availableCut);
                            if (cut)
                            {
                                // The part of prevRun nearest its end is kept. The copy covers the
                                // rest from yEnd, ends one gap below so consecutive profiles do
                                // not touch, and becomes prevRun for the next pass.
                                prevRun.StartPosition = prevRun.EndPosition - availableCut;
                                AbstractStructureRun cutRun;
                                if (prevRun is VerticalStructureRun)
                                    cutRun = new VerticalStructureRun(prevRun as VerticalStructureRun, true);
                                else
                                    cutRun = new HorizontalStructureRun(prevRun as HorizontalStructureRun, true);
                                cutRun.StartPosition = yEnd;
                                cutRun.EndPosition = prevRun.StartPosition - dataModel.SystemConfiguration.Variables.General.GapBetweenConsecutiveProfiles_mm;
                                cutRun.MergeWith(dataModel, prevRun);
                                tmpRun.Add(cutRun);
                                prevRun = cutRun;
                            }
                        } while (cut);
                    }
                    else
                    {
                        // A non-equivalent run is kept as is and takes its ceramic placement from
                        // prevRun.
                        tmpRun.Add(run);
                        run.PropagateCeramicPlacementFromSuccessor(prevRun);
                    }
                    // Vertical runs without a custom axis that miss ceramic on a side move 100 off
                    // their axis: toward positive X when the left lacks ceramic, otherwise toward
                    // negative X. DesignX keeps the old axis, so X 2500 with no left ceramic
                    // becomes X 2600 with DesignX 2500.
                    foreach (var r in tmpRun.Where(r => r is VerticalStructureRun && !r.HasCustomAxisPosition && (!r.HasCeramicLeft || !r.HasCeramicRight)).Cast<VerticalStructureRun>())
                    {
                        int distanceToAxis = -1;
                        if (!r.HasCeramicLeft)
                        {
                            distanceToAxis = 1;
                        }
                        var axis = r.X;
                        r.X += distanceToAxis * 100;
                        r.DesignX = axis;
                    }
                    simplifiedRuns.AddRange(tmpRun);
                    // After cutting, the last piece emitted is the one nearest the start, and the
                    // next run is compared with it.
                    prevRun = simplifiedRuns.Last();
                }
            }
            if (addReinforcements)
            {
                AddParallelReinforcements(dataModel, ref simplifiedRuns);
            }
            CleanSimplifiedRuns(ref simplifiedRuns);
            return simplifiedRuns;
        }

        /// <summary>
        /// The order matters. FlipY also supplies the wind stress floors used for support spacing,
        /// completion works in the flipped frame, and FlipBackStructure restores it.
        /// VerticalStructure is cleared first, so repeated calls rebuild it instead of appending.
        /// </summary>
        public override void DesignStructure(DataModel dataModel)
        {
            AbstractFacade.StructureRunDataContainer structureRunsContainer = GetStructureRuns(dataModel);
            VerticalStructure.Clear();
            List<SystemVariables.WindStressFloor> windStressFloors;
            structureRunsContainer.FlipY(dataModel, out windStressFloors);
            CompleteVerticalStructure(dataModel, structureRunsContainer, windStressFloors);
            FlipBackStructure(dataModel);
        }

        /// <summary>
        /// Slab heights and limits are fetched once per axis and cached. J-cut runs are looked up
        /// at DesignX, which GetCornerSolutionRun sets on extended corners. A FirstBracket goes on
        /// each slab lying at least the minimum top distance below Y2 and the minimum bottom
        /// distance above Y1. With Y1 0, Y2 3000 and both minimums 100, a slab at 2950 is skipped
        /// and one at 1500 gets a bracket.
        /// </summary>
        internal virtual void CompleteVerticalStructure(DataModel dataModel, AbstractFacade.StructureRunDataContainer structureRunsContainer, List<SystemVariables.WindStressFloor> windStressFloors)
        {
            bool isTractionMode = dataModel.SupportStyle == SupportStyleType.Traction;
            long minBottomDistanceSupportProfileExtreme = dataModel.MinBottomDistanceSupportProfileExtreme_mm;
            long minTopDistanceSupportProfileExtreme = dataModel.MinTopDistanceSupportProfileExtreme_mm;
            Dictionary<double, SortedSet<double>> slabs = new Dictionary<double, SortedSet<double>>();
            Dictionary<double, HashSet<double>> limits = new Dictionary<double, HashSet<double>>();
            BoundingBox facadeBBox = this.Contour.BoundingBox;
            foreach (VerticalStructureRun run in structureRunsContainer.VerticalStructureRuns)
            {
                double X = run.ProfileCut == ProfileCutType.J ? run.DesignX : run.X;
                if (!slabs.ContainsKey(X))
                    slabs[X] = GetSlabsAtX(X);
                List<double> innerSlabs = slabs[X].Where(h => Utils.IsLTE(run.Y1, h) && Utils.IsLTE(h, run.Y2)).OrderByDescending(h => h).ToList();
                if (!limits.ContainsKey(X))
                    limits[X] = new HashSet<double>(GetStructureLimitsAtX(X).Select(h => (isTractionMode) ? h : -h), new DoubleEqualityComparer());
                VerticalStructureDefinition vsDef = new VerticalStructureDefinition
                {
                    StructureRun = run
                };
                vsDef.FixStructureLimits(limits[X]);
                foreach (double h in innerSlabs)
                {
                    if (Utils.IsLTE(minTopDistanceSupportProfileExtreme, run.Y2 - h) && Utils.IsLTE(minBottomDistanceSupportProfileExtreme, h - run.Y1))
                    {
                        vsDef.Accessories.Add(new StructurePiece { Type = StructurePiece.PieceType.FirstBracket, Position = h });
                    }
                }
                // Brackets are added first because AddSupport splits long runs into spans at them.
                AddSupport(dataModel, facadeBBox, windStressFloors, vsDef, vsDef.StructureRun.Y2, vsDef.StructureRun.Y1);
                AddClamps(dataModel, vsDef);
                VerticalStructure.Add(vsDef);
            }
            AddUnionElements(dataModel, VerticalStructure, false);
        }

        /// <summary>
        /// Each structure whose run accepts another through MayAddUnionElement gets one
        /// UnionElement at its start, however many neighbours it has. Every such neighbour gets a
        /// UnionElementOnNextProfile at its end.
        /// </summary>
        internal void AddUnionElements(DataModel dataModel, IEnumerable<AbstractStructureDefinition> structures, bool fixMissingGap = false)
        {
            foreach (var structure in structures)
            {
                List<AbstractStructureDefinition> adjacents = structures.Where(r => structure.AbstractStructureRun.MayAddUnionElement(r.AbstractStructureRun, dataModel.SystemConfiguration.Variables.General.GapBetweenConsecutiveProfiles_mm))
                    .ToList();
                if (adjacents.Count > 0)
                {
                    structure.Accessories.Add(new StructurePiece
                    {
                        Type = StructurePiece.PieceType.UnionElement,
                        Position = structure.AbstractStructureRun.StartPosition
                    });
                    foreach (var prev in adjacents)
                    {
                        // With fixMissingGap, a neighbour ending closer than the configured gap is
                        // pulled back before its marker is placed: start 4000, neighbour end 3995
                        // and gap 10 move the end to 3990.
                        if (fixMissingGap && Utils.IsGT(dataModel.SystemConfiguration.Variables.General.GapBetweenConsecutiveProfiles_mm, structure.AbstractStructureRun.StartPosition - prev.AbstractStructureRun.EndPosition))
                        {
                            // Si están demasiado juntos...
                            prev.AbstractStructureRun.EndPosition = structure.AbstractStructureRun.StartPosition - dataModel.SystemConfiguration.Variables.General.GapBetweenConsecutiveProfiles_mm;
                        }
                        prev.Accessories.Add(new StructurePiece
                        {
                            Type = StructurePiece.PieceType.UnionElementOnNextProfile,
                            Position = prev.AbstractStructureRun.EndPosition
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Runs of 300 or less get a single midpoint support after all earlier accessories, slab
        /// brackets included, are cleared. Runs fitting within both maximum extreme distances plus
        /// one separation get exactly two supports, also after clearing. Longer runs keep their
        /// brackets and are filled span by span from Y2 downward.
        /// </summary>
        public override void AddSupport(DataModel dataModel, BoundingBox bbox, IEnumerable<SystemVariables.WindStressFloor> windStressFloors, VerticalStructureDefinition structure, double startingSupportY, double endingSupportY)
        {
            StructurePiece.PieceType type = GetSupportAccessoryType(structure.StructureRun);
            if (Utils.IsLTE(structure.StructureRun.Length, 300))
            {
                structure.Accessories.Clear();
                structure.Accessories.Add(new StructurePiece
                {
                    Position = (structure.StructureRun.Y2 + structure.StructureRun.Y1) / 2,
                    Type = type
                });
                return;
            }
            long maxBottomDistanceSupportProfileExtreme = dataModel.MaxBottomDistanceSupportProfileExtreme_mm;
            long maxTopDistanceSupportProfileExtreme = dataModel.MaxTopDistanceSupportProfileExtreme_mm;
            long minBottomDistanceSupportProfileExtreme = dataModel.MinBottomDistanceSupportProfileExtreme_mm;
            long minTopDistanceSupportProfileExtreme = dataModel.MinTopDistanceSupportProfileExtreme_mm;
            double separation = AbstractFacade.MaxSupportSeparation(dataModel, bbox, windStressFloors, structure.StructureRun.X, structure.StructureRun.Y1);
            if (Utils.IsLTE(structure.StructureRun.Length, maxBottomDistanceSupportProfileExtreme + maxTopDistanceSupportProfileExtreme + separation))
            {
                // Caso sencillo - es distancia máxima en los dos extremos y, separación dentro y fuera
                structure.Accessories.Clear();
                // Both supports sit half the excess over the separation in from the ends, but no
                // closer to the ends than the minimums: length 1400, separation 1000 and minimums
                // 100 put them 200 from each end, 1000 apart.
                double extraRun = (structure.StructureRun.Length - separation) / 2;
                double top = Math.Max(minTopDistanceSupportProfileExtreme, extraRun);
                double bottom = Math.Max(minBottomDistanceSupportProfileExtreme, extraRun);
                structure.Accessories.Add(new StructurePiece
                {
                    Position = structure.StructureRun.Y2 - top,
                    Type = type
                });
                structure.Accessories.Add(new StructurePiece
                {
                    Position = structure.StructureRun.Y1 + bottom,
                    Type = type
                });
                return;
            }
            // Brackets in descending order; each call passes the lower bound first, and the last
            // span runs from the lowest bracket to Y1.
            List<double> brackets = structure.Accessories.Where(a => a.Type == StructurePiece.PieceType.FirstBracket).Select(a => a.Position).OrderByDescending(y => y).ToList();
            double prevBracket = structure.StructureRun.Y2;
            foreach (double bracket in brackets)
            {
                FillWithSupports(dataModel, bbox, windStressFloors, structure, bracket, prevBracket);
                prevBracket = bracket;
            }
            FillWithSupports(dataModel, bbox, windStressFloors, structure, structure.StructureRun.Y1, prevBracket);
        }

        /// <summary>
        /// Span ends at run extremes move inward by the maximum extreme distances and receive a
        /// support; ends at bracket positions receive none. Supports are placed only when the span
        /// exceeds separation, evenly in ceil(span / separation) steps. Start at Y1 0, end at a
        /// bracket at 3000, maxBottom 200 and separation 1200 give span 2800, 3 steps of 933.3 and
        /// supports at 200, 1133.3 and 2066.7.
        /// </summary>
        internal void FillWithSupports(DataModel dataModel, BoundingBox bbox, IEnumerable<SystemVariables.WindStressFloor> windStressFloors, VerticalStructureDefinition structure, double startingSupportY, double endingSupportY)
        {
            long maxBottomDistanceSupportProfileExtreme = dataModel.MaxBottomDistanceSupportProfileExtreme_mm;
            long maxTopDistanceSupportProfileExtreme = dataModel.MaxTopDistanceSupportProfileExtreme_mm;
            // Separation is taken at the span's start height, so spans of one run may differ.
            long separation = AbstractFacade.MaxSupportSeparation(dataModel, bbox, windStressFloors, structure.StructureRun.X, startingSupportY);
            double startY = startingSupportY;
            bool startIsBottom = Utils.AreEqual(startY, structure.StructureRun.Y1, 0);
            double endY = endingSupportY;
            bool endIsTop = Utils.AreEqual(endY, structure.StructureRun.Y2, 0);
            if (startIsBottom) startY += maxBottomDistanceSupportProfileExtreme;
            if (endIsTop) endY -= maxTopDistanceSupportProfileExtreme;
            double totalRun = Math.Abs(endY - startY);
            if (separation > 0 && Utils.IsGT(totalRun, separation))
            {
                long brackets = Utils.d2i(Math.Ceiling(totalRun / separation));
                StructurePiece.PieceType type = GetSupportAccessoryType(structure.StructureRun);
                double localSeparation = (endY - startY) / brackets;
                for (int i = 0; i <= brackets; i++)
                {
                    // The last point uses endY itself rather than an accumulated step, so rounding
                    // cannot shift it.
                    double y = i == brackets ? endY : startY + localSeparation * i;
                    if (i == 0 && startIsBottom || i == brackets && endIsTop || 0 < i && i < brackets)
                        structure.Accessories.Add(new StructurePiece
                        {
                            Position = y,
                            Type = type,
                        });
                }
            }
        }

        /// <summary>
        /// Works on a copy. Ceramic on the right prolongs in direction +1 and on the left in -1,
        /// with left winning if both are present; with neither, the copy comes back unchanged.
        /// Otherwise X sits the minimum end distance beyond newXRun, DesignX keeps the old axis and
        /// Y widens to cover minY to maxY. Extended corners force a J cut and swap roles: newXRun
        /// 10000, distance 50 and old X 9900 give X 10050 and DesignX 9900, or X 9950 and DesignX
        /// 10050 when extended.
        /// </summary>
        internal override VerticalStructureRun GetCornerSolutionRun(DataModel dataModel, VerticalStructureRun run, double newXRun, double minY, double maxY)
        {
            VerticalStructureRun nRun = new VerticalStructureRun(run, true);
            int distanceToEnd = dataModel.SystemConfiguration.Variables.General.MinDistanceProfileEndOfBuilding_mm;
            int prolongDir = 0;
            if (nRun.HasCeramicRight)
            {
                prolongDir = 1;
            }
            if (nRun.HasCeramicLeft)
            {
                prolongDir = -1;
            }
            if (prolongDir != 0)
            {
                double oldX = nRun.X;
                nRun.BuildingX = newXRun;
                nRun.X = nRun.BuildingX + prolongDir * distanceToEnd;
                nRun.CornerSolution = dataModel.SystemConfiguration.Variables.General.DefaultCornerSolutionStyle;
                nRun.Y1 = Math.Min(minY, nRun.Y1);
                nRun.Y2 = Math.Max(maxY, nRun.Y2);
                nRun.DesignX = oldX;
                if (nRun.CornerSolution == CornerSolutionType.Extended)
                {
                    nRun.IsForcedProfileCut = true;
                    nRun.ForcedProfileCut = ProfileCutType.J;
                    nRun.X = oldX + prolongDir * distanceToEnd;
                    nRun.DesignX = nRun.BuildingX + prolongDir * distanceToEnd;
                }
            }
            return nRun;
        }

        /// <summary>
        /// This facade type returns MobileBracket for every run, and AddSupport and
        /// FillWithSupports use it for each support they place.
        /// </summary>
        public override StructurePiece.PieceType GetSupportAccessoryType(VerticalStructureRun run)
        {
            return StructurePiece.PieceType.MobileBracket;
        }
    }
}
