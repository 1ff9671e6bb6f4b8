/*
 * Splits a facade into pieces on a grid built from definition lines: each pair of neighbouring
 * horizontal line positions forms a band, and each pair of neighbouring vertical positions inside
 * a band forms a cell. For every band a vertical modulation is computed from the allowed pieces.
 * Only the pieces whose design heights that modulation uses, with their widths made consistent, go
 * on to the horizontal modulation of each cell. The row and column items of a cell are crossed
 * into pieces, cut against the facade polygon and filtered by minimum size. Any band or cell whose
 * modulation throws DivideByZeroException is skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClipperLib;

namespace Brimeto.faCADes_lib
{
    /// <summary>
    /// Works from the piece sizes and distribution flags inherited from AbstractCalculation.
    /// </summary>
    public class StandardCalculation : AbstractCalculation
    {
        public StandardCalculation()
        {
        }

        /// <summary>
        /// Hands other to the base constructor, which decides which settings carry over.
        /// </summary>
        public StandardCalculation(AbstractCalculation other) : base(other)
        {
        }

        /// <summary>
        /// Returns the pieces of all cells, band by band in ascending horizontal position and,
        /// within a band, cell by cell in ascending vertical position.
        /// </summary>
        internal override IEnumerable<Piece> Calculate(List<List<IntPoint>> polyFacade, IEnumerable<DefinitionLine> definitionLines)
        {
            List<Piece> returnPieces = new List<Piece>();

            // Initial list of pieces
            List<Piece> possiblePieces = new List<Piece>() { StandardPiece };
            // A second or third measure counts only when its flag is set and both nominal sizes
            // are positive. The two checks are independent, so the list can hold StandardPiece and
            // StandardPiece3 without StandardPiece2.
            if (UsesMultipleMeasures && StandardPiece2.NominalHeight > 0 && StandardPiece2.NominalWidth > 0)
                possiblePieces.Add(StandardPiece2);
            if (UsesThreeMeasures && StandardPiece3.NominalHeight > 0 && StandardPiece3.NominalWidth > 0)
                possiblePieces.Add(StandardPiece3);

            // Distinct positions define the band boundaries; the lines at each position are
            // gathered again below with Utils.AreEqual instead of exact equality.
            List<double> horizontalLinePositions = definitionLines.Where(dl => dl.Orientation == Orientation.HORIZONTAL).Select(dl => dl.Position).Distinct().ToList();
            horizontalLinePositions.Sort();
            List<double> verticalLinePositions = definitionLines.Where(dl => dl.Orientation == Orientation.VERTICAL).Select(dl => dl.Position).Distinct().ToList();
            verticalLinePositions.Sort();

            List<DefinitionLine> prevHorizontalLines = null;

            foreach (double topPosition in horizontalLinePositions)
            {
                List<DefinitionLine> horizontalLines = definitionLines.Where(dl => dl.Orientation == Orientation.HORIZONTAL && Utils.AreEqual(dl.Position, topPosition)).ToList();
                // The lowest position has no band before it, so it only seeds the previous-line
                // list.
                if (prevHorizontalLines == null)
                {
                    prevHorizontalLines = horizontalLines;
                    continue;
                }

                // The first line at the position is the fallback; a START line pointing UP is preferred
                // as the band's upper limit when one exists.
                DefinitionLine topLine = prevHorizontalLines.First();
                List<DefinitionLine> topLines = prevHorizontalLines.Where(dl => dl.LineType == LineType.START && dl.Direction == Direction.UP).ToList();
                if (topLines.Count > 0)
                    topLine = topLines.First();

                // A START line pointing DOWN is preferred for the band's lower limit, otherwise the
                // first line found there.
                DefinitionLine bottomLine = horizontalLines.First();
                List<DefinitionLine> bottomLines = horizontalLines.Where(dl => dl.LineType == LineType.START && dl.Direction == Direction.DOWN).ToList();
                if (bottomLines.Count > 0)
                    bottomLine = bottomLines.First();

                // The equidistant flag overrides the measure count; otherwise three, two or one
                // measure decides which modulation class is used.
                LinearModulation verticalModulation;
                try
                {
                    if (EquidistantDistributionY)
                    {
                        verticalModulation = new EquidistantModulation(this, topLine, bottomLine, possiblePieces).Modulate();
                    }
                    else switch (possiblePieces.Count())
                    {
                        case 3:
                            verticalModulation = new ThreeMeasureModulation(this, topLine, bottomLine, possiblePieces).Modulate();
                            break;
                        case 2:
                            verticalModulation = new TwoMeasureModulation(this, topLine, bottomLine, possiblePieces).Modulate();
                            break;
                        default:
                            verticalModulation = new SingleMeasureModulation(this, topLine, bottomLine, possiblePieces).Modulate();
                            break;
                    }
                }
                catch (DivideByZeroException)
                {
                    // The band is dropped without advancing prevHorizontalLines, so the next band
                    // starts from the same upper line.
                    continue;
                }

                // The design heights that the vertical modulation actually placed decide which
                // pieces stay for this band.
                List<double> usedDesignHeights = verticalModulation.Items.Select(x => x.DesignSize).Distinct().ToList();
                // New Piece instances are built, so the Width changes below act on these copies
                // and not on the inherited pieces.
                List<Piece> usedPieces = possiblePieces.Select(x => new Piece(x)).ToList();
                usedPieces.RemoveAll(x => !usedDesignHeights.Contains(x.DesignHeight));

                if (usedPieces.Count > 0)
                {
                    // determine minimum of the widest widths per height
                    double widthCap = usedPieces.GroupBy(x => x.DesignHeight).Select(x => x.Max(y => y.DesignWidth)).Min();
                    Dictionary<double, List<double>> validMeasures = new Dictionary<double, List<double>>();

                    foreach (Piece p in usedPieces)
                    {
                        if (!validMeasures.ContainsKey(p.DesignHeight))
                            validMeasures[p.DesignHeight] = new List<double>();

                        // With the example cap of 500, 300x600 gets Width 500 and, its list being
                        // empty, keeps 600. Then 300x900 gets Width 500 and removes nothing, so
                        // only 600 remains valid for height 300 and the 900 piece is dropped
                        // below. The result depends on the order of the pieces.
                        if (p.DesignWidth > widthCap)
                        {
                            p.Width = widthCap;
                            validMeasures[p.DesignHeight].RemoveAll(w => w > p.DesignWidth);
                        }
                        else
                        {
                            validMeasures[p.DesignHeight].Add(p.DesignWidth);
                        }

                        // Guarantees each height keeps at least one valid width, so no used height
                        // loses all its pieces.
                        if (validMeasures[p.DesignHeight].Count < 1)
                            validMeasures[p.DesignHeight].Add(p.DesignWidth);
                    }

                    // Kill Pieces where design width is wrong
                    usedPieces.RemoveAll(p => !validMeasures.ContainsKey(p.DesignHeight) || !validMeasures[p.DesignHeight].Contains(p.DesignWidth));

                    // Cells are paired the same way as bands: the first vertical position only
                    // seeds the previous-line list.
                    List<DefinitionLine> prevVerticalLines = null;

                    foreach (double rightPosition in verticalLinePositions)
                    {
                        List<DefinitionLine> verticalLines = definitionLines.Where(dl => dl.Orientation == Orientation.VERTICAL && Utils.AreEqual(dl.Position, rightPosition)).ToList();
                        if (prevVerticalLines == null)
                        {
                            prevVerticalLines = verticalLines;
                            continue;
                        }

                        // A START line pointing RIGHT is preferred as the cell's left limit,
                        // otherwise the first line at that position.
                        DefinitionLine leftLine = prevVerticalLines.First();
                        List<DefinitionLine> leftLines = prevVerticalLines.Where(dl => dl.LineType == LineType.START && dl.Direction == Direction.RIGHT).ToList();
                        if (leftLines.Count > 0)
                            leftLine = leftLines.First();

                        // A START line pointing LEFT is preferred as the right limit, otherwise
                        // the first line found.
                        DefinitionLine rightLine = verticalLines.First();
                        List<DefinitionLine> rightLines = verticalLines.Where(dl => dl.LineType == LineType.START && dl.Direction == Direction.LEFT).ToList();
                        if (rightLines.Count > 0)
                            rightLine = rightLines.First();

                        LinearModulation horizontalModulation;
                        try
                        {
                            // The horizontal choice counts the filtered usedPieces, so a band
                            // modulated with three measures can be split across with fewer.
                            if (EquidistantDistributionX)
                            {
                                horizontalModulation = new EquidistantModulation(this, leftLine, rightLine, usedPieces).Modulate();
                            }
                            else switch (usedPieces.Count())
                                {
                                    case 3:
                                        horizontalModulation = new ThreeMeasureModulation(this, leftLine, rightLine, usedPieces).Modulate();
                                        break;
                                    case 2:
                                        horizontalModulation = new TwoMeasureModulation(this, leftLine, rightLine, usedPieces).Modulate();
                                        break;
                                    default:
                                        horizontalModulation = new SingleMeasureModulation(this, leftLine, rightLine, usedPieces).Modulate();
                                        break;
                                }
                        }
                        catch (DivideByZeroException)
                        {
                            // The cell is dropped without advancing prevVerticalLines, so the next
                            // cell spans from the same left line.
                            continue;
                        }

                        // StandardPiece is the template for every part; its sizes are overwritten
                        // in CalculateCell.
                        IEnumerable<Piece> cell = CalculateCell(polyFacade, StandardPiece, horizontalModulation, verticalModulation);
                        returnPieces.AddRange(cell);

                        prevVerticalLines = verticalLines;
                    }
                }
                // Also reached when no pieces survive the height filter, so such a band still
                // moves the upper limit on.
                prevHorizontalLines = horizontalLines;
            }
            return returnPieces;
        }

        /// <summary>
        /// Crosses every vertical item (row) with every horizontal item (column). The sequence is
        /// deferred and is run when Calculate adds it to its result.
        /// </summary>
        private IEnumerable<Piece> CalculateCell(List<List<IntPoint>> polyFacade, Piece standardPiece, LinearModulation horizontalModulation, LinearModulation verticalModulation)
        {
            double y = verticalModulation.Position;
            double x = horizontalModulation.Position;

            return verticalModulation.Items
                .SelectMany(l => horizontalModulation.Items, (l, r) => new Tuple<LinearModulation.ModulationItem, LinearModulation.ModulationItem>(l, r))
                .SelectMany(t =>
                {
                    LinearModulation.ModulationItem v = t.Item1;
                    LinearModulation.ModulationItem h = t.Item2;

                    List<Piece> retPieces = new List<Piece>();
                    // Each part is placed at the modulation origin plus the item offsets. For
                    // example, x 1000 with h.MinPosition 600 and y 0 with v.MinPosition 300 give
                    // Start (1600, 300).
                    Piece part = new Piece(standardPiece)
                    {
                        DesignWidth = h.DesignSize,
                        DesignHeight = v.DesignSize,
                        Width = h.ActualSize,
                        Height = v.ActualSize,
                        Start = new Point(x + h.MinPosition, y + v.MinPosition)
                    };

                    // Keeps only the partition pieces whose PieceHeight and PieceWidth reach the
                    // standard piece's minimums.
                    retPieces.AddRange(GetPartitionPieces(polyFacade, part).Where(p => p.PieceHeight >= standardPiece.MinPieceHeight && p.PieceWidth >= standardPiece.MinPieceWidth));

                    return retPieces;
                });

        }
    }
}
