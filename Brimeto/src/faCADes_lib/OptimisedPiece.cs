/*
 * Groups up to three pieces onto the design area of a first piece, for nesting offcuts. GetBestFit
 * decides where a second piece can sit against the first in four orientations. AddPiece applies
 * that decision and records the leftover width and height in AvailableX and AvailableY.
 * CanFitPiece later checks a candidate against that leftover. Fit is tested by CanFitPiece, not by
 * AddPiece, which places a third piece as given. Each piece setter raises PropertyChanged for the
 * piece, SinglePieces and CutArea, because both derived values change with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimeto.faCADes_lib
{
    public class OptimisedPiece : System.ComponentModel.INotifyPropertyChanged
    {
        public enum BestFitEnum
        {
            NO_FIT = -1,
            SIDE_TO_SIDE,          // second piece starts to the right of first
            SIDE_TO_SIDE_ROTATED,   // second piece starts to the right of first when rotated by 90 degrees
            ON_TOP,                // second piece starts above first
            ON_TOP_ROTATED         // second piece starts above first when rotated by 90 degrees
        };

        private OptimisedPiece() { }
        public OptimisedPiece(Piece firstPiece)
        {
            Piece1 = firstPiece;
        }

        public System.Collections.Generic.IEnumerable<Piece> SinglePieces
        {
            // Where is deferred, so each read rebuilds the list from the current pieces. It drops
            // unset slots and pieces whose area Utils.IsGT does not rate above zero.
            get { return new Piece[] { Piece1, Piece2, Piece3 }.Where(p => p != null && Utils.IsGT(p.PieceArea, 0)); }
        }

        public Piece Piece1
        {
            get { return piece1; }
            set
            {
                // An unchanged assignment returns before any notification is raised.
                if (Equals(piece1, value)) return;
                piece1 = value;
                OnPropertyChanged("SinglePieces");
                OnPropertyChanged("CutArea");
                OnPropertyChanged("Piece1");
            }
        }
        public Piece Piece2
        {
            get { return piece2; }
            set
            {
                if (Equals(piece2, value)) return;
                piece2 = value;
                OnPropertyChanged("SinglePieces");
                OnPropertyChanged("CutArea");
                OnPropertyChanged("Piece2");
            }
        }
        public Piece Piece3
        {
            get { return piece3; }
            set
            {
                if (Equals(piece3, value)) return;
                piece3 = value;
                OnPropertyChanged("SinglePieces");
                OnPropertyChanged("CutArea");
                OnPropertyChanged("Piece3");
            }
        }
        public void AddPiece(Piece p)
        {
            // While only Piece1 is set, the piece is placed beside or on top of it. Otherwise it
            // becomes Piece3.
            if (Piece2 == null)
            {
                switch (GetBestFit(p))
                {
                    // Adjust x and y available
                    case BestFitEnum.SIDE_TO_SIDE:
                        {
                            AvailableX = Piece1.DesignWidth - Piece1.Width;
                            AvailableY = Piece1.DesignHeight - p.Height; // values come to us unrotated
                        }
                        break;
                    case BestFitEnum.SIDE_TO_SIDE_ROTATED:
                        {
                            AvailableX = Piece1.DesignWidth - Piece1.Width;
                            AvailableY = Piece1.DesignHeight - p.Width;  // values come to us unrotated
                        }
                        break;
                    case BestFitEnum.ON_TOP:
                        {
                            AvailableX = Piece1.DesignWidth - p.Width; // values come to us unrotated
                            AvailableY = Piece1.DesignHeight - Piece1.Height;
                        }
                        break;
                    case BestFitEnum.ON_TOP_ROTATED:
                        {
                            AvailableX = Piece1.DesignWidth - p.Height;
                            AvailableY = Piece1.DesignHeight - Piece1.Height;
                        }
                        break;
                    // With NO_FIT the object is left unchanged and p is not stored.
                    default:
                        return;

                }
                // Piece2 is assigned only after AvailableX and AvailableY are set. The passed
                // piece is then given Piece1's design size.
                Piece2 = p;
                Piece2.DesignHeight = Piece1.DesignHeight;
                Piece2.DesignWidth = Piece1.DesignWidth;
            }
            else
            {
                // A third piece uses up the leftover space, so both values are zeroed.
                AvailableX = 0;
                AvailableY = 0;
                Piece3 = p;
                Piece3.DesignHeight = Piece1.DesignHeight;
                Piece3.DesignWidth = Piece1.DesignWidth;
            }
        }

        /// <summary>
        /// The tests run in enum order, and the first one that passes wins. For example, take a
        /// design of 100 by 50 and a Piece1 of 60 wide and 40 high. A p of 30 by 20 passes
        /// SIDE_TO_SIDE, because 20 &lt;= 50 and 60 + 30 &lt;= 100. AddPiece then sets AvailableX
        /// to 40 and AvailableY to 30.
        /// </summary>
        public BestFitEnum GetBestFit(Piece p)
        {
            if (Utils.IsLTE(p.Height, Piece1.DesignHeight) && Utils.IsLTE(Piece1.Width + p.Width, Piece1.DesignWidth)) return BestFitEnum.SIDE_TO_SIDE;
            else if (Utils.IsLTE(p.Width, Piece1.DesignHeight) && Utils.IsLTE(Piece1.Width + p.Height, Piece1.DesignWidth)) return BestFitEnum.SIDE_TO_SIDE_ROTATED;
            else if (Utils.IsLTE(p.Width, Piece1.DesignWidth) && Utils.IsLTE(Piece1.Height + p.Height, Piece1.DesignHeight)) return BestFitEnum.ON_TOP;
            else if (Utils.IsLTE(p.Height, Piece1.DesignWidth) && Utils.IsLTE(Piece1.Height + p.Width, Piece1.DesignHeight)) return BestFitEnum.ON_TOP_ROTATED;
            else return BestFitEnum.NO_FIT;
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Piece piece1;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Piece piece2;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Piece piece3;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private double availableX = 0;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private double availableY = 0;
        private double AvailableX
        {
            get { return availableX; }
            set { if (availableX != value) { availableX = value;  OnPropertyChanged("AvailableX"); } }
        }
        private double AvailableY
        {
            get { return availableY; }
            set { if (availableY != value) { availableY = value;  OnPropertyChanged("AvailableY"); } }
        }

        /// <summary>
        /// The answer depends on how many pieces are already held, so it must be asked against the
        /// current state before AddPiece.
        /// </summary>
        public bool CanFitPiece(Piece p)
        {
            if (Piece2 == null)     // for nesting a piece of similar size or smaller
            {
                return (GetBestFit(p) != BestFitEnum.NO_FIT);
            }
            else
            {
                if (Piece3 == null) // may be nesting or nesting and on-top piece
                {
                    // Both orientations of p are tried against the leftover area recorded by
                    // AddPiece.
                    if (Utils.IsLTE(p.Width, AvailableX) && Utils.IsLTE(p.Height, AvailableY)) return true;
                    if (Utils.IsLTE(p.Height, AvailableX) && Utils.IsLTE(p.Width, AvailableY)) return true;
                }
            }
            return false;   // will never fit, no more space or not workable
        }

        /// <summary>
        /// Keeps subscriber delegates out of serialization of the event's backing field.
        /// </summary>
        [field: System.NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs eventArgs) => PropertyChanged?.Invoke(this, eventArgs);

        private void OnPropertyChanged(string propertyName) => OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// This is Piece1's design area minus the areas of the counted pieces. For example, a
        /// design area of 5000 holding pieces of 2400 and 600 gives 2000.
        /// </summary>
        public double CutArea => Piece1.DesignPieceArea - SinglePieces.Sum(p => p.PieceArea);
    }

}
