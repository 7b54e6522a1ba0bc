/*
 * Holds the shared helpers of the form tests: resetting the database and the program's files,
 * running SQL as SYSDBA, reaching Form1's non-public members by reflection, and adding terminals
 * and instructions. Tests run one at a time, since they all share one database, one setting.txt
 * and one folder.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using FirebirdSql.Data.FirebirdClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Eltavik.Tests
{
    /// <summary>
    /// The test database (alias ELTAVIK_TEST, made by build.sh), setting.txt and the program's folder
    /// </summary>
    static class Harness
    {
        /// <summary>
        /// The tests expect setting.txt, the debug_*.txt files and the Terminal folders here.
        /// </summary>
        public static readonly string Folder = Application.StartupPath;
        /// <summary>
        /// ELTAVIK_PASSWORD overrides this default, so the password can match the database's setup.
        /// </summary>
        public static readonly string Password = Environment.GetEnvironmentVariable("ELTAVIK_PASSWORD") ?? "eltavik";
        /// <summary>
        /// In yyyy-MM-dd form, this is the default date of Instruction.
        /// </summary>
        public static readonly string Today = DateTime.Today.ToString("yyyy-MM-dd");

        /// <summary>
        /// Start empties every table in this list, in this order.
        /// </summary>
        static readonly string[] Tables = { "SYSTEMSTATE", "ELTAVIK", "LANGUAGE", "TRANSLATION", "SYNELTERMINALS",
            "SYNELINSTR", "TERMINALFUNK", "COSTCENTRE", "PROJECT", "TCLS", "CLOCK_PUNCHES", "PU_ERR", "SYNELLANG",
            "SYNELCODE", "SYNELFONTS", "EMP", "CARDNUMBERS", "FPTEMPLATES", "FTERMSW", "SYNLOG" };

        /// <summary>
        /// A new SYSDBA connection, with its password from ISC_PASSWORD; the caller disposes it.
        /// </summary>
        static FbConnection Admin()
        {
            FbConnectionStringBuilder cs = new FbConnectionStringBuilder();
            cs.DataSource = "localhost";
            cs.Database = "ELTAVIK_TEST";
            cs.UserID = "SYSDBA";
            cs.Password = Environment.GetEnvironmentVariable("ISC_PASSWORD");
            cs.Charset = "UTF8";
            FbConnection connection = new FbConnection(cs.ToString());
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Runs the SQL as SYSDBA with the values as parameters @p0, @p1, ...
        /// </summary>
        public static DataTable Sql(string sql, params object[] values)
        {
            // Opens a new connection for each call. Inserts, updates and deletes also go through
            // Fill and give back an empty table.
            using (FbConnection connection = Admin())
            using (FbCommand cmd = new FbCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    // Values bind by position: Sql("... values (@p0, @p1)", version, release)
                    // binds version to @p0 and release to @p1.
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                }
                DataTable table = new DataTable();
                new FbDataAdapter(cmd).Fill(table);
                return table;
            }
        }

        public static void Settings(string password, string debug)
        {
            // Writes localhost, port 3050, ELTAVIK_TEST and user ELTAVIK, with language 1 and
            // Eltavik id 1; only the password and the debug level vary.
            new Crypt().Save_Setting(Path.Combine(Folder, "setting.txt"), "localhost", "3050", "ELTAVIK_TEST", "ELTAVIK",
                password, "1", "1", debug);
        }

        /// <summary>
        /// Empties the database and the program's files, writes setting.txt and starts Form1 as Eltavik 1
        /// </summary>
        public static Form1 Start(string password = null, string debug = "4")
        {
            foreach (string table in Tables)
            {
                Sql("delete from " + table);
            }
            Sql("insert into ELTAVIK (ID) values (1)");
            // Any folder whose name contains "Terminal" or ends in "Collect" is deleted with its
            // contents, such as Terminal1.
            foreach (string dir in Directory.GetDirectories(Folder))
            {
                if (dir.Contains("Terminal") || dir.EndsWith("Collect"))
                {
                    Directory.Delete(dir, true);
                }
            }
            foreach (string file in Directory.GetFiles(Folder, "debug_*.txt"))
            {
                File.Delete(file);
            }
            // A null password means the real one; Start("wrong") gives a form that can't log in.
            Settings(password ?? Password, debug);
            return new Form1();
        }

        public static object Call(object target, string method, params object[] args)
        {
            // Finds only non-public instance methods; the args are passed to Invoke exactly as
            // given.
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        public static T Field<T>(object target, string name)
        {
            // Finds a public or non-public instance field and casts it to T.
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        public static void Click(Form1 form, string handler)
        {
            // Calls the handler as an event would, with a null sender and EventArgs.Empty.
            Call(form, handler, null, EventArgs.Empty);
        }

        public static string DebugText()
        {
            // Only today's dated file is read; if it is missing, the result is "".
            string file = Path.Combine(Folder, "debug_" + DateTime.Today.ToString("yyyyMMdd") + ".txt");
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        /// <summary>
        /// Terminal 1 (station 1) of Eltavik 1 over TCP/IP, with the given buttons
        /// </summary>
        public static void Terminal(int commedium = 3, int buttons = 0x13, int termtype = 0, int fingers = 1)
        {
            // The values fill SYNELTERMINALS by column position, with the four arguments bound to
            // @p0 to @p3.
            Sql("insert into SYNELTERMINALS values (1, 1, 1, @p0, 0, 9600, '127.0.0.1', 3734, '', @p1, @p2, 1, 1, @p3, 'B', 15, 0, 15)",
                commedium, termtype, fingers, buttons);
        }

        public static void Instruction(int id, int instrnr, int term = 1, string date = null, int time = 0, int intervall = 0, int period = 0)
        {
            // A null date becomes Today, so the instruction is due today.
            Sql("insert into SYNELINSTR values (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", id, instrnr, term, date ?? Today, time, intervall, period);
        }

        public static void RunInstructions(Form1 form)
        {
            // Runs the instructions of Eltavik "1" directly, without waiting for a timer tick.
            Field<TermInstruction>(form, "TermInstr").CheckInstructions("1");
        }

        public static string TerminalFile(string name)
        {
            return Path.Combine(Folder, "Terminal1", name);
        }

        /// <summary>
        /// SYNLOG as "instruction:error:info" lines
        /// </summary>
        public static string[] Log()
        {
            DataTable log = Sql("select INSTRNR, ERRNO, INFO from SYNLOG");
            string[] lines = new string[log.Rows.Count];
            for (int i = 0; i < lines.Length; i++)
            {
                // Row (5, 0, 'OK') gives "5:0:OK"; a NULL INFO prints as empty, giving "5:0:".
                lines[i] = log.Rows[i][0] + ":" + log.Rows[i][1] + ":" + log.Rows[i][2];
            }
            return lines;
        }
    }
}
