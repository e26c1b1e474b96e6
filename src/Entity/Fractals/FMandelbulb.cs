/*
 * Tests membership in the Mandelbulb by iterating point = point^power + c in spherical
 * coordinates, where c is the tested point itself. IsInSet does the whole iteration inline rather
 * than through helper methods. Escape is judged on the squared length against Bail. Power and Bail
 * can be edited, are written as key lines by Serialize, and are read back by Deserialize with the
 * field initial values as fallbacks.
 */
namespace HyperFractal.Entity.Fractals
{
    using System;
    using System.ComponentModel;

    public class FMandelbulb : Fractal
    {
        /// <summary>
        /// Compared with the squared distance, so 1.5 means an escape radius of about 1.22.
        /// </summary>
        protected double _bail = 1.5;
        protected double _power = 8.0;

        public FMandelbulb()
        {
            this._name = "Mandelbulb";
            this._minZ = -1.5;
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

        /// <summary>
        /// Returns true only when all _iterations steps stay below Bail. The break on _iterations +
        /// 1 is the only way the counter reaches that value, and an escape on step k exits with k.
        /// </summary>
        public override bool IsInSet(double x, double y, double z)
        {
            double px = x;
            double py = y;
            double pz = z;
            int iteration = 0;
            do
            {
                iteration++;
                if (iteration == (this._iterations + 1))
                {
                    break;
                }
                double xSquared = px * px;
                double ySquared = py * py;
                double radius = Math.Sqrt((xSquared + ySquared) + (pz * pz));
                // Theta is the angle from the +Z axis, unlike FLambdabulb's elevation, so z comes
                // back as radius·cos(theta). Math.Atan2(0, 0) is 0, so the origin gives no NaN.
                // Example with power 8: (0, 0, 1) has radius 1 and both angles 0, so it maps to
                // (0, 0, 1) before c is added.
                double theta = Math.Atan2(Math.Sqrt(xSquared + ySquared), pz);
                double phi = Math.Atan2(py, px);
                radius = Math.Pow(radius, this._power);
                theta *= this._power;
                phi *= this._power;
                double planar = Math.Sin(theta) * radius;
                px = Math.Cos(phi) * planar;
                py = Math.Sin(phi) * planar;
                pz = radius * Math.Cos(theta);
                // Adding the original coordinates is the + c step of the iteration.
                px += x;
                py += y;
                pz += z;
            }
            while (((px * px) + (py * py)) + (pz * pz) < this._bail);
            return (iteration == (this._iterations + 1));
        }

        public override void Deserialize(string name, string value)
        {
            base.Deserialize(name, value);
            switch (name)
            {
                case "bail":
                    if (!double.TryParse(value, out this._bail))
                    {
                        this._bail = 1.5;
                    }
                    break;

                case "power":
                    if (!double.TryParse(value, out this._power))
                    {
                        this._power = 8.0;
                    }
                    break;
            }
        }

        public override string GetFilename()
        {
            // Unlike FLambdabulb's name, power and bail are left out.
            return string.Format("{0}_r{1}_i{2}_s{3}_z{4}", new object[] { base.Name, GSpot.I.CurrentRender.Resolution.ToString(), base.Iterations.ToString(), GSpot.I.CurrentRender.Steps.ToString(), base.View.Zoom.ToString() });
        }

        public override string Serialize()
        {
            string serialize = string.Empty;
            string newLine = Environment.NewLine;
            serialize += base.Serialize();
            serialize += "power = ";
            serialize = serialize + this.Power + newLine;
            serialize += "bail = ";
            return (serialize + this.Bail + newLine);
        }
    }
}
