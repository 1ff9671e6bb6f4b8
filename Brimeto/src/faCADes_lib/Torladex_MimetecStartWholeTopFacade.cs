/*
 * Extends the base completion of vertical structures by adding a bracket wherever a run starts or
 * ends away from its outermost accessory in the Deviato to BackVent range. For each structure, the
 * slab heights at its axis are fetched once per axis position and cached. The run's start is then
 * checked against the first such accessory and its end against the last. When the distance is more
 * than the configured profile gap, a bracket is added, and its type and offset depend on whether
 * that run end sits on a slab.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimeto.faCADes_lib
{
    internal class Torladex_MimetecStartWholeTopFacade : GenericStartWholeTopFacade
    {
        internal override void CompleteVerticalStructure(
            DataModel dataModel, AbstractFacade.StructureRunDataContainer structureRunsContainer, List<SystemVariables.WindStressFloor> windStressFloors)
        {
            // The base completion runs first, so the brackets are added on top of whatever it
            // produced.
            base.CompleteVerticalStructure(dataModel, structureRunsContainer, windStressFloors);

            // Dictionary of slabs heights in each vertical structure
            var slabHeights = new Dictionary<double, SortedSet<double>>(new DoubleEqualityComparer());

            foreach (VerticalStructureDefinition s in VerticalStructure)
            {
                //Insert staff to hook the last profiles of the corresponding floor level of the building, 
                //due to the small tolerance on the slabs length
                List<StructurePiece> orderedAccessories =
                    s.AllAccessories().Where(
                        a => a.Type >= StructurePiece.PieceType.Deviato && a.Type <= StructurePiece.PieceType.BackVent)
                        .OrderBy(p => p.Position)
                        .ToList();
                // A structure with no accessory in the range gets no brackets.
                if (orderedAccessories.Count < 1)
                {
                    continue;
                }

                // Structures that share an axis reuse one slab set. The set's DoubleComparer is
                // built with the profile gap, and the Contains check below goes through it.
                if (!slabHeights.ContainsKey(s.AbstractStructureRun.AxisPosition))
                    //add the current axis to the dictionary
                    slabHeights[s.AbstractStructureRun.AxisPosition] =
                    new SortedSet<double>(GetSlabsAtX(s.AbstractStructureRun.AxisPosition),
                    new DoubleComparer(dataModel.SystemConfiguration.Variables.General.GapBetweenConsecutiveProfiles_mm));

                // A sign of +1 at the start and -1 at the end turns the offset toward the inside
                // of the run. The accessory list was made with ToList, so a bracket added by the
                // first call doesn't change the Last used by the second call.
                addBracketsForIndependence(
                    s.StructureRun.StartPosition, orderedAccessories.First().Position, 1);
                addBracketsForIndependence(
                    s.StructureRun.EndPosition, orderedAccessories.Last().Position, -1);

                void addBracketsForIndependence(double endPos, double accPos, int sign)
                {
                    // No bracket is added when the run end already lies within the profile gap of
                    // the outermost accessory.
                    if (!Utils.AreEqual(endPos, accPos, dataModel.SystemConfiguration.Variables.General.GapBetweenConsecutiveProfiles_mm))
                    {
                        var structurePieceType = StructurePiece.PieceType.MobileBracket;
                        var insertionOffset = 30.0;
                        // A run end at a slab height gets a FirstBracket with an offset of 61.5
                        // instead of a MobileBracket with 30. For example, an end at 5000 on a
                        // slab gives an insertion at 4938.5, and a start at 1000 off a slab gives
                        // 1030.
                        if (slabHeights[s.AbstractStructureRun.AxisPosition].Contains(endPos))
                        {
                            structurePieceType = StructurePiece.PieceType.FirstBracket;
                            insertionOffset = 61.5;
                        }
                        s.Accessories.Add(
                            new StructurePiece
                            {
                                Type = structurePieceType,
                                Position = endPos,
                                InsertionPosition = endPos + sign * insertionOffset
                            });
                    }
                }
            }
        }
    }
}
