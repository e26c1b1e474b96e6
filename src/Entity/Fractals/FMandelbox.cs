/*
 * Tests whether a 3D point belongs to a Mandelbox by escape time, and exposes its tuning values as
 * grid properties under Math. IsInSet repeatedly box-folds, sphere-folds, scales and offsets the
 * point by its starting coordinates. It reports membership only when the orbit stays under the
 * bail for every iteration. Serialize appends the four values as key = value lines after the base
 * output. Deserialize hands each pair to the base first and then handles its own keys. GetFilename
 * builds a name from these values and the current render's settings.
 */
namespace HyperFractal.Entity.Fractals
{
    using System.ComponentModel;
    using OpenTK;

    public class FMandelbox : Fractal
    {
        /// <summary>
        /// Лимит деления
        /// </summary>
        protected double _bail = 1.5;
        private double _scale = 2.0;
        private double _fixedRadius = 1.0;
        private double _minRadius = 0.5;

        /// <summary>
        /// Создание объекта
        /// </summary>
        public FMandelbox()
        {
            this._name = "Mandelbox";
            this._minZ = -15;
            // Overrides the 1.5 set in the field declaration; the Deserialize fallback uses 10000
            // too.
            this._bail = 10000;
            this.View.Zoom = 15; this.View.CameraZ = 15;
        }

        /// <summary>
        /// Бэйл (множетель принятия решения
        /// </summary>
        [Description("Bail (limit)")]
        [Category("Math")]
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
        /// Масштаб
        /// </summary>
        [Description("Scale factor")]
        [Category("Math")]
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

        [Description("Fixed radius")]
        [Category("Math")]
        public double FixedRadius
        {
            get
            {
                return _fixedRadius;
            }

            set
            {
                _fixedRadius = value;
            }
        }

        [Description("Minimum radius")]
        [Category("Math")]
        public double MinRadius
        {
            get
            {
                return _minRadius;
            }

            set
            {
                _minRadius = value;
            }
        }

        /// <summary>
        /// Является ли точка частью фрактала
        /// </summary>
        /// <param name="x">Координата х</param>
        /// <param name="y">Координата у</param>
        /// <param name="z">Координата z</param>
        /// <returns>Принадлежит ли точка множеству</returns>
        public override bool IsInSet(double x, double y, double z)
        {
            // iter counts passes; reaching _iterations + 1 means the orbit never escaped, and that
            // is the only case that returns true.
            int iter = 0;

            Vector3d zn = new Vector3d(x, y, z);
            // The loop test compares the bail with the squared length, so the default 10000 lets
            // the orbit reach length 100 before it counts as escaped.
            do
            {
                iter++;
                if (iter == this._iterations + 1)
                    break;

                // Box fold: a coordinate beyond ±1 is reflected back across that boundary, so X =
                // 1.3 becomes 0.7 and X = -2.5 becomes 0.5.
                if (zn.X > 1)
                {
                    zn.X = 2 - zn.X;
                }
                else if (zn.X < -1)
                {
                    zn.X = -2 - zn.X;
                }

                if (zn.Y > 1)
                {
                    zn.Y = 2 - zn.Y;
                }
                else if (zn.Y < -1)
                {
                    zn.Y = -2 - zn.Y;
                }

                if (zn.Z > 1)
                {
                    zn.Z = 2 - zn.Z;
                }
                else if (zn.Z < -1)
                {
                    zn.Z = -2 - zn.Z;
                }

                double radius = zn.Length;
                // Sphere fold: inside the minimum radius the vector is scaled by the constant
                // fixedRadius² / minRadius², which is 4 with the defaults 1 and 0.5; at or beyond
                // fixedRadius it is left unchanged.
                if (radius < _minRadius)
                {
                    zn = Vector3d.Multiply(zn, (_fixedRadius * _fixedRadius) / (_minRadius * _minRadius));
                }
                else if (radius < _fixedRadius)
                {
                    // Scales by fixedRadius squared over r squared, so with a fixed radius of 1 a
                    // radius of 0.8 scales the vector by 1.5625.
                    zn = Vector3d.Multiply(zn, (_fixedRadius * _fixedRadius) / (radius * radius));
                }

                zn = Vector3d.Multiply(zn, _scale);

                // Adding the starting point back makes each pass z = scale * fold(z) + c.
                zn.X += x;
                zn.Y += y;
                zn.Z += z;
            }
            while (zn.X * zn.X + zn.Y * zn.Y + zn.Z * zn.Z < this._bail);

            if (iter != this._iterations + 1)
                return false;

            return true;
        }

        /// <summary>
        /// Numbers are formatted with the current culture, and Deserialize parses them with it too,
        /// so the text reads back under the same culture settings.
        /// </summary>
        public override string Serialize()
        {
            string serialize = string.Empty;
            string newLine = System.Environment.NewLine;

            serialize += base.Serialize();
            serialize += "bail = " + this.Bail + newLine;
            serialize += "scale = " + this.Scale + newLine;
            serialize += "min-radius = " + this.MinRadius + newLine;
            serialize += "fix-radius = " + this.FixedRadius + newLine;

            return serialize;
        }

        public override void Deserialize(string name, string value)
        {
            base.Deserialize(name, value);

            switch (name)
            {
                case "bail":
                    // On a failed parse TryParse has already written 0 into the field, so the
                    // fallback restores the default rather than the previous value.
                    if (!double.TryParse(value, out _bail))
                        _bail = 10000;
                    break;
                case "scale":
                    if (!double.TryParse(value, out _scale))
                        _scale = 2.0;
                    break;
                case "min-radius":
                    if (!double.TryParse(value, out _minRadius))
                        _minRadius = 0.5;
                    break;
                case "fix-radius":
                    if (!double.TryParse(value, out _fixedRadius))
                        _fixedRadius = 1.0;
                    break;
            }
        }

        /// <summary>
        /// Получение названия для файла
        /// </summary>
        public override string GetFilename()
        {
            // With resolution 200, 10 iterations, 50 steps, zoom 15 and scale 2, the text after
            // the name reads _r200_i10_s50_z15_sc2.
            return
                $"{this.Name}_r{GSpot.I.CurrentRender.Resolution.ToString()}_i{Iterations.ToString()}_s{GSpot.I.CurrentRender.Steps.ToString()}_z{this.View.Zoom}_sc{this.Scale.ToString()}";
        }
    }
}
