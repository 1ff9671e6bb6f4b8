using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimeto.faCADes_lib
{

	internal class GenericStandardFacade : AbstractFacade
	{
		private struct RunContext
		{
			public DataModel dataModel;
			public System.Collections.Generic.List<System.Collections.Generic.List<ClipperLib.IntPoint>> structureContour;
			public GenericStandardFacade facade;
			public System.Collections.Generic.List<VerticalStructureRun> secondStepRuns;
		}

		/// <summary>
		/// Shortest profile kept, in millimetres; anything this short or shorter is dropped.
		/// </summary>
		private static long MinProfileLength { get =>  50; }

		public override StructureRunDataContainer GetStructureRuns(DataModel dataModel)
		{
			RunContext context;
			context.dataModel = dataModel;
			context.facade = this;

			//Clipper requires integer arithmetic
			context.structureContour = ScaledClipperStructureContourWithOffset(1);

			List<VerticalStructureRun> initialRuns = new List<VerticalStructureRun>(); //before simplification
			context.secondStepRuns = new List<VerticalStructureRun>();

			//Converting 2D pieces into VerticalStructureRuns	
			foreach (Piece p in this.Pieces)
			{
				BoundingBox pBox = p.Contour.BoundingBox;

				if (p.IsClipped) //Cell was clipped, create VerticalStructureRuns from the ClipShape
				{
					Polygon pol = p.ClipShape;
					if (pol.Points.Count < 1)
					{
						continue; //Invalid piece; ignore it
					}
					System.Diagnostics.Debug.Assert(pol.IsClosed == true);

					//Pair up the points with the same X and generate VerticalRuns between every pair
					Point lastPoint = pol.Points.Last();
					foreach (Point point in pol.Points)
					{
						// Only vertical polygon edges make runs; the direction of travel along the
						// outline tells which side holds the ceramic.
						if (Utils.AreEqual(lastPoint.X, point.X) && !Utils.AreEqual(lastPoint.Y, point.Y))
						{
							VerticalStructureRun vr = new VerticalStructureRun() { X = point.X, Y1 = Math.Min(lastPoint.Y, point.Y), Y2 = Math.Max(lastPoint.Y, point.Y), HasCeramicRight = Utils.IsLT(point.Y, lastPoint.Y), HasCeramicLeft = Utils.IsGT(point.Y, lastPoint.Y) };
							vr.CeramicEdgePositions.UnionWith(new double[] { lastPoint.Y, point.Y });

							System.Diagnostics.Debug.Assert(vr.Y2 > vr.Y1);
							MergeIntoRuns(vr, initialRuns, ref context);
						}
						lastPoint = point;
					}
				}
				else //Not clipped; just create two runs per axis direction
				{
					VerticalStructureRun vrLeft = new VerticalStructureRun() { X = pBox.Min.X, Y1 = pBox.Min.Y, Y2 = pBox.Max.Y, HasCeramicRight = true };
					vrLeft.CeramicEdgePositions.UnionWith(new double[] { pBox.Min.Y, pBox.Max.Y});

					VerticalStructureRun vrRight = new VerticalStructureRun() { X = pBox.Max.X, Y1 = pBox.Min.Y, Y2 = pBox.Max.Y, HasCeramicLeft = true };
					vrRight.CeramicEdgePositions.UnionWith(new double[] { pBox.Min.Y, pBox.Max.Y});

					MergeIntoRuns(vrLeft, initialRuns, ref context);
					MergeIntoRuns(vrRight, initialRuns, ref context);
				}
			}

			//Fit the runs to the structure contour
			foreach (VerticalStructureRun run in initialRuns)
			{
				FitRunToStructure(run, true, ref context);
			}

			// Horizontal output is always empty, since its filter accepts nothing.
			return new StructureRunDataContainer() { HorizontalStructureRuns = SimplifiedRuns(context.dataModel, context.secondStepRuns.Where(sr => false), true).Cast<HorizontalStructureRun>().ToList(), VerticalStructureRuns = SimplifiedRuns(context.dataModel, context.secondStepRuns.Where(sr => sr != null), true).Cast<VerticalStructureRun>().ToList() };
		}

		internal virtual VerticalStructureRun GetCornerSolutionRun(DataModel dataModel, VerticalStructureRun run, double newXRun, double minY, double maxY)
		{
			int MaxDistanceStandardCornerSolution = dataModel.SystemConfiguration.Variables.General.MaxDistanceStandardCornerSolution_mm;
			int MinDistanceProfileEndOfBuilding = dataModel.SystemConfiguration.Variables.General.MinDistanceProfileEndOfBuilding_mm;
			int MinReinforcedCornerDistance = dataModel.SystemConfiguration.Variables.General.MinReinforcedCornerDistance_mm;
			int CornerExtensionDistance = dataModel.SystemConfiguration.Variables.General.CornerExtensionDistance_mm;

			VerticalStructureRun calculatedRun = new VerticalStructureRun(run, true);

			// dx points from the building edge towards the ceramics: +1 when ceramics lie to the
			// right, -1 to the left; if both sides have ceramics the left wins and the run still
			// moves.
			int dx = 0;
			if (calculatedRun.HasCeramicRight)
			{
				dx = 1;
			}
			if (calculatedRun.HasCeramicLeft)
			{
				dx = -1;
			}

			if (dx != 0) //We have ceramics on either one of the sides
			{
				//The structure facade's XRun replaced by the CornerZone's left or right corner (whichever one corresponds to this run)
				double originalStructureX = calculatedRun.X;

				calculatedRun.BuildingX = newXRun;
				// The profile is set back from the building edge towards the ceramics; with
				// BuildingX 1000, dx -1 and a 30 mm setback, X becomes 970.
				calculatedRun.X = calculatedRun.BuildingX + dx * MinDistanceProfileEndOfBuilding;
				calculatedRun.CornerSolution = CornerSolutionType.Normal;
				calculatedRun.Y1 = Math.Min(minY, calculatedRun.Y1);
				calculatedRun.Y2 = Math.Max(maxY, calculatedRun.Y2);
				calculatedRun.DesignX = originalStructureX; //This will help know where is the corner from the building's perspective

				var externalCornerDistance = Math.Abs(calculatedRun.DesignX - calculatedRun.X);
				// When the corner lies further out than the reinforced threshold, the profile goes
				// on the building edge itself and is marked reinforced.
				if (Utils.IsGT(externalCornerDistance, MinReinforcedCornerDistance))
				{
					calculatedRun.CornerSolution = CornerSolutionType.Reinforced;
					calculatedRun.X = calculatedRun.BuildingX;
				}

				// Beyond the standard corner reach plus its extension no corner solution applies,
				// and the run is flagged as an error; this check overrides the reinforced mark.
				if (Utils.IsGT(externalCornerDistance, MaxDistanceStandardCornerSolution + CornerExtensionDistance))
				{
					calculatedRun.CornerSolution = CornerSolutionType.Error;
				}
			}

			return calculatedRun;
		}

		internal virtual List<AbstractStructureRun> SimplifiedRuns(DataModel dataModel, IEnumerable<AbstractStructureRun> runsToSimplify, bool addReinforcements = true)
		{
			int maxProfileL = dataModel.SystemConfiguration.Variables.General.MaxProfileLength_mm;
			List<AbstractStructureRun> simplifiedRuns = new List<AbstractStructureRun>();

			//Enumerate their AxisPositions to know which lines can contain multiple runs
			SortedSet<double> xPositions = new SortedSet<double>(runsToSimplify.Select(r => r.AxisPosition), new DoubleComparer());

			foreach (double xPos in xPositions)
			{
				List<AbstractStructureRun> xPosRuns = runsToSimplify.Where(r => Utils.AreEqual(r.AxisPosition, xPos)).OrderBy(r => r.StartPosition).ToList();

				AbstractStructureRun[] xPosRunsArray = xPosRuns.ToArray();

				//Remove repeated runs that may come from cut-outs
				for (int i = 0; i < xPosRunsArray.Length; i++)
				{
					AbstractStructureRun row = xPosRunsArray[i];
					if (xPosRuns.Where(r2 => Utils.AreEqual(row.StartPosition, r2.StartPosition) && Utils.AreEqual(row.EndPosition, r2.EndPosition)).Count() > 1)
					{
						xPosRuns.Remove(row);
					}
				}

				// First throws on an empty list, but every position in xPositions comes from at
				// least one run.
				AbstractStructureRun currRun = xPosRuns.First();
				AbstractStructureRun prevRun = currRun;

				SortedSet<double> ceramicEdges = GetSlabsAtX(xPos);
				SortedSet<double> profileCuttings = GetProfileCuttingsAtX(dataModel, xPos);

				// Where profile cuttings exist at this axis, they alone decide the splits and
				// ceramic edges are ignored.
				if (profileCuttings.Count > 0)
				{
					ceramicEdges.Clear();
				}

				foreach (AbstractStructureRun run in xPosRuns)
				{
					List<AbstractStructureRun> addedRuns = new List<AbstractStructureRun>();

					// Runs merge only when they touch end to start or repeat the same span, and
					// have the same ceramics on both sides; otherwise a corner or cut lies between
					// them.
					bool mergeRuns = (Utils.AreEqual(prevRun.EndPosition, run.StartPosition) || (Utils.AreEqual(prevRun.StartPosition, run.StartPosition) && Utils.AreEqual(prevRun.EndPosition, run.EndPosition))) && prevRun.HasCeramicLeft == run.HasCeramicLeft && prevRun.HasCeramicRight == run.HasCeramicRight; //Case when there are two aligned zones going next to each other or repeated, thus no corner is in between
					if (mergeRuns)
					{
						if (!simplifiedRuns.Contains(prevRun) && !addedRuns.Contains(prevRun))
						{
							addedRuns.Add(prevRun);
						}
						prevRun.EndPosition = run.EndPosition;

						//The prevRun may be split in several runs, so the endPosition is saved before because it can be changed
						double originalEndPosition = run.EndPosition;

						prevRun.MergeWith(dataModel, run);
						//The also avoid profiles from being longer than allowed
						var repeat = true;
						do
						{
							//Finding new limits for the next extended line. The behavior is: 
							//If not all limits fit in a single profile, prefer the profile limit.
							//Else, if all limits fit in a single profile, prefer that big profile as much as possible in the middle, 
							//aligned with the ends when possible. (This happens because the Components Nesting Algorithm runs on a much larger Y scope)
							List<double> ceramicPositions = ceramicEdges.Where(h => Utils.IsLT(prevRun.StartPosition, h) && Utils.IsLT(h, prevRun.EndPosition)).OrderBy(h => h).ToList();
							// Candidate split lengths are offsets of ceramic edges from the
							// profile start, kept only between MinProfileLength and the maximum
							// profile length.
							IOrderedEnumerable<double> maxDimsCeramic = ceramicPositions.Select(cutPos => cutPos - prevRun.StartPosition).Where(cut => Utils.IsLTE(cut, maxProfileL) && Utils.IsGTE(cut, MinProfileLength)).OrderBy(y => y);
							// With two or fewer candidates on a profile that already fits, no
							// ceramic split is wanted and the maximum length is used; otherwise
							// the second shortest candidate is taken, or the only one.
							double secondDimCeramic = (maxDimsCeramic.Any() && !(maxDimsCeramic.Count() <= 2 && !(prevRun.Length > maxProfileL))) ? ((maxDimsCeramic.Count() > 1) ? maxDimsCeramic.ElementAt(1) : maxDimsCeramic.ElementAt(0)) : maxProfileL;

							IOrderedEnumerable<double> maxDimsCutting = profileCuttings.Where(cutPos => Utils.IsLT(prevRun.StartPosition, cutPos) && Utils.IsLT(cutPos, prevRun.EndPosition)).Select(cutPos => cutPos - prevRun.StartPosition).Where(cut => Utils.IsLTE(cut, maxProfileL)).OrderBy(y => y);
							double maxDimCutting = (maxDimsCutting.Any()) ? maxDimsCutting.FirstOrDefault() : maxProfileL;

							// A profile cutting within 100 of the ceramic choice wins outright;
							// otherwise the shorter of the two is used, so no piece exceeds the
							// maximum.
							double splitAt = (Utils.AreEqual(maxDimCutting, secondDimCeramic, 100)) ? maxDimCutting : Math.Min(maxDimCutting, secondDimCeramic);

							repeat = Utils.IsGT(prevRun.Length, splitAt);

							if (repeat)
							{
								double endPosition = prevRun.StartPosition + splitAt;
								prevRun.EndPosition = endPosition;

								AbstractStructureRun newRun = (prevRun is VerticalStructureRun) ? new VerticalStructureRun(prevRun as VerticalStructureRun, true) : new HorizontalStructureRun(prevRun as HorizontalStructureRun, true);

								// Each tail starts one configured gap after the split, so
								// consecutive profiles never touch; the loop repeats until the
								// last tail is short enough.
								newRun.StartPosition = endPosition + dataModel.SystemConfiguration.Variables.General.GapBetweenConsecutiveProfiles_mm;
								newRun.EndPosition = originalEndPosition;

								addedRuns.Add(newRun);
								prevRun = addedRuns.Last();
							}
						} while (repeat);
					}
					else //There is a corner or a cell cut somewhere around here
					{
						addedRuns.Add(run);
						// Runs meeting end to start across a corner record each other's side
						// ceramics as their top and bottom neighbours.
						if (Utils.AreEqual(prevRun.EndPosition, run.StartPosition))
						{
							run.HasCeramicBottomLeft = prevRun.HasCeramicLeft;
							run.HasCeramicBottomRight = prevRun.HasCeramicRight;
							prevRun.HasCeramicTopLeft = run.HasCeramicLeft;
							prevRun.HasCeramicTopRight = run.HasCeramicRight;
						}

					}

					//Those runs that do not fit in a corner cell between centering corner with no overlapping necessity lines must have their length extended to the other line and the axis must be off line by 100.
					//else they would fall in the wrong part of the main corner cell when reinforced
					foreach (AbstractStructureRun addedRun in addedRuns.Where(r => !r.HasCustomAxisPosition && (!r.HasCeramicLeft || !r.HasCeramicRight)))
					{
						int posToExtend = -1;
						if (!addedRun.HasCeramicLeft)
						{
							posToExtend = 1;
						}
						double originalAxisPosition = addedRun.AxisPosition;
						addedRun.AxisPosition += posToExtend * 100;
						addedRun.DesignAxisPosition = originalAxisPosition;
					}

					simplifiedRuns.AddRange(addedRuns);

					prevRun = simplifiedRuns.Last();
				}
			}
			//Add parallel reinforcements between runs that are too far apart
			if (addReinforcements)
			{
				AddParallelReinforcements(dataModel, ref simplifiedRuns);
			}

			CleanSimplifiedRuns(ref simplifiedRuns);

			return simplifiedRuns;
		}

		internal virtual void AddParallelReinforcements(DataModel dataModel, ref List<AbstractStructureRun> simplifiedRuns)
		{
			int maxSpanDims = dataModel.SystemConfiguration.Variables.General.MaxDistanceBetweenProfiles_mm;
			// A zero or negative maximum spacing turns reinforcements off.
			if (Utils.IsLTE(maxSpanDims, 0))
			{
				return;
			}
			SortedSet<double> xPositions = new SortedSet<double>(simplifiedRuns.Select(r => r.AxisPosition), new DoubleComparer());
			List<AbstractStructureRun> missingRuns = new List<AbstractStructureRun>();
			foreach (double xPos in xPositions)
			{
				foreach (AbstractStructureRun row1 in simplifiedRuns.Where(r => Utils.AreEqual(r.AxisPosition, xPos) && r.HasCeramicRight))
				{
					Queue<AbstractStructureRun> queue = new Queue<AbstractStructureRun>();
					queue.Enqueue(row1);

					while (queue.Count > 0)
					{
						AbstractStructureRun subrun = queue.Dequeue();

						//Check if there is a run perfectly aligned above or below.
						List<AbstractStructureRun> topBottomRuns = simplifiedRuns.Where(r => Utils.IsGT(r.DesignAxisPosition, xPos)).Where(rrun => rrun.HasCeramicLeft && subrun.PositionsIntersectAlongStripe(rrun, false)).OrderBy(rrun => rrun.AxisPosition).ToList();
						if (topBottomRuns.Count < 1)
						{
							continue;
						}
						AbstractStructureRun aboveRun = topBottomRuns.First();
						
						//Once intersection has been found, calculate the intersection positions
						double commonStart = Math.Max(subrun.StartPosition, aboveRun.StartPosition);
						double commonEnd = Math.Min(subrun.EndPosition, aboveRun.EndPosition);

						// Stretches of the run outside the overlap go back into the queue so they
						// can pair with other partners.
						if (Utils.IsLT(subrun.StartPosition, commonStart))
						{
							AbstractStructureRun newSubRun = (subrun is VerticalStructureRun) ? new VerticalStructureRun(subrun as VerticalStructureRun, false) : new HorizontalStructureRun(subrun as HorizontalStructureRun, false);
							newSubRun.EndPosition = commonStart;
							queue.Enqueue(newSubRun);
						}

						if (Utils.IsLT(commonEnd, subrun.EndPosition))
						{
							AbstractStructureRun newSubRun = (subrun is VerticalStructureRun) ? new VerticalStructureRun(subrun as VerticalStructureRun, false) : new HorizontalStructureRun(subrun as HorizontalStructureRun, false);

							newSubRun.StartPosition = commonEnd;
							queue.Enqueue(newSubRun);
						}

						//Number of spans needed from row1 to aboveRun
						long spanCount = Utils.d2i(Math.Max(1.0, Math.Ceiling((Utils.ZERO + Math.Abs(aboveRun.AxisPosition - row1.AxisPosition)) / maxSpanDims)));

						double spanOffset = (aboveRun.DesignAxisPosition - row1.DesignAxisPosition) / spanCount;

						for (long span = 1; span < spanCount; span++)
						{
							AbstractStructureRun newSubRun  = (row1 is VerticalStructureRun) ? new VerticalStructureRun(row1 as VerticalStructureRun, false) { HasCeramicLeft = true, HasCeramicRight = true } : new HorizontalStructureRun(row1 as HorizontalStructureRun, false) { HasCeramicBottom = true, HasCeramicTop = true };

							newSubRun.HasCustomAxisPosition = false;
							newSubRun.StartPosition = commonStart;
							newSubRun.EndPosition = commonEnd;
							newSubRun.AxisPlacedAtExtreme = false;
							newSubRun.CornerSolution = CornerSolutionType.None;
							newSubRun.CeramicEdgePositions.UnionWith(row1.CeramicEdgePositions);

							// Intermediates are spaced evenly between the two design positions;
							// with design positions 0 and 1500 and 3 bays they fall at 500 and
							// 1000.
							newSubRun.AxisPosition = row1.DesignAxisPosition + (span * spanOffset);                                      //Multiplied by the number of iterations
							missingRuns.Add(newSubRun);
						}
					}
				}
			}
			// The new runs are simplified without reinforcements, so this does not recurse again.
			simplifiedRuns.AddRange(SimplifiedRuns(dataModel, missingRuns, false));
		}

		internal virtual void CleanSimplifiedRuns(ref List<AbstractStructureRun> simplifiedRuns)
		{
			AbstractStructureRun[] runsArray = simplifiedRuns.ToArray();

			for (int i1 = 0; i1 < runsArray.Length; i1++)
			{
				AbstractStructureRun run = runsArray[i1];
				//Remove runs that are repeated, as some of these runs are not being ditched as quickly as they are supposed to.
				List<AbstractStructureRun> repeatedXRun = simplifiedRuns.Where(r2 => Utils.AreEqual(run.AxisPosition, r2.AxisPosition) && Utils.AreEqual(run.StartPosition, r2.StartPosition) && Utils.AreEqual(run.EndPosition, r2.EndPosition)).ToList();
				// Two matching runs with opposite ceramic sides and different design positions are
				// a back-to-back pair; each moves a sixth of their design gap towards its ceramics
				// instead of being removed.
				if (repeatedXRun.Count() == 2 && repeatedXRun.First().DesignAxisPosition != repeatedXRun.Last().DesignAxisPosition && repeatedXRun.First().HasCeramicLeft == !repeatedXRun.Last().HasCeramicLeft && repeatedXRun.First().HasCeramicRight == !repeatedXRun.Last().HasCeramicRight)
				{
					double diff = Math.Abs(repeatedXRun.First().DesignAxisPosition - repeatedXRun.Last().DesignAxisPosition);
					repeatedXRun.First().AxisPosition += ((repeatedXRun.First().HasCeramicLeft ? 1 : -1) * diff) / 6;
					repeatedXRun.Last().AxisPosition += ((repeatedXRun.Last().HasCeramicLeft ? 1 : -1) * diff) / 6;
				}
				else if (Utils.IsLTE(run.Length, MinProfileLength) || repeatedXRun.Count > 1)
				{
					simplifiedRuns.Remove(run);
				}
			}
		}

		private void MergeIntoRuns(VerticalStructureRun run, List<VerticalStructureRun> runList, ref RunContext context)
		{
			//Merge series of contiguous VStructureRuns on X

			List<VerticalStructureRun> candidates = runList.Where(r => Utils.AreEqual(r.X, run.X) && run.PositionsIntersectAlongStripe(r, true)).ToList();

			runList.RemoveAll(r => candidates.Contains(r));

			//Add the current run to the set of candidates
			List<VerticalStructureRun> runsToMerge = new List<VerticalStructureRun>(candidates);
			runsToMerge.Add(run);

			//Clear out candidates (we will use it to assemble the new runs)
			candidates.Clear();

			//Create a series of new runs from the combination of all stacked runs; begin by ordering
			//	    the start of each run
			SortedSet<double> heights = new SortedSet<double>(runsToMerge.SelectMany(r => new double[] { r.Y1, r.Y2 }), new DoubleComparer());

			double lastY = heights.First();

			foreach (double y in heights.Skip(1))
			{
				VerticalStructureRun newRun = new VerticalStructureRun(run, false) { Y1 = lastY, Y2 = y };
				foreach (VerticalStructureRun containedRun in runsToMerge.Where(r => newRun.PositionsIntersectAlongStripe(r, false)))
				{
					newRun.MergeWith(context.dataModel, containedRun);
				}
				candidates.Add(newRun);
				lastY = y;
			}

			//Filter candidates, discarding all runs shorter than MinProfileLength
			runList.AddRange(candidates.Where(r => Utils.IsGT(r.Length, MinProfileLength)));
		}

		private void FitRunToStructure(VerticalStructureRun run, bool relocateX, ref RunContext context)
		{
			bool incompleteRun = false;
			bool touchesBuilding = false;

			// Squared run length in Clipper units, compared against the summed squared lengths of
			// the clipped pieces; for a 2000 mm run at a scaling factor of 10 it is
			// 2000*2000*10*10 = 400,000,000.
			double runSquareLength = ((run.Y2 - run.Y1) * (run.Y2 - run.Y1)) * Polygon.ClipperScalingFactor * Polygon.ClipperScalingFactor;

			List<ClipperLib.IntPoint> lineToPath = run.ToScaledClipper();
			ClipperLib.Clipper c = new ClipperLib.Clipper();
			c.AddPath(lineToPath, ClipperLib.PolyType.ptSubject, false);
			c.AddPaths(context.structureContour, ClipperLib.PolyType.ptClip, true);

			ClipperLib.PolyTree solution = new ClipperLib.PolyTree();
			// The open line is the subject and the contour the clip, so the result holds only the
			// parts of the line inside the contour; even-odd on the clip lets nested contour rings
			// cut holes.
			c.Execute(ClipperLib.ClipType.ctIntersection, solution, ClipperLib.PolyFillType.pftNonZero, ClipperLib.PolyFillType.pftEvenOdd);

			long solutionSquareLength = solution.Childs.Sum(p => ClipperSquareLength(p));

			// A run lying fully inside the contour clips to one piece of the same length, so any
			// difference in squared length marks a run that is partly or wholly outside the
			// building.
			incompleteRun = !Utils.AreEqual(solutionSquareLength, runSquareLength);
			// Zero means nothing of the run survived the intersection; any positive sum means at
			// least part of it lies inside the contour.
			touchesBuilding = Utils.IsGT(solutionSquareLength, 0);
			//Only relocate X axis if we need to (when one of the sides of the run falls out of the coveted polygon)

			if (relocateX && incompleteRun) //incompleteRun true means atleast the partial run falls out of the building
			{
				double newAxisXRun = double.MaxValue;
				double distanceXToRun = double.MaxValue;
				Point pA = new Point(run.X, run.Y1);
				Point pB = new Point(run.X, run.Y2);
				double newPieceY1 = run.Y1;
				double newPieceY2 = run.Y2;
				bool collinearRun = false;

				//For each point of the structure border in both axis, compute the distance and return the line that falls out the less in regards of the center of our line
				foreach (Polygon structure in StructureContourLines)
				{
					Point previousPoint = structure.Points.Last();
					foreach (Point currentPoint in structure.Points)
					{
						double collinearMinDist = double.MaxValue;
						double structureXMerge = double.MaxValue;
						bool projectionInRun = true;
						
						//Vertical collinear border found, Left/Right wall
						if (Utils.AreEqual(previousPoint.X,currentPoint.X))
						{
							structureXMerge = currentPoint.X;
							collinearMinDist = (currentPoint.X - run.X) * (currentPoint.X - run.X);
							// The wall segment lies wholly above or below the run, so the nearest
							// endpoint distance is used instead of the straight horizontal gap.
							if (Utils.IsGT(Math.Min(previousPoint.Y, currentPoint.Y), run.Y2) || Utils.IsGT(run.Y1, Math.Max(previousPoint.Y, currentPoint.Y))) //The collinear projection falls outside the run so no need to use it, just use the two closest possible distance between the line and a point from run
							{
								projectionInRun = false;
								collinearMinDist = new double[] { pA.SquareDistanceTo(previousPoint), pA.SquareDistanceTo(currentPoint), pB.SquareDistanceTo(previousPoint), pB.SquareDistanceTo(currentPoint) }.Min();
							}
						}
						//Horizontal non-collinear border found, Top/Bottom wall
						else if (Utils.IsLTE(Math.Min(previousPoint.X,currentPoint.X),run.X) && Utils.IsLTE(run.X,Math.Max(previousPoint.X,currentPoint.X)))
						{
							structureXMerge = run.X;
							double projection = pA.ProjectXOnSegment(previousPoint, currentPoint);
							Point pPoint = new Point(pA.X, projection);
							collinearMinDist = Math.Min(pPoint.SquareDistanceTo(pA), pPoint.SquareDistanceTo(pB));
						}
						//If distance from collinear point is <= than the minimum distance, add it as a candidate for the new piece line
						if (Utils.IsLTE(collinearMinDist,distanceXToRun ))
						{
							// A candidate wins either as the first collinear edge sitting exactly
							// on the run while the run still touches the building, or by lying
							// closer in X than the current best; a same-X edge only replaces the
							// best when ceramics flank both sides.
							if (Utils.AreEqual(run.X, structureXMerge) && !collinearRun && touchesBuilding || Utils.IsLT(Math.Abs(structureXMerge - run.X), Math.Abs(newAxisXRun - run.X)) && (!Utils.AreEqual(run.X, structureXMerge) || (run.HasCeramicLeft && run.HasCeramicRight))) //If the distance between the new axis and ceramic edge is lower than the previous axis
							{
								// Once the run sits on a collinear edge it is kept in place and
								// merged directly below, so later edges cannot drag it elsewhere.
								collinearRun = (Utils.AreEqual(structureXMerge, run.X)); //Never move a collinear ceramic edge (that stops a line from being expanded indefinitely).
								distanceXToRun = collinearMinDist;
								newAxisXRun = structureXMerge;
								// The Y range is narrowed to the wall segment only for a vertical
								// wall whose extent overlaps the run; otherwise the run keeps its
								// own heights.
								if (Utils.AreEqual(previousPoint.X,currentPoint.X) && projectionInRun) //Reduce Y of rectangle only if this match is with a collinear segment
								{
									newPieceY1 = Math.Min(previousPoint.Y, currentPoint.Y);
									newPieceY2 = Math.Max(previousPoint.Y, currentPoint.Y);
								} else {
									newPieceY1 = run.Y1;
									newPieceY2 = run.Y2;
								}
							}	
						}
						previousPoint = currentPoint;
					}
				}

				if (collinearRun)
				{
					MergeIntoRuns(run, context.secondStepRuns, ref context);
					return;
				}
				else
				{
					// Only edge runs, with ceramics missing on one side, are moved to a corner,
					// and only when a different wall X was actually found.
					if (( !run.HasCeramicLeft || !run.HasCeramicRight) && (newAxisXRun < double.MaxValue && !Utils.AreEqual(newAxisXRun, run.X) ))
					{
						run = GetCornerSolutionRun(context.dataModel, run, newAxisXRun, newPieceY1, newPieceY2);
					}
				}
			}
			MergeIntoRuns(run, context.secondStepRuns, ref context);
		}
	}
}
