/*
 * Decides whether a point belongs to an escape-time fractal. IsInSet folds the point into the
 * region x ≥ y ≥ z ≥ 0, turns it with a fixed rotation, scales it about an offset point and checks
 * its squared length against Bail, repeating this each iteration. The constructor builds the
 * rotation and the offset and sets the defaults that IsInSet reads on every call. Serialize and
 * Deserialize carry Bail and Scale as "name = value" lines after the base class's own lines.
 */
using System;
using System.ComponentModel;
using OpenTK;

namespace HyperFractal.Entity.Fractals
{
    public class FEscapeIFS : Fractal
    {
        /// <summary>
        /// Offset point for the scale step: entries 0 and 2 shift x and z, and entry 1 sets both
        /// the threshold and the size of the conditional y shift.
        /// </summary>
        private double[] stc;
        private double PHI;
        private double IN3;
        private double[] n3;
        /// <summary>
        /// Fixed 75-degree rotation about the Y axis, built once in the constructor and applied in
        /// every iteration.
        /// </summary>
        private Matrix4d rotation;
        
        #region Public Parameter

        /// <summary>
        /// Compared with the squared length, not the length, so a bail of 4 means a point escapes
        /// beyond radius 2.
        /// </summary>
        [DescriptionAttribute("Bail (limit)"), Category("Math")]
        public double Bail
        {
            get { return _bail; }
            set { _bail = value; }
        }
        
        [DescriptionAttribute("Scale factor"), Category("Math")]
        public double Scale
        {
            get { return _scale; }
            set { _scale = value; }
        }
        
        #endregion
        
        protected double _bail = 1.5;
        private double _scale = 2.0;
        
        public FEscapeIFS() : base()
        {
            _name = "Escape Time IFS";
            _minZ = -15;
            // Constructor defaults differ from the field initialisers (scale 2, bail 1.5); they are
            // also the fallbacks for unparsable saved values.
            _scale = 1.3;
            _bail = 4;
            _iterations = 5;
            View.Zoom = 4;
            View.CameraZ = 4.1;
            rotation = Matrix4d.CreateRotationY(MathHelper.DegreesToRadians(75f));
            PHI = 0.5 * (1.0 + Math.Sqrt(5.0));
            stc = new double[]{ 2.0, 4.8, 0.0 };
            IN3 = 1.0 / Math.Sqrt(14.0 + 6.0*Math.Sqrt(5.0));

            n3 = new double[]{ IN3 * PHI, -IN3 * (PHI * PHI), -IN3 * (2.0 * PHI + 1.0) };
        }
        
        public override bool IsInSet(double x, double y, double z)
        {
            double lengthSquared;

            lengthSquared = x * x + y * y + z * z;
            for (int i = 0; i < _iterations; i++)
            {
                // Abs followed by three compare-swaps leaves x ≥ y ≥ z ≥ 0 before the rotation is
                // applied.
                x = Math.Abs(x);
                y = Math.Abs(y);
                z = Math.Abs(z);
                double temp;
                if (x - y < 0.0)
                {
                    temp = y;
                    y = x;
                    x = temp;
                }
                if (x - z < 0.0)
                {
                    temp = z;
                    z = x;
                    x = temp;
                }
                if (y - z < 0.0)
                {
                    temp = z;
                    z = y;
                    y = temp;
                }

                var v = new Vector3d(x, y, z);
                v = Vector3d.Transform(v, rotation);
                x = v.X;
                y = v.Y;
                z = v.Z;

                // This equals s(x - c) + c, so the point is scaled about the offset. With s 1.3
                // and c 2.0, x 2.0 stays 2.0 and x 1.0 becomes 1.3 - 0.6 = 0.7.
                x = _scale * x - stc[0] * (_scale - 1);
                y = _scale * y;
                z = _scale * z - stc[2] * (_scale - 1);
                // With s 1.3 the threshold is 0.5 × 4.8 × 0.3 = 0.72 and the shift is 1.44, so y
                // 1.3 becomes -0.14, while y 0.5 stays as it is.
                if (y > 0.5 * stc[1] * (_scale - 1.0))
                    y -= stc[1] * (_scale - 1.0);

                lengthSquared = x * x + y * y + z * z;
                
                // The point escapes at the first iteration whose squared length reaches Bail.
                if (lengthSquared >= _bail)
                    return false;
            }

            // A point is inside when every iteration stays below Bail. With zero iterations the
            // loop never runs, so every point counts as inside.
            return true;
        }
        
        #region Serializable
        
        public override string Serialize()
        {
            var serialize = string.Empty;
            var newLine = Environment.NewLine;

            serialize += base.Serialize();
            serialize += "bail = " + Bail + newLine;
            serialize += "scale = " + Scale + newLine;

            return serialize;
        }

        /// <summary>
        /// The base class sees every pair first. Names other than bail and scale pass through this
        /// switch unchanged.
        /// </summary>
        public override void Deserialize(string name, string value)
        {
            base.Deserialize(name, value);
            switch (name)
            {
                case "bail":
                    // Unparsable values fall back to bail 4 and scale 1.3.
                    if (!double.TryParse(value, out _bail))
                        _bail = 4;
                        break;
                case "scale":
                    if (!double.TryParse(value, out _scale))
                        _scale = 1.3;
                        break;
                default:
                    break;
            }
        }
        
        #endregion
        
        /// <summary>
        /// Resolution and step count are read from GSpot.I.CurrentRender at the moment the name is
        /// built.
        /// </summary>
        public override string GetFilename() { return string.Format("{0}_r{1}_i{2}_s{3}_z{4}_sc{5}", Name, 
            GSpot.I.CurrentRender.Resolution.ToString(), Iterations.ToString(), GSpot.I.CurrentRender.Steps.ToString(),
            View.Zoom.ToString(), Scale.ToString()); }
    }
}
