/*
 * Turns the current render's buffer of surface points into a picture and post-processes it. The
 * buffer is a flat Resolution×Resolution array, indexed x + y × Resolution, holding a Point3d or
 * null per pixel. ShadePoints (which calls FindNormals in light mode), InvertColors and Shadows
 * write colours into those points. RefreshCanvas then copies the colours into a back bitmap and
 * invalidates the panel, whose Paint handler draws it. ResizeCanvas has to run whenever Resolution
 * changes so the bitmap, the panel and the indexing agree, and mouse moves over the panel report
 * the point under the cursor to the main form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using HyperFractal.Entity;
using OpenTK;
namespace HyperFractal.Controls
{
    public class PaintControl : DockControl
    {
        /// <summary>
        /// Back buffer, a square bitmap of Resolution pixels per side; DrawPoints writes it, the
        /// Paint handler draws it and SaveImage stores it.
        /// </summary>
        private Graphics _backG;
        private Bitmap _backB;

        private IContainer components;
        private Panel canvasPanel;

        /// <summary>
        /// When false, Shadows returns without touching any colour.
        /// </summary>
        public bool ShowShadows = true;

        /// <summary>
        /// Light position: ShadePoints uses it both as a direction (through a normalized copy) and
        /// as a point for the distance falloff, and Shadows derives its march direction and
        /// rotation from it.
        /// </summary>
        public Vector3d light = new Vector3d(3.0, 3.0, 3.0);

        public PaintControl()
        {
            InitializeComponent();
            ResizeCanvas();
        }


        /// <summary>
        /// Disposes the old graphics and bitmap before making new ones at the current Resolution;
        /// the fresh bitmap holds none of the earlier picture until the next RefreshCanvas. The
        /// constructor calls it, so GSpot.I.CurrentRender has to be set before a PaintControl is
        /// created.
        /// </summary>
        public void ResizeCanvas()
        {
            _backG?.Dispose();
            _backB?.Dispose();
            _backB = new Bitmap(GSpot.I.CurrentRender.Resolution, GSpot.I.CurrentRender.Resolution);
            _backG = Graphics.FromImage(_backB);
            canvasPanel.Width = GSpot.I.CurrentRender.Resolution;
            canvasPanel.Height = GSpot.I.CurrentRender.Resolution;
        }

        /// <summary>
        /// Copies the array of references under its lock so the loop runs over a fixed set, then
        /// sets one bitmap pixel per non-null point; empty cells leave whatever the bitmap already
        /// had there.
        /// </summary>
        private void DrawPoints()
        {
            if (GSpot.I.CurrentRender.ZBuffer == null)
                return;
            Point3d[] zBuf = new Point3d[GSpot.I.CurrentRender.ZBuffer.Length];
            lock (GSpot.I.CurrentRender.ZBuffer) Array.Copy(GSpot.I.CurrentRender.ZBuffer, zBuf, zBuf.Length);
            for (int y = 0; y < GSpot.I.CurrentRender.Resolution; ++y)
            {
                for (int x = 0; x < GSpot.I.CurrentRender.Resolution; ++x)
                {
                    Point3d p = zBuf[x + y * GSpot.I.CurrentRender.Resolution];
                    if (p != null)
                    {
                        Color c = Color.FromArgb(p.r, p.g, p.b);
                        _backB.SetPixel(x, y, c);
                    }
                }
            }
        }

        /// <summary>
        /// Estimates each interior point's surface normal from its neighbours, going round the ring
        /// top-left, top, top-right, right, bottom-right, bottom, bottom-left, left. Each
        /// consecutive pair that both exist forms a triangle with the centre, and the unit normals
        /// of these triangles are summed and then normalized. Works on the shared points directly,
        /// without taking the buffer's lock.
        /// </summary>
        public void FindNormals()
        {
            int res = GSpot.I.CurrentRender.Resolution;
            // Init
            for (int y = 0; y < res; y++)
                for (int x = 0; x < res; x++)
                {
                    // Clears the flag and the normal everywhere first, because the second pass
                    // never visits border rows and columns and would leave their old flags set,
                    // and a point whose first neighbour pair is missing adds onto its normal.
                    Point3d p = GSpot.I.CurrentRender.ZBuffer[x + y * res];
                    if (p != null)
                    {
                        p.IsNormalPresent = false;
                        p.n = Vector3d.Zero;
                    }
                }

            int normalsCount = 0;

            // Starts and stops one cell inside the edge so every neighbour index stays within the
            // array.
            for (int y = 1; y < res - 1; ++y)
            {
                for (int x = 1; x < res - 1; ++x)
                {
                    Point3d cp = GSpot.I.CurrentRender.ZBuffer[x + y * res];
                    if (cp != null)
                    {
                        Point3d p1 = GSpot.I.CurrentRender.ZBuffer[x - 1 + (y - 1) * res];
                        Point3d p2 = GSpot.I.CurrentRender.ZBuffer[x + (y - 1) * res];
                        if (p1 != null && p2 != null)
                        {
                            cp.n = NormalBy3Dot(cp, p1, p2);
                            cp.IsNormalPresent = true;
                        }

                        p1 = GSpot.I.CurrentRender.ZBuffer[x + (y - 1) * res];
                        p2 = GSpot.I.CurrentRender.ZBuffer[x + 1 + (y - 1) * res];
                        if (p1 != null && p2 != null)
                        {
                            cp.n += NormalBy3Dot(cp, p1, p2);
                            cp.IsNormalPresent = true;
                        }
                        p1 = GSpot.I.CurrentRender.ZBuffer[x + 1 + (y - 1) * res];
                        p2 = GSpot.I.CurrentRender.ZBuffer[x + 1 + y * res];
                        if (p1 != null && p2 != null)
                        {
                            cp.n += NormalBy3Dot(cp, p1, p2);
                            cp.IsNormalPresent = true;
                        }

                        p1 = GSpot.I.CurrentRender.ZBuffer[x + 1 + y * res];
                        p2 = GSpot.I.CurrentRender.ZBuffer[x + 1 + (y + 1) * res];
                        if (p1 != null && p2 != null)
                        {
                            cp.n += NormalBy3Dot(cp, p1, p2);
                            cp.IsNormalPresent = true;
                        }

                        p1 = GSpot.I.CurrentRender.ZBuffer[x + 1 + (y + 1) * res];
                        p2 = GSpot.I.CurrentRender.ZBuffer[x + (y + 1) * res];
                        if (p1 != null && p2 != null)
                        {
                            cp.n += NormalBy3Dot(cp, p1, p2);
                            cp.IsNormalPresent = true;
                        }

                        p1 = GSpot.I.CurrentRender.ZBuffer[x + (y + 1) * res];
                        p2 = GSpot.I.CurrentRender.ZBuffer[x - 1 + (y + 1) * res];
                        if (p1 != null && p2 != null)
                        {
                            cp.n += NormalBy3Dot(cp, p1, p2);
                            cp.IsNormalPresent = true;
                        }
                        p1 = GSpot.I.CurrentRender.ZBuffer[x - 1 + (y + 1) * res];
                        p2 = GSpot.I.CurrentRender.ZBuffer[x - 1 + y * res];
                        if (p1 != null && p2 != null)
                        {
                            cp.n += NormalBy3Dot(cp, p1, p2);
                            cp.IsNormalPresent = true;
                        }
                        // Normalizing the sum of unit normals gives their mean direction; a point
                        // with no complete neighbour pair keeps the zero normal and a cleared
                        // flag.
                        if (cp.IsNormalPresent)
                        {
                            cp.n.Normalize();
                            normalsCount++;
                        }
                    }
                }
            }
            Logger.I.WriteLine("Founded normals: " + normalsCount);
        }

        /// <summary>
        /// Expanded form of the cross product (v2 − v1) × (v3 − v1), so its sign follows the
        /// winding order. Example: v1 = (0,0,0), v2 = (1,0,0), v3 = (0,1,0) gives X = 0, Y = 0, Z =
        /// 0·(0−1) + 1·(1−0) + 0·(0−0) = 1, that is (0,0,1).
        /// </summary>
        public Vector3d NormalBy3Dot(Point3d v1, Point3d v2, Point3d v3)
        {
            Vector3d n = new Vector3d();
            n.X = v1.y * (v2.z - v3.z) + v2.y * (v3.z - v1.z) + v3.y * (v1.z - v2.z);
            n.Y = v1.z * (v2.x - v3.x) + v2.z * (v3.x - v1.x) + v3.z * (v1.x - v2.x);
            n.Z = v1.x * (v2.y - v3.y) + v2.x * (v3.y - v1.y) + v3.x * (v1.y - v2.y);
            n.Normalize();
            return n;
        }

        public void SaveImage(string filename)
        {
            _backB.Save(filename);
        }

        /// <summary>
        /// Colour changes made by ShadePoints, InvertColors or Shadows show up only after this
        /// copies them into the bitmap and the panel repaints.
        /// </summary>
        public void RefreshCanvas()
        {
            DrawPoints();
            canvasPanel.Invalidate();
        }

        /// <summary>
        /// Replaces each channel c with 255 − c (200 becomes 55), so two calls restore the original
        /// colours; the canvas is refreshed at the end.
        /// </summary>
        public void InvertColors()
        {
            if (GSpot.I.CurrentRender.ZBuffer == null)
                return;
            for (int y = 0; y < GSpot.I.CurrentRender.Resolution; ++y)
            {
                for (int x = 0; x < GSpot.I.CurrentRender.Resolution; ++x)
                {
                    Point3d p = GSpot.I.CurrentRender.ZBuffer[x + y * GSpot.I.CurrentRender.Resolution];
                    if (p != null)
                    {
                        p.r = (byte)(255 - p.r);
                        p.g = (byte)(255 - p.g);
                        p.b = (byte)(255 - p.b);
                    }
                }
            }
            RefreshCanvas();
        }

        /// <summary>
        /// Plain Euclidean distance between two vectors.
        /// </summary>
        public double PointDistance(Vector3d v1, Vector3d v2)
        {
            return Math.Sqrt((v1.X - v2.X) * (v1.X - v2.X) + (v1.Y - v2.Y) * (v1.Y - v2.Y) + (v1.Z - v2.Z) * (v1.Z - v2.Z));
        }

        /// <summary>
        /// Colours every point in two passes while holding the buffer's lock: the first computes a
        /// value per point and tracks its range, and the second maps each value linearly onto
        /// 0–255. Modes 1, 3 and 5 keep a separate range per axis for red, green and blue. Modes 0,
        /// 2, 4 and 6 store one value in p.distance and produce a grey. Any other shadeType leaves
        /// the colours as they were.
        /// </summary>
        public void ShadePoints(int shadeType)
        {
            if (GSpot.I.CurrentRender.ZBuffer == null)
                return;
            lock (GSpot.I.CurrentRender.ZBuffer)
            {
                // The copy is normalized only in light mode, where it serves as a direction for
                // the dot product.
                Vector3d sourceV = new Vector3d(light);
                if (shadeType == 0) // Light
                {
                    FindNormals();
                    sourceV.Normalize();
                }

                double maxX = double.MinValue;
                double maxY = double.MinValue;
                double maxZ = double.MinValue;

                double minX = double.MaxValue;
                double minY = double.MaxValue;
                double minZ = double.MaxValue;

                for (int y = 0; y < GSpot.I.CurrentRender.Resolution; ++y)
                {
                    for (int x = 0; x < GSpot.I.CurrentRender.Resolution; ++x)
                    {
                        Point3d p = GSpot.I.CurrentRender.ZBuffer[x + y * GSpot.I.CurrentRender.Resolution];
                        if (p != null)
                        {
                            switch (shadeType)
                            {
                                case 0: // Light
                                    {
                                        double scalar = 0.0;
                                        Vector3d pv = new Vector3d(p.x, p.y, p.z);

                                        double l = PointDistance(light, pv);

                                        // Points without a normal keep the p.distance they already
                                        // had, yet still count toward the range.
                                        if (p.IsNormalPresent)
                                        {
                                            // The negated dot product gives the cosine between the
                                            // normal and the reversed light direction, and 1000 /
                                            // l² scales it down with the square of the distance to
                                            // the light position.
                                            scalar = -Vector3d.Dot(p.n, sourceV);
                                            double distance = 1000.0 / (l * l) * scalar;

                                            p.distance = distance;
                                        }
                                        maxX = Math.Max(maxX, p.distance);
                                        minX = Math.Min(minX, p.distance);
                                    }
                                    break;
                                case 1: // Exp
                                    {
                                        maxX = Math.Max(maxX, Math.Exp(p.x));
                                        maxY = Math.Max(maxY, Math.Exp(p.y));
                                        maxZ = Math.Max(maxZ, Math.Exp(p.z));

                                        minX = Math.Min(minX, Math.Exp(p.x));
                                        minY = Math.Min(minY, Math.Exp(p.y));
                                        minZ = Math.Min(minZ, Math.Exp(p.z));
                                    }
                                    break;

                                case 2: // Distance
                                    {
                                        p.distance = Math.Sqrt((p.x * p.x) + (p.y * p.y) + (p.z * p.z));
                                        maxX = Math.Max(maxX, p.distance);
                                        minX = Math.Min(minX, p.distance);
                                    }
                                    break;

                                case 3: // Linear
                                    {
                                        maxX = Math.Max(maxX, p.x);
                                        maxY = Math.Max(maxY, p.y);
                                        maxZ = Math.Max(maxZ, p.z);
                                        minX = Math.Min(minX, p.x);
                                        minY = Math.Min(minY, p.y);
                                        minZ = Math.Min(minZ, p.z);
                                    }
                                    break;

                                case 4: // Sum of Exp(x2)
                                    {
                                        p.distance = Math.Exp(p.x * p.x) + Math.Exp(p.y * p.y) + Math.Exp(p.z * p.z);
                                        maxX = Math.Max(maxX, p.distance);
                                        minX = Math.Min(minX, p.distance);
                                    }
                                    break;

                                case 5: // Exp(x2)
                                    {
                                        maxX = Math.Max(maxX, Math.Exp(p.x * p.x));
                                        maxY = Math.Max(maxY, Math.Exp(p.y * p.y));
                                        maxZ = Math.Max(maxZ, Math.Exp(p.z * p.z));

                                        minX = Math.Min(minX, Math.Exp(p.x * p.x));
                                        minY = Math.Min(minY, Math.Exp(p.y * p.y));
                                        minZ = Math.Min(minZ, Math.Exp(p.z * p.z));
                                    }
                                    break;

                                case 6: // Entropy
                                    {
                                        p.distance = Math.Exp(p.x * p.x + p.y * p.y + p.z * p.z);
                                        maxX = Math.Max(maxX, p.distance);
                                        minX = Math.Min(minX, p.distance);
                                    }
                                    break;
                            }
                        }
                    }

                }

                for (int y = 0; y < GSpot.I.CurrentRender.Resolution; ++y)
                {
                    for (int x = 0; x < GSpot.I.CurrentRender.Resolution; ++x)
                    {
                        Point3d p = GSpot.I.CurrentRender.ZBuffer[x + y * GSpot.I.CurrentRender.Resolution];
                        if (p != null)
                        {
                            switch (shadeType)
                            {
                                case 0: // Light
                                    {
                                        // Since minX is the smallest value, Max(d, minX) − Min(d,
                                        // minX) equals d − minX, so this is the same linear map as
                                        // the other grey modes: with minX = −2, maxX = 6 and d = 2
                                        // the grey is 255 / 8 × 4 = 127.5, cast to 127.
                                        p.r = p.b = p.g = (byte)(255 / Math.Abs(maxX - minX) * (Math.Abs(Math.Max(p.distance, minX) - Math.Min(p.distance, minX))));
                                    }
                                    break;
                                case 1: // Exp
                                    // Exp is recomputed here rather than stored, matching what the
                                    // first pass measured.
                                    p.r = (byte)(255.0 / (maxX - minX) * (Math.Exp(p.x) - minX));
                                    p.g = (byte)(255.0 / (maxY - minY) * (Math.Exp(p.y) - minY));
                                    p.b = (byte)(255.0 / (maxZ - minZ) * (Math.Exp(p.z) - minZ));
                                    break;
                                case 2: // Distance
                                    p.r = p.g = p.b = (byte)(255.0 / (maxX - minX) * (p.distance - minX));
                                    break;
                                case 3: // Linear
                                    // Example: x ranging from −1 to 1 puts x = 0 at 255 / 2 × 1 =
                                    // 127.5, cast to 127 red; the extreme values land on 0 and
                                    // 255.
                                    p.r = (byte)(255.0 / (maxX - minX) * (p.x - minX));
                                    p.g = (byte)(255.0 / (maxY - minY) * (p.y - minY));
                                    p.b = (byte)(255.0 / (maxZ - minZ) * (p.z - minZ));
                                    break;
                                case 4: // Sum of Exp(x2)
                                    p.r = p.g = p.b = (byte)(255.0 / (maxX - minX) * (p.distance - minX));
                                    break;
                                case 5: // Exp(x2)
                                    p.r = (byte)(255.0 / (maxX - minX) * (Math.Exp(p.x * p.x) - minX));
                                    p.g = (byte)(255.0 / (maxY - minY) * (Math.Exp(p.y * p.y) - minY));
                                    p.b = (byte)(255.0 / (maxZ - minZ) * (Math.Exp(p.z * p.z) - minZ));
                                    break;
                                case 6: // Entropy
                                    p.r = p.g = p.b = (byte)(255.0 / (maxX - minX) * (p.distance - minX));
                                    break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Drawn at 1:1 from the top-left corner, as the panel is sized to match the bitmap.
        /// </summary>
        private void canvasPanel_Paint(object sender, PaintEventArgs e)
        {
            if (_backB != null)
                e.Graphics.DrawImageUnscaled(_backB, 0, 0);
        }

        private void PaintControl_VisibleChanged(object sender, EventArgs e)
        {
            if (_mainForm != null)
                _mainForm.RenderViewMenuItem.Checked = !IsHidden;
        }

        private void canvasPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (GSpot.I.CurrentRender.ZBuffer == null)
            {
                return;
            }

            // The panel is sized to Resolution in ResizeCanvas, so a cursor position over it maps
            // directly to a buffer cell; a drag with a button held can carry the cursor outside.
            int res = GSpot.I.CurrentRender.Resolution;
            Point3d p = e.X >= 0 && e.Y >= 0 && e.X < res && e.Y < res ? GSpot.I.CurrentRender.ZBuffer[e.X + e.Y * res] : null;
            if (p != null)
            {
                // Each coordinate is shown fixed-point with 15 decimals.
                _mainForm.PointsCoord = string.Format("{0}; {1}; {2}", p.x.ToString("F15"), p.y.ToString("F15"), p.z.ToString("F15"));
            }
            else
            {
                // Placeholder text shown when no point lies under the cursor.
                _mainForm.PointsCoord = "x; y; z";
            }
        }

        private void canvasPanel_MouseLeave(object sender, EventArgs e)
        {
            _mainForm.PointsCoord = "x; y; z";
        }

        /// <summary>
        /// Darkens points that lie behind others as seen from the light. For each point it marches
        /// across the image one column at a time, with a row offset from the tangent of the angle
        /// between the light's XY projection and the X axis, until it leaves the image. Each point
        /// met is compared with the start point after both are rotated about Y by the angle of the
        /// light's XZ projection. It changes existing colours, so it belongs after ShadePoints,
        /// which would overwrite them, and before RefreshCanvas.
        /// </summary>
        internal void Shadows()
        {
            if (GSpot.I.CurrentRender.ZBuffer == null)
                return;
            if (!ShowShadows)
                return;
            Vector3d axis = new Vector3d(1, 0, 0);
            int resolution = GSpot.I.CurrentRender.Resolution;

            Vector3d light2d = new Vector3d(light.X, light.Y, 0);
            double angleWithX = Vector3d.CalculateAngle(light2d, axis);
            double tanangle = Math.Tan(angleWithX);

            Vector3d light2d2 = new Vector3d(light.X, 0, light.Z);
            double angleWithX2 = Vector3d.CalculateAngle(light2d2, axis);
            Matrix4d rotMatrix = Matrix4d.CreateRotationY(angleWithX2);

            // Reused for every point; their Y stays 0, so only x and z enter the rotation.
            Vector3d op1 = new Vector3d(0, 0, 0);
            Vector3d op2 = new Vector3d(0, 0, 0);
            for (int y = 0; y < resolution; ++y)
            {
                for (int x = 0; x < resolution; ++x)
                {
                    Point3d p = GSpot.I.CurrentRender.ZBuffer[x + y * resolution];
                    if (p != null)
                    {
                        double slope = tanangle;
                        // The sign of the slope and the step direction depend on which side of the
                        // light the point lies, compared on the world x and y values.
                        if (light.Y > p.y)
                            slope = -slope;
                        int ox = 1;
                        if (light.X > p.x)
                            ox = -1;
                        op1.X = p.x; op1.Z = p.z;
                        Vector3d op12d = Vector3d.Transform(op1, rotMatrix);
                        int dy = 0, dx = 0;
                        while (true)
                        {
                            dx += ox;
                            int dxi = dx + x;
                            if (dxi >= resolution || dxi < 0)
                                break;
                            dy = (int)(slope * dx);
                            int dyi = dy + y;
                            // A row outside the image skips that column but the march goes on,
                            // because only leaving the columns ends it.
                            if (dyi >= resolution || dyi < 0)
                                continue;
                            Point3d td = GSpot.I.CurrentRender.ZBuffer[dxi + dyi * resolution];
                            if (td != null)
                            {
                                op2.X = td.x; op2.Z = td.z;
                                Vector3d op22d = Vector3d.Transform(op2, rotMatrix);
                                // When the start point lies further along the rotated Z than this
                                // one, this point is dimmed by a tenth with integer division (r =
                                // 200 becomes 180) and its green and blue are set to red, making
                                // it grey; each such start point dims it again.
                                if (op12d.Z > op22d.Z)
                                {
                                    td.r -= (byte)(td.r / 10);
                                    td.g = td.b = td.r;
                                }
                            }
                        }
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.canvasPanel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // canvasPanel
            // 
            this.canvasPanel.Location = new System.Drawing.Point(0, 0);
            this.canvasPanel.Margin = new System.Windows.Forms.Padding(0);
            this.canvasPanel.Name = "canvasPanel";
            this.canvasPanel.Size = new System.Drawing.Size(400, 400);
            this.canvasPanel.TabIndex = 0;
            this.canvasPanel.MouseLeave += new System.EventHandler(this.canvasPanel_MouseLeave);
            this.canvasPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.canvasPanel_Paint);
            this.canvasPanel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.canvasPanel_MouseMove);
            // 
            // PaintControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(292, 273);
            this.Controls.Add(this.canvasPanel);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Tahoma", 8F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "PaintControl";
            this.Text = "PaintControl";
            this.VisibleChanged += new System.EventHandler(this.PaintControl_VisibleChanged);
            this.ResumeLayout(false);
        }
    }
}
