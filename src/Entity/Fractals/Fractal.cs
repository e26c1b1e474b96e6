/*
 * Base class for the fractals: subclasses supply IsInSet and GetFilename, and this class turns
 * IsInSet into a depth image and handles the shared settings keys. Generate is run once per render
 * thread with its own threadId. It marches a grid of rays through depth layers, tests transformed
 * points with IsInSet, and copies found points into a shared ZBuffer under a lock. Serialize
 * writes a bracketed section header with the Name followed by key lines that Deserialize reads
 * back; subclasses call these and then add their own keys. The View holds the camera position,
 * rotations and zoom that Generate and the settings code both use.
 */
namespace HyperFractal.Entity.Fractals
{
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using System.Threading;
    using OpenTK;

    [DefaultProperty("Name")]
    public abstract class Fractal
    {
        /// <summary>
        /// Serialize writes this as the section header, and GSpot.LoadProperties matches sections
        /// against it. Two fractals with the same name would both receive that section's values.
        /// </summary>
        protected string _name = "Fractal";
        protected string _creator = "HyperFractal";
        protected int _iterations = 10;
        /// <summary>
        /// Only the magnitude is used: Generate stops at depth |_minZ|·2 and scales the per-layer
        /// perspective growth by |_minZ|.
        /// </summary>
        protected double _minZ = -1.5;
        public Viewport View = new Viewport();

