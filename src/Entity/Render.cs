/*
 * Holds the Z-buffer render settings, runs one worker thread per processor to fill a shared point
 * buffer, and tracks which workers are still running. RenderStart allocates a buffer of Resolution
 * squared points. It passes each thread's index, the resolution, the step count and that buffer to
 * the current fractal's Generate. ThreadsIsRender holds one flag per worker, and every access to
 * it in this class happens under a lock on that array. ThreadEnd clears a flag and, for the last
 * worker to finish, posts StopRendering to the main form. Serialize and Deserialize write and read
 * a [Render] section of key = value lines.
 */
namespace HyperFractal.Entity
{
    using System;
    using System.ComponentModel;
    using System.Threading;

    [DefaultProperty("Name")]
    public class Render
    {
        /// <summary>
        /// The form that ThreadEnd asks to stop rendering; nothing in this class assigns it.
        /// </summary>
        public MainForm MainControl;
        protected double _perspFactor = 0.002;
        private int _pointsPerAxis = 200;
        private int _stepsZ = 50;
        public Point3d[] ZBuffer;
        public int ThreadsCount;
        private Thread[] _threads;
        public bool[] ThreadsIsRender;
        private Render.ProjectionType _projectionType = Render.ProjectionType.ThreePoint;

        public Render()
        {
            // The logical processor count sizes both arrays, so thread indices run from 0 to
            // ProcessorCount - 1.
            this.ThreadsCount = Environment.ProcessorCount;
            this._threads = new Thread[this.ThreadsCount];
            this.ThreadsIsRender = new bool[this._threads.Length];
        }

        /// <summary>
        ///     Обработка нитей рендеринга
        /// </summary>
        public bool IsRendering()
        {
            bool result = false;
            // Monitor locks are re-entrant for the same thread, so ThreadEnd can call this while
            // it already holds the lock; an empty array yields false.
            lock (ThreadsIsRender)
            {
                for (int i = 0; i < ThreadsIsRender.Length; i++)
                {
                    if (ThreadsIsRender[i])
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Завершена работа нити
        /// </summary>
        /// <param name="threadId">Идентификатор нити</param>
        public void ThreadEnd(int threadId)
        {
            // Goes through the shared current render rather than this instance, so the flag is
            // cleared on whatever render is current.
            // Clearing the flag and checking the others under one lock lets only the last worker to
            // finish see no running threads and ask the form to stop.
            bool last;
            lock (ThreadsIsRender)
            {
                GSpot.I.CurrentRender.ThreadsIsRender[threadId] = false;
                last = !IsRendering();
            }
            if (last)
            {
                try
                {
                    // BeginInvoke queues the call on the form's UI thread without waiting, and any
                    // exception it raises is swallowed, so a worker's exit never throws here.
                    System.Windows.Forms.MethodInvoker stopRender = () => this.MainControl.StopRendering();
                    this.MainControl.BeginInvoke(stopRender);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Информация о рендере
        /// </summary>
        [Description("Name of the rendering method")]
        [Category("Description")]
        public string Name
        {
            get { return "Z-Buffer"; }
        }
        /// <summary>
        /// Перспективный фактор
        /// </summary>
        [Description("Perspective factor for tree-point projection (default = 0.002)")]
        [Category("Render")]
        public double Perspective
        {
            get { return this._perspFactor; }
            set { this._perspFactor = value; }
        }
        [Description("Projection type")]
        [Category("Render")]
        [DefaultValue("ThreePoint")]
        public Render.ProjectionType Projection
        {
            get { return this._projectionType; }
            set { this._projectionType = value; }
        }
        [Description("Pixel resolution of the rendered image")]
        [Category("Render")]
        public int Resolution
        {
            get
            {
                return this._pointsPerAxis;
            }
            set
            {
                this._pointsPerAxis = value;
            }
        }
        [Description("Steps of cutting plain")]
        [Category("Render")]
        public int Steps
        {
            get
            {
                return this._stepsZ;
            }
            set
            {
                this._stepsZ = value;
            }
        }

        /// <summary>
        /// Начать рендеринг
        /// </summary>
        public void RenderStart()
        {
            // One slot per pixel: a resolution of 200 gives 40,000 points, and each start
            // allocates a fresh buffer.
            this.ZBuffer = new Point3d[this._pointsPerAxis * this._pointsPerAxis];

            for (int i = 0; i < this._threads.Length; i++)
            {
                // Copies the loop index because the lambda would otherwise capture the single
                // shared i, which may have moved on by the time the thread runs.
                int thId = i;
                this._threads[i] = new Thread(() => GSpot.I.CurrentFractal.Generate(thId, this._pointsPerAxis, this._stepsZ, this.ZBuffer));
                this._threads[i].Priority = ThreadPriority.BelowNormal;
            }

            // All threads are created before any is started, so every slot in _threads is filled
            // when the first worker begins.
            for (int i = 0; i < this._threads.Length; i++)
            {
                this._threads[i].Start();
            }
        }

        /// <summary>
        /// Отмена рендеринга
        /// </summary>
        public void RenderStop()
        {
            // Only clears the flags; the threads themselves are neither joined nor aborted here.
            lock (ThreadsIsRender)
            {
                for (int i = 0; i < this._threads.Length; i++)
                {
                    ThreadsIsRender[i] = false;
                }
            }
        }

        public virtual string Serialize()
        {
            string serialize = string.Empty;
            string newLine = Environment.NewLine;

            serialize += "[Render]" + newLine;

            serialize += "name = " + Name + newLine;
            serialize += "steps = " + Steps + newLine;
            serialize += "resolution = " + Resolution + newLine;
            serialize += "perspective = " + Perspective + newLine;
            // Projection is stored as 3p for ThreePoint and 0p for ZeroPoint.
            serialize += "projection = " + (Projection == ProjectionType.ThreePoint ? "3p" : "0p") + newLine;
            serialize += "threads = " + this.ThreadsCount + newLine;

            return serialize;
        }

        public virtual void Deserialize(string name, string value)
        {
            // Name and threads are written by Serialize but have no case here, so they are
            // ignored, as are unknown keys. Any projection value other than 3p reads as ZeroPoint,
            // and a failed number parse restores that field's default.
            switch (name)
            {
                case "projection":
                    if (value == "3p")
                        this._projectionType = ProjectionType.ThreePoint;
                    else
                        this._projectionType = ProjectionType.ZeroPoint;
                    break;
                case "perspective":
                    if (!double.TryParse(value, out this._perspFactor))
                        this._perspFactor = 0.002;
                    break;
                case "resolution":
                    if (!int.TryParse(value, out this._pointsPerAxis))
                        this._pointsPerAxis = 200;
                    break;
                case "steps":
                    if (!int.TryParse(value, out this._stepsZ))
                        this._stepsZ = 50;
                    break;
            }
        }

        public enum ProjectionType
        {
            ZeroPoint,
            ThreePoint
        }
    }
}
