/*
 * Escape-time membership test for a three-dimensional fractal. The sample point is folded into
 * four constants by the sign patterns x+y+z, −x−y+z, −x+y−z and x−y−z, and a four-component
 * quadratic map starting at zero is iterated with them. Scale multiplies the cross terms and Bail
 * bounds the squared length. Both travel through Serialize and Deserialize as name = value lines
 * after the base fields.
 */
using System;
using System.ComponentModel;
namespace HyperFractal.Entity.Fractals
{
    /// <summary>
    /// The Mandelbrot Set, based on Quadray coordinates.
    /// </summary>
    public class FQuadray : Fractal
    {
        /// <summary>
        /// Defaults match the fallbacks Deserialize uses when a value fails to parse.
        /// </summary>
        protected double _scale = 2;
        protected double _bail = 64;

        public FQuadray()
            : base()
        {
            _name = "Quadray";
            _minZ = -1.5;
            _iterations = 4;
            View.Zoom = 0.3;
            View.CameraZ = 0.4;
            _iterations = 40;
        }

        [Description("Scale factor")]
        [Category("Math")]
        public double Scale
        {
            get { return _scale; }
            set { _scale = value; }
        }

        [Description("Bail radius")]
        [Category("Math")]
        public double Bail
        {
            get { return _bail; }
            set { _bail = value; }
        }

        public override bool IsInSet(double x, double y, double z)
        {
            // Example: (0.5, 0.2, 0.1) gives constants 0.8, 0.6, 0.4 and 0.2.
            double ctn1 = Math.Abs(x + y + z);
            double ctn2 = Math.Abs(-x - y + z);
            double ctn3 = Math.Abs(-x + y - z);
            double ctn4 = Math.Abs(x - y - z);
            x = y = z = 0;
            double w = 0;
            for (int i = 0; i < _iterations; ++i)
            {
                double x2 = x * x;
                double y2 = y * y;
                double w2 = w * w;
                double z2 = z * z;
                double wz = _scale * w * z;
                double xy = _scale * x * y;
                double xn = x2 - y2 + wz + ctn1;
                double yn = y2 - x2 + wz + ctn2;
                double zn = z2 - w2 + xy + ctn3;
                double wn = w2 - z2 + xy + ctn4;
                x = xn; y = yn; z = zn; w = wn;
                // The squared length is compared with Bail directly, so a Bail of 64 allows a
                // length up to 8; with zero iterations every point counts as in the set.
                double r2 = x * x + y * y + z * z + w * w;

                if (r2 > _bail)
                    return false;
            }
            return true;
        }

        public override string Serialize()
        {
            string res = string.Empty;
            res += base.Serialize();
            res += "scale = " + Scale + Environment.NewLine;
            res += "bail = " + Bail + Environment.NewLine;
            return res;
        }

        public override void Deserialize(string name, string value)
        {
            base.Deserialize(name, value);
            switch (name)
            {
                case "scale":
                    // Serialize writes and TryParse reads with current-culture number formatting.
                    if (!double.TryParse(value, out _scale))
                        _scale = 2;
                    break;
                case "bail":
                    if (!double.TryParse(value, out _bail))
                        _bail = 64;
                    break;
            }
        }

        public override string GetFilename()
        {
            // Example: resolution 400, 40 iterations, 100 steps, zoom 0.3 and scale 2 give the
            // name followed by _r400_i40_s100_z0.3_sc2 under a culture with a dot decimal
            // separator.
            return
                string.Format("{0}_r{1}_i{2}_s{3}_z{4}_sc{5}",
                              Name,
                              GSpot.I.CurrentRender.Resolution.ToString(),
                              Iterations.ToString(),
                              GSpot.I.CurrentRender.Steps.ToString(),
                              View.Zoom.ToString(),
                              _scale.ToString());
        }
    }
}
