/*
 * Talks to a clock terminal through the SynDLL object: it pulls punch records off the terminal,
 * turns them into database rows, and pushes prepared table files, fingerprint templates and the
 * clock time back to it. Each operation opens the port described by a terminal setup row with
 * OpenPort and releases it with ClosePort; the PortOpened and PortType fields record which kind of
 * port is open. Fetched records go to a temporary collect file, then HandleFetchedData splits them
 * into punches and SavePunch stores each one. The public Program* methods halt the terminal, send
 * tables, restart it, and make up to three attempts at each stage. Each outcome is written through
 * Insert_Log as an instruction number and an error number.
 */
using System;
using System.Windows.Forms;
using System.Data;
using FirstDLL;
using System.IO;
using FirebirdSql.Data.FirebirdClient;
using System.Net;
using System.Threading;

namespace Eltavik
{
    /// <summary>
    /// Holds one SynDLL instance and one port at a time, so its methods run one after another, and
    /// all of them use the same open/close state.
    /// </summary>
    class SynelInstr
    {
        /// <summary>
        /// Owning form, used for SQL access (parent.sql), the debug text log (parent.debug) and
        /// date formatting (parent.DateToString).
        /// </summary>
        private Form1 parent;
        /// <summary>
        /// Created once in the constructor and reused for every port and every terminal call.
        /// </summary>
        private SYnCommDLL SynDLL;
        /// <summary>
        /// True only between a successful OpenPort and the next ClosePort. ClosePort checks it, so
        /// an extra close does nothing.
        /// </summary>
        bool PortOpened;
        /// <summary>
        /// "0" for a serial port and "3" for TCP, the same values as the COMMEDIUM column.
        /// ClosePort reads it to pick which DLL close call to make.
        /// </summary>
        string PortType;


  /// <summary>
  /// The DLL is initialised at once, with its text log file placed in the application start-up
  /// folder. The port starts out closed.
  /// </summary>
  public SynelInstr(Form1 parent)
  {
    this.parent = parent;
    this.PortOpened = false;
    this.PortType = "0";
    SynDLL = new SYnCommDLL();
    SynDLL.DLL_Init(1, 1, Application.StartupPath + "\\SynDLL.txt");
  }

  /// <summary>
  /// Writes one log row from the SynLOG_Ins template, replacing %1..%8 with terminal number, id,
  /// date, time, instruction, error number, a fixed value and free text. The row is then run as a
  /// stored procedure call. Callers use instruction 0 for fetch, 1 for full programming, 2 for
  /// employees, 3 for cost centres, 4 for projects, 5 for the clock and 6 for in/out, and
  /// ProgramFPTemplates uses 7. Error 0 means success.
  /// </summary>
  private void Insert_Log(string TermNr , string EltavikNr, int Instrnr , int errno, string info)
  {
      DateTime DT = DateTime.Now;
      string Date = parent.DateToString(DT);
      // Each part is zero-padded to two digits, so 9 h 5 min 3 s is stored as "09:05:03".
      string Time = DT.Hour.ToString().PadLeft(2,'0')+":"+DT.Minute.ToString().PadLeft(2,'0')+":"+DT.Second.ToString().PadLeft(2,'0');
      string query = SQL_strings.SynLOG_Ins;
      // The values are substituted as they are, so any quoting has to be part of the SynLOG_Ins
      // template text.
      query = query.Replace("%1", TermNr);
      query = query.Replace("%2", EltavikNr);
      query = query.Replace("%3", Date);
      query = query.Replace("%4", Time);
      query = query.Replace("%5", Instrnr.ToString());
      query = query.Replace("%6", errno.ToString());
      query = query.Replace("%7", "10");
      query = query.Replace("%8", info);

      // The procedure is prepared first and then executed. The two calls on parent.sql must stay
      // in this order.
      this.parent.sql.data_command_executue_proc_initial(query);
      DataTable DT1 = this.parent.sql.data_command_execute_proc_execute();
      if (DT1.Rows.Count > 0)
      {
          string res = DT1.Rows[0]["RES"].ToString();
      }
  }



        /// <summary>
        /// Opens the connection described by a terminal setup row. COMMEDIUM "0" selects a serial
        /// port and "3" selects TCP. Returns false when the DLL refuses the port or the host name
        /// cannot be resolved.
        /// </summary>
        private bool OpenPort(DataRow TS)
        {   
            // A connection that is still open from an earlier call is released first, so the DLL
            // is asked for only one port at a time.
            if (PortOpened) { ClosePort(); }

            string TermId = TS["IDREF"].ToString();
            string STId = TS["STATIONID"].ToString();
            string BaudRate = TS["BAUDRATE"].ToString();
            string Comport = TS["COMPORT"].ToString();
            string IpPor = TS["IPPORT"].ToString();
            string Ip_adr = TS["IPADRESS"].ToString();
            string DNSName = TS["DNSNAME"].ToString();

            // Serial branch. The baud rate comes from the row and the rest of the line settings
            // are fixed.
            if (TS["COMMEDIUM"].ToString() == "0")
            {
                // For example, BAUDRATE 9600 gives the settings text "9600,None,8,1".
                string settings = BaudRate + ",None,8,1";
                // Convert.ToInt32 throws on a COMPORT value that is not numeric. The exception is
                // not caught here, so it reaches the caller.
                int COM = Convert.ToInt32(Comport);
                int res = SynDLL.SetLocalPort(COM, settings, 3, 1);
                // Any non-zero result from SetLocalPort counts as failure. The PortOpened flag
                // then stays false.
                if (res != 0)
                {
                 // Der er sket noget galt
                    return false;               
                }

                PortType = "0";
                PortOpened = true;
            }

            // TCP branch. The address comes from IPADRESS, or from a DNS lookup when that field
            // holds the all-zero placeholder.
            if (TS["COMMEDIUM"].ToString() == "3") // TCP/IP
            {
                // Only this exact zero-filled text switches to DNSNAME. The first entry in the
                // resolved address list is then used.
                if (Ip_adr == "000.000.000.000")
                {
                    try
                    {
                        IPHostEntry ih = Dns.GetHostEntry(DNSName);
                        Ip_adr = ih.AddressList.GetValue(0).ToString();
                    }
                    catch (Exception)
                    {
                        // A name that can't be resolved is a port that can't be opened
                        return false;
                    }
                }

                // Der skal korrigeres for ip adr med foranstillede nuller
                string[] sep = Ip_adr.Split('.');
                Ip_adr = "";
                // An address that does not split into exactly four parts skips the loop and stays
                // empty when it is passed to SetTCPPort.
                if (sep.Length == 4)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        char[] chrSep = { '0' };
                        Ip_adr = Ip_adr + sep[i].TrimStart(chrSep).PadLeft(1, '0')+".";
                    }
                    // Removes the dot left after the fourth part.
                    Ip_adr = Ip_adr.Substring(0, Ip_adr.Length - 1);
                }
                // IPPORT must be numeric. Convert.ToInt32 throws otherwise, and the exception is
                // not caught here.
                int pr = Convert.ToInt32(IpPor);

                int retval = SynDLL.SetTCPPort(pr, Ip_adr, 3, 1);
                // Only -1 from SetTCPPort counts as failure. The serial branch treats every
                // non-zero result as failure.
                if (retval == -1)
                {
                    // der er sket noget galt
                     return false;
                }

                PortType = "3";
                PortOpened = true;
            }

