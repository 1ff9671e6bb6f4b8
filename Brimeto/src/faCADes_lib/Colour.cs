/*
 * Named colour for the UI that keeps a System.Drawing colour with a name and optional system name,
 * compares by Name only and builds a WPF brush from the ARGB values.
 */
using System;
using System.Drawing;
using PropertyChanged;

namespace Brimeto.faCADes_lib
{
    [AddINotifyPropertyChangedInterface]
    public class Colour : IEquatable<Colour>
    {
        public Color Color { get; set; } = new Color();

        public string Name { get; set; }

        public string SystemName { get; set; }

        public bool Equals(Colour other)
        {
            return other != null && string.Equals(Name, other.Name);
        }

        public string ShowName
        {
            // The system name is shown when present, otherwise the plain name.
            get { return String.IsNullOrWhiteSpace(SystemName) ? Name : SystemName; }
        }

        /// <summary>
        /// Each read creates a new brush.
        /// </summary>
        public System.Windows.Media.SolidColorBrush Brush { get { return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(Color.A, Color.R, Color.G, Color.B)); } }

        public Colour()
        {
        }
    }
}
