/*
 * Window placement, snap state, program version and recent files are public fields so that
 * XmlSerializer can write and read them, and a file that is missing or unreadable gives the
 * defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace SynthEditWpf
{
    /// <summary>
    /// The editor's settings, kept as XML under LocalApplicationData/SynthEdit.
    /// </summary>
    public class ApplicationSettings
    {
        /// <summary>
        /// These initializers are the defaults: XmlSerializer first builds a new object, so a field
        /// missing from the file keeps its value here.
        /// </summary>
        public double WindowTop = 100;
        public double WindowLeft = 100;
        public double WindowWidth = 1000;
        public double WindowHeight = 700;
        public int WindowState = 0;
        public bool SnapEnabled = true;
        public string ProgramVersion = "";
        public List<string> recentFiles = new List<string>();

        private static string FileName()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SynthEdit", "settings.xml");
        }

        // The saved settings, or the defaults when there are none or they can't be read
        public static ApplicationSettings Load()
        {
            try
            {
                using (FileStream stream = File.OpenRead(FileName()))
                {
                    return (ApplicationSettings)new XmlSerializer(typeof(ApplicationSettings)).Deserialize(stream);
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is InvalidOperationException)
            {
                return new ApplicationSettings();
            }
        }

        public void Save()
        {
            // File.Create fails when the folder is missing, as it is on the first save.
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(FileName()));
            // File.Create truncates an existing file, so a shorter document leaves no old bytes
            // behind it.
            using (FileStream stream = File.Create(FileName()))
            {
                new XmlSerializer(typeof(ApplicationSettings)).Serialize(stream, this);
            }
        }
    }
}