            return true;

        }


        /// <summary>
        /// Closes whichever port OpenPort recorded and clears the flag. Calling it with nothing
        /// open returns straight away, so callers can close on every path.
        /// </summary>
        private void ClosePort()
        {
            if (!PortOpened) { return; }

            if (PortType == "0" ) { SynDLL.CloseLocalPort();}
            if (PortType == "3" ) {SynDLL.CloseTCPPort();}
            PortOpened = false;
        }

        /// <summary>
        /// Repeats the initialisation done in the constructor, with the same arguments and log
        /// file.
        /// </summary>
        public void DLL_Init()
        {
          SynDLL.DLL_Init(1, 1, Application.StartupPath + "\\SynDLL.txt");
        }

        /// <summary>
        /// Collects the terminal's stored records and logs the result under instruction 0. Error
        /// numbers are 5 when the Collect folder cannot be made, 4 when the port will not open, 2
        /// when the collect file cannot be opened, 3 on a communication or punch error, and 0
        /// otherwise. The port is closed at the end whether or not anything was fetched.
        /// </summary>
        public void FetchData(DataRow TermSetup, string EltavikID, string TermNr)
        {
            DataRow TS = TermSetup;

            string Pth = Application.StartupPath;
            Pth = Pth + "\\Collect";
            if (!Directory.Exists(Pth))
            {
                DirectoryInfo DI = Directory.CreateDirectory(Pth);
                // Re-checks the folder after creating it. If it still does not exist, the method
                // logs and returns before any port is opened.
                if (!DI.Exists)
                {
                    Insert_Log(TermNr, EltavikID, 0, 5, "");
                    return;
                }
            }

            // The collect file is always opened for append. Records left from an earlier run that
            // was never parsed are therefore handled again together with the new ones.
            string filename =Pth + "\\collect.tmp";


            // Fetch Data from Terminal
            if (this.OpenPort(TS))
            {
                // STATIONID is the number the DLL uses to address the terminal, and it is also the
                // suffix of the output file name.
                int StationId = Convert.ToInt32(TS["STATIONID"]);
                int numOfFetch = this.FetchDataFromTerminal(filename, StationId);

                // FetchDataFromTerminal returns -2 when the file cannot be opened and -1 when
                // communication breaks off. Each case gets its own debug text and error number.
                if (numOfFetch < 0)
                {
                    if (numOfFetch == -2)
                    {
                        this.parent.debug.Add_text("INFO: Can't open file: " + filename);
                        Insert_Log(TermNr, EltavikID, 0, 2, "");
                    }
                    if (numOfFetch == -1)
                    {
                        this.parent.debug.Add_text("INFO: Communication Error");
                        Insert_Log(TermNr, EltavikID, 0, 3, "");
                    }
                }

                // Zero means the terminal had no records and no earlier collect data was waiting.
                if (numOfFetch == 0)
                {
                    this.parent.debug.Add_text("INFO: No data");
                    Insert_Log(TermNr, EltavikID, 0, 0, "");
                }
                if (numOfFetch > 0)
                {
                    this.parent.debug.Add_text("INFO: Got data");
                    // Her skal vi gå  til pghandling
                    int ret = this.HandleFetchedData(filename, TermNr, StationId.ToString());
                    // A negative result means at least one punch was rejected. The accepted
                    // punches are already stored, but the run is still logged as error 3.
                    if (ret < 0)
                    {
                        Insert_Log(TermNr, EltavikID, 0, 3, "");
                    }
                    else
                    {
                        Insert_Log(TermNr, EltavikID, 0, 0, "");
                    }
                }
            }
            else
            {
                Insert_Log(TermNr, EltavikID, 0, 4, "");
            }
            // Runs on every path after the folder check, including after a failed OpenPort, where
            // ClosePort just returns.
            this.ClosePort();
         
        }

       

        /// <summary>
        /// Reads every buffered record from the terminal into Filename. The protocol is an
        /// acknowledge, then a data request, then another acknowledge after each record. Returns -2
        /// when the file cannot be opened, -1 when the exchange ends in an error status, 0 when
        /// there is nothing to process, and 1 when the file holds records.
        /// </summary>
        private int FetchDataFromTerminal(string Filename, int TermID)
        {
            bool fetchDataFromInstrument = false; // Are there data in DLL
            StreamWriter recDataFile;

            try
            {
                if(File.Exists(Filename))
                {
                    // A read-only collect file would make the append below throw, so the read-only
                    // flag is cleared first.
                    if ((File.GetAttributes(Filename) & FileAttributes.ReadOnly) != 0)
                    {
                        File.SetAttributes(Filename, File.GetAttributes(Filename) & ~FileAttributes.ReadOnly);
                    }
                }
                // The second argument makes the writer append rather than overwrite.
                recDataFile = new StreamWriter(Filename, true);
                if (recDataFile == null)
                {
                    return -2;
                }
            }
            catch (Exception ex)
            {
                // Kan ikke åbne
                return -2;
            }

            parent.debug.Add_text("INFO: Fetching data from terminal");
            string recData = "";
            // The handshake has to come before the first SynGetData. A status of 0 is turned into
            // 1 so that the loop starts.
            int syndllReturn = SynDLL.SynACK(TermID); // Hand shaking with the terminal
            if (syndllReturn == 0)
            {
                syndllReturn = 1;
            }

            // iterate data in the device buffer
            while (syndllReturn == 1)
            {
            // The loop runs while the status is 1. A status of 1 from SynGetData asks again
            // without writing anything.
            parent.debug.Add_text("ITERATION: Iteration");
                recData = "";
                // recData is passed by ref and is reset before each call. A short value from the
                // previous round therefore cannot be mistaken for new data.
                syndllReturn = SynDLL.SynGetData(TermID, ref recData);
                // A record is kept only with status 0 and more than two characters. Status 0 with
                // two characters or fewer leaves the status at 0, which ends the loop as "no more
                // data".
                if (recData.Length > 2 && syndllReturn == 0)
                {
                    recDataFile.WriteLine(recData);
                    fetchDataFromInstrument = true;
                    parent.debug.Add_text("INFO: Got a Data from DLL '" + recData + "'");

                    // Each stored record is acknowledged. The result decides what happens next: 0
                    // becomes 1 and keeps reading, and any other status except 1 ends the loop.
                    syndllReturn = SynDLL.SynACK(TermID);
                    if (syndllReturn == 0)
                    {
                        syndllReturn = 1;
                    }
                }
            }
            // The file is closed before the result is worked out, because the size check below
            // reads it through FileInfo.
            recDataFile.Close();

            // SynClear runs only when the exchange ended with status 0. After a broken exchange
            // the terminal keeps its buffer, so those records can be fetched again.
            if (syndllReturn == 0)
            {
                SynDLL.SynClear(TermID);

                // New records in this run give 1 straight away.
                if (fetchDataFromInstrument)
                {
                    return 1;
                }
                else
                {
                    // With no new records, the file may still hold lines from an earlier unparsed
                    // run. Those still count as data, and an empty file is removed.
                    FileInfo fl = new FileInfo(Filename);
                    
                    if (!fl.Exists)
                    {
                        return 0;
                    }

                    if (fl.Length <= 0)
                    {
                        try
                        {
                            File.Delete(Filename);
                        }
                        catch (Exception ex)
                        {
                            parent.debug.Add_text("ERROR: Deleting file: " + Filename + " Exception: " + ex.Message);
                        }
                        return 0;
                    }

                    return 1;
                }
            }

            // Every status other than 0 at the end of the exchange is reported as a communication
            // error.
            return -1;
        }


        /// <summary>
        /// Turns the collect file into stored punches. The three lookup tables are read once, then
        /// each record line is split into up to three punches. Every punch is written to a per-day
        /// output file, and rejected ones are marked with '*' and recorded in an error table.
        /// Returns 0 when every punch was accepted and -1 when any was rejected. Returns -1 at
        /// once, before any line is read, if either file cannot be opened.
        /// </summary>
        private int HandleFetchedData(string TmpFile, string TermId, string StId)
        {
            parent.debug.Add_text("INFO: In handling Fetched data");
            int err = 0;

            string TFull = TmpFile;

            string PhFolder = Application.StartupPath;
            PhFolder += "\\Collect";
            if (!Directory.Exists(PhFolder))
            {
                Directory.CreateDirectory(PhFolder);
            }

            // The in/out, cost-centre and project tables are loaded once here and passed to every
            // SavePunch call, so there is no database lookup per punch.
            DataTable InOutCodes = new DataTable();
            string DBase = SQL_strings.Synterm_Get_INOUTcodes;
            InOutCodes = parent.sql.get_data_singel_command(DBase);
            DataTable CCCodes = new DataTable();
            DBase = SQL_strings.Synterm_Get_CC_Codes;
            CCCodes = parent.sql.get_data_singel_command(DBase);
            DataTable PRJCodes = new DataTable();
            DBase = SQL_strings.Synterm_Get_PRJ_Codes;
            PRJCodes = parent.sql.get_data_singel_command(DBase);


            string DToString1 = parent.DateToString(DateTime.Now);
            DToString1 = DToString1.Replace("-", "");
            // The output name is "ph", the DateToString text with its dashes removed, a dot, and
            // the station id padded to three digits. Station "7" ends in ".007".
            string FileName = "ph" + DToString1 + "." + StId.PadLeft(3,'0');


            StreamWriter sw;
            StreamReader sr;
            try
            {
                // Append mode, so every collection run on the same day adds to the same output
                // file.
                sw = new StreamWriter(PhFolder+"\\"+FileName,true);
            }
            catch (Exception ex)
            {
                parent.debug.Add_text("ERROR: Exception in Handling Fetched data Open Write file: "+ex.Message);
                return -1;
            }
            try
            {
                sr = new StreamReader(TFull);
            }
            catch (Exception ex)
            {
                // The writer is already open at this point, so it has to be closed before the
                // early return.
                sw.Close();
                parent.debug.Add_text("ERROR: Exception in Handling Fetched data Open Read file: " + ex.Message);
                return -1;
            }

            string line = "";
            

            
            
            try
            {
            while ((line = sr.ReadLine()) != null)
            {
                // We have to Look at the timestamps
                if (line.Length > 14)
                {
                    // The six characters at offset 8 are shared by every punch on the line.
                    // SavePunch reads them as the date, in day, month, year order.
                    string Timestamp = line.Substring(8, 6);
                    line = line.Substring(14);
                    
                    // At most three punches are taken from one line. Anything after the third is
                    // ignored.
                    for (int i = 0; i < 3; i++)
                    {
                        // Any punches found?
                    while(line.Length > 0)
                    {
                        // Skips characters until an uppercase letter A to Z, which starts a punch.
                        // The letter itself stays at position 0 and is copied into the output
                        // line.
                        char c = Convert.ToChar(line[0]);
                        if ((c >= 'A') && (c <= 'Z'))
                        {
                            break;
                        }
                        line = line.Substring(1);
                        
                    }

                 // A punch needs 23 characters: the letter, a 3-character code, a 4-character
                 // time, and a 15-character card number. If fewer remain, the rest of the line is
                 // left alone.
                 if(line.Length>=23)
                 {
                  string P_code = line.Substring(1, 3);
                  // Despite its name, P_Date holds the time as hours and minutes. SavePunch
                  // receives it as its time argument.
                  string P_Date = line.Substring(4, 4);
                  string P_Card = line.Substring(8, 15);
                  // When the line has no 10 characters of extra info, ten zeros are used instead.
                  // Code-dependent checks in SavePunch then see zeros.
                  string EndInfo = "0000000000";
                  // The extra info is read but not removed from the line. The next scan skips over
                  // it unless it contains an uppercase letter.
                  if (line.Length >= 33)
                  {
                      EndInfo = line.Substring(23, 10);
                  }
                  if (SavePunch(P_code, Timestamp, P_Date, P_Card, EndInfo, TermId, InOutCodes, CCCodes, PRJCodes))
                  {
                       // An accepted punch is written as the six-character date, then its 23
                       // characters, then the extra info.
                       sw.WriteLine(Timestamp + line.Substring(0,23)+EndInfo);

                        

                  }
                  else 
                  {
                      // Vi skal skrive i en SynTerm error tabel
                      DBase = SQL_strings.Synterm_Punch_Error;
                      // SqlText doubles any single quote, so the raw punch text stays inside the
                      // quoted literal of the error-table query.
                      DBase = DBase.Replace("%1", SqlText(Timestamp + line.Substring(0, 23) + EndInfo));
                      this.parent.sql.data_command_initial(DBase);
                      this.parent.sql.data_command_execute();

                      // A rejected punch does not stop processing. The method only reports -1 at
                      // the end, after the remaining punches have been handled.
                      err = -1; // Der er opstået fejl
                      sw.WriteLine("*"+Timestamp + line.Substring(0, 23) + EndInfo);
                    }
                 // Moves past the 23 punch characters, so the next scan starts at the extra info
                 // or at the next punch.
                 line = line.Substring(23);
             }
                    }                    
                
                }

                
                
            
            }
            }
            finally
            {
                // Both files are closed also when a line throws; the collect file is then kept.
                sr.Close();
                sw.Close();
            }
            // Reached only when the read loop completes. The collect file is then deleted even if
            // punches were rejected, because those survive in the error table and as '*' lines in
            // the output file.
            File.Delete(TFull);
            return err;
        }

        // Handle Punch From Terminal
        private bool SavePunch(string Code, string date, string time, string card, string endinfo, string T_id, DataTable InOutCodes, DataTable CC, DataTable PRJ)
        {
            // Checks one punch and stores it. The date must be six digits in DDMMYY order and the
            // time HHMM with at most 1440 minutes in total. The code chooses the event type and
            // value, and the row is inserted into the clock table. Returns true only when exactly
            // one row is inserted. Codes 298, 299, 233 and 236 are accepted without storing, 235
            // creates a card instead, and unknown codes are rejected.
            string EventTime = "";
            try
            {
                // Date text "DDMMYY" is rearranged to "20YY-MM-DD". Substring throws on a string
                // shorter than six characters, and that is caught as a rejection.
                EventTime = "20"+date.Substring(4,2) + "-"+date.Substring(2,2)+ "-" + date.Substring(0,2);
                // Only the check matters here. An impossible date such as month 13 makes
                // Convert.ToDateTime throw, and the punch is rejected.
                DateTime ET = Convert.ToDateTime(EventTime);
            }
            catch (Exception ex)
            {
                return false;
            }
            int TimePart;
            try
            {
                // "0830" gives 8 * 60 + 30 = 510 minutes. Non-digit characters throw and the punch
                // is rejected.
                TimePart = Convert.ToInt32(time.Substring(0, 2)) * 60 + Convert.ToInt32(time.Substring(2, 2));
            }
            catch (Exception ex)
            {
                return false;
            }
            // "2400" gives exactly 1440 and is still accepted. "2401" gives 1441 and is rejected.
            if (TimePart > 1440 || TimePart < 0)
            {
                return false;
            }

            // Leading zeros are removed from the 15-character card field, so "000000000012345"
            // becomes "12345".
            string cardnr = card.TrimStart('0');

            string etype = "0";

            string evvalue = "0"; 

            switch (Code)
            {
                // Plain in-punch. Uses the NR of the FUNC=0 in/out code with the lowest CODE. "99"
                // marks that no such row was found, and the punch is rejected.
                case "201": // Normal Indtast
                    {
                        etype = "1";
                        evvalue = "99";
                        // Rows come back sorted by CODE, and the loop stops after the first one.
                        // Only the lowest code is used.
                        DataRow[] Alle_Koder = InOutCodes.Select("FUNC=0", "CODE ASC");
                        for (int i = 0; i < Alle_Koder.Length; i++)
                        {
                            DataRow DR = Alle_Koder[i];
                            evvalue = DR["NR"].ToString();
                            break;
                        }

                        if (evvalue == "99") { return false; }

                        break;
                    }
                // In-punch with a type code. The first two characters of the extra info pick the
                // FUNC=0 row with that CODE, so "07" becomes 7. The punch is rejected when no row
                // matches.
                case "204": // Indtstast med typecode
                    {
                        etype = "1";
                        if (endinfo.Length < 2) { return false; }


                        evvalue = "99";
                        string typecode = endinfo.Substring(0, 2);
                        typecode = typecode.TrimStart('0').PadLeft(1, '0');

                        // The type code is spliced unquoted into the filter; "00" is code 0.
                        DataRow[] Koder = InOutCodes.Select("FUNC=0 and CODE=" + typecode, "CODE ASC");
                        for (int i = 0; i < Koder.Length; i++)
                        {
                            DataRow DR = Koder[i];
                            evvalue = DR["NR"].ToString();
                            break;
                        }

                        if (evvalue == "99") { return false; }
                        
                        break;
                    }
                // In-punch with a cost centre. The first four characters of the extra info,
                // without leading zeros, become the value as they are. "0042" gives "42", and it
                // is not checked against the cost-centre table.
                case "205": // Normal Indtast med CC
                    {
                        etype = "5";
                        if (endinfo.Length < 4) { return false; }
                        evvalue = endinfo.Substring(0, 4);
                        evvalue = evvalue.TrimStart('0');

                        break;
                    }
                // Same parsing as 205, but with event type 3. The value is not checked against the
                // project table.
                case "207": // Indtastt med Prj
                    {
                        etype = "3";
                        if (endinfo.Length < 4) { return false; }
                        evvalue = endinfo.Substring(0, 4);
                        evvalue = evvalue.TrimStart('0');

                        break;
                    }
                // Plain out-punch. Uses the NR of the FUNC=1 in/out code with the lowest CODE,
                // with the same "99" rule as 201.
                case "202": // Normal Udtast
                    {
                        etype = "2";
                        evvalue = "99";
                        DataRow[] Alle_Koder = InOutCodes.Select("FUNC=1", "CODE ASC");
                        for (int i = 0; i < Alle_Koder.Length; i++)
                        {
                            DataRow DR = Alle_Koder[i];
                            evvalue = DR["NR"].ToString();
                            break;
                        }

                        if (evvalue == "99") { return false; }
                        break;
                    }
                // Out-punch with a two-character type code, matched against FUNC=1 rows in the
                // same way as 204.
                case "203": // Normal Udtast med typecode
                    {
                        etype = "2";
                        if (endinfo.Length < 2) { return false; }

                        evvalue = "99";
                        string typecode = endinfo.Substring(0, 2);
                        typecode = typecode.TrimStart('0').PadLeft(1, '0');

                        DataRow[] Koder = InOutCodes.Select("FUNC=1 and CODE=" + typecode, "CODE ASC");
                        for (int i = 0; i < Koder.Length; i++)
                        {
                            DataRow DR = Koder[i];
                            evvalue = DR["NR"].ToString();
                            break;
                        }

                        if (evvalue == "99") { return false; }
                        break;
                    }
                // Out-punch counterpart of 205, with event type 4 and a four-character value that
                // is not looked up.
                case "206": // Udtast med CC
                    {
                        etype = "4";
                        if (endinfo.Length < 4) { return false; }
                        evvalue = endinfo.Substring(0, 4);
                        evvalue = evvalue.TrimStart('0');
                        break;

                    }
                // Same four-character value as 206 and 207, with event type 6.
                case "208":
                    {
                        etype = "6";
                        if (endinfo.Length < 4) { return false; }
                        evvalue = endinfo.Substring(0, 4);
                        evvalue = evvalue.TrimStart('0');
                        break;
                    }
                case "210": // Skifte CC
                    {
                        // Cost-centre change, stored with event type 20.
                        etype = "20";
                        string CCCode = endinfo;
                        CCCode = CCCode.TrimStart('0').PadLeft(1, '0');
                        evvalue = "0";
                        // The whole 10-character extra info is used as the IDNR key after zero
                        // stripping (all zeros is key 0). No match leaves "0", and the punch is rejected.
                        DataRow[] Rws = CC.Select("IDNR = "+CCCode);
                        for (int i = 0; i < Rws.Length; i++)
                        {
                            DataRow DR = Rws[i];
                            evvalue = DR["NR"].ToString();
                            break;
                        }
                        if (evvalue == "0") { return false; }
                        break;
                        }
                case "220": // Afbryde CC
                    {
                        // Ends the cost centre. Event type 21 with value 0, and no lookup.
                        etype = "21";
                        evvalue = "0";
                        break;
                    }
                // Project change. Same lookup as 210, but in the PRJ table, with event type 30. A
                // missing row rejects the punch.
                case "211": // Skifte Projekt
                    {
                        etype = "30";
                        string PrjCode = endinfo;
                        PrjCode = PrjCode.TrimStart('0').PadLeft(1, '0');
                        evvalue = "0";
                        DataRow[] Rws = PRJ.Select("IDNR = " + PrjCode);
                        for (int i = 0; i < Rws.Length; i++)
                        { 
                        
                            DataRow DR = Rws[i];
                            evvalue = DR["NR"].ToString();
                            break;
                        }

                        if (evvalue == "0") { return false; }
                        break;
                    }
                case "221": // Afbryde projekt
                    {
                        // Ends the project. Event type 31 with value 0.
                        etype = "31";
                        evvalue = "0";
                        break;
                    }
                // 298 and 299 are accepted without being stored. They are still copied to the
                // output file as accepted punches.
                case "298":// Løst Slip, skal slettes
                    {
                        return true;
                    }
                case "299":// Pause, skal slettes
                    {
                        return true;
                    }
                
                // Creates a card rather than a clock row. The extra info is passed as the employee
                // id, and EventTime as the start date.
                case "235":// Nyt Kort. Opret kort i CardTable
                    {
                        return this.NewCard(T_id, cardnr,endinfo,EventTime);
                    }
                // 233 and 236 are accepted without storing anything.
                case "233":
                    {
                        return true;
                    }
                case "236":
                    {
                        return true;
                        }
                // Any other code is rejected, so HandleFetchedData records it in the error table.
                default:
                    {
                        
                        return false;
                    }



            }

            // Text values go through SqlText. TimePart, etype and T_id are numbers or plain ids
            // and are inserted unquoted.
            string Query = SQL_strings.Synterm_InsertClock;
            Query = Query.Replace("%1", SqlText(cardnr));
            Query = Query.Replace("%2", SqlText(EventTime));
            Query = Query.Replace("%3", TimePart.ToString());
            Query = Query.Replace("%4", etype);
            Query = Query.Replace("%5", SqlText(evvalue));
            Query = Query.Replace("%6", T_id);
            Query = Query.Replace("%6", T_id);
            // The source column is filled with a fixed text prefix followed by the terminal id.
            string Src = "Eltavik Term: "+T_id;
            Query = Query.Replace("%7", Src);

            this.parent.sql.data_command_initial(Query);
            int rows = this.parent.sql.data_command_execute();
            // Only exactly one affected row counts as stored. Any other count rejects the punch.
            if (rows == 1)
            {
                // We have to return true
                return true;
            }
            return false;
        }

        private bool NewCard(string Term, string Cnr, string Empid, string Date)
        {
            // Date is the "20YY-MM-DD" text already checked by SavePunch, so this conversion has
            // already succeeded once for the same text.
            DateTime Event_date = Convert.ToDateTime(Date);
            // The card's end date is set seven days after the punch date and formatted with the
            // form's DateToString.
            Event_date = Event_date.AddDays(7);
            string EndDate = parent.DateToString(Event_date);
            // Only the hash of the card number goes into the %6 slot. The plain number is still
            // passed in %2.
            string md5Card = cryptCard.getMd5Hash(Cnr);

            string Query = SQL_strings.Synterm_Insert_Card;
            Query = Query.Replace("%1", SqlText(Empid));
            Query = Query.Replace("%2", SqlText(Cnr));
            Query = Query.Replace("%3", Term);
            Query = Query.Replace("%4", SqlText(Date));
            Query = Query.Replace("%5", EndDate);
            Query = Query.Replace("%6", md5Card);

            this.parent.sql.data_command_executue_proc_initial(Query);
            DataTable drs = this.parent.sql.data_command_execute_proc_execute();
            // Success requires exactly one result row whose RES column is "1". Anything else is
            // treated as failure.
            if (drs.Rows.Count == 1)
            {
                string res = drs.Rows[0]["RES"].ToString();
                if (res == "1") { return true; }
            }
            
            return false;
        }


        /// <summary>
        /// Full programming run, logged as instruction 1. It builds the directory-1 files and sends
        /// them, waits, builds the directory-2 and directory-3 files, and then sends those two
        /// sets. Each set gets up to three attempts, and each failed attempt is logged with its
        /// error and table name. Returns false as soon as a set fails all three attempts.
        /// </summary>
        public bool ProgramTerminal(DataRow TS,string EltavikId)
        {
            

            string FilePath = Application.StartupPath;
            FilePath += "\\Collect";
            string Dir = FilePath;

            string TermID = TS["IDREF"].ToString();
            // A terminal id of "7" becomes "007". This padded form is part of every table file
            // name.
            string STerId = TermID.PadLeft(3, '0');

            BuildSynelTable bst = new BuildSynelTable(parent, TermID);

            bst.Build_Dir1(Dir);

            int STID = Convert.ToInt32(TS["STATIONID"]);
           // Error is a struct, so both fields are set before the first read to satisfy definite
           // assignment. Without that the check after the loop would not compile.
           Error curErr;
           curErr.info = "";
           curErr.errno = 0;
            

            // curErr keeps the result of the last attempt. After three failures the check below
            // sees the third error.
            for (int times = 0; times < 3; times++)
            {
                curErr = this.Program_Directory1(TS, STID, Dir, STerId);
                if (curErr.errno == 0) // Ingen Fejl
                {
                    break;

                }
                this.Insert_Log(TermID, EltavikId, 1 ,curErr.errno, curErr.info);
            }

            // Check
            if (curErr.errno != 0)
            {
                return false;
            }
             
            // Her sættes der pause
            Thread.Sleep(1000);

            // Her skal Directory 2,3 laves. Der skal ventes til pauen er over

            DateTime StartTime = DateTime.Now;
            
            bst.Build_Dir2andDir3(Dir);

            DateTime EndTime = DateTime.Now;

            // The time spent building counts toward a two-second pause. If building took 500 ms,
            // the sleep is 1500 ms, and if it took 2500 ms, the sleep is 0.
            TimeSpan SpendTime = EndTime - StartTime;
            int WaitTime1 = 2000;
            if(SpendTime.TotalMilliseconds < WaitTime1)
            {
                WaitTime1 = WaitTime1 - Convert.ToInt32(SpendTime.TotalMilliseconds);
            }
            else 
            {
                WaitTime1 = 0;
            }

            Thread.Sleep(WaitTime1);

            


            for (int times = 0; times < 3; times++)
            {
                curErr = this.Program_Directory2(TS, STID, Dir, STerId);
                if (curErr.errno == 0) // Ingen Fejl
                {
                    break;

                }
                this.Insert_Log(TermID, EltavikId, 1 ,curErr.errno, curErr.info);
            }

            // Check
            if (curErr.errno != 0)
            {
                return false;
            }
        
                

            for (int times = 0; times < 3; times++)
            {
                curErr = this.Program_Directory3(TS, STID, Dir, STerId);
                if (curErr.errno == 0) // Ingen Fejl
                {
                    break;

                }
                this.Insert_Log(TermID, EltavikId, 1, curErr.errno, curErr.info);
            }
             
            if (curErr.errno != 0)
            {
                return false;
            }

            // Only a run where all three sets were sent gets the error-0 log entry.
            this.Insert_Log(TermID, EltavikId, 1, 0, "");
            
            return true;

        }

               
        
        /// <summary>
        /// Sends the first set of ten tables. The default error is 6, with the failing table name
        /// in info. Error 4 means the port failed to open, and 7 means the terminal could not be
        /// halted. On success the terminal is restarted and the port closed. Each table goes
        /// through ProgramTable with three attempts and a 30 ms pause on each side.
        /// </summary>
        private Error Program_Directory1(DataRow TS, int STID, string Dir, string Fname)
        {
            int SynDLLRetVal = 0;
            Error returnVal;
            returnVal.info = "";
            returnVal.errno = 6;

            if (!this.OpenPort(TS))
            {
                // Der er sket noget galt
                returnVal.errno = 4; // Comunikations error
                returnVal.info = "";
                return returnVal;
            }

            string TermID = TS["IDREF"].ToString();

            // All stored data is deleted before the halt, and a two-second wait follows.
            SynDLLRetVal = SynDLL.SynDelAll(STID);
  
            // Vi lukker for terminalen
            Thread.Sleep(2000);
            // The halt is tried twice, two seconds apart. If both fail, the terminal is told to
            // run again before the port is closed, so it is not left halted.
            SynDLLRetVal = SynDLL.SynHalt(STID);
            if (SynDLLRetVal != 0)
            {
               Thread.Sleep(2000);
               SynDLLRetVal = SynDLL.SynHalt(STID);
               if (SynDLLRetVal != 0)
               {
                   SynDLLRetVal = SynDLL.SynRun(STID);
                   this.ClosePort();
                   returnVal.errno = 7; // Kan ikke stoppe terminalen
                   returnVal.info = "";
                   return returnVal;
               }
            }

           // Nu venter vi lige 2 sekunder ift SynDLL
           Thread.Sleep(2000); // Venter 2000 ms


           // Nu sendes Case vareregistreringstabellerne afsted    
           if (!this.ProgramTable(STID, TermID, Dir, "FT785", 3,30))
            {
                this.ClosePort();
                // The failed table name goes into info, so the caller's Insert_Log shows which
                // table stopped the run.
                returnVal.info = "FT785";
                return returnVal;
            }
            // Nu sendes afdelingstabel afsted
            if (!this.ProgramTable(STID, TermID, Dir, "JD001", 3,30))
            {
                this.ClosePort();
                returnVal.info = "JD001";
                return returnVal;
            }
            // Nu sendes Effektiv Tabel 1
            if (!this.ProgramTable(STID, TermID, Dir, "JD004", 3,30))
            {
                this.ClosePort();
                returnVal.info = "JD004";
                return returnVal;
            }
            // Nu sendes mellempausetabel
            if (!this.ProgramTable(STID, TermID, Dir, "JL785", 3,30))
            {
                this.ClosePort();
                returnVal.info = "JL785";
                return returnVal;
            }
            // Nu sendes Resultattabel
            if (!this.ProgramTable(STID, TermID, Dir, "JR785", 3,30))
            {
                this.ClosePort();
                returnVal.info = "JR785";
                return returnVal;
            }
            // Nu sendes min3Effektservice
            if (!this.ProgramTable(STID, TermID, Dir, "ML785", 3,30))
            {
                this.ClosePort();
                returnVal.info = "ML785";
                return returnVal;
            }
            // Nu sendes Omskifnignstablen
            if (!this.ProgramTable(STID, TermID, Dir, "VLD105", 3,30))
            {
                this.ClosePort();
                returnVal.info = "VLD105";
                return returnVal;
            }
            // Nu sendes Satstabellen til 0
            if (!this.ProgramTable(STID, TermID, Dir, "VLD997", 3,30))
            {
                this.ClosePort();
                returnVal.info = "VLD997";
                return returnVal;
            }
            // Nu sendes tidkodetabellen
            if (!this.ProgramTable(STID, TermID, Dir, "PR001", 3,30))
            {
                this.ClosePort();
                returnVal.info = "PR001";
                return returnVal;
            }
            // Nu sendes PIN-tabellen
            if (!this.ProgramTable(STID, TermID, Dir, "TP001", 3,30))
            {
                this.ClosePort();
                returnVal.info = "TP001";
                return returnVal;
            }
            // nu genstartes terminalen
            SynDLLRetVal = SynDLL.SynRun(STID);
            // The terminal gets two seconds to restart before the port is closed.
            Thread.Sleep(2000);
            returnVal.errno = 0;
            returnVal.info = "";
            this.ClosePort();
            return returnVal;
        }

        /// <summary>
        /// Sends the second set of five tables with the same halt and restart steps as
        /// Program_Directory1. There is no delete-all step, and the default error for a failed
        /// table is 8.
        /// </summary>
        private Error Program_Directory2(DataRow TS, int STID, string Dir, string Fname)
        {

  
            int SynDLLRetVal = 0;
            Error returnVal;
            returnVal.info = "";
            returnVal.errno = 8;

            if (!this.OpenPort(TS))
            {
                // Der er sket noget galt
                returnVal.errno = 4; // Comunikations error
                returnVal.info = "";
                return returnVal;
            }

            string TermID = TS["IDREF"].ToString();

            // Vi lukker for terminalen
            SynDLLRetVal = SynDLL.SynHalt(STID);
            if (SynDLLRetVal != 0)
            {
                Thread.Sleep(2000);
                SynDLLRetVal = SynDLL.SynHalt(STID);
                if (SynDLLRetVal != 0)
                {
                    SynDLLRetVal = SynDLL.SynRun(STID);
                    this.ClosePort();
                    returnVal.errno = 7; // Kan ikke stoppe terminalen
                    returnVal.info = "";
                    return returnVal;
                }
            }

           
            // Nu venter vi lige 2 sekunder ift SynDLL
            Thread.Sleep(2000); // Venter 2000 ms

           


            // Restart 2

            SynDLLRetVal = 0;

            

            // The first table of this set. Each ProgramTable call pauses 30 ms before the send and
            // 30 ms after a successful one.
            if (!this.ProgramTable(STID, TermID, Dir, "VLD02", 3,30))
            {
                this.ClosePort();
                returnVal.info = "VLD02";
                return returnVal;
            }
           

            // Nu sendes Afdlingstabel 2 afsted  
            if (!this.ProgramTable(STID, TermID, Dir, "JD002", 3,30))
            {
                this.ClosePort();
                returnVal.info = "JD002";
                return returnVal;
            }

            // Nu sendes Effektiv tabel 2 afsted
            if (!this.ProgramTable(STID, TermID, Dir, "JD006", 3,30))
            {
                this.ClosePort();
                returnVal.info = "JD006";
                return returnVal;
            }

            // Nu sendes Effektiv tabel 3 afsted
            if (!this.ProgramTable(STID, TermID, Dir, "JD009", 3,30))
            {
                this.ClosePort();
                returnVal.info = "JD009";
                return returnVal;
            }

            // Nu sendes Min2Effektivserviece afsted
            if (!this.ProgramTable(STID, TermID, Dir, "JD015", 3,30))
            {
                this.ClosePort();
                returnVal.info = "JD015";
                return returnVal;
            }

            // Nu genstartes terminalen
            Thread.Sleep(100);
            // Restart after a short pause. The port stays open for two more seconds.
            SynDLLRetVal = SynDLL.SynRun(STID);
            Thread.Sleep(2000);
            returnVal.info = "";
            returnVal.errno = 0;
            this.ClosePort();
            return returnVal;
        }


        /// <summary>
        /// Sends the third set of ten tables, with the same halt and restart steps. The default
        /// error is 9, and each table pauses 100 ms on each side instead of 30 ms.
        /// </summary>
        private Error Program_Directory3(DataRow TS, int STID, string Dir, string Fname)
        {
          

            int SynDLLRetVal = 0;
            Error returnVal;
            returnVal.info = "";
            returnVal.errno = 9;

            if (!this.OpenPort(TS))
            {
                // Der er sket noget galt
                returnVal.errno = 4; // Comunikations error
                returnVal.info = "";
                return returnVal;
            }
           
           
            string TermID = TS["IDREF"].ToString();

            // Vi lukker for terminalen
            SynDLLRetVal = SynDLL.SynHalt(STID);
            if (SynDLLRetVal != 0)
            {
                Thread.Sleep(2000);
                SynDLLRetVal = SynDLL.SynHalt(STID);
                if (SynDLLRetVal != 0)
                {
                    SynDLLRetVal = SynDLL.SynRun(STID);
                    this.ClosePort();
                    returnVal.errno = 7; // Kan ikke stoppe terminalen
                    returnVal.info = "";
                    return returnVal;
                }
            }


            // Nu venter vi lige 2 sekunder ift SynDLL
            Thread.Sleep(2000); // Venter 2000 ms


            // Restart 3

            SynDLLRetVal = 0;

            // Each of these sends has up to three attempts and a 100 ms pause before and after.
            if (!this.ProgramTable(STID, TermID, Dir, "JD010", 3,100))
            {
                this.ClosePort();
                returnVal.info = "JD010";
                return returnVal;
            }

            // Nu sendes Afdlingstabel 3 afsted  
            if (!this.ProgramTable(STID, TermID, Dir, "JD003", 3,100))
            {
                this.ClosePort();
                returnVal.info = "JD003";
                return returnVal;
            }
            // Nu sendes Afdelings pausetabel afsted
            if (!this.ProgramTable(STID, TermID, Dir, "JD005", 3,100))
            {
                this.ClosePort();
                returnVal.info = "JD005";
                return returnVal;
            }

            // Nu sendes Medarbejdertillægstabellen afsted
            if (!this.ProgramTable(STID, TermID, Dir, "JD011", 3,100))
            {
                this.ClosePort();
                returnVal.info = "JD011";
                return returnVal;
            }

            // Nu sendes Indstaformatstabellen afsted
            if (!this.ProgramTable(STID, TermID, Dir, "VL101", 3,100))
            {
                this.ClosePort();
                returnVal.info = "VL101";
                return returnVal;
            }

            // Nu sendes Indstempeltabellen afsted
            if (!this.ProgramTable(STID, TermID, Dir, "VL102", 3,100))
            {
                this.ClosePort();
                returnVal.info = "VL102";
                return returnVal;
            }
            // Nu sendes Udstafomrattabellen afsted
            if (!this.ProgramTable(STID, TermID, Dir, "VL103", 3,100))
            {
                this.ClosePort();
                returnVal.info = "VL103";
                return returnVal;
            }
             // Nu sendes Udstatempeltabellen afsted
            if (!this.ProgramTable(STID, TermID, Dir, "VL104", 3,100))
            {
                this.ClosePort();
                returnVal.info = "VL104";
                return returnVal;
            }
            // Nu sendes CC-nr-tabellen afsted
            if (!this.ProgramTable(STID, TermID, Dir, "VL105", 3,100))
            {
                this.ClosePort();
                returnVal.info = "VL105";
                return returnVal;
            }
            // Nu sendes Projkekt-nr-tabellen afsted
            if (!this.ProgramTable(STID, TermID, Dir, "VL106", 3,100))
            {
                this.ClosePort();
                returnVal.info = "VL106";
                return returnVal;
            }
            // Nu genstartes terminalen
            Thread.Sleep(100);
            SynDLLRetVal = SynDLL.SynRun(STID);
            Thread.Sleep(2000);
            this.ClosePort();
            returnVal.errno = 0;
            returnVal.info = "";
            return returnVal;
        }

       

        /// <summary>
        /// Sends two employee tables with a single direct SynOneTable call each, so there are no
        /// retries. The default error is 8. When a send fails, the terminal is told to run again
        /// before the port is closed.
        /// </summary>
        private Error Program_Employees_1(DataRow TS, int STID, string Dir, string Fname)
        {
            int SynDLLRetVal = 0;
            Error returnVal;
            returnVal.info = "";
            returnVal.errno = 8;

            if (!this.OpenPort(TS))
            {
                // Der er sket noget galt
                returnVal.errno = 4; // Comunikations error
                returnVal.info = "";
                return returnVal;
            }

           
            // Vi lukker for terminalen
            SynDLLRetVal = SynDLL.SynHalt(STID);
            if (SynDLLRetVal != 0)
            {
                Thread.Sleep(2000);
                SynDLLRetVal = SynDLL.SynHalt(STID);
                if (SynDLLRetVal != 0)
                {
                    SynDLLRetVal = SynDLL.SynRun(STID);
                    this.ClosePort();
                    returnVal.errno = 7; // Kan ikke stoppe terminalen
                    returnVal.info = "";
                    return returnVal;
                }
            }


            // Nu venter vi lige 2 sekunder ift SynDLL
            Thread.Sleep(2000); // Venter 2000 ms


            SynDLLRetVal = 0;
           
            // The file name is "vld02" plus the three-digit terminal id plus ".rdy", from the same
            // Collect folder the table builder writes to.
            SynDLLRetVal = SynDLL.SynOneTable(STID, Dir + "\\vld02" + Fname + ".rdy");
            if (SynDLLRetVal != 0)
            {
                returnVal.info = "VLD02";
                SynDLLRetVal = SynDLL.SynRun(STID);
                this.ClosePort();
                return returnVal;
            }
           
            

            // Nu sendes Afdlingstabel 2 afsted  
            Thread.Sleep(100); // ES31 skal bruge lidt mere end 200 ms eller hvad det nu var
            // A 100 ms pause separates the two sends.
            SynDLLRetVal = SynDLL.SynOneTable(STID, Dir + "\\jd002" + Fname + ".rdy");
            if (SynDLLRetVal != 0)
            {
                returnVal.info = "JD002";
                SynDLLRetVal = SynDLL.SynRun(STID);
                this.ClosePort();
                return returnVal;
            }
            Thread.Sleep(100);
           
            // Nu genstartes terminalen
            Thread.Sleep(100);
            // Restart after the pauses. The port closes two seconds later.
            SynDLLRetVal = SynDLL.SynRun(STID);
            Thread.Sleep(2000);
            returnVal.info = "";
            returnVal.errno = 0;
            this.ClosePort();
            return returnVal;
        }

        /// <summary>
        /// Sends the JD003 and JD005 employee tables with single attempts. The default error is 9,
        /// and the halt and restart steps match Program_Employees_1.
        /// </summary>
        private Error Program_Employees_2(DataRow TS, int STID, string Dir, string Fname)
        {
            int SynDLLRetVal = 0;
            Error returnVal;
            returnVal.info = "";
            returnVal.errno = 9;

            if (!this.OpenPort(TS))
            {
                // Der er sket noget galt
                returnVal.errno = 4; // Comunikations error
                returnVal.info = "";
                return returnVal;
            }


            // Vi lukker for terminalen
            SynDLLRetVal = SynDLL.SynHalt(STID);
            if (SynDLLRetVal != 0)
            {
                Thread.Sleep(2000);
                SynDLLRetVal = SynDLL.SynHalt(STID);
                if (SynDLLRetVal != 0)
                {
                    SynDLLRetVal = SynDLL.SynRun(STID);
                    this.ClosePort();
                    returnVal.errno = 7; // Kan ikke stoppe terminalen
                    returnVal.info = "";
                    return returnVal;
                }
            }


            // Nu venter vi lige 2 sekunder ift SynDLL
            Thread.Sleep(2000); // Venter 2000 ms


            SynDLLRetVal = 0;



            // Nu sendes Afdlingstabel 3 afsted  
            SynDLLRetVal = SynDLL.SynOneTable(STID, Dir + "\\JD003" + Fname + ".rdy");
            if (SynDLLRetVal != 0)
            {
                returnVal.info = "JD003";
                SynDLLRetVal = SynDLL.SynRun(STID);
                this.ClosePort();
                return returnVal;
            }

            
            // Nu sendes Afdelings pausetabel afsted
           Thread.Sleep(100); // ES31 skal bruge lidt mere end 200 ms eller hvad det nu var
            SynDLLRetVal = SynDLL.SynOneTable(STID, Dir + "\\JD005" + Fname + ".rdy");
            if (SynDLLRetVal != 0)
            {
                returnVal.info = "JD005";
                SynDLLRetVal = SynDLL.SynRun(STID);
                this.ClosePort();
                return returnVal;
            }
            Thread.Sleep(100);

            // Nu genstartes terminalen
            Thread.Sleep(100);
            SynDLLRetVal = SynDLL.SynRun(STID);
            Thread.Sleep(2000);
            returnVal.info = "";
            returnVal.errno = 0;
            this.ClosePort();
            return returnVal;
        }




        /// <summary>
        /// Sends only the VL105 table between a halt and a restart. The default error is 9, and a
        /// failed send still restarts the terminal.
        /// </summary>
        private Error Program_CC(DataRow TS, int STID, string Dir, string Fname)
        {
           
            int SynDLLRetVal = 0;
            Error returnVal;
            returnVal.info = "";
            returnVal.errno = 9;

            if (!this.OpenPort(TS))
            {
                // Der er sket noget galt
                returnVal.errno = 4; // Comunikations error
                returnVal.info = "";
                return returnVal;
            }

            // Vi lukker for terminalen
            SynDLLRetVal = SynDLL.SynHalt(STID);
            if (SynDLLRetVal != 0)
            {
                Thread.Sleep(2000);
                SynDLLRetVal = SynDLL.SynHalt(STID);
                if (SynDLLRetVal != 0)
                {
                    SynDLLRetVal = SynDLL.SynRun(STID);
                    this.ClosePort();
                    returnVal.errno = 7; // Kan ikke stoppe terminalen
                    returnVal.info = "";
                    return returnVal;
                }
            }

            // Nu venter vi lige 2 sekunder ift SynDLL
            Thread.Sleep(2000); // Venter 2000 ms


            // Nu sendes CC-nr-tabellen
            string file1 = Dir + "\\VL105" + Fname + ".rdy";
            // File name example: with Fname "007" the path ends in "\VL105007.rdy".
            SynDLLRetVal = SynDLL.SynOneTable(STID, file1);
            if (SynDLLRetVal != 0)
            {
                returnVal.info = "VL105";
                SynDLLRetVal = SynDLL.SynRun(STID);
                this.ClosePort();
                return returnVal;
            }

            // Nu genstartes terminalen
            Thread.Sleep(100);
            SynDLLRetVal = SynDLL.SynRun(STID);
            Thread.Sleep(2000);
            returnVal.info = "";
            returnVal.errno = 0;
            this.ClosePort();
            return returnVal;
        }





        /// <summary>
        /// Sends only the VL106 table, with the same halt, single send and restart pattern as
        /// Program_CC. The default error is 9.
        /// </summary>
        private Error Program_PRJ(DataRow TS, int STID, string Dir, string Fname)
        {

            int SynDLLRetVal = 0;
            Error returnVal;
            returnVal.info = "";
            returnVal.errno = 9;

            if (!this.OpenPort(TS))
            {
                // Der er sket noget galt
                returnVal.errno = 4; // Comunikations error
                returnVal.info = "";
                return returnVal;
            }

            // Vi lukker for terminalen
            SynDLLRetVal = SynDLL.SynHalt(STID);
            if (SynDLLRetVal != 0)
            {
                Thread.Sleep(2000);
                SynDLLRetVal = SynDLL.SynHalt(STID);
                if (SynDLLRetVal != 0)
                {
                    SynDLLRetVal = SynDLL.SynRun(STID);
                    this.ClosePort();
                    returnVal.errno = 7; // Kan ikke stoppe terminalen
                    returnVal.info = "";
                    return returnVal;
                }
            }

            // Nu venter vi lige 2 sekunder ift SynDLL
            Thread.Sleep(2000); // Venter 2000 ms

            // Nu sendes Projekt-nr-tabellen
            SynDLLRetVal = SynDLL.SynOneTable(STID, Dir + "\\VL106" + Fname + ".rdy");
            if (SynDLLRetVal != 0)
            {
                returnVal.info = "VL106";
                SynDLLRetVal = SynDLL.SynRun(STID);
                this.ClosePort();
                return returnVal;
            }
            
            
            // Nu genstartes terminalen
            Thread.Sleep(100);
            SynDLLRetVal = SynDLL.SynRun(STID);
            Thread.Sleep(2000);
            returnVal.info = "";
            returnVal.errno = 0;
            this.ClosePort();
            return returnVal;
        }

        /// <summary>
        /// Sends the four tables VL101 to VL104 in order, with single attempts and 100 ms between
        /// sends. A failed send restarts the terminal and returns error 9 with the table name.
        /// </summary>
        private Error Program_INOUT(DataRow TS, int STID, string Dir, string Fname)
        {

            int SynDLLRetVal = 0;
            Error returnVal;
            returnVal.info = "";
            returnVal.errno = 9;

            if (!this.OpenPort(TS))
            {
                // Der er sket noget galt
                returnVal.errno = 4; // Comunikations error
                returnVal.info = "";
                return returnVal;
            }

           
            // Vi lukker for terminalen
            SynDLLRetVal = SynDLL.SynHalt(STID);
            if (SynDLLRetVal != 0)
            {
                Thread.Sleep(2000);
                SynDLLRetVal = SynDLL.SynHalt(STID);
                if (SynDLLRetVal != 0)
                {
                    SynDLLRetVal = SynDLL.SynRun(STID);
                    this.ClosePort();
                    returnVal.errno = 7; // Kan ikke stoppe terminalen
                    returnVal.info = "";
                    return returnVal;
                }
            }


            // Nu venter vi lige 2 sekunder ift SynDLL
            Thread.Sleep(2000); // Venter 2000 ms


            // Nu sendes INdstaformatstabellen
            SynDLLRetVal = SynDLL.SynOneTable(STID, Dir + "\\VL101" + Fname + ".rdy");
            if (SynDLLRetVal != 0)
            {
                returnVal.info = "VL101";
                SynDLLRetVal = SynDLL.SynRun(STID);
                this.ClosePort();
                return returnVal;
            }

            // Nu sendes Indstempeltabellen afsted
            Thread.Sleep(100); // ES31 skal bruge lidt mere end 200 ms eller hvad det nu var
            SynDLLRetVal = SynDLL.SynOneTable(STID, Dir + "\\VL102" + Fname + ".rdy");
            if (SynDLLRetVal != 0)
            {
                returnVal.info = "VL102";
                SynDLLRetVal = SynDLL.SynRun(STID);
                this.ClosePort();
                return returnVal;
            }
            // Nu sendes Udstafomrattabellen afsted
            Thread.Sleep(100); // ES31 skal bruge lidt mere end 200 ms eller hvad det nu var
            SynDLLRetVal = SynDLL.SynOneTable(STID, Dir + "\\VL103" + Fname + ".rdy");
            if (SynDLLRetVal != 0)
            {
                returnVal.info = "VL103";
                SynDLLRetVal = SynDLL.SynRun(STID);
                this.ClosePort();
                return returnVal;
            }
            // Nu sendes Udstatempeltabellen afsted
            Thread.Sleep(100); // ES31 skal bruge lidt mere end 200 ms eller hvad det nu var
            SynDLLRetVal = SynDLL.SynOneTable(STID, Dir + "\\VL104" + Fname + ".rdy");
            if (SynDLLRetVal != 0)
            {
                returnVal.info = "VL104";
                SynDLLRetVal = SynDLL.SynRun(STID);
                this.ClosePort();
                return returnVal;
            }
           
            // Nu genstartes terminalen
            Thread.Sleep(100);
            SynDLLRetVal = SynDLL.SynRun(STID);
            Thread.Sleep(2000);
            returnVal.info = "";
            returnVal.errno = 0;
            this.ClosePort();
            return returnVal;
        }

        /// <summary>
        /// Copies the server's date and time to the terminal and logs the result under instruction
        /// 5. Error 20 means the procedure did not return exactly one row, 4 means the port did not
        /// open, and 21 means the DLL rejected the time. On success the info text holds the date
        /// and time that were sent.
        /// </summary>
        public void SetTime(DataRow TermSetup, string EltavikId, string TermNr)
        {
            DataRow TS = TermSetup;

            string query = SQL_strings.Synterm_GetTime;
            this.parent.sql.data_command_executue_proc_initial(query);
            DataTable DT = this.parent.sql.data_command_execute_proc_execute();
            if (DT.Rows.Count != 1)
            {
                this.Insert_Log(TermNr, EltavikId, 5, 20, "");
                return;
            }

            string data = DT.Rows[0]["PDATE"].ToString();
            string time = DT.Rows[0]["PTIME"].ToString();
            // PDATE is expected as "YYYY-MM-DD..." and rearranged to "DD/MM/YYYY". Text shorter
            // than ten characters makes Substring throw, and that exception is not caught here.
            string info = data.Substring(8, 2);
            info = info + "/" + data.Substring(5, 2);
            info = info + "/" + data.Substring(0, 4);
          
            int stId = Convert.ToInt32(TS["STATIONID"]);

            // Open Port
            if (!this.OpenPort(TS))
            {
                this.Insert_Log(TermNr, EltavikId, 5, 4, "");
                return;
            }

            // The time text from PTIME is passed as it is. The port is closed on both outcomes
            // before the log entry is written.
            int synRetVal = this.SynDLL.SynSetDateTime(stId, info, time);
            if (synRetVal != 0)
            {
                this.ClosePort();
                this.Insert_Log(TermNr, EltavikId, 5, 21, "");
                return;
            }
            this.ClosePort();
            this.Insert_Log(TermNr, EltavikId, 5, 0, data + " " + time);
            return;
        }

        /// <summary>
        /// Rebuilds the directory-2 and directory-3 files, then runs Program_Employees_1 and
        /// Program_Employees_2, each with up to three attempts. Every failed attempt is logged
        /// under instruction 2. The second stage runs only after the first succeeds.
        /// </summary>
        public bool ProgramEmployees(DataRow TS , string EltavikId)
        {
            string FilePath = Application.StartupPath;
            FilePath += "\\Collect";
            string Dir = FilePath;

            string TermID = TS["IDREF"].ToString();
            string STerId = TermID.PadLeft(3, '0');

            BuildSynelTable bst = new BuildSynelTable(parent, TermID);

            Dir = FilePath;
            bst.Build_Dir2andDir3(Dir);
            
            int STID = Convert.ToInt32(TS["STATIONID"]);
            Error error1;
            error1.info = "";
            error1.errno = 0;
            
            for (int i = 0; i < 3; i++)
            {
                error1 = this.Program_Employees_1(TS, STID, Dir, STerId);
                if (error1.errno == 0)
                {
                    break;
                }
                this.Insert_Log(TermID, EltavikId, 2, error1.errno, error1.info);
            }

            if (error1.errno != 0) { return false; }

            for (int i = 0; i < 3; i++)
            {
                error1 = this.Program_Employees_2(TS, STID, Dir, STerId);
                if (error1.errno == 0)
                {
                    break;
                }
                this.Insert_Log(TermID, EltavikId, 2, error1.errno, error1.info);
            }

            if (error1.errno != 0) { return false; }
                this.Insert_Log(TermID, EltavikId, 2, 0, "");
            return true;
        }

        /// <summary>
        /// Rebuilds the directory-2 and directory-3 files and sends the cost-centre table with up
        /// to three attempts. Failures and the final result are logged under instruction 3.
        /// </summary>
        public bool ProgramCostCenters(DataRow TS, string EltavikId)
        {
            string FilePath = Application.StartupPath;
            FilePath += "\\Collect";
            string Dir = FilePath;

            string TermID = TS["IDREF"].ToString();
            string STerId = TermID.PadLeft(3, '0');

            BuildSynelTable bst = new BuildSynelTable(parent, TermID);

            Dir = FilePath;
            bst.Build_Dir2andDir3(Dir);
            
            int STID = Convert.ToInt32(TS["STATIONID"]);
            Error error1;
            error1.info = "";
            error1.errno = 0;
            
            
            for (int i = 0; i < 3; i++)
            {
                error1 = this.Program_CC(TS, STID, Dir, STerId);
                if (error1.errno == 0)
                {
                    break;
                }
                this.Insert_Log(TermID, EltavikId, 3, error1.errno, error1.info);
            }

            if (error1.errno != 0) { return false; }

            this.Insert_Log(TermID, EltavikId, 3, 0, "");
            return true;
        }

        /// <summary>
        /// Same sequence as ProgramCostCenters, but sends the project table and logs under
        /// instruction 4.
        /// </summary>
        public bool ProgramProjects(DataRow TS, string EltavikId)
        {
            string FilePath = Application.StartupPath;
            FilePath += "\\Collect";
            string Dir = FilePath;

            string TermID = TS["IDREF"].ToString();
            string STerId = TermID.PadLeft(3, '0');

            BuildSynelTable bst = new BuildSynelTable(parent, TermID);

            Dir = FilePath;
            bst.Build_Dir2andDir3(Dir);
            
            int STID = Convert.ToInt32(TS["STATIONID"]);
            Error error1;
            error1.info = "";
            error1.errno = 0;
            

            for (int i = 0; i < 3; i++)
            {
                error1 = this.Program_PRJ(TS, STID, Dir, STerId);
                if (error1.errno == 0)
                {
                    break;
                }
                this.Insert_Log(TermID, EltavikId, 4, error1.errno, error1.info);
            }

            if (error1.errno != 0) { return false; }

            this.Insert_Log(TermID, EltavikId, 4, 0, "");
            return true;
        }

        /// <summary>
        /// Same sequence again, but sends the four in/out tables through Program_INOUT and logs
        /// under instruction 6.
        /// </summary>
        public bool ProgramInOut(DataRow TS, string EltavikId)
        {
            string FilePath = Application.StartupPath;
            FilePath += "\\Collect";
            string Dir = FilePath;

            string TermID = TS["IDREF"].ToString();
            string STerId = TermID.PadLeft(3, '0');

            BuildSynelTable bst = new BuildSynelTable(parent, TermID);

            Dir = FilePath;
            bst.Build_Dir2andDir3(Dir);
            
            int STID = Convert.ToInt32(TS["STATIONID"]);
            Error error1;
            error1.info = "";
            error1.errno = 0;
            
            
            for (int i = 0; i < 3; i++)
            {
                error1 = this.Program_INOUT(TS, STID, Dir, STerId);
                if (error1.errno == 0)
                {
                    break;
                }
                this.Insert_Log(TermID, EltavikId, 6, error1.errno, error1.info);
            }

            if (error1.errno != 0) { return false; }

            this.Insert_Log(TermID, EltavikId, 6, 0, "");
            return true;
        }

        /// <summary>
        /// Replaces the fingerprint templates on the terminal with the ones the database returns
        /// for this id and today's date. A failed port logs 7/4 and returns false. Otherwise the
        /// terminal is halted and, for each fingerprint number, the old templates are deleted once
        /// before its rows are sent. The terminal is then restarted and the port closed.
        /// </summary>
        public bool ProgramFPTemplates(DataRow TS, string EltavikId)
        {
           int SynDLLRetVal = 0;
           Error error1;
           error1.errno = 0;
           error1.info = "";
           int STID = Convert.ToInt32(TS["STATIONID"]);
           string TermID =TS["IDREF"].ToString();
           
            // Open Port
            if (!this.OpenPort(TS))
            {
                this.Insert_Log(TermID, EltavikId, 7, 4, "");
                return false;
            }
                   
           // Vi lukker for Terminalen
                SynDLL.SynHalt(STID);
                

                

                // The halt result is not checked. The 1.5-second wait follows the halt either way.
                System.Threading.Thread.Sleep(1500); // Vi venter 1,5 sek
                

                    // Nu henter vi FP-data afsted
                string query = SQL_strings.SyntermGetFPfromDB;
                query = query.Replace("%1",EltavikId);
                query = query.Replace("%2",this.parent.DateToString(DateTime.Now));
                this.parent.sql.data_command_executue_proc_initial(query);
                DataTable DT = this.parent.sql.data_command_execute_proc_execute();

                int Success = 0;

                string OldNr = "-1";
                // An empty filter returns every row, sorted by FPNR and then FPINDEX. All rows of
                // one fingerprint number come together, and the delete runs before the first of
                // them.
                foreach (DataRow DR in DT.Select("", "FPNR ASC, FPINDEX ASC"))
                {
                    string FPNR = DR["FPNR"].ToString();
                    // OldNr changes only after a successful delete. If the delete fails, that row
                    // is skipped and the next row with the same number tries the delete again.
                    if (FPNR != OldNr)
                    {
                        // Numbers are zero-padded to ten digits, so "123" becomes "0000000123".
                        // The same padded value is used for delete and send.
                        SynDLLRetVal = SynDLL.SynDeleteTemplate(STID, FPNR.PadLeft(10, '0'), 1);
                        if (SynDLLRetVal != 0)
                        {
                            continue;
                        }
                        OldNr = FPNR;
                    }
                    string FPData = DR["FINGER"].ToString();
                        SynDLLRetVal = SynDLL.SynSendTemplate(STID, FPNR.PadLeft(10, '0'), FPData, 1);
                        if (SynDLLRetVal == 0)
                    {
                        
                        // Only sends that returned 0 are counted. Rows skipped by a failed delete
                        // also count as missing.
                        Success = Success + 1;
                    }
                } // End foreach
                SynDLL.SynRun(STID);
                this.ClosePort();
                // The log entry is error 0 when every template was sent, 11 with the missing count
                // when some failed, and 10 when none were sent. It returns true once the port is open.
                if (Success == DT.Rows.Count)
                {
                    // An empty result gives 0 successes out of 0 rows, which is logged as error 0.
                    this.Insert_Log(TermID, EltavikId, 7, error1.errno, error1.info);
                }
                else
                {
                    if (Success > 0 && Success != DT.Rows.Count)
                    {
                        int Mis = DT.Rows.Count - Success;
                    this.Insert_Log(TermID, EltavikId, 7, 11, Mis.ToString());
                    }
                    if (Success == 0 && Success != DT.Rows.Count)
                    {
                        this.Insert_Log(TermID, EltavikId, 7, 10, "");
                    }
                }
                return true;
            
        }
        // Doubles single quotes so a value stays inside its SQL string literal
        private static string SqlText(string value)
        {
            // Null becomes an empty string, and "it's" becomes "it''s".
            return value == null ? "" : value.Replace("'", "''");
        }

        // returns success or failure
        private bool ProgramTable(int StId, string TermId, string Directory, string Table, int nr_of_retries, int TimeOut)
        {
            // We have to program Table
            System.Threading.Thread.Sleep(TimeOut);
            // The path is Directory, a backslash, the table name, the three-digit terminal id and
            // ".RDY". Table "JD001" for terminal "7" gives "...\JD001007.RDY".
            string Term = TermId.PadLeft(3, '0');
            string DataFile = Directory + @"\" + Table + Term + ".RDY";
            int SynDLLRetVal = -1;
            // The attempts follow each other with no pause in between. With nr_of_retries 0 the
            // loop never runs, the value stays -1, and the method returns false.
            for (int i = 0; i < nr_of_retries; i++)
            {
                SynDLLRetVal = SynDLL.SynOneTable(StId, DataFile);
                if (SynDLLRetVal == 0)
                {
                    break;
                }
            }// End for i = 0
            // A failure returns at once, without the second pause.
            if (SynDLLRetVal != 0)
            {
                return false;
            }
            // The second TimeOut pause happens only after a successful send. It spaces this table
            // from the next send.
            System.Threading.Thread.Sleep(TimeOut);
            return true;
        }
    }
}
