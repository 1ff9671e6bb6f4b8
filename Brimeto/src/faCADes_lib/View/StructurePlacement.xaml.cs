/*
 * Builds three Border styles in code and registers them as resources before the control's markup
 * loads. JambsBorder and WallBorder fill with tiled hatch brushes, and DashedBorder draws its
 * outline with a tiled checker pattern. CreateBrush turns a path string into a tiled VisualBrush,
 * and FromNamedColor converts System.Drawing colours into WPF colours for the strokes and borders.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Brimeto.AuthAPI.View;

namespace Brimeto.faCADes_lib.View {
    /// <summary>
    /// Interaction logic for StructurePlacement.xaml
    /// </summary>
    public partial class StructurePlacement : UserControl {
        public StructurePlacement() {
            NORRALINResources.InitialiseResources(Resources);
            // The path draws the viewbox diagonal plus two parallel segments through its top-left
            // and bottom-right corners, so each tile's lines meet those of its neighbours. The 5x5
            // viewbox is stretched onto 20x20 tiles here, and Aliased turns off anti-aliasing for
            // these lines.
            var jambsHatch = CreateBrush(
                new Rect(0, 0, 5, 5),
                new Rect(0, 0, 20, 20),
                "M 0 5 L 5 0 M -2.5 2.5 L 2.5 -2.5 M 2.5 7.5 L 7.5 2.5", 
                System.Drawing.Color.MediumAquamarine,
                EdgeMode.Aliased,
                PenLineCap.Square
            );
            // The wall hatch uses the same path on 40x40 tiles, which makes its lines twice as far
            // apart as the jamb hatch, and it uses round caps.
            var wallHatch = CreateBrush(
                new Rect(0, 0, 5, 5),
                new Rect(0, 0, 40, 40),
                "M 0 5 L 5 0 M -2.5 2.5 L 2.5 -2.5 M 2.5 7.5 L 7.5 2.5", 
                System.Drawing.Color.LightSlateGray,
                EdgeMode.Unspecified,
                PenLineCap.Round
            );
            
            var joinedBorderStyle = new Style(typeof(Border));
            joinedBorderStyle.Setters.Add(new Setter(HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
            joinedBorderStyle.Setters.Add(new Setter(VerticalAlignmentProperty, VerticalAlignment.Stretch));
            joinedBorderStyle.Setters.Add(new Setter(BorderBrushProperty, new SolidColorBrush(FromNamedColor(System.Drawing.Color.MediumAquamarine))));
            joinedBorderStyle.Setters.Add(new Setter(BackgroundProperty, jambsHatch));
            Resources.Add("JambsBorder", joinedBorderStyle);
            
            var supportBorderStyle = new Style(typeof(Border));
            supportBorderStyle.Setters.Add(new Setter(HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
            supportBorderStyle.Setters.Add(new Setter(VerticalAlignmentProperty, VerticalAlignment.Stretch));
            supportBorderStyle.Setters.Add(new Setter(BorderBrushProperty, new SolidColorBrush(FromNamedColor(System.Drawing.Color.DarkSlateGray))));
            supportBorderStyle.Setters.Add(new Setter(BackgroundProperty, wallHatch));
            Resources.Add("WallBorder", supportBorderStyle);
            
            // Two 50x50 squares at opposite corners of a 100x100 area form a checker cell. The
            // brush scales that cell into 8x8 tiles offset by 2, so each square becomes 4x4 and a
            // thin border painted with it looks dashed.
            var combinedGeometry = new GeometryGroup();
            combinedGeometry.Children.Add(new RectangleGeometry(new Rect(0, 0, 50, 50)));
            combinedGeometry.Children.Add(new RectangleGeometry(new Rect(50, 50, 50, 50)));
            var unattachedBorderStyle = new Style(typeof(Border));
            unattachedBorderStyle.Setters.Add(new Setter(HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
            unattachedBorderStyle.Setters.Add(new Setter(VerticalAlignmentProperty, VerticalAlignment.Stretch));
            unattachedBorderStyle.Setters.Add(new Setter(BorderBrushProperty, new DrawingBrush {
                TileMode = TileMode.Tile,
                Viewport = new Rect(2, 2, 8, 8),
                ViewportUnits = BrushMappingMode.Absolute,
                Drawing = new GeometryDrawing {
                    Brush = new SolidColorBrush(FromNamedColor(System.Drawing.Color.Gray)),
                    Geometry = combinedGeometry
                }
            }));
            // All three styles are added before InitializeComponent so that markup references to
            // JambsBorder, WallBorder and DashedBorder resolve.
            Resources.Add("DashedBorder", unattachedBorderStyle);
            InitializeComponent();
        }
        
        /// <summary>
        /// Copies the alpha, red, green and blue bytes across unchanged, so the WPF colour matches
        /// the named System.Drawing colour.
        /// </summary>
        private static Color FromNamedColor(System.Drawing.Color color) {
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }
        
        /// <summary>
        /// Both rectangles are in absolute units: the viewBox region of the path is stretched to
        /// fill each viewPort-sized tile, and the tiles repeat across whatever the brush paints.
        /// </summary>
        private static VisualBrush CreateBrush(Rect viewBox, Rect viewPort, string path, System.Drawing.Color color, EdgeMode edgeMode, PenLineCap strokeEndCap) {
            var brush = new VisualBrush {
                TileMode = TileMode.Tile,
                Viewbox = viewBox,
                ViewboxUnits = BrushMappingMode.Absolute,
                Viewport = viewPort,
                ViewportUnits = BrushMappingMode.Absolute,
                Visual = new Path {
                    Data = Geometry.Parse(path),
                    Stroke = new SolidColorBrush(FromNamedColor(color)),
                    StrokeEndLineCap = strokeEndCap
                }
            };
            // Edge mode is set on the Path inside the brush, because that Path is what gets
            // rendered into each tile.
            RenderOptions.SetEdgeMode(brush.Visual, edgeMode);
            return brush;
        }
    }
}
