/*
 * Builds the structure layout for this facade. GetStructureRuns turns the outline into vertical
 * runs clipped to the contour and takes horizontal runs from the horizontal edges of each piece,
 * then splits, merges and simplifies them. DesignStructure calls it, flips the runs, assigns HPL
 * profile cuts, adds union and crossing accessories, flips back and finally places clamp
 * accessories. TopClamps and BottomClamps are shared state: SplitToStandardPositions fills them
 * while runs are computed, and DesignStructure clears them first and reads them last.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimeto.faCADes_lib
{
	class CELOGR_HPLFacade : GenericStartWholeTopFacade
	{

		#region Structure runs

		public override AbstractFacade.StructureRunDataContainer GetStructureRuns(DataModel dataModel)
		{
			AbstractFacade.StructureRunDataContainer srdc = new AbstractFacade.StructureRunDataContainer();

			#region find structure runs

			var facadeBoundingBox = Contour.BoundingBox;

			int maxHorizontalExtremeDistance = dataModel.SystemConfiguration.Variables.General.MaxHorizontalDistanceSupportProfileExtreme_mm;

			// Distinct X coordinates of the contour and every hole, sorted; DoubleComparer decides
			// which near-equal values count as one, and each consecutive pair bounds a strip that
			// gets its own vertical supports.
			var relevantXCoordinates = new SortedSet<double>(
				new[] { Contour }.Concat(Holes).SelectMany(p => p.Points.Select(po => po.X)),
				new DoubleComparer());

			int arbitraryMinWidth = 100;
			int minViableYProfile = 100;

			// Falls back to the bounding box edges when the points give no strip or cover less
			// than the full width, so one strip spanning the whole facade is processed.
			if (relevantXCoordinates.Count < 2 ||
				Utils.IsLT(relevantXCoordinates.Last() - relevantXCoordinates.First(), facadeBoundingBox.Width))
			{
				relevantXCoordinates = new SortedSet<double> { facadeBoundingBox.Min.X, facadeBoundingBox.Max.X };
			}

			var first = relevantXCoordinates.First();
			var last = relevantXCoordinates.Last();

			// first is the left edge of the current strip and only moves when a strip is
			// processed; an X closer than arbitraryMinWidth to it is skipped unless it is the last
			// one, so narrow gaps join the next wider strip.
			foreach (var nextXPosition in relevantXCoordinates.Skip(1))
			{
				if ((Utils.IsLT(nextXPosition - first, arbitraryMinWidth) && Utils.IsLT(nextXPosition, last)))
				{
					continue;
				}

				var verticalPositions = DistributeSupports(first, nextXPosition, dataModel.SystemConfiguration.Variables.General.MaxDistanceBetweenProfiles_mm, maxHorizontalExtremeDistance).ToList();

				// DistributeSupports returns two equal values when a strip is too narrow for both
				// margins (0 to 150 with a 100 margin gives 75 and 75); they are spread to 65 and
				// 85 so two distinct lines remain.
				if (verticalPositions.Count == 2 && Utils.AreEqual(verticalPositions.Last(), verticalPositions.First(), 0))
				{
					verticalPositions = new List<double> { verticalPositions.First() - 10, verticalPositions.Last() + 10 };
				}

				// Each support becomes an open vertical line over the full bounding box height;
				// intersecting it with the scaled outline (holes included, even-odd fill) cuts it
				// into the parts that lie on the facade.
				var clipContainer = new ClipperLib.Clipper();
				clipContainer.AddPaths(verticalPositions.Select(vp =>
				{
					var poly = new Polygon();
					poly.Points.Add(new Point(vp, facadeBoundingBox.Min.Y));
					poly.Points.Add(new Point(vp, facadeBoundingBox.Max.Y));

					return poly.ToScaledClipper();
				}).ToList(), ClipperLib.PolyType.ptSubject, false);

				clipContainer.AddPaths(ToScaledClipper(0), ClipperLib.PolyType.ptClip, true);

				var solution = new ClipperLib.PolyTree();
				clipContainer.Execute(ClipperLib.ClipType.ctIntersection, solution, ClipperLib.PolyFillType.pftNonZero, ClipperLib.PolyFillType.pftEvenOdd);
				// Only two-point results that Clipper.Orientation accepts become vertical runs
				// with a forced L cut, and parts not longer than minViableYProfile are dropped.
				var verticalStructureRuns =
									from c in solution.Childs.Select(c => c.Contour)
									where c.Count == 2 && ClipperLib.Clipper.Orientation(c)
									select new Polygon(c) into p
									select new VerticalStructureRun
									{
										AxisPosition = p.BoundingBox.Min.X,
										StartPosition = p.BoundingBox.Min.Y,
										EndPosition = p.BoundingBox.Max.Y,
										ForcedProfileCut = ProfileCutType.L,
										IsForcedProfileCut = true,
										HasCustomAxisPosition = true
									} into vru
									where Utils.IsLT(minViableYProfile, vru.Length)
									select vru;

				srdc.VerticalStructureRuns.AddRange(verticalStructureRuns);

				first = nextXPosition;
			}

			// Clipped pieces use their clip shape; pieces with fewer than two points have no
			// edges.
			foreach (var p in Pieces)
			{
				var c = p.IsClipped ? p.ClipShape : p.Contour;

				if (c.Points.Count < 2) { continue; }

				// Starting from the last point makes the walk include the closing edge back to the
				// first point.
				var previousPoint = c.Points.Last();

				foreach (var overallPoint in c.Points)
				{
					if (Utils.AreEqual(previousPoint.Y, overallPoint.Y, 0) &&
						!Utils.AreEqual(previousPoint.X, overallPoint.X, 0))
					{
						// Edge direction picks the ceramic side: an edge toward smaller X, such as
						// 500 to 0, marks HasCeramicBottom; one toward larger X marks
						// HasCeramicTop.
						var hsr = new HorizontalStructureRun
						{
							AxisPosition = overallPoint.Y,
							StartPosition = Math.Min(previousPoint.X, overallPoint.X),
							EndPosition = Math.Max(previousPoint.X, overallPoint.X),
							HasCeramicBottom = Utils.IsLT(overallPoint.X, previousPoint.X),
							HasCeramicTop = Utils.IsGT(overallPoint.X, previousPoint.X)
						};

						hsr.CeramicEdgePositions.UnionWith(new[] { previousPoint.X, overallPoint.X });

						srdc.HorizontalStructureRuns.Add(hsr);
					}

					previousPoint = overallPoint;
				}
			}

			#endregion find structure runs

			#region CELOGR HPL special

			// SplitToStandardPositions shortens runs in place and returns only the extra pieces as
			// a finished list, so the list is not changed while being read; for horizontal runs it
			// also records clamp positions.
			srdc.VerticalStructureRuns.AddRange(SplitToStandardPositions(srdc.VerticalStructureRuns).Cast<VerticalStructureRun>());
			srdc.HorizontalStructureRuns.AddRange(SplitToStandardPositions(srdc.HorizontalStructureRuns).Cast<HorizontalStructureRun>());

			srdc.HorizontalStructureRuns = MergeWithSameCoordinates(dataModel, srdc.HorizontalStructureRuns).Cast<HorizontalStructureRun>().ToList();
			srdc.VerticalStructureRuns = SimplifiedRuns(dataModel, srdc.VerticalStructureRuns, true).Cast<VerticalStructureRun>().ToList();
			srdc.HorizontalStructureRuns = SimplifiedRuns(dataModel, srdc.HorizontalStructureRuns, true).Cast<HorizontalStructureRun>().ToList();

			#endregion CELOGR HPL special

			return srdc;
		}

		/// <summary>
		/// Clamp positions keyed by horizontal axis position; DoubleEqualityComparer lets
		/// near-equal axes share a key. Top is filled from runs with HasCeramicTop, Bottom from
		/// runs with HasCeramicBottom.
		/// </summary>
		private Dictionary<double, SortedSet<double>> TopClamps { get; set; } = new Dictionary<double, SortedSet<double>>(new DoubleEqualityComparer());

		private Dictionary<double, SortedSet<double>> BottomClamps { get; set; } = new Dictionary<double, SortedSet<double>>(new DoubleEqualityComparer());

		/// <summary>
		/// Merge structure runs with the exact same coordinates.
		/// </summary>
		private List<AbstractStructureRun> MergeWithSameCoordinates(DataModel dataModel, IEnumerable<AbstractStructureRun> overlappingRuns)
		{
			List<AbstractStructureRun> runs = new List<AbstractStructureRun>();

			// The first run with a given axis, start and end is kept and every later one with the
			// same three values is merged into it, so first occurrences keep their input order.
			foreach (AbstractStructureRun ar in overlappingRuns.ToList())
			{
				AbstractStructureRun sameConditionsAr = runs.Where(r =>
					Utils.AreEqual(ar.AxisPosition, r.AxisPosition, 0) &&
					Utils.AreEqual(ar.StartPosition, r.StartPosition, 0) &&
					Utils.AreEqual(ar.EndPosition, r.EndPosition, 0)).FirstOrDefault();

				if (sameConditionsAr == null)
				{
					runs.Add(ar);
				}
				else
				{
					sameConditionsAr.MergeWith(dataModel, ar);
				}
			}

			return runs;
		}

		/// <summary>
		/// Creates the sorted set for an axis on first use; shared endpoints of adjacent runs are
		/// stored once under DoubleComparer.
		/// </summary>
		private void addHPLClamps(AbstractStructureRun ar, Dictionary<double, SortedSet<double>> clamps)
		{
			if (!clamps.ContainsKey(ar.AxisPosition))
				clamps.Add(ar.AxisPosition, new SortedSet<double>(new DoubleComparer()));
			clamps[ar.AxisPosition].Add(ar.StartPosition);
			clamps[ar.AxisPosition].Add(ar.EndPosition);
		}

		/// <summary>
		/// Split overlaping structure runs to final vertical or horizontal runs.
		/// </summary>
		private List<AbstractStructureRun> SplitToStandardPositions(IEnumerable<AbstractStructureRun> overlappingRuns)
		{
			List<AbstractStructureRun> runs = new List<AbstractStructureRun>();
			var allPositions = new SortedSet<double>(overlappingRuns.Select(r => r.AxisPosition), new DoubleComparer());

			// Each distinct axis position is handled on its own, and every start and end of the
			// runs on it is a possible cut point.
			foreach (double pos in allPositions)
			{
				//Runs on the same position, ordered by end position descending
				var tempStructureRuns = overlappingRuns.Where(hr => Utils.AreEqual(hr.AxisPosition, pos, 0)).OrderByDescending(hr => hr.EndPosition).ToList();

				//Create ordered list of start and end positions from all hps profiles on same position
				var orderedBoundaries = new SortedSet<double>(tempStructureRuns.SelectMany(hr => new[] { hr.StartPosition, hr.EndPosition }), new DoubleComparer());

				foreach (AbstractStructureRun ar in tempStructureRuns)
				{
					if (ar is HorizontalStructureRun)
					{
						// Clamps are recorded before StartPosition is changed below, so they keep
						// the run's full extent.
						if (ar.HasCeramicBottom)
							addHPLClamps(ar, BottomClamps);

						if (ar.HasCeramicTop)
							addHPLClamps(ar, TopClamps);
					}

					// Boundaries that PositionIntersectsAlongStripe accepts for this run, highest
					// first.
					var positions = orderedBoundaries.Where(pos => ar.PositionIntersectsAlongStripe(pos, true)).OrderByDescending(pos => pos).ToList();

					// With more than two boundaries the run keeps the top segment and copies cover
					// each lower one: for 3000, 1000 and 0 the run becomes 1000 to 3000 and one
					// copy for 0 to 1000 is returned.
					if (positions.Count > 2)
					{
						double lastPos = positions[1];
						ar.StartPosition = lastPos;

						foreach (var intersection in positions.Skip(2))
						{
							AbstractStructureRun newAr;

							if (ar is VerticalStructureRun)
							{
								newAr = new VerticalStructureRun((ar as VerticalStructureRun), true);
							}
							else
							{
								newAr = new HorizontalStructureRun((ar as HorizontalStructureRun), true);
							}

							newAr.StartPosition = intersection; newAr.EndPosition = lastPos;
							runs.Add(newAr);

							lastPos = intersection;
						}
					}
				}
			}

			return runs;
		}

		#endregion Structure runs

		#region Structure design

		public override void DesignStructure(DataModel dataModel)
		{
			// GetStructureRuns adds to the clamp maps, so they are emptied first to drop clamps of
			// an earlier design.
			BottomClamps.Clear();
			TopClamps.Clear();

			var srdc = GetStructureRuns(dataModel);

			HorizontalStructure.Clear(); VerticalStructure.Clear();

			List<SystemVariables.WindStressFloor> windStressFloors;
			// Runs are worked in flipped Y coordinates until FlipBackStructure; the wind stress
			// floors from the flip feed the vertical structure.
			srdc.FlipY(dataModel, out windStressFloors);
			CompleteVerticalStructure(dataModel, srdc, windStressFloors);

			HorizontalStructure.AddRange(srdc.HorizontalStructureRuns.Select(r =>
			{
				HorizontalStructureDefinition hsd = new HorizontalStructureDefinition
				{
					AbstractStructureRun = r
				};

				// Both ceramic sides give HPL_P, bottom only HPL_TS, top only HPL_TI; runs with
				// neither keep their own cut and are not forced.
				if (hsd.AbstractStructureRun.HasCeramicBottom && hsd.AbstractStructureRun.HasCeramicTop)
					hsd.AbstractStructureRun.ForcedProfileCut = ProfileCutType.HPL_P;
				else if (hsd.AbstractStructureRun.HasCeramicBottom)
					hsd.AbstractStructureRun.ForcedProfileCut = ProfileCutType.HPL_TS;
				else if (hsd.AbstractStructureRun.HasCeramicTop)
					hsd.AbstractStructureRun.ForcedProfileCut = ProfileCutType.HPL_TI;

				if (hsd.AbstractStructureRun.HasCeramicBottom || hsd.AbstractStructureRun.HasCeramicTop)
					hsd.AbstractStructureRun.IsForcedProfileCut = true;

				return hsd;
			}));

			//Adds unions
			AddUnionElements(dataModel, HorizontalStructure, true);

			AddProfileCrossingElements(dataModel, HorizontalStructure, VerticalStructure);

			//Flipping back to original coordinates
			FlipBackStructure(dataModel);

			// Runs after FlipBackStructure, so structures are matched in the coordinates the
			// clamps were recorded in.
			foreach (double axisPosition in BottomClamps.Keys.Union(TopClamps.Keys))
			{
				// Item2 is true for a bottom clamp and false for a top clamp.
				List<Tuple<double, bool>> allClamps = new List<Tuple<double, bool>>();

				if (BottomClamps.ContainsKey(axisPosition))
					allClamps.AddRange(BottomClamps[axisPosition].Select(c => new Tuple<double, bool>(c, true)));

				if (TopClamps.ContainsKey(axisPosition))
					allClamps.AddRange(TopClamps[axisPosition].Select(c => new Tuple<double, bool>(c, false)));

				var structures = HorizontalStructure.Where(hr => Utils.AreEqual(hr.AbstractStructureRun.AxisPosition, axisPosition, 0)).ToList();

				foreach (var clampItem in allClamps)
				{
					// Each clamp goes to the structure on the same axis that accepts its position,
					// preferring the one reaching furthest; clamps with no match are skipped.
					HorizontalStructureDefinition screwSet = structures.Where(hr => hr.AbstractStructureRun.PositionIntersectsAlongStripe(clampItem.Item1, true))
						.OrderByDescending(hr => hr.AbstractStructureRun.EndPosition).FirstOrDefault();

					if (screwSet == null) continue;

					// A bottom clamp gets a rubber profile offset by minus half the vertical
					// joint, a top clamp a sealing profile offset by plus half; a joint of 8 gives
					// offsets -4 and 4.
					screwSet.Accessories.Add(new StructurePiece
					{
						InsertionPosition = clampItem.Item1,
						Type = clampItem.Item2 ? StructurePiece.PieceType.RubberProfile : StructurePiece.PieceType.SealingProfile,
						Orientation = clampItem.Item2,
						IsForcedOrientation = true,
						AxisOffset = (clampItem.Item2 ? -1 : 1) * dataModel.Calculation.StandardPiece.JointVertical / 2
					});
				}
			}
		}

		private void AddProfileCrossingElements(DataModel dataModel, IEnumerable<HorizontalStructureDefinition> horizontalStructureDefinitions, IEnumerable<VerticalStructureDefinition> verticalStructureDefinitions)
		{
			foreach (var hs in horizontalStructureDefinitions)
			{
				// A crossing needs each run's axis to lie along the other; Distinct drops repeated
				// vertical axes so one screw set is added per crossing position.
				var intersections = verticalStructureDefinitions.Where(vs =>
						hs.AbstractStructureRun.PositionIntersectsAlongStripe(vs.AbstractStructureRun.AxisPosition, true) &&
						vs.AbstractStructureRun.PositionIntersectsAlongStripe(hs.AbstractStructureRun.AxisPosition, true)).
						Select(vs => vs.AbstractStructureRun.AxisPosition).Distinct();

				hs.Accessories.AddRange(intersections.Select(intersection => new StructurePiece
				{
					InsertionPosition = intersection,
					Type = StructurePiece.PieceType.FirstScrewSet
				}));
			}
		}
		#endregion

		#region Support distribution

		internal IEnumerable<double> DistributeSupports(double position, double targetPosition, double maximumDistance, double marginDistance)
		{
			// Multiplying by direction makes Min and Max act as inward limits whichever end is
			// larger.
			double direction = Utils.IsLT(position, targetPosition) ? 1 : -1;
			double halfPosition = (position + targetPosition) / 2;
			// Start and end move inward by marginDistance but never past the midpoint: 0 to 2000
			// with margin 100 gives 100 and 1900, and 2000 to 0 gives 1900 and 100.
			double supportStart = direction * Math.Min(direction * (position + direction * marginDistance), direction * halfPosition);
			double supportEnd = direction * Math.Max(direction * (targetPosition - direction * marginDistance), direction * halfPosition);

			double targetDistance = Math.Abs(supportEnd - supportStart);

			// Gap count is the distance over maximumDistance rounded up, or 1 when the product is
			// near zero; distance 1800 with maximum 600 gives 3 gaps, yielding 100, 700, 1300 and
			// 1900.
			long space_count = Utils.d2i(Math.Ceiling(Utils.AreEqual(0, targetDistance * maximumDistance, 0) ? 1 : targetDistance / maximumDistance));
			double delta = (supportEnd - supportStart) / space_count;

			for (int count = 0; count <= space_count; count++)
			{
				// The last value is set to supportEnd directly so rounding in delta cannot shift
				// the end support.
				double supportPosition = count == space_count ? supportEnd : supportStart + delta * count;
				yield return supportPosition;
			}
		}
		#endregion
	}
}
