/*
 * Tests whether a point of the unit cube lies in a Menger sponge by checking, at finer and finer
 * scales, whether it falls in a removed middle cell. Each pass multiplies the coordinates by a
 * growing factor and takes each modulo 3 to find its place within a row of three cells. A point is
 * rejected when any two of its three coordinates lie strictly in the middle third. Scale sets only
 * the first factor; each later level multiplies it by 3.
 */
namespace HyperFractal.Entity.Fractals
{
    using System;
    using System.ComponentModel;

    public class FMengerSponge : Fractal
    {
        protected double _scale = 3.0;

        public FMengerSponge()
        {
            this._name = "Menger Sponge";
            this._minZ = -1.5;
            this._iterations = 7;
            this.View._cameraZ = 1.22;
            this.View._cameraX = 0.5;
            this.View._cameraY = 0.5;
            this.View.Zoom = 1.0;
        }

        [Category("Math"), Description("Scale factor")]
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
            if (((((x < 0.0) || (x > 1.0)) || ((y < 0.0) || (y > 1.0))) || (z < 0.0)) || (z > 1.0))
            {
                return false;
            }
            double factor = this._scale;
            // Checks _iterations − 1 levels, so the default 7 tests six scales.
            for (int i = 1; i < this._iterations; i++)
            {
                // Example with scale 3: x = 0.5 and y = 0.5 each give 1.5, which is in (1, 2), so
                // the point lies in the first-level central tunnel and is rejected. The bounds are
                // strict, so a value of exactly 1 or 2, on a face of a removed cell, stays in.
                double cellX = (x * factor) % 3.0;
                double cellY = (y * factor) % 3.0;
                double cellZ = (z * factor) % 3.0;
                if (((((cellX > 1.0) && (cellX < 2.0)) && ((cellY > 1.0) && (cellY < 2.0))) || (((cellY > 1.0) && (cellY < 2.0)) && ((cellZ > 1.0) && (cellZ < 2.0)))) || (((cellX > 1.0) && (cellX < 2.0)) && ((cellZ > 1.0) && (cellZ < 2.0))))
                {
                    return false;
                }
                // With the default scale the factors run 3, 9, 27 and so on, one level finer per
                // pass.
                factor *= 3.0;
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
            }
        }

        public override string GetFilename()
        {
            return string.Format("{0}_r{1}_i{2}_s{3}_z{4}_sc{5}", new object[] { base.Name, GSpot.I.CurrentRender.Resolution.ToString(), base.Iterations.ToString(), GSpot.I.CurrentRender.Steps.ToString(), base.View.Zoom.ToString(), this.Scale.ToString() });
        }

        public override string Serialize()
        {
            string serialize = string.Empty;
            string newLine = Environment.NewLine;
            serialize += base.Serialize();
            serialize += "scale = ";
            return (serialize + this.Scale + newLine);
        }
    }
}
