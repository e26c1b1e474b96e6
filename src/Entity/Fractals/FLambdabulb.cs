/*
 * Tests whether a 3D point belongs to a Lambdabulb by repeating point = c·(point − point^power),
 * with c built from ConstRe and ConstIm and zero Z. The products and powers use a spherical
 * "triplex" form: TriplexPow and TriplexMult turn each vector into a radius and two angles,
 * combine those, and convert back. IsInSet calls both helpers on every step. The Math properties
 * can be edited directly, and they are also written and read as "key = value" lines after the base
 * Fractal's own lines. GetFilename reads the shared render settings to build a name from the
 * current parameters.
 */
namespace HyperFractal.Entity.Fractals
{
    using System;
    using System.ComponentModel;
    using OpenTK;

    public class FLambdabulb : Fractal
    {
        /// <summary>
        /// Escape limit compared with the point's length, not its squared length, in IsInSet.
        /// </summary>
        protected double _bail;
        protected double _im;
        protected double _power;
        protected double _re;

        public FLambdabulb()
        {
            this._name = "Lambdabulb";
            // Only the magnitude matters to Generate, which stops marching at depth |−4|·2 = 8,
            // deeper than the base default of 3.
            this._minZ = -4.0;
            this._iterations = 12;
            this._bail = 4.0;
            this._power = 4.0;
            this._re = 1.0625;
            this._im = 0.2375;
        }

        [Description("Bail (limit)"), Category("Math")]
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

        [Description("Power of the fractal"), Category("Math")]
        public double Power
        {
            get
            {
                return this._power;
            }
            set
            {
                this._power = value;
            }
        }

        [Category("Math"), Description("Real part of C-constant")]
        public double ConstRe
        {
            get
            {
                return this._re;
            }
            set
            {
                this._re = value;
            }
        }

        [Description("Imaginary part of C-constant"), Category("Math")]
        public double ConstIm
        {
            get
            {
                return this._im;
            }
            set
            {
                this._im = value;
            }
        }

        /// <summary>
        /// Raises a point to _power by raising its radius to that power and multiplying both of its
        /// angles by it. A zero vector makes a.Z / radius equal 0/0, which gives NaN.
        /// </summary>
        public Vector3d TriplexPow(Vector3d a)
        {
            // Phi is the elevation above the XY plane from Asin(z / r), within −π/2..π/2. Example
            // with power 4: (0, 1, 0) has r 1, theta π/2 and phi 0, so theta becomes 2π and the
            // result is about (1, 0, 0).
            double radius = Math.Sqrt(((a.X * a.X) + (a.Y * a.Y)) + (a.Z * a.Z));
            double theta = Math.Atan2(a.Y, a.X);
            double phi = Math.Asin(a.Z / radius);
            radius = Math.Pow(radius, this._power);
            theta *= this._power;
            phi *= this._power;
            double planar = Math.Cos(phi) * radius;
            return new Vector3d(planar * Math.Cos(theta), planar * Math.Sin(theta), radius * Math.Sin(phi));
        }

        /// <summary>
        /// Multiplies radii and adds both angle pairs, using the same spherical form as TriplexPow.
        /// A zero vector on either side gives NaN through 0/0 in Asin. The default constant has phi
        /// 0, so it turns the other point about Z by atan2(0.2375, 1.0625) and scales it by about
        /// 1.089.
        /// </summary>
        public Vector3d TriplexMult(Vector3d a, Vector3d b)
        {
            double radiusA = Math.Sqrt(((a.X * a.X) + (a.Y * a.Y)) + (a.Z * a.Z));
            double thetaA = Math.Atan2(a.Y, a.X);
            double phiA = Math.Asin(a.Z / radiusA);
            double radiusB = Math.Sqrt(((b.X * b.X) + (b.Y * b.Y)) + (b.Z * b.Z));
            double thetaB = Math.Atan2(b.Y, b.X);
            double phiB = Math.Asin(b.Z / radiusB);
            double radius = radiusA * radiusB;
            double theta = thetaA + thetaB;
            double phi = phiA + phiB;
            double planar = Math.Cos(phi) * radius;
            return new Vector3d(planar * Math.Cos(theta), planar * Math.Sin(theta), radius * Math.Sin(phi));
        }

        /// <summary>
        /// Returns true only when the point survives _iterations steps without its length reaching
        /// _bail. The counter can reach _iterations + 1 only through the break, because an escape
        /// leaves the loop earlier. Example with 12 iterations: a point that escapes on step 5
        /// exits with 5 and is out, and one that never escapes hits 13 and is in. A NaN length
        /// fails the &lt; test, so the origin, whose TriplexPow is NaN, exits after one step as
        /// outside.
        /// </summary>
        public override bool IsInSet(double x, double y, double z)
        {
            Vector3d constant = new Vector3d(this._re, this._im, 0.0);
            Vector3d point = new Vector3d(x, y, z);
            int iteration = 0;
            do
            {
                iteration++;
                if (iteration == (this._iterations + 1))
                {
                    break;
                }
                // Each step subtracts the power from the point and multiplies the constant on the
                // left. Both helpers recompute radius and angles from scratch.
                point = this.TriplexMult(constant, point - this.TriplexPow(point));
            }
            while (point.Length < this._bail);
            return (iteration == (this._iterations + 1));
        }

        /// <summary>
        /// If a value cannot be parsed, it falls back to the value set in the constructor.
        /// </summary>
        public override void Deserialize(string name, string value)
        {
            // Base keys are handled first. This switch then matches only this fractal's own keys,
            // and any other name falls through with no effect.
            base.Deserialize(name, value);
            switch (name)
            {
                case "bail":
                    if (!double.TryParse(value, out this._bail))
                    {
                        this._bail = 4.0;
                    }
                    break;

                case "power":
                    if (!double.TryParse(value, out this._power))
                    {
                        this._power = 4.0;
                    }
                    break;

                case "re":
                    if (!double.TryParse(value, out this._re))
                    {
                        this._re = 1.0625;
                    }
                    break;

                case "im":
                    if (!double.TryParse(value, out this._im))
                    {
                        this._im = 0.2375;
                    }
                    break;
            }
        }

        public override string GetFilename()
        {
            // The name holds the fractal name, render resolution, iterations, render steps, zoom,
            // power and both constant parts. Bail is not part of it. Each ToString uses the
            // current culture.
            return string.Format("{0}_r{1}_i{2}_s{3}_z{4}_p{5}_re{6}_im{7}", new object[] { base.Name, GSpot.I.CurrentRender.Resolution.ToString(), base.Iterations.ToString(), GSpot.I.CurrentRender.Steps.ToString(), base.View.Zoom.ToString(), this.Power.ToString(), this.ConstRe.ToString(), this.ConstIm.ToString() });
        }

        public override string Serialize()
        {
            // Keys are the same lowercase names Deserialize matches. Doubles are concatenated with
            // current-culture formatting, which double.TryParse also reads by default.
            string serialize = string.Empty;
            string newLine = Environment.NewLine;
            serialize += base.Serialize();
            serialize += "power = ";
            serialize = serialize + this.Power + newLine;
            serialize += "bail = ";
            serialize = serialize + this.Bail + newLine;
            serialize += "re = ";
            serialize = serialize + this._re + newLine;
            serialize += "im = ";
            return (serialize + this._im + newLine);
        }
    }
}
