// Stands in for AutoCAD's Autodesk.AutoCAD.Colors and the font descriptor of Autodesk.AutoCAD.GraphicsInterface.
namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod { ByBlock = 192, ByLayer = 193, ByColor = 194, ByAci = 195 }

    public partial class Color
    {
        static readonly string[] names = { "red", "yellow", "green", "cyan", "blue", "magenta", "white" };
        static readonly int[] rgb = { 0xFF0000, 0xFFFF00, 0x00FF00, 0x00FFFF, 0x0000FF, 0xFF00FF, 0xFFFFFF, 0x808080, 0xC0C0C0 };

        public ColorMethod ColorMethod { get; private set; }
        public short ColorIndex { get; private set; }
        public bool IsByLayer => ColorMethod == ColorMethod.ByLayer;

        public static Color FromColorIndex(ColorMethod method, short index) => new Color { ColorMethod = method, ColorIndex = index };

        /// <summary>
        /// A ByBlock colour shows its index here, where AutoCAD shows BYBLOCK.
        /// </summary>
        public string ColorNameForDisplay => IsByLayer ? "BYLAYER" : ColorIndex >= 1 && ColorIndex <= 7 ? names[ColorIndex - 1] : ColorIndex.ToString();

        /// <summary>
        /// The ACI palette: 1-9 fixed, 10-249 24 hues of 15° each in five shades (odd indexes half
        /// saturated), 250-255 greys.
        /// </summary>
        public System.Drawing.Color ColorValue
        {
            get
            {
                int i = ColorIndex;
                if (i >= 1 && i <= 9) return System.Drawing.Color.FromArgb(255, System.Drawing.Color.FromArgb(rgb[i - 1]));
                if (i >= 250) { int g = 51 + (i - 250) * 41; return System.Drawing.Color.FromArgb(g, g, g); }
                if (i < 10) return System.Drawing.Color.Black;
                double h = (i / 10 - 1) * 15, v = new[] { 1, 0.8, 0.6, 0.5, 0.3 }[i % 10 / 2], s = i % 2 == 0 ? 1 : 0.5;
                double f(int n) { double k = (n + h / 60) % 6; return v * (1 - s * Math.Max(0, Math.Min(Math.Min(k, 4 - k), 1))); }
                return System.Drawing.Color.FromArgb((int)(f(5) * 255), (int)(f(3) * 255), (int)(f(1) * 255));
            }
        }
    }

    public partial struct Transparency
    {
        public Transparency(byte alpha) { Alpha = alpha; }
        public byte Alpha { get; }
    }
}

namespace Autodesk.AutoCAD.GraphicsInterface
{
    public partial record struct FontDescriptor(string TypeFace, bool Bold, bool Italic, int CharacterSet, int PitchAndFamily);
}
