// Stand-in for FirstDLL.SYnCommDLL, the terminal maker's communication library: the terminals are
// devices and the library can't be had. It connects nowhere. A terminal is the folder
// "Terminal" + station id beside the log file; buffer.txt there holds its waiting records,
// the tables and templates it gets are written there, and its clock goes to clock.txt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;

namespace FirstDLL
{
    public class SYnCommDLL
    {
        private string logFile = "";
        private Dictionary<int, int> acknowledged = new Dictionary<int, int>();
        private Dictionary<int, bool> given = new Dictionary<int, bool>();

        public int DLL_Init(int a, int b, string logFile)
        {
            this.logFile = logFile;
            return Log("DLL_Init", a + ", " + b + ", " + logFile, 0);
        }

        public int SetLocalPort(int com, string settings, int a, int b)
        {
            return Log("SetLocalPort", com + ", " + settings + ", " + a + ", " + b, com > 0 ? 0 : -1);
        }

        public int SetTCPPort(int port, string ip, int a, int b)
        {
            IPAddress address;
            int result = port > 0 && IPAddress.TryParse(ip, out address) ? 0 : -1;
            return Log("SetTCPPort", port + ", " + ip + ", " + a + ", " + b, result);
        }

        public int CloseLocalPort()
        {
            return Log("CloseLocalPort", "", 0);
        }

        public int CloseTCPPort()
        {
            return Log("CloseTCPPort", "", 0);
        }

        /// <summary>
        /// Acknowledges the record that SynGetData gave last
        /// </summary>
        public int SynACK(int st)
        {
            if (Given(st))
            {
                acknowledged[st] = Acknowledged(st) + 1;
                given[st] = false;
            }
            return Log("SynACK", st.ToString(), 0);
        }

        /// <summary>
        /// Gives the next record not yet acknowledged, or "" when none is left
        /// </summary>
        public int SynGetData(int st, ref string data)
        {
            string[] records = Records(st);
            data = Acknowledged(st) < records.Length ? records[Acknowledged(st)] : "";
            given[st] = data != "";
            return Log("SynGetData", st + ", " + data, 0);
        }

        /// <summary>
        /// Removes the acknowledged records from the buffer
        /// </summary>
        public int SynClear(int st)
        {
            string[] records = Records(st);
            int done = Math.Min(Acknowledged(st), records.Length);
            string[] rest = new string[records.Length - done];
            Array.Copy(records, done, rest, 0, rest.Length);
            File.WriteAllLines(Path.Combine(Folder(st), "buffer.txt"), rest);
            acknowledged[st] = 0;
            return Log("SynClear", st.ToString(), 0);
        }

        /// <summary>
        /// Removes the tables held by the terminal
        /// </summary>
        public int SynDelAll(int st)
        {
            foreach (string file in Directory.GetFiles(Folder(st)))
            {
                if (file.EndsWith(".rdy", StringComparison.OrdinalIgnoreCase))
                {
                    File.Delete(file);
                }
            }
            return Log("SynDelAll", st.ToString(), 0);
        }

        public int SynHalt(int st)
        {
            return Log("SynHalt", st.ToString(), 0);
        }

        public int SynRun(int st)
        {
            return Log("SynRun", st.ToString(), 0);
        }

        /// <summary>
        /// Copies the table file into the terminal
        /// </summary>
        public int SynOneTable(int st, string file)
        {
            int result = 0;
            try
            {
                File.Copy(file, Path.Combine(Folder(st), Path.GetFileName(file)), true);
            }
            catch (IOException)
            {
                result = -1;
            }
            return Log("SynOneTable", st + ", " + file, result);
        }

        public int SynSetDateTime(int st, string date, string time)
        {
            DateTime parsed;
            int result = -1;
            if (DateTime.TryParseExact(date, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
            {
                File.WriteAllText(Path.Combine(Folder(st), "clock.txt"), date + " " + time);
                result = 0;
            }
            return Log("SynSetDateTime", st + ", " + date + ", " + time, result);
        }

        /// <summary>
        /// Removes the templates stored under the id
        /// </summary>
        public int SynDeleteTemplate(int st, string id, int a)
        {
            File.Delete(Path.Combine(Folder(st), id + ".tpl"));
            return Log("SynDeleteTemplate", st + ", " + id + ", " + a, 0);
        }

        /// <summary>
        /// Stores the template under its id, one line a template
        /// </summary>
        public int SynSendTemplate(int st, string id, string data, int a)
        {
            int result = -1;
            if (data != "")
            {
                File.AppendAllText(Path.Combine(Folder(st), id + ".tpl"), data + Environment.NewLine);
                result = 0;
            }
            return Log("SynSendTemplate", st + ", " + id + ", " + a, result);
        }

        private string Folder(int st)
        {
            string folder = Path.Combine(Path.GetDirectoryName(logFile), "Terminal" + st);
            Directory.CreateDirectory(folder);
            return folder;
        }

        private string[] Records(int st)
        {
            string buffer = Path.Combine(Folder(st), "buffer.txt");
            return File.Exists(buffer) ? File.ReadAllLines(buffer) : new string[0];
        }

        private int Acknowledged(int st)
        {
            return acknowledged.ContainsKey(st) ? acknowledged[st] : 0;
        }

        private bool Given(int st)
        {
            return given.ContainsKey(st) && given[st];
        }

        private int Log(string call, string arguments, int result)
        {
            try
            {
                File.AppendAllText(logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + call + "(" + arguments + ") = " + result + Environment.NewLine);
            }
            catch (Exception)
            {
                // The log is only for reading
            }
            return result;
        }
    }
}
