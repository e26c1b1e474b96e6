/*
 * Decides whether a point belongs to a three-dimensional Julia-style bulb. IsInSet converts the
 * point to spherical coordinates, raises the radius to Power and multiplies both angles by it,
 * then converts back and adds the constant: ConstRe to x, ConstIm to y and nothing to z. A point
 * is inside when it survives every iteration with its squared length below Bail. Serialize writes
 * power, bail, re and im lines after the base class's output, and Deserialize reads those same
 * keys back.
 */
using System;
using System.ComponentModel;

namespace HyperFractal.Entity.Fractals
{
    public class FJuliabulb : Fractal
    {
        #region Public Parameter
        
        [DescriptionAttribute("Power of the fractal"), Category("Math")]
        public double Power
        {
            get { return _power; }
            set { _power = value; }
        }
        
        /// <summary>
        /// Compared with the squared length, so the default bail of 4 means a point escapes beyond
        /// radius 2.
        /// </summary>
        [DescriptionAttribute("Bail (limit)"), Category("Math")]
        public double Bail
        {
            get { return _bail; }
            set { _bail = value; }
        }
        [DescriptionAttribute("Real part of C-constant"), Category("Math")]
        public double ConstRe
        {
            get { return _re; }
            set { _re = value; }
        }

        [DescriptionAttribute("Imaginary part of C-constant"), Category("Math")]
        public double ConstIm
        {
            get { return _im; }
            set { _im = value; }
        }
        
        #endregion
        
        protected double _im;
        /// <summary>
        /// The constructor overrides these field initialisers with the start-up defaults, which are
        /// also Deserialize's fallback values.
        /// </summary>
        protected double _power = 8.0;
        protected double _bail = 1.5;
        protected double _re = -1.0;
        
        public FJuliabulb()
        {
            _name = "Juliabulb";
            _minZ = -1.5;
            _bail = 4;
            _power = 4;
            _re = -1.1;
            _im = 0;
            _iterations = 8;
        }

        public override bool IsInSet(double x, double y, double z)
        {
            var zx = x;
            var zy = y;
            var zz = z;
            
            // i counts the steps begun. The break at _iterations + 1 is reached only after every
            // step has finished without escaping. With 8 iterations, a surviving point leaves i at
            // 9 and returns true, while a point that escapes on step k leaves i at k ≤ 8 and
            // returns false.
            int i = 0;
            do
            {
                if (++i == _iterations + 1) break;
                var r = Math.Sqrt( zx*zx + zy*zy + zz*zz );
                // theta is the angle within the xy plane and phi is the elevation from that plane.
                // At the origin z/r is 0/0, so phi is NaN. The NaN spreads to all three
                // coordinates, the loop test fails, and the point counts as outside.
                var theta = Math.Atan2( zy, zx );
                var phi = Math.Asin( zz / r );

                r = Math.Pow( r, _power );
                theta *= _power;
                phi *= _power;

                var rcosphi = Math.Cos( phi ) * r;
                zx = rcosphi * Math.Cos( theta );
                zy = rcosphi * Math.Sin( theta );
                zz = r * Math.Sin( phi );
                
                // A worked step with power 4 and re -1.1: (1,0,0) has r 1 and both angles 0, so it
                // maps to itself and then becomes (-0.1,0,0). Its squared length is 0.01, so the
                // loop goes on.
                zx += _re;
                zy += _im;
            } while (zx * zx + zy * zy + zz*zz < _bail);
            
            return i == _iterations + 1;
        }

        #region Serializable
        
        public override string Serialize()
        {
            var serialize = string.Empty;
            var newLine = Environment.NewLine;

            serialize += base.Serialize();
            serialize += "power = " + Power + newLine;
            serialize += "bail = " + Bail + newLine;
            serialize += "re = " + _re + newLine;
            serialize += "im = " + _im + newLine;
            
            return serialize;
        }
        
        /// <summary>
        /// The base class sees every pair first. The key names here match the ones Serialize
        /// writes.
        /// </summary>
        public override void Deserialize(string name, string value)
        {
            base.Deserialize(name, value);
            switch (name)
            {
                case "bail":
                    // A value that does not parse resets to the constructor default (bail 4,
                    // power 4, re -1.1, im 0).
                    if (!double.TryParse(value, out _bail))
                        _bail = 4;
                        break;
                case "power":
                    if (!double.TryParse(value, out _power))
                        _power = 4;
                        break;
                case "re":
                    if (!double.TryParse(value, out _re))
                        _re = -1.1;
                        break;
                case "im":
                    if (!double.TryParse(value, out _im))
                        _im = 0.0;
                        break;
                default:
                    break;
            }
        }
        
        #endregion

        /// <summary>
        /// Every parameter that affects the shape is part of the name, together with the render's
        /// resolution and steps, read at call time.
        /// </summary>
        public override string GetFilename() { return string.Format("{0}_r{1}_i{2}_s{3}_z{4}_p{5}_re{6}_im{7}",
            Name, GSpot.I.CurrentRender.Resolution.ToString(), Iterations.ToString(), GSpot.I.CurrentRender.Steps.ToString(),
            View.Zoom.ToString(), Power.ToString(), ConstRe.ToString(), ConstIm.ToString()); }
    }
}
