/*
 * Holds a block's per-axis scale, offset and rotation and combines them with a caller's scale and
 * rotation. GetPosition3d scales the offset by both scales, then turns it about Z by the sum of
 * both rotations. GetScaleFactors multiplies the two scales.
 */
using Autodesk.AutoCAD.Geometry;

namespace faCADes {
    public class CADBlockMetadata {
        public Vector3d GetPosition3d(Scale3d? scale3d = null, double rotation = 0) {
            var scale = scale3d ?? new Scale3d(1);
            var v = new Vector3d(DeltaX * ScaleX * scale.X, DeltaY * ScaleY * scale.Y, DeltaZ * ScaleZ * scale.Z);
            // Example: offset (10,0,0), ScaleX 2, no caller scale and Rotation π/2 give (20,0,0),
            // which turns to (0,20,0).
            return v.RotateBy(Rotation + rotation, new Vector3d(0, 0, 1));
        }

        public Scale3d GetScaleFactors(Scale3d? scale3d) {
            var scale = scale3d ?? new Scale3d(1);
            return scale * new Scale3d(ScaleX, ScaleY, ScaleZ);
        }


        public double GetRotation() {
            return Rotation;
        }

        public double ScaleX { get; set; } = 1;
        public double ScaleY { get; set; } = 1;
        public double ScaleZ { get; set; } = 1;
        public double DeltaX { get; set; }
        public double DeltaY { get; set; }
        public double DeltaZ { get; set; }
        public double Rotation { get; set; }
    }
}
