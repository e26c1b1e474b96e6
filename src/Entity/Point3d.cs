/*
 * Mutable data for one sampled point: position, a distance, an optional normal flagged by
 * IsNormalPresent, and colour bytes that start white with alpha 0.
 */
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace HyperFractal.Entity
{
    public class Point3d
    {
        public double x;
        public double y;
        public double z;
        public double distance;

        public Vector3d n = Vector3d.Zero;
        public bool IsNormalPresent;

        public byte r = 255;
        public byte g = 255;
        public byte b = 255;
        public byte a;

        public bool s = false;
    }
}