        public Fractal()
        {
            // Appends a space and the running assembly's version to the creator. A "creator" key
            // in a loaded file later replaces the whole string.
            this.Creator = this.Creator + " " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        [Description("Name of the fractal"), Category("Description")]
        public string Name
        {
            get
            {
                return this._name;
            }
        }

        [Description("Name of the creator"), Category("Description")]
        public string Creator
        {
            get
            {
                return this._creator;
            }
            set
            {
                this._creator = value;
            }
        }

        [Category("Math"), Description("Iterations number (accuracy)")]
        public int Iterations
        {
            get
            {
                return this._iterations;
            }
            set
            {
                this._iterations = value;
            }
        }

        /// <summary>
        /// Multiplies by π/180; for example, 90 gives about 1.5708.
        /// </summary>
        public double DegreeToRadians(double degree)
        {
            return 0.017453292519943295 * degree;
        }

        /// <summary>
        /// Each thread renders its own band of rows into a private buffer and copies that band, of
        /// length rows times resolution, into ZBuffer at the band's first row. Example:
        /// resolution 800 with 4 threads gives 200 rows per band and length 160000, so thread 2
        /// covers rows 400 to 599 and writes from index 320000. The last band also takes the rows
        /// left over when resolution is not a multiple of the thread count.
        /// </summary>
        public void Generate(int threadId, int resolution, int steps, Point3d[] ZBuffer)
        {
            // The layer loop keeps going only while this flag stays true, so clearing it elsewhere
            // stops the thread after its current layer.
            GSpot.I.CurrentRender.ThreadsIsRender[threadId] = true;
            Logger.I.WriteLine("Thread " + threadId.ToString() + " started");
            // Rows per band use integer division. Example: resolution 1000 with 3 threads gives
            // 333 rows, and the last thread gets 1000 − 666 = 334.
            int rows = resolution / GSpot.I.CurrentRender.ThreadsCount;
            int length = (threadId == GSpot.I.CurrentRender.ThreadsCount - 1 ? resolution - rows * threadId : rows) * resolution;
            Point3d[] buffer = new Point3d[length];
            // Pixels span [−Zoom, Zoom] across resolution columns; for example, zoom 1.5 at 600
            // gives 0.005 per pixel. stepZ splits the same 2·Zoom span into the given number of
            // depth steps.
            double stepX = (this.View.Zoom * 2.0) / resolution;
            double stepY = (this.View.Zoom * 2.0) / resolution;
            double stepZ = (2.0 * this.View.Zoom) / steps;
            double left = -this.View.Zoom;
            double top = this.View.Zoom;
            double maxDepth = Math.Abs(this._minZ) * 2.0;
            double worldRotateX = this.DegreeToRadians(this.View.WorldRotateX);
            double worldRotateY = this.DegreeToRadians(this.View.WorldRotateY);
            double worldRotateZ = this.DegreeToRadians(this.View.WorldRotateZ);
            double cameraRotateX = this.DegreeToRadians(this.View.CameraRotateX);
            double cameraRotateY = this.DegreeToRadians(this.View.CameraRotateY);
            double cameraRotateZ = this.DegreeToRadians(this.View.CameraRotateZ);
            Matrix4d rotationX = Matrix4d.CreateRotationX(worldRotateX);
            Matrix4d rotationY = Matrix4d.CreateRotationY(worldRotateY);
            Matrix4d rotationZ = Matrix4d.CreateRotationZ(worldRotateZ);
            // OpenTK transforms row vectors, so Mult(A, B) applies A first. The world rotation
            // therefore turns about Z, then Y, then X.
            Matrix4d world = Matrix4d.Mult(rotationZ, rotationY);
            world = Matrix4d.Mult(world, rotationX);
            Matrix4d translation = Matrix4d.CreateTranslation(this.View.CameraX, this.View.CameraY, this.View.CameraZ);
            rotationX = Matrix4d.CreateRotationX(cameraRotateX);
            rotationY = Matrix4d.CreateRotationY(cameraRotateY);
            rotationZ = Matrix4d.CreateRotationZ(cameraRotateZ);
            Matrix4d transform = Matrix4d.Mult(rotationZ, rotationY);
            transform = Matrix4d.Mult(transform, rotationX);
            transform = Matrix4d.Mult(transform, translation);
            // A sample point is turned by the camera angles, then moved by the camera position,
            // then turned by the world rotation.
            transform = Matrix4d.Mult(transform, world);
            int firstRow = rows * threadId;
            // This is one past the band's last row, so the row loop uses <.
            int lastRow = firstRow + length / resolution;
            // This is the growth of the sampling window per depth layer. ThreePoint adds it on
            // every layer so deeper layers cover a wider area, while ZeroPoint keeps the scale
            // fixed at 1.
            double perspective = Math.Abs(this._minZ) * stepZ;
            perspective *= GSpot.I.CurrentRender.Perspective;
            // Starts at 1 − perspective so that the first layer's += brings ThreePoint to exactly
            // 1. Any projection other than ZeroPoint or ThreePoint keeps 1 − perspective on every
            // layer.
            double scale = 1.0 - perspective;
            if (GSpot.I.CurrentRender.Projection == Render.ProjectionType.ZeroPoint)
            {
                scale = 1.0;
            }
            Vector3d input = new Vector3d();
            int layer = 0;
            bool depthReached = false;
            bool bufferFull;
            do
            {
                layer++;
                // Layers step away from the camera along −Z, one stepZ at a time, before the
                // transform is applied.
                input.Z = -layer * stepZ;
                if (GSpot.I.CurrentRender.Projection == Render.ProjectionType.ThreePoint)
                {
                    scale += perspective;
                }
                int hits = 0;
                int row = firstRow;
                while (row < lastRow)
                {
                    int offset = (row - firstRow) * resolution;
                    input.Y = top - (row * stepY);
                    input.Y *= scale;
                    int column = 0;
                    while (column < resolution)
                    {
                        // Pixels already hit in a nearer layer are skipped, so each keeps its
                        // first hit, which works as the depth test.
                        if (buffer[column + offset] == null)
                        {
                            input.X = left + (column * stepX);
                            input.X *= scale;
                            Vector3d transformed = Vector3d.Transform(input, transform);
                            if (this.IsInSet(transformed.X, transformed.Y, transformed.Z))
                            {
                                Point3d point = new Point3d
                                {
                                    x = transformed.X,
                                    y = transformed.Y,
                                    z = transformed.Z
                                };
                                // Every hit is stored as opaque white, with 255 in all four
                                // channels.
                                point.r = point.g = point.b = point.a = 0xff;
                                buffer[column + offset] = point;
                                hits++;
                            }
                            // Checked only for pixels that are still empty. One such pixel
                            // reaching maxDepth ends the whole band and leaves the rest of this
                            // layer unscanned.
                            if (Math.Abs(transformed.Z) >= maxDepth)
                            {
                                depthReached = true;
                                break;
                            }
                        }
                        column++;
                    }
                    if (depthReached)
                    {
                        break;
                    }
                    row++;
                }
                Thread.Sleep(0);
                bufferFull = true;
                // A layer with no hits is never treated as full, and the scan for empty slots is
                // skipped because nothing changed.
                if (hits == 0)
                {
                    bufferFull = false;
                }
                else
                {
                    for (int i = 0; i < length; i++)
                    {
                        if (buffer[i] == null)
                        {
                            bufferFull = false;
                            break;
                        }
                    }
                }
                if (bufferFull)
                {
                    Logger.I.WriteLine("Thread " + threadId.ToString() + " buffer full");
                }
                // The whole band is copied each time, including null slots, into ZBuffer at the
                // band's first row. Bands of different threads do not overlap, and the lock only
                // excludes code that locks the same array.
                if (hits != 0)
                {
                    lock (ZBuffer)
                    {
                        Array.Copy(buffer, 0, ZBuffer, firstRow * resolution, length);
                    }
                }
            }
            while (GSpot.I.CurrentRender.ThreadsIsRender[threadId] && !bufferFull & !depthReached);
            // Reached after the loop, whichever of the three conditions ended it.
            GSpot.I.CurrentRender.ThreadEnd(threadId);
            Logger.I.WriteLine("Thread " + threadId.ToString() + " stopped");
        }

        public abstract string GetFilename();
        public abstract bool IsInSet(double x, double y, double z);
        /// <summary>
        /// GSpot.LoadProperties lowercases the keys before passing them in. On failure TryParse
        /// leaves 0 in the View field, and the fallback then sets the property: zoom falls back to
        /// 1.5, iterations to 10, and every other View value to 0.
        /// </summary>
        public virtual void Deserialize(string name, string value)
        {
            switch (name)
            {
                case "creator":
                    this._creator = value;
                    break;

                case "iterations":
                    if (!int.TryParse(value, out this._iterations))
                    {
                        this._iterations = 10;
                    }
                    break;

                case "world-rotate-x":
                    if (!double.TryParse(value, out this.View._worldRotateX))
                    {
                        this.View.WorldRotateX = 0.0;
                    }
                    break;

                case "world-rotate-y":
                    if (!double.TryParse(value, out this.View._worldRotateY))
                    {
                        this.View.WorldRotateY = 0.0;
                    }
                    break;

                case "world-rotate-z":
                    if (!double.TryParse(value, out this.View._worldRotateZ))
                    {
                        this.View.WorldRotateZ = 0.0;
                    }
                    break;

                case "camera-rotate-x":
                    if (!double.TryParse(value, out this.View._cameraRotateX))
                    {
                        this.View.CameraRotateX = 0.0;
                    }
                    break;

                case "camera-rotate-y":
                    if (!double.TryParse(value, out this.View._cameraRotateY))
                    {
                        this.View.CameraRotateY = 0.0;
                    }
                    break;

                case "camera-rotate-z":
                    if (!double.TryParse(value, out this.View._cameraRotateZ))
                    {
                        this.View.CameraRotateZ = 0.0;
                    }
                    break;

                case "zoom":
                    if (!double.TryParse(value, out this.View._zoom))
                    {
                        this.View.Zoom = 1.5;
                    }
                    break;

                case "camera-x":
                    if (!double.TryParse(value, out this.View._cameraX))
                    {
                        this.View.CameraX = 0.0;
                    }
                    break;

                case "camera-y":
                    if (!double.TryParse(value, out this.View._cameraY))
                    {
                        this.View.CameraY = 0.0;
                    }
                    break;

                case "camera-z":
                    if (!double.TryParse(value, out this.View._cameraZ))
                    {
                        this.View.CameraZ = 0.0;
                    }
                    break;
            }
        }

        /// <summary>
        /// Writes "[Name]" and then one "key = value" line per shared setting, using the key names
        /// that Deserialize matches. The line order differs from Deserialize's, which does not
        /// matter because lines are matched by key.
        /// </summary>
        public virtual string Serialize()
        {
            string serialize = string.Empty;
            string newLine = Environment.NewLine;
            serialize = serialize + "[" + this.Name + "]" + newLine;
            serialize = serialize + "creator = " + this.Creator + newLine;
            serialize += "iterations = ";
            serialize = serialize + this.Iterations + newLine;
            serialize += "world-rotate-x = ";
            serialize = serialize + this.View.WorldRotateX + newLine;
            serialize += "world-rotate-y = ";
            serialize = serialize + this.View.WorldRotateY + newLine;
            serialize += "world-rotate-z = ";
            serialize = serialize + this.View.WorldRotateZ + newLine;
            serialize += "zoom = ";
            serialize = serialize + this.View.Zoom + newLine;
            serialize += "camera-x = ";
            serialize = serialize + this.View.CameraX + newLine;
            serialize += "camera-y = ";
            serialize = serialize + this.View.CameraY + newLine;
            serialize += "camera-z = ";
            serialize = serialize + this.View.CameraZ + newLine;
            serialize += "camera-rotate-x = ";
            serialize = serialize + this.View.CameraRotateX + newLine;
            serialize += "camera-rotate-y = ";
            serialize = serialize + this.View.CameraRotateY + newLine;
            serialize += "camera-rotate-z = ";
            return (serialize + this.View.CameraRotateZ + newLine);
        }
    }
}
