/*
 * Holds the application-wide state in one instance reached through I: the current render settings,
 * the list of supported fractals and the selected fractal. LoadProperties reads an INI-like file
 * line by line. It sends "key = value" lines under a [render] header to the Render, and lines
 * under any other header to each supported fractal whose Name equals the header text.
 * SaveProperties writes the render settings and then each fractal's section to a file named from
 * the current fractal's GetFilename plus ".hfp".
 */
namespace HyperFractal.Entity
{
    using HyperFractal.Entity.Fractals;
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class GSpot
    {
        public Render CurrentRender;
        public Fractal CurrentFractal;
        /// <summary>
        /// Created when the class is first used, which builds the Render and one instance of each
        /// fractal type.
        /// </summary>
        private static GSpot _instance = new GSpot();
        public List<Fractal> SupportedFractals = new List<Fractal>();

        private GSpot()
        {
            this.CurrentRender = new Render();
            this.SupportedFractals.Add(new FMandelbulb());
            this.SupportedFractals.Add(new FJuliabulb());
            this.SupportedFractals.Add(new FLambdabulb());
            this.SupportedFractals.Add(new FMandelbox());
            this.SupportedFractals.Add(new FMengerSponge());
            this.SupportedFractals.Add(new FQuadray());
            this.SupportedFractals.Add(new FEscapeIFS());
            this.SupportedFractals.Add(new FMengerIFS());
            // The first list entry, the Mandelbulb, starts as the selected fractal.
            this.CurrentFractal = this.SupportedFractals[0];
        }

        public static GSpot I
        {
            get
            {
                return _instance;
            }
        }

        public void LoadProperties(string filename)
        {
            try
            {
                bool inRenderSection = false;
                string section = string.Empty;
                if (File.Exists(filename))
                {
                    string line;
                    StreamReader reader = new StreamReader(filename);
                    while ((line = reader.ReadLine()) != null)
                    {
                        // The render header is matched case-insensitively anywhere in the line.
                        // Other bracketed lines become the section with both brackets removed, so
                        // "[Menger Sponge]" selects the fractal whose Name is exactly "Menger
                        // Sponge".
                        if (line.ToLower().IndexOf("[render]") > -1)
                        {
                            inRenderSection = true;
                        }
                        else if (line.IndexOf('[') > -1)
                        {
                            section = line.Replace("[", string.Empty).Replace("]", string.Empty);
                            inRenderSection = false;
                        }
                        // Lines with more than one '=' produce more than two parts and are
                        // ignored. Keys are lowercased and values trimmed but kept in their
                        // original case.
                        if (line.IndexOf('=') >= 0)
                        {
                            string[] parts = line.Split(new char[] { '=' });
                            if (parts.Length == 2)
                            {
                                string key = parts[0].Trim().ToLower();
                                string value = parts[1].Trim();
                                if (inRenderSection)
                                {
                                    this.CurrentRender.Deserialize(key, value);
                                }
                                else
                                {
                                    // Lines that appear before any header leave the section empty,
                                    // so they reach only a fractal whose Name is empty.
                                    foreach (Fractal fractal in this.SupportedFractals)
                                    {
                                        if (fractal.Name == section)
                                        {
                                            fractal.Deserialize(key, value);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    reader.Close();
                }
            }
            catch (Exception exception)
            {
                // A failure part way through leaves every value set up to that point in place.
                Logger.I.WriteLine("Error while loading properties!\nProperties does not loaded.");
                Logger.I.WriteLine(exception.Message);
            }
        }

        public void SaveProperties()
        {
            try
            {
                // The path is relative to the current directory, and any existing file of that
                // name is overwritten. Because the name depends on the view and render settings,
                // different views save to different files.
                StreamWriter writer = new StreamWriter(this.CurrentFractal.GetFilename() + ".hfp", false);
                writer.WriteLine(this.CurrentRender.Serialize());
                foreach (Fractal fractal in this.SupportedFractals)
                {
                    writer.WriteLine(fractal.Serialize());
                }
                writer.Flush();
                writer.Close();
            }
            catch (Exception exception)
            {
                Logger.I.WriteLine("Error while saving properties!");
                Logger.I.WriteLine(exception.Message);
            }
        }
    }
}
