/*
 * Runs the scheduled instructions that are due for the terminals of one Id. CheckInstructions
 * loads those terminals, then queries the due instructions for them, and hands each one to the
 * matching SynelInstr method in date and time order. After handling, a one-time instruction is
 * deleted, and a repeating one gets its next run date written back. The returned number is 10000
 * when there are no terminals and 1000 otherwise.
 */
using System;
using System.Data;

namespace Eltavik
{
    class TermInstruction
    {
        /// <summary>
        /// parent supplies the SQL access, the debug log and the date formatting used throughout.
        /// SI is built with the same parent.
        /// </summary>
        private Form1 parent;
        private SynelInstr SI;
        public TermInstruction(Form1 parent)
        {
            this.parent = parent;
            SI = new SynelInstr(parent);
        }
        public int CheckInstructions(string Id)
        {
            string com;

            com = SQL_strings.Get_Terminals;
            com = com.Replace("%1", Id);

            DataTable dt;
            dt = parent.sql.get_data_singel_command(com);
            if (dt.Rows.Count == 0)
            {
                parent.debug.Add_text("INFO: Instructions: No Terminals to handle");
                // Ten times the value returned after a normal pass.
                return 10*1000;
            }

            DateTime todaytime = DateTime.Now;
            string today = parent.DateToString(todaytime);
            // Seconds since midnight: 14:05:30 gives 14*3600 + 5*60 + 30 = 50730.
            int timep = (todaytime.Hour * 3600 + todaytime.Minute * 60 + todaytime.Second);

            com = SQL_strings.Get_Valid_Instructions;
            com = com.Replace("%1", today);
            com = com.Replace("%2", timep.ToString());
            // Appends one condition per terminal, joined by "or", and ");" ends the command.
            // Terminals 4 and 7 give " Termid = 4 or Termid = 7);".
            for (int ix = 0; ix < dt.Rows.Count; ix++)
            {
                string TermRef = dt.Rows[ix]["IDREF"].ToString();
                com = com + " Termid = " + TermRef;
                if (ix + 1 < dt.Rows.Count)
                    com = com + " or";
            }
            com = com + ");";
            DataTable dt1;
            dt1 = parent.sql.get_data_singel_command(com);
            if (dt1.Rows.Count == 0)
            {
                parent.debug.Add_text("INFO: Instructions: No Instructions to handle");
            }

            if (dt1.Rows.Count > 0)
            {
                // The library is initialised once per call, and only when at least one instruction
                // is due.
                SI.DLL_Init();
            }
            foreach (DataRow dr1 in dt1.Select("", "P_DATE ASC, P_TIME ASC"))
            {
                string INSTRUC_ID = dr1["INSTR_ID"].ToString();
                string INSTRNR = dr1["INSTRNR"].ToString();
                string TermID = dr1["TERMID"].ToString();
                string P_DATE = dr1["P_DATE"].ToString();
                string P_TIME = dr1["P_TIME"].ToString();
                string INTERVALL = dr1["INTERVALL"].ToString();
                string PERIOD = dr1["PERIOD"].ToString();
                DataRow dr2 = null;
                // Finds the terminal row for this instruction, keeping the last one if several
                // match. An instruction whose terminal isn't among this Id's terminals is skipped
                // and left in the table unchanged.
                foreach (DataRow dr3 in dt.Select("IDREF = " + TermID))
                {
                    dr2 = dr3;
                }
                if (dr2 == null)
                {
                    continue;
                }

                parent.debug.Add_text("INFO: Instructions: Handle Instruction type: " + INSTRNR);
                switch (INSTRNR)
                {
                    case "0":
                        // Fetch all data from terminal
                        SI.FetchData(dr2, Id, TermID);
                        break;

                    case "1":
                        // Program terminal
                        SI.ProgramTerminal(dr2, Id);
                        break;

                    case "2":
                        // Program Employees
                        SI.ProgramEmployees(dr2, Id);
                        break;

                    case "3":
                        // Program Cost Centers
                        SI.ProgramCostCenters(dr2, Id);
                        break;

                    case "4":
                        // Program Projects
                        SI.ProgramProjects(dr2, Id);
                        break;

                    case "5":
                        // Program Set Time 
                        SI.SetTime(dr2, Id, TermID);
                        break;

                    case "6":
                        // Program InOut
                        SI.ProgramInOut(dr2, Id);
                        break;

                    case "7":
                        // Program FP
                        SI.ProgramFPTemplates(dr2, Id);
                        break;

                    // An unknown type runs nothing but is still deleted or rescheduled below.
                    default:
                        break;
                }

                com ="";
                
                // one time
                if (INTERVALL == "0")
                {
                    com = SQL_strings.Del_Instr;
                    com = com.Replace("%1", INSTRUC_ID);
                }

                // Seconds
                if (INTERVALL == "1")
                {
                    // Next Date
                    DateTime ndate = System.DateTime.Now;
                    // The next run is now plus PERIOD seconds, not P_DATE plus PERIOD. For
                    // example, 23:59:50 plus 20 gives the next day with time 10. Convert.ToInt32
                    // throws on a non-numeric PERIOD.
                    ndate = ndate.AddSeconds(Convert.ToInt32(PERIOD));
                    string ctemp = parent.DateToString(ndate);
                    int ttemp = (ndate.Hour * 3600 + ndate.Minute * 60 + ndate.Second);
                    com = SQL_strings.Upd_Instr;
                    com = com.Replace("%1", INSTRUC_ID);
                    com = com.Replace("%2", ctemp);
                    com = com.Replace("%3", ttemp.ToString());
                }

                // Day
                if (INTERVALL == "2")
                {
                    // An unparsable or non-positive PERIOD is taken as one day.
                    int iintervall = -1;
                    int.TryParse(PERIOD, out iintervall);
                    if (iintervall <= 0)
                        iintervall = 1;
                    DateTime ndate = System.Convert.ToDateTime(P_DATE);
                    // Steps from the old P_DATE until the date lies after today, so missed runs
                    // are not repeated. A P_DATE three days ago with PERIOD 2 goes to -1 and then
                    // to tomorrow. The time of day stays P_TIME.
                    while (ndate.Date <= System.DateTime.Now.Date)
                    {
                        ndate = ndate.AddDays(iintervall);
                    }
                    string ctemp = parent.DateToString(ndate);
                    com = SQL_strings.Upd_Instr;
                    com = com.Replace("%1", INSTRUC_ID);
                    com = com.Replace("%2", ctemp);
                    com = com.Replace("%3", P_TIME);
                }
                // Monthly: the same stepping, one month at a time, keeping P_TIME.
                if (INTERVALL == "3")
                {
                    DateTime ndate = System.Convert.ToDateTime(P_DATE);
                    while (ndate.Date <= System.DateTime.Now.Date)
                    {
                        ndate = ndate.AddMonths(1);
                    }
                    string ctemp = parent.DateToString(ndate);
                    com = SQL_strings.Upd_Instr;
                    com = com.Replace("%1", INSTRUC_ID);
                    com = com.Replace("%2", ctemp);
                    com = com.Replace("%3", P_TIME);
                }

                // Each instruction's delete or update runs, and the connection is closed, before
                // the next instruction is handled.
                parent.sql.data_command_initial(com);
                parent.sql.data_command_execute();
                parent.sql.close_connection();
            }
            return 1000;
        }
 
    }
}
