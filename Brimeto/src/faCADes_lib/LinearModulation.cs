/*
 * Models a run along one axis, from Position over ModulationLength, that is filled with items
 * whose actual size may differ from their design size, and measures how far the items' span misses
 * the run. An item keeps an actual size only when it differs from its design size, and until then
 * reports the design size. All of the run's totals are worked out again from Items on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimeto.faCADes_lib
{
    
    public class LinearModulation
    {            
        /// <summary>
        /// Items may be added in any order; CoveredLength sorts a copy by MinPosition.
        /// </summary>
        public List<ModulationItem> Items = new List<ModulationItem>();

        private LinearModulation()
        {
        }

        public LinearModulation(double position, double endPosition)
        {
            Position = position;
            // Kept as a length, so 250 to 1450 gives 1200; changing Position later leaves it as it
            // is.
            ModulationLength = endPosition - position;
        }
                
        public double Position { get; set; }

        public double ModulationLength { get; set; }

        public double CutLength
        {
            get
            {
                // Adds up what each cut item lost; for example, design 600 cut to 450 adds 150.
                return Items.Where(x => x.IsCut).Sum(x => x.DesignSize - x.ActualSize);
            }
        }

        public double ExtraLength
        {
            get
            {
                return Items.Where(x => x.IsLengthened).Sum(x => x.ActualSize - x.DesignSize);
            }
        }

        public double CoveredLength
        {
            get
            {
                if (Items.Count == 0)
                {
                    return 0;
                }
                List<ModulationItem> ordered = Items.OrderBy(i => i.MinPosition).ToList();
                // Spans from the lowest start to the end of the item with the highest MinPosition;
                // items at 0 (size 600) and 600 (size 450) give 600 + 450 - 0 = 1050.
                return ordered.Last().MinPosition + ordered.Last().ActualSize - ordered.First().MinPosition;
            }
        }

        public double SizeDeviation
        {
            get
            {
                // Absolute, so running 20 over and running 20 short both give 20.
                return Math.Abs(CoveredLength - ModulationLength);
            }
        }
        
        public class ModulationItem
        {
            /// <summary>
            /// Zero means no override is set, and the getter then falls back to DesignSize.
            /// </summary>
            private double _actualSize = 0;

            public ModulationItem()
            {
            }

            public ModulationItem(ModulationItem o)
            {
                MinPosition = o.MinPosition;
                DesignSize = o.DesignSize;
                // DesignSize is set before ActualSize because the setter compares the new value
                // with it to decide whether to keep an override.
                ActualSize = o.ActualSize;
            }

            public double MinPosition { get; set; }

            public double DesignSize { get; set; }

            public double ActualSize
            {
                get
                {
                    // A stored value that is not greater than zero yields DesignSize, so setting
                    // zero or a negative size brings back the design size.
                    return Utils.IsGT(_actualSize, 0) ? _actualSize : DesignSize; 
                }
                set
                {
                    // A value equal to DesignSize is stored as zero, so the item keeps following
                    // DesignSize if that changes later.
                    _actualSize = Utils.AreEqual(value, DesignSize, 0) ? 0 : value;
                }
            }

            public bool IsWhole
            {
                get
                {
                    return Utils.AreEqual(ActualSize, DesignSize, 0);
                }
            }

            public bool IsCut
            {
                get
                {
                    return Utils.IsLT(ActualSize, DesignSize);
                }
            }

            public bool IsLengthened
            {
                get
                {
                    return Utils.IsGT(ActualSize, DesignSize);
                }
            }

            public double SizeDeviation
            {
                get
                {
                    return Math.Abs(ActualSize - DesignSize);
                }
            }
        }
    }
}
