/*
 * Tests points of the unit cube with an iterated scale, wrap and rotate map, rejecting a point as
 * soon as its squared length reaches Bail. Each pass scales the coordinates by Scale, reduces them
 * with % 3, and rotates them 75 degrees about Y with the matrix built once in the constructor
 * before checking the length. The constructor also places the camera at (0.5, 0.5, 1.22) with zoom
 * 1 to frame the cube. Scale and Bail are written by Serialize and read back by Deserialize.
 */
namespace HyperFractal.Entity.Fractals
{
    using System;
    using System.ComponentModel;
    using OpenTK;

    public class FMengerIFS : Fractal
    {
        private double cx = 2.0;
        private double cy = 4.8;
        private double cz;
        protected double _bail = 1.5;
        protected double _scale = 3.0;
        private Matrix4d rotation;

        public FMengerIFS()
        {
            this._name = "Menger IFS";
            this._minZ = -4.0;
            this._iterations = 4;
            this.View._cameraZ = 1.22;
            this.View._cameraX = 0.5;
            this.View._cameraY = 0.5;
            this.View.Zoom = 1.0;
            // This replaces the field initializer's 1.5 and is the value Deserialize falls back
            // to. It is compared with squared length.
            this._bail = 10.0;
            // Built once here; no member of this class changes it later.
            this.rotation = Matrix4d.CreateRotationY(MathHelper.DegreesToRadians(75f));
        }

        [Category("Math"), Description("Bail (limit)")]
        public double Bail
        {
            get
            {
                return this._bail;
            }
            set
            {
                this._bail = value;
            }
        }

        [Description("Scale factor"), Category("Math")]
        public double Scale
        {
            get
            {
                return this._scale;
            }
            set
            {
                this._scale = value;
            }
        }

        public override bool IsInSet(double x, double y, double z)
        {
            // Points outside [0, 1] on any axis are rejected before any pass.
            if (((((x < 0.0) || (x > 1.0)) || ((y < 0.0) || (y > 1.0))) || (z < 0.0)) || (z > 1.0))
            {
                return false;
            }
            // Runs _iterations − 1 passes, so 4 iterations give 3 passes. With 1 or fewer there
            // are no passes, and every point of the cube counts as inside.
            for (int i = 1; i < this._iterations; i++)
            {
                // C# % keeps the sign of its left operand. Once rotation has made a coordinate
                // negative, later values fall in (−3, 0] rather than [0, 3).
                x = (x * this._scale) % 3.0;
                y = (y * this._scale) % 3.0;
                z = (z * this._scale) % 3.0;
                Vector3d point = new Vector3d(x, y, z);
                // The rotation follows the fold, so the next pass scales and wraps the rotated
                // coordinates.
                point = Vector3d.Transform(point, this.rotation);
                x = point.X;
                y = point.Y;
                z = point.Z;
                double lengthSquared = ((x * x) + (y * y)) + (z * z);
                if (lengthSquared >= this._bail)
                {
                    return false;
                }
            }
            return true;
        }

        public override void Deserialize(string name, string value)
        {
            base.Deserialize(name, value);
            switch (name)
            {
                case "scale":
                    if (!double.TryParse(value, out this._scale))
                    {
                        this._scale = 3.0;
                    }
                    break;

                case "bail":
                    if (!double.TryParse(value, out this._bail))
                    {
                        this._bail = 10.0;
                    }
                    break;
            }
        }

        public override string GetFilename()
        {
            // Scale and bail are not part of this name.
            return string.Format("{0}_r{1}_i{2}_s{3}_z{4}", new object[] { base.Name, GSpot.I.CurrentRender.Resolution.ToString(), base.Iterations.ToString(), GSpot.I.CurrentRender.Steps.ToString(), base.View.Zoom.ToString() });
        }

        public override string Serialize()
        {
            string serialize = string.Empty;
            string newLine = Environment.NewLine;
            serialize += base.Serialize();
            serialize += "scale = " + this.Scale + newLine;
            serialize += "bail = ";
            return (serialize + this.Bail + newLine);
        }
    }
}
