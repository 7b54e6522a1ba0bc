using System;
using System.IO;

namespace DEBUG
{
    /// <summary>
    /// Writes debug lines to a file of the day: debug.txt becomes debug_20261213.txt.
    /// At level 1 only ERROR lines are written, at a higher level every line.
    /// </summary>
    public class Debug_to_file
    {
        private string filename;
        private int level;
        private bool timeStamp;
        private bool dailyFile;

        /// <param name="timeStamp">Stamp each line with date and time</param>
        /// <param name="dailyFile">Put the date in the file name, one file a day</param>
        public Debug_to_file(Eltavik.Form1 parent, string filename, int level, bool timeStamp, bool dailyFile)
        {
            this.filename = filename;
            this.level = level;
            this.timeStamp = timeStamp;
            this.dailyFile = dailyFile;
        }

        public void On_Off_debug(int level)
        {
            this.level = level;
        }

        public void Add_text(string text)
        {
            if (level <= 1 && !text.StartsWith("ERROR"))
            {
                return;
            }
            DateTime now = DateTime.Now;
            if (timeStamp)
            {
                text = now.ToString("yyyy-MM-dd HH:mm:ss ") + text;
            }
            try
            {
                lock (this)
                {
                    File.AppendAllText(DatedName(now), text + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // A debug line that can't be written is dropped
            }
        }

        /// <summary>
        /// Deletes the dated debug files older than the given number of days
        /// </summary>
        public void remove_old_debug_files(int days)
        {
            string folder = Path.GetDirectoryName(filename);
            string name = Path.GetFileNameWithoutExtension(filename) + "_";
            string extension = Path.GetExtension(filename);
            try
            {
                foreach (string file in Directory.GetFiles(folder, name + "*" + extension))
                {
                    DateTime date;
                    string stamp = Path.GetFileNameWithoutExtension(file).Substring(name.Length);
                    if (DateTime.TryParseExact(stamp, "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out date)
                        && date < DateTime.Today.AddDays(-days))
                    {
                        File.Delete(file);
                    }
                }
            }
            catch (Exception)
            {
                // Old files that can't be removed stay
            }
        }

        private string DatedName(DateTime date)
        {
            if (!dailyFile)
            {
                return filename;
            }
            return Path.Combine(Path.GetDirectoryName(filename),
                Path.GetFileNameWithoutExtension(filename) + "_" + date.ToString("yyyyMMdd") + Path.GetExtension(filename));
        }
    }
}
