/*
 * Builds a set of fixed-layout text table files for one terminal, identified by the id given to
 * the constructor, from queries run through the parent form. Each public entry point creates the
 * target folder and calls LoadTerminal, which reads the terminal row and fills SynelLang with that
 * terminal's language texts. It then calls one builder per file, naming each file by table code,
 * three-digit terminal id and .Rdy. Every file not copied from a database blob starts with ten
 * header lines: type, table id, five-digit total character count, version, header size 23, record
 * size, record count, key length, key offset and format. Some builders write that header
 * themselves, and others pass a Header and a text buffer to WriteFile, which works out the counts.
 * Build_Dir2andDir3 also builds one employee table that is shared by three builders, and two of
 * them may delete rows from it, so their call order matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.IO;

namespace Eltavik
{
    /// <summary>
    /// Holds the parent form and the terminal id. It also holds the language table that every
    /// builder reads. Every query and blob read goes through parent.sql.
    /// </summary>
    class BuildSynelTable
    {
        /// <summary>
        /// Values for the ten header lines, which WriteFile prints in declaration order. Because
        /// this is a struct, each builder gets its own copy, so type, table id and key length set
        /// in one builder never reach the next one.
        /// </summary>
        struct Header
        {
            public string type;
            public string TableId;
            /// <summary>
            /// Total character count shown in the header: 23 for the header plus every body
            /// character that is not a line break. It is printed as five digits, which is why
            /// several builders cut records to keep it at or below 99999.
            /// </summary>
            public int NrofCharacters;
            public string Version;
            /// <summary>
            /// Both entry points set this to 23, which matches the fixed 23 that every size
            /// calculation adds.
            /// </summary>
            public int Headersize;
            /// <summary>
            /// WriteFile works this out from the body, so any value a caller sets before WriteFile
            /// is overwritten.
            /// </summary>
            public int Recordsize;
            /// <summary>
            /// Printed as three digits. Above 999, the leading digits are folded into one character
            /// (see WriteFile).
            /// </summary>
            public int NrOfRecordsInTable;
            public int keylength;
            public string keyoffset;
            public string format; // "02";
        }

        /// <summary>
        /// One terminal's settings as read by LoadTerminal. Buttons is a bit mask read by
        /// Build_FT785 and Build_JD001, and the card fields are copied into the JD004 file.
        /// </summary>
        struct Terminal
        {
            public string TermId;
            public string StationId;
            public string Termtype;
            /// <summary>
            /// True when the FINGERPRINT column is anything other than the text "0". NrOfFingers
            /// then holds that value as a number.
            /// </summary>
            public bool Finger;
            public int NrOfFingers;
            public string Lang;
            public string Font;
            /// <summary>
            /// Bit mask with one bit per JD001 slot, from 0x1 up to 0x10000.
            /// </summary>
            public int Buttons;

            /// <summary>
            /// Card layout values. Build_JD004 writes them as lines, zero-padded to two digits.
            /// </summary>
            public string cardtype;
            public int cardtotlength;
            public int cardoffset;
            public int cardlength;
        }

        /// <summary>
        /// Supplies parent.sql for every query and blob read, and DateToString for today's date
        /// text.
        /// </summary>
        private Form1 parent;

        private string TermId;

        /// <summary>
        /// Language texts for the terminal. It stays empty until LoadTerminal replaces it, so
        /// LoadTerminal must run before any builder or FixReplacementChar. Build_JD010 rewrites
        /// SYNELCODE values inside this table.
        /// </summary>
        System.Data.DataTable SynelLang;

        /// <summary>
        /// Only stores the form and the id. No query runs until an entry point calls LoadTerminal.
        /// </summary>
        public BuildSynelTable(Form1 parent, string TermId)
        {
            this.TermId = TermId;
            this.parent = parent;
            SynelLang = new DataTable();
        }

        /// <summary>
        /// Fills Terminal from the one row the terminal query returns, then replaces SynelLang with
        /// the texts for that terminal's language. When the query returns zero rows or several
        /// rows, it returns false and leaves both untouched.
        /// </summary>
        private bool LoadTerminal(string TermId, ref Terminal Terminal)
        {
            string cmd = SQL_strings.SynTerm_Get;
            // The terminal id is placed into the query text by replacing the %1 marker.
            cmd = cmd.Replace("%1", TermId);
            DataTable dstab = parent.sql.get_data_singel_command(cmd);
            if(dstab.Rows.Count != 1)
            {
                return false;
            }
            DataRow r = dstab.Rows[0];

            Terminal = new Terminal();
            Terminal.TermId = TermId;
            Terminal.StationId = r["STATIONID"].ToString();
            Terminal.Termtype = r["TERMTYPE"].ToString();
            string nrOfFingers = r["FINGERPRINT"].ToString();
            Terminal.Finger = false;
            Terminal.NrOfFingers = 0;
            // Any value other than "0" counts as fingerprint support and is parsed as the finger
            // count. A non-numeric value makes Convert.ToInt32 throw instead of returning false.
            if (nrOfFingers != "0")
            {
                Terminal.Finger = true;
                Terminal.NrOfFingers = Convert.ToInt32(nrOfFingers);
            }
            Terminal.Lang = r["TERMLANGUAGE"].ToString();
            Terminal.Font = r["FONTABLE"].ToString();
            // Convert.ToInt32 throws on a null or non-numeric column here. A bad terminal row
            // therefore raises an exception out of the entry point instead of giving -2.
            Terminal.Buttons = Convert.ToInt32(r["BTNFUNC"]);
            Terminal.cardtype = r["CARDMEDIUM"].ToString();
            Terminal.cardtotlength = Convert.ToInt32(r["CARDTOTLENGTH"]);
            Terminal.cardoffset = Convert.ToInt32(r["CARDOFFSET"]);
            Terminal.cardlength = Convert.ToInt32(r["CARDLENGTH"]);

            // The terminal's language code fills %1 of the language query. The result becomes the
            // shared SynelLang table that every text lookup reads.
            cmd = SQL_strings.Synterm_Lang;
            cmd = cmd.Replace("%1", Terminal.Lang);
            SynelLang = parent.sql.get_data_singel_command(cmd);

            return true;
        }

        /// <summary>
        /// Builds the first set of files in Path. It returns -1 if the folder cannot be created, -2
        /// if the terminal row cannot be loaded, and 0 once every builder has run. The builders
        /// return nothing, and any exception they raise passes to the caller.
        /// </summary>
        public int Build_Dir1(string Path)
        {
            // Directory.CreateDirectory also creates missing parent folders. Errors such as denied
            // access throw rather than reaching the -1 return.
            if (!Directory.Exists(Path))
            {
                DirectoryInfo dr = Directory.CreateDirectory(Path);
                if (!dr.Exists)
                {
                    return -1;
                }
            }

            Terminal T = new Terminal();
            if (!LoadTerminal(TermId, ref T))
            {
                return -2;
            }

            // Pads the id to three digits for the file names. For TermId "7", the first file is
            // Path\FT785007.Rdy. Ids of three or more characters are used unchanged.
            string terminalid = TermId.PadLeft(3, '0');
            // Shared header defaults. Each builder gets a copy and sets type, table id, key length
            // and format itself.
            Header H = new Header();
            H.Version = "A";
            H.Headersize = 23;
            H.keyoffset = "00";

            // None of these builders changes T or SynelLang, so their order does not change any
            // file's content.
            Build_FT785(H, Path + "\\FT785" + terminalid + ".Rdy", T);
            Build_JD001(H, Path + "\\JD001" + terminalid + ".Rdy", T);
            Build_JD004(H, Path + "\\JD004" + terminalid + ".Rdy", T);
            // These three files are copied from database blobs by the sql object, not built from
            // rows.
            Build_JL785(Path + "\\JL785" + terminalid + ".Rdy");
            Build_JR785(Path + "\\JR785" + terminalid + ".Rdy");
            Build_ML785(Path + "\\ML785" + terminalid + ".Rdy");
            Build_VLD105(H, Path + "\\VLD105" + terminalid + ".Rdy");
            Build_VLD997(H, Path + "\\VLD997" + terminalid + ".Rdy");
            Build_PR001(H, Path + "\\PR001" + terminalid + ".Rdy");
            Build_TP001(H, Path + "\\TP001" + terminalid + ".Rdy", T);

            return 0;
        }

        /// <summary>
        /// Uses the same folder check, terminal check and return codes as Build_Dir1. It then
        /// builds the employee-based tables and the code and name lists.
        /// </summary>
        public int Build_Dir2andDir3(string Path)
        {
            if (!Directory.Exists(Path))
            {
                DirectoryInfo dr = Directory.CreateDirectory(Path);
                if (!dr.Exists)
                {
                    return -1;
                }
            }

            Terminal T = new Terminal();
            if (!LoadTerminal(TermId, ref T))
            {
                return -2;
            }


            string terminalid = TermId.PadLeft(3, '0');
            // Built once and shared by VLD02, JD002 and JD005. JD002 and JD005 may delete rows to
            // stay under the size limit, and because JD002 runs first, JD005 sees the table JD002
            // has already shortened.
            DataTable Employees = GetEmployeesInTerminal(T);
            Header H = new Header();
            H.Version = "A";
            H.Headersize = 23;
            H.keyoffset = "00";

            // VLD02 only selects rows and removes none, so it works on the full employee table.
            Build_VLD02(H, Path + "\\VLD02" + terminalid + ".Rdy", T, Employees);
            Build_JD002(H, Path + "\\JD002" + terminalid + ".Rdy", T, Employees);
            Build_JD006(Path + "\\JD006" + terminalid + ".Rdy");
            Build_JD009(Path + "\\JD009" + terminalid + ".Rdy");
            Build_JD015(Path + "\\JD015" + terminalid + ".Rdy");
            Build_JD010(Path + "\\JD010" + terminalid + ".Rdy");
            Build_JD003(Path + "\\JD003" + terminalid + ".Rdy");
            Build_JD005(H, Path + "\\JD005" + terminalid + ".Rdy", Employees);
            Build_JD011(Path + "\\JD011" + terminalid + ".Rdy");

            Build_VL101(Path + "\\VL101" + terminalid + ".Rdy");
            Build_VL102(Path + "\\VL102" + terminalid + ".Rdy");
            Build_VL103(Path + "\\VL103" + terminalid + ".Rdy");
            Build_VL104(Path + "\\VL104" + terminalid + ".Rdy");
            Build_VL105(Path + "\\VL105" + terminalid + ".Rdy");
            Build_VL106(Path + "\\VL106" + terminalid + ".Rdy");

            return 0;
        }

        /// <summary>
        /// Make FT785 - functionbuttons table.
        /// </summary>
        /// <param name="H"></param>
        /// <param name="Filepath"></param>
        /// <param name="T"></param>
        private void Build_FT785(Header H, string Filepath, Terminal T)
        {
            // Each of seven bit groups in Buttons gives one flag: A when any bit in the group is
            // set, P otherwise. The groups follow the JD001 slots in order: IN01-04, OUT01-04,
            // then the F1, F2, F3 and F4 pairs and the single F5 bit.
            string row = "AAAAAAAA";
            if ((T.Buttons & 0x000F) == 0) row = "P"; else row = "A";
            if ((T.Buttons & 0x00F0) == 0) row += "P"; else row += "A";
            if ((T.Buttons & 0x0300) == 0) row += "P"; else row += "A";
            if ((T.Buttons & 0x0C00) == 0) row += "P"; else row += "A";
            if ((T.Buttons & 0x3000) == 0) row += "P"; else row += "A";
            if ((T.Buttons & 0xC000) == 0) row += "P"; else row += "A";
            if ((T.Buttons & 0x10000) == 0) row += "P"; else row += "A";
            row += "P";  // The Built-in Scandisk is always activated.

            // Make sure we have only one key-button-function that is default, the others must be activated.
            string inp = row;
            // The first A becomes D, and everything else stays as it is. With Buttons 0x0011 the
            // flags are AAPPPPPP, and the result is DAPPPPPP. With no bits set there is no A, so
            // no flag becomes D.
            for (int i = 0; i < inp.Length; i++)
            {
                if (inp[i] == 'A')
                {
                    if (i == 0)
                    {
                        row = 'D' + row.Substring(1);
                        break;
                    }
                    else
                    {
                        // Strings cannot be changed in place, so the row is rebuilt from the part
                        // before i, then D, then the rest of the original.
                        row = row.Substring(0, i);
                        row += 'D';
                        if (i + 1 < inp.Length)
                        {
                            row += inp.Substring(i + 1);
                        }
                        break;
                    }
                }
            }

            StringBuilder sb = new StringBuilder();
            // The single record is 4 + 8 + 7 + 2 + 2 = 23 characters. WriteFile counts one line
            // break, so the table has one record with a record size of 23.
            sb.AppendLine("0001" + row + "PPPPPPP" + "00" + "K0");
            H.type = "e";
            H.TableId = "001";
            // A key length of 4 matches the leading 0001 of the record.
            H.keylength = 4;
            H.format = "02";
            WriteFile(H, sb, Filepath, 0);
        }

        /// <summary>
        /// Writes 48 fixed slots, one line each, in the order shown. A slot holds text only when
        /// its Buttons bit is set and otherwise holds emptyline, so every button keeps its position
        /// even when others are off. Passing 0 to WriteFile makes it count the 48 line breaks as
        /// the record count.
        /// </summary>
        private void Build_JD001(Header H, string Filepath, Terminal T)
        {
            StringBuilder sb = new StringBuilder();
            // Placeholder line for a slot whose button is off.
            string emptyline = "0000                          1112000N0000000";
            string cardsetup = "1112000N";
            // Suffix ending every filled line. It is 0Y only for Termtype "0" with fingerprint
            // support, and 01 otherwise. The branch below always overwrites the first assignment.
            string useFingerprint = "0Y";
            if (T.Termtype == "0" && T.Finger)
            {
                useFingerprint = "0Y";
            }
            else
            {
                useFingerprint = "01";
            }

            if ((T.Buttons & 0x00000001) > 0)
            {
                string line = "";
                // If several language rows match, the last one wins. If none match, line stays
                // empty and becomes ten spaces after padding.
                foreach (DataRow r in SynelLang.Select("SYNELTABLE = 'JD001' and SYNELCODE = 'IN01'"))
                {
                    line = r["TEXT"].ToString();
                }
                line = FixReplacementChar(line);
                // Button text is cut or padded to exactly ten characters, so a filled line is 4 +
                // 10 + 16 + 8 + 5 + 2 = 45 characters.
                if (line.Length > 10) line = line.Substring(0, 10);
                if (line.Length < 10) line = line.PadRight(10, ' ');
                sb.Append("2010");
                sb.Append(line);
                sb.Append("                ");
                sb.Append(cardsetup);
                sb.Append("00000");
                sb.AppendLine(useFingerprint);
            }
            else
            {
                sb.AppendLine(emptyline);
            }

            if ((T.Buttons & 0x00000002) > 0)
            {
                string line = "";
                foreach (DataRow r in SynelLang.Select("SYNELTABLE = 'JD001' and SYNELCODE = 'IN02'"))
                {
                    line = r["TEXT"].ToString();
                }
                line = FixReplacementChar(line);
                if (line.Length > 10) line = line.Substring(0, 10);
                if (line.Length < 10) line = line.PadRight(10, ' ');
                sb.Append("2040");
                sb.Append(line);
                sb.Append("                ");
                sb.Append(cardsetup);
                sb.Append("02101");
                sb.AppendLine(useFingerprint);
            }
            else
            {
                sb.AppendLine(emptyline);
            }

            if ((T.Buttons & 0x00000004) > 0)
            {
                string line = "";
                foreach (DataRow r in SynelLang.Select("SYNELTABLE = 'JD001' and SYNELCODE = 'IN03'"))
                {
                    line = r["TEXT"].ToString();
                }
                line = FixReplacementChar(line);
                if (line.Length > 10) line = line.Substring(0, 10);
                if (line.Length < 10) line = line.PadRight(10, ' ');
                sb.Append("2050");
                sb.Append(line); 
                sb.Append("                ");
                sb.Append(cardsetup);
                sb.Append("04103");
                sb.AppendLine(useFingerprint);
            }
            else
            {
                sb.AppendLine(emptyline);
            }

            if ((T.Buttons & 0x00000008) > 0)
            {
                string line = "";

                foreach (DataRow r in SynelLang.Select("SYNELTABLE = 'JD001' and SYNELCODE = 'IN04'"))
                {
                    line = r["TEXT"].ToString();
                }
                line = FixReplacementChar(line);
                if (line.Length > 10) line = line.Substring(0, 10);
                if (line.Length < 10) line = line.PadRight(10, ' ');
                sb.Append("2070");
                sb.Append(line); 
                sb.Append("                ");
                sb.Append(cardsetup);
                sb.Append("04104");
                sb.AppendLine(useFingerprint);
            }
            else
            {
                sb.AppendLine(emptyline);
            }

            sb.AppendLine(emptyline);
            sb.AppendLine(emptyline);

            if ((T.Buttons & 0x00000010) > 0)
            {
                string line = "";
                foreach (DataRow r in SynelLang.Select("SYNELTABLE = 'JD001' and SYNELCODE = 'OUT01'"))
                {
                    line = r["TEXT"].ToString();
                }
                line = FixReplacementChar(line);
                if (line.Length > 10) line = line.Substring(0, 10);
                if (line.Length < 10) line = line.PadRight(10, ' ');
                sb.Append("2020");
                sb.Append(line); 
                sb.Append("                ");
                sb.Append(cardsetup);
                sb.Append("00000");
                sb.AppendLine(useFingerprint);
            }
            else
            {
                sb.AppendLine(emptyline);
            }

            if ((T.Buttons & 0x00000020) > 0)
            {
                string line = "";
                foreach (DataRow r in SynelLang.Select("SYNELTABLE = 'JD001' and SYNELCODE = 'OUT02'"))
                {
                    line = r["TEXT"].ToString();
                }
                line = FixReplacementChar(line);
                if (line.Length > 10) line = line.Substring(0, 10);
                if (line.Length < 10) line = line.PadRight(10, ' ');
                sb.Append("2030");
                sb.Append(line);
                sb.Append("                ");
                sb.Append(cardsetup);
                sb.Append("02102");
                sb.AppendLine(useFingerprint); 
            }
            else
            {
                sb.AppendLine(emptyline);
            }

            if ((T.Buttons & 0x00000040) > 0)
            {
                string line = "";
                foreach (DataRow r in SynelLang.Select("SYNELTABLE = 'JD001' and SYNELCODE = 'OUT03'"))
                {
                    line = r["TEXT"].ToString();
                }
                line = FixReplacementChar(line);
                if (line.Length > 10) line = line.Substring(0, 10);
                if (line.Length < 10) line = line.PadRight(10, ' ');
                sb.Append("2060");
                sb.Append(line);
                sb.Append("                ");
                sb.Append(cardsetup);
                sb.Append("04104");
                sb.AppendLine(useFingerprint);
            }
            else
            {
                sb.AppendLine(emptyline);
            }

            if ((T.Buttons & 0x00000080) > 0)
            {
                string line = "";
                foreach (DataRow r in SynelLang.Select("SYNELTABLE = 'JD001' and SYNELCODE = 'OUT04'"))
                {
                    line = r["TEXT"].ToString();
                }
                line = FixReplacementChar(line);
                if (line.Length > 10) line = line.Substring(0, 10);
                if (line.Length < 10) line = line.PadRight(10, ' ');
                sb.Append("2080");
                sb.Append(line);
                sb.Append("                ");
                sb.Append(cardsetup);
                sb.Append("04104");
                sb.AppendLine(useFingerprint);
            }
            else
            {
                sb.AppendLine(emptyline);
            }

            sb.AppendLine(emptyline);
            sb.AppendLine(emptyline);

            if ((T.Buttons & 0x00000100) > 0)
            {
                string line = "";
                foreach (DataRow r in SynelLang.Select("SYNELTABLE = 'JD001' and SYNELCODE = 'F101'"))
                {
                    line = r["TEXT"].ToString();
                }
                line = FixReplacementChar(line);
                if (line.Length > 10) line = line.Substring(0, 10);
                if (line.Length < 10) line = line.PadRight(10, ' ');
                sb.Append("2100");
                sb.Append(line);
                sb.Append("                ");
                sb.Append(cardsetup);
                sb.Append("10105");
                sb.AppendLine(useFingerprint);
            }
            else
            {
                sb.AppendLine(emptyline);
            }

            if ((T.Buttons & 0x00000200) > 0)
            {
                string line = "";
                foreach (DataRow r in SynelLang.Select("SYNELTABLE = 'JD001' and SYNELCODE = 'F102'"))
                {
                    line = r["TEXT"].ToString();
                }
                line = FixReplacementChar(line);
                if (line.Length > 10) line = line.Substring(0, 10);
                if (line.Length < 10) line = line.PadRight(10, ' ');
                sb.Append("2200");
                sb.Append(line);
                sb.Append("                ");
                sb.Append(cardsetup);
                sb.Append("00000");
                sb.AppendLine(useFingerprint); 
            }
            else
            {
                sb.AppendLine(emptyline);
            }

            sb.AppendLine(emptyline);
            sb.AppendLine(emptyline);
            sb.AppendLine(emptyline);
            sb.AppendLine(emptyline);

            if ((T.Buttons & 0x00000400) > 0)
            {
                string line = "";
                foreach (DataRow r in SynelLang.Select("SYNELTABLE = 'JD001' and SYNELCODE = 'F201'"))
                {
                    line = r["TEXT"].ToString();
                }
                line = FixReplacementChar(line);
                if (line.Length > 10) line = line.Substring(0, 10);
                if (line.Length < 10) line = line.PadRight(10, ' ');
                sb.Append("2110");
                sb.Append(line); 
                sb.Append("                ");
                sb.Append(cardsetup);
                sb.Append("10106");
                sb.AppendLine(useFingerprint);
            }
            else
            {
                sb.AppendLine(emptyline);
            }

            if ((T.Buttons & 0x00000800) > 0)
            {
                string line = "";
                foreach (DataRow r in SynelLang.Select("SYNELTABLE = 'JD001' and SYNELCODE = 'F202'"))
                {
                    line = r["TEXT"].ToString();
                }
                line = FixReplacementChar(line);
                if (line.Length > 10) line = line.Substring(0, 10);
                if (line.Length < 10) line = line.PadRight(10, ' ');
                sb.Append("2210");
                sb.Append(line);
                sb.Append("                ");
                sb.Append(cardsetup);
                sb.Append("00000");
                sb.AppendLine(useFingerprint);
            }
            else
            {
                sb.AppendLine(emptyline);
            }

            sb.AppendLine(emptyline);
            sb.AppendLine(emptyline);
            sb.AppendLine(emptyline);
            sb.AppendLine(emptyline);

            if ((T.Buttons & 0x00001000) > 0)
            {
                string line = "";
                foreach (DataRow r in SynelLang.Select("SYNELTABLE = 'JD001' and SYNELCODE = 'F301'"))
                {
                    line = r["TEXT"].ToString();
                }
                line = FixReplacementChar(line);
                if (line.Length > 10) line = line.Substring(0, 10);
                if (line.Length < 10) line = line.PadRight(10, ' ');
                sb.Append("2980");
                sb.Append(line);
                sb.Append("                ");
                // F301 and F302 use their own eight-character setup strings instead of cardsetup.
                sb.Append("1002000Y");
                sb.Append("00000");
                sb.AppendLine(useFingerprint);
            }
            else
            {
                sb.AppendLine(emptyline);
            }

            if ((T.Buttons & 0x00002000) > 0)
            {
                string line = "";
                foreach (DataRow r in SynelLang.Select("SYNELTABLE = 'JD001' and SYNELCODE = 'F302'"))
                {
                    line = r["TEXT"].ToString();
                }
                line = FixReplacementChar(line);
                if (line.Length > 10) line = line.Substring(0, 10);
                if (line.Length < 10) line = line.PadRight(10, ' ');
                sb.Append("2990");
                sb.Append(line);
                sb.Append("                ");
                sb.Append("1005000N");
                sb.Append("00000");
                sb.AppendLine(useFingerprint);
            }
            else
            {
                sb.AppendLine(emptyline);
            }

            sb.AppendLine(emptyline);
            sb.AppendLine(emptyline);
            sb.AppendLine(emptyline);
            sb.AppendLine(emptyline);

            if ((T.Buttons & 0x00004000) > 0)
            {
                string line = "";
                foreach (DataRow r in SynelLang.Select("SYNELTABLE = 'JD001' and SYNELCODE = 'F401'"))
                {
                    line = r["TEXT"].ToString();
                }
                line = FixReplacementChar(line);
                if (line.Length > 10) line = line.Substring(0, 10);
                if (line.Length < 10) line = line.PadRight(10, ' ');
                sb.Append("2350");
                sb.Append(line); 
                // The F401 slot replaces the 16 spaces with a second text, F401_2, cut or padded
                // to 16 characters so the line width stays at 45. If no F401_2 row exists, line
                // still holds the first text, which is padded to 16 and written a second time.
                foreach (DataRow r in SynelLang.Select("SYNELTABLE = 'JD001' and SYNELCODE = 'F401_2'"))
                {
                    line = r["TEXT"].ToString();
                }
                line = FixReplacementChar(line);
                if (line.Length > 16) line = line.Substring(0, 16);
                if (line.Length < 16) line = line.PadRight(16, ' ');
                sb.Append(line);
                sb.Append("1001000N");
                sb.Append("00000");
                sb.AppendLine(useFingerprint);
            }
            else
            {
                sb.AppendLine(emptyline);
            }

            if ((T.Buttons & 0x00008000) > 0)
            {
                string line = "";
                foreach (DataRow r in SynelLang.Select("SYNELTABLE = 'JD001' and SYNELCODE = 'F402'"))
                {
                    line = r["TEXT"].ToString();
                }
                line = FixReplacementChar(line);
                if (line.Length > 10) line = line.Substring(0, 10);
                if (line.Length < 10) line = line.PadRight(10, ' ');
                sb.Append("2360");
                sb.Append(line);
                sb.Append("                ");
                sb.Append(cardsetup);
                sb.Append("00000");
                sb.AppendLine(useFingerprint);
            }
            else
            {
                sb.AppendLine(emptyline);
            }

            sb.AppendLine(emptyline);
            sb.AppendLine(emptyline);
            sb.AppendLine(emptyline);
            sb.AppendLine(emptyline);

            // F501 also needs fingerprint support. Without it the slot stays empty even when bit
            // 0x10000 is set.
            if ((T.Buttons & 0x00010000) > 0 && T.Finger)
            {
                string line = "";

                foreach (DataRow r in SynelLang.Select("SYNELTABLE = 'JD001' and SYNELCODE = 'F501'"))
                {
                    line = r["TEXT"].ToString();
                }
                line = FixReplacementChar(line);
                if (line.Length > 10) line = line.Substring(0, 10);
                if (line.Length < 10) line = line.PadRight(10, ' ');
                sb.Append("2330");
                sb.Append(line);
                foreach (DataRow r in SynelLang.Select("SYNELTABLE = 'JD001' and SYNELCODE = 'F501_2'"))
                {
                    line = r["TEXT"].ToString();
                }
                line = FixReplacementChar(line);
                if (line.Length > 16) line = line.Substring(0, 16);
                if (line.Length < 16) line = line.PadRight(16, ' ');
                sb.Append(line); 
                sb.Append("0000000N");
                sb.Append("00000");
                sb.AppendLine(useFingerprint);
            }
            else
            {
                sb.AppendLine(emptyline);
            }
            // Eleven trailing empty slots complete the fixed 48-line layout.
            sb.AppendLine(emptyline);
            sb.AppendLine(emptyline);
            sb.AppendLine(emptyline);
            sb.AppendLine(emptyline);
            sb.AppendLine(emptyline);
            sb.AppendLine(emptyline);
            sb.AppendLine(emptyline);
            sb.AppendLine(emptyline);
            sb.AppendLine(emptyline);
            sb.AppendLine(emptyline);
            sb.AppendLine(emptyline);

            // A key length of 0 and a record count of 0 let WriteFile count lines itself.
            H.type = "d";
            H.TableId = "001";
            H.keylength = 0;
            H.format = "02";
            WriteFile(H, sb, Filepath, 0);
        }

        /// <summary>
        /// The texts shown in Synel terminals today.
        /// </summary>
        /// <param name="H"></param>
        /// <param name="Filename"></param>
        /// <param name="T"></param>
        private void Build_JD004(Header H, string Filename, Terminal T)
        {
            // The whole table is one record, with its fields on separate lines. Passing 1 to
            // WriteFile makes the record size equal to all non-newline body characters.
            H.type = "d";
            H.TableId = "004";
            H.keylength = 0;
            H.format = "00";

            StringBuilder sb = new StringBuilder();
            // The English fallback texts are used only when no language row with code '1' or '2'
            // exists for JD004.
            string line1 = "Try Again";
            foreach (DataRow r in SynelLang.Select("SYNELTABLE = 'JD004' and SYNELCODE = '1'"))
            {
                line1 = r["TEXT"].ToString();
            }
            line1 = FixReplacementChar(line1);
            if (line1.Length > 16) line1 = line1.Substring(0, 16);
            if (line1.Length < 16) line1 = line1.PadRight(16, ' ');
            sb.AppendLine(line1);

            string line2 = "Happy Birtday";
            foreach (DataRow r in SynelLang.Select("SYNELTABLE = 'JD004' and SYNELCODE = '2'"))
            {
                line2 = r["TEXT"].ToString();
            }
            line2 = FixReplacementChar(line2);
            if (line2.Length > 16) line2 = line2.Substring(0, 16);
            if (line2.Length < 16) line2 = line2.PadRight(16, ' ');
            sb.AppendLine(line2);

            sb.AppendLine("005");
            sb.AppendLine("8");

            // Card settings come straight from the terminal row. The numbers are zero-padded to
            // two digits, so 8 becomes 08, but 100 or more keeps three digits and widens the
            // record.
            sb.AppendLine(T.cardtype);
            sb.AppendLine(T.cardtotlength.ToString().PadLeft(2,'0'));
            sb.AppendLine(T.cardlength.ToString().PadLeft(2, '0'));
            sb.AppendLine(T.cardoffset.ToString().PadLeft(2, '0'));
            sb.AppendLine("N");
            sb.AppendLine("0000000000");
            // The finger count as one character: 0 to 9 as a digit, and anything above 9 as A.
            string numberofprints = "0";
            if (T.NrOfFingers > 9)
            {
                numberofprints = "A";
            }
            else
            {
                numberofprints = T.NrOfFingers.ToString();
            }
            sb.AppendLine(numberofprints);
            WriteFile(H, sb, Filename, 1);
        }

        /// <summary>
        /// Removes any existing file, then has the sql object write the blob from the JL785 query
        /// to Filename. A failed delete is caught and ignored, and the blob read still runs.
        /// </summary>
        private void Build_JL785(string Filename)
        {
            if (File.Exists(Filename))
            {
                try
                {
                    File.Delete(Filename);
                }
                catch (Exception e)
                {
                }
            }

            string cmd = SQL_strings.Synterm_Get_JL785;
            parent.sql.Read_BLOB_to_file(cmd, Filename);
        }

        /// <summary>
        /// Same delete-then-copy steps as Build_JL785, using the JR785 query.
        /// </summary>
        private void Build_JR785(string Filename)
        {
            if (File.Exists(Filename))
            {
                try
                {
                    File.Delete(Filename);
                }
                catch (Exception e)
                {
                }
            }

            string cmd = SQL_strings.Synterm_Get_JR785;
            parent.sql.Read_BLOB_to_file(cmd, Filename);
        }

        /// <summary>
        /// Same delete-then-copy steps as Build_JL785, using the ML785 query.
        /// </summary>
        private void Build_ML785(string Filename)
        {
            if (File.Exists(Filename))
            {
                try
                {
                    File.Delete(Filename);
                }
                catch (Exception e)
                {
                }
            }
            string cmd = SQL_strings.Synterm_Get_ML785;
            parent.sql.Read_BLOB_to_file(cmd, Filename);
        }

        /// <summary>
        /// Each record is a key line and a 16-character text line. Passing the record count to
        /// WriteFile gives a record size of body characters divided by count: 5 rows with
        /// 2-character keys make 90 characters, so 18.
        /// </summary>
        private void Build_VLD105(Header H, string Filename)
        {
            H.type = "d";
            H.TableId = "105";
            H.format = "02";
            H.keylength = 2;

            int nrofrecords = 0;
            StringBuilder sb = new StringBuilder();
            foreach (DataRow r in SynelLang.Select("SYNELTABLE = 'VLD10520'", "SYNELCODE ASC"))
            {
                // Codes are left-padded to two characters. A longer code stays longer and widens
                // its record.
                string key = r["SYNELCODE"].ToString().PadLeft(2, '0');
                string val = r["TEXT"].ToString();
                val = FixReplacementChar(val);

                if (val.Length > 16) val = val.Substring(0, 16);
                if (val.Length < 16) val = val.PadRight(16, ' ');
                sb.AppendLine(key);
                sb.AppendLine(val);

                nrofrecords++;
            }
            WriteFile(H, sb, Filename, nrofrecords);
        }

        /// <summary>
        /// Writes a header with no records: table 997, record size 33, count 000 and key length 15.
        /// It writes the file directly, without WriteFile.
        /// </summary>
        private void Build_VLD997(Header H, string Filename)
        {
            H.type = "d";
            H.TableId = "997";
            H.format = "00";
            H.keylength = 15;
            H.Recordsize = 33;
            H.NrOfRecordsInTable = 0;

            StringBuilder sb = new StringBuilder();

            StreamWriter SW = new StreamWriter(Filename, false);
            SW.WriteLine(H.type);
            SW.WriteLine(H.TableId);
            // The total is the header alone, 23 characters, because no records follow.
            SW.WriteLine("00023");
            SW.WriteLine(H.Version);
            SW.WriteLine(H.Headersize.ToString());
            SW.WriteLine(H.Recordsize.ToString().PadLeft(2, '0'));
            // The zero record count and the key offset are written as literals, not taken from H.
            SW.WriteLine("000");
            SW.WriteLine(H.keylength.ToString());
            SW.WriteLine("00");
            SW.WriteLine(H.format);
            SW.Close();
        }

        /// <summary>
        /// The body lines are fixed. Passing 1 as the record count makes WriteFile treat the whole
        /// body as one record whose size is all non-newline characters.
        /// </summary>
        private void Build_PR001(Header H, string Filename)
        {
            H.type = "p";
            H.TableId = "001";
            H.format = "00";
            H.keylength = 0;

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("^001B");
            sb.AppendLine("^00200000000000000");
            sb.AppendLine("^003Y");
            sb.AppendLine("^00415");
            sb.AppendLine("^009N");
            sb.AppendLine("^0110");
            sb.AppendLine("^005");
            sb.AppendLine("203000L0200+1");
            sb.AppendLine("210000L0200-1");
            sb.AppendLine("^^");

            WriteFile(H, sb, Filename, 1);
        }

        /// <summary>
        /// Builds the font table from the rows of the terminal's FONTABLE, sorted by character and
        /// then by row. A row with ROWNR 0 starts a new record, with the character itself and a 0
        /// line. Every row, including that first one, then adds a two-character line that encodes
        /// FONTROW.
        /// </summary>
        private void Build_TP001(Header H, string Filename, Terminal T)
        {
            H.type = "g";
            H.TableId = "001";
            H.keylength = 1;
            H.format = "02";

            string fonttable = T.Font;
            string cmd = SQL_strings.Synterm_Get_Fonts;
            cmd = cmd.Replace("%1", fonttable);
            System.Data.DataTable dstab = parent.sql.get_data_singel_command(cmd);

            int nrofrecords = 0;
            StringBuilder sb = new StringBuilder();

            foreach (DataRow r in dstab.Select("", "FONTSIGN ASC, ROWNR ASC"))
            {
                string rownr = r["ROWNR"].ToString();

                // Convert.ToInt32 throws if either column text is empty or non-numeric.
                int FONTSIGN = Convert.ToInt32(r["FONTSIGN"].ToString());
                int FONTROW = Convert.ToInt32(r["FONTROW"].ToString());

                if (rownr == "0")
                {
                    nrofrecords++;
                    // FONTSIGN is a character code. Convert.ToChar(65) gives A.
                    char _c = Convert.ToChar(FONTSIGN);
                    string _s = _c.ToString();
                    sb.AppendLine(_s);
                    sb.AppendLine("0");
                }
                // Encodes a row value from 0 to 31 as two characters: 1 or 0 for above 15 or not,
                // then a digit or letter for the remaining 0 to 15. For example, 27 becomes 11
                // with prefix 1, giving 1B, and 5 gives 05.
                string _s2 = "0";
                if (FONTROW > 15)
                {
                    FONTROW -= 16;
                    _s2 = "1";
                }

                if (FONTROW > 9)
                {
                    // Maps 10 to 15 onto letters. For 10, the sum 10 - 10 + 65 is 65, which is A.
                    FONTROW = FONTROW - 10 + Convert.ToInt32('A');
                    char _c = Convert.ToChar(FONTROW);
                    _s2 = _s2 + _c;
                }
                else
                {
                    string _s3 = FONTROW.ToString();
                    _s2 = _s2 + _s3;
                }
                sb.AppendLine(_s2);
            }

            StreamWriter SW = new StreamWriter(Filename, false);
            SW.WriteLine("g");
            SW.WriteLine("001");
            // The header assumes every record is 16 characters. With 3 characters the total is 23
            // + 48 = 71, written as 00071.
            int nrofchars = (nrofrecords * 16) + 23;
            SW.WriteLine(nrofchars.ToString().PadLeft(5, '0'));
            SW.WriteLine("A");
            SW.WriteLine("23");
            SW.WriteLine("16");
            SW.WriteLine(nrofrecords.ToString().PadLeft(3, '0'));
            SW.WriteLine("01");
            SW.WriteLine("00");
            SW.WriteLine("02");
            // The buffer is split on CRLF and copied to the file one piece at a time after the
            // header lines.
            string[] test = sb.ToString().Split(new string[] { "\r\n" }, StringSplitOptions.None);
            foreach (string v in test)
            {
                SW.WriteLine(v);
            }
            SW.Close();
        }

        /// <summary>
        /// Returns one row per card for this terminal, using today's date as formatted by
        /// DateToString. Six text columns are added and filled from a name query per employee. Rows
        /// with card -1 or longer than 15 characters are dropped, and the remaining cards are
        /// zero-padded to 15.
        /// </summary>
        private DataTable GetEmployeesInTerminal(Terminal T)
        {
            string cmd = SQL_strings.Synterm_Get_Cardnumbers;
            DateTime Today = DateTime.Now;
            string t = parent.DateToString(Today);
            cmd = cmd.Replace("%1", T.TermId);
            cmd = cmd.Replace("%2", t);
            DataTable dstab = parent.sql.get_data_singel_command(cmd);
            // Only Termtype "0" keeps rows with CHECKFINGER = 1. Other types lose those rows
            // before any name lookup.
            if (T.Termtype != "0")
            {
                DataRow[] canDelete = dstab.Select("CHECKFINGER = 1");
                for (int i = 0; i < canDelete.Length; i++)
                {
                    dstab.Rows.Remove(canDelete[i]);
                }
            }

            // Add columns in table
            DataColumn dc = new DataColumn("FIRSTNAME", typeof(string));
            dstab.Columns.Add(dc); 
            dc = new DataColumn("LASTNAME", typeof(string));
            dstab.Columns.Add(dc); 
            dc = new DataColumn("DISPNAME", typeof(string));
            dstab.Columns.Add(dc); 
            dc = new DataColumn("EMPID", typeof(string));
            dstab.Columns.Add(dc);
            dc = new DataColumn("BIRTHDATE", typeof(string));
            dstab.Columns.Add(dc);
            dc = new DataColumn("BALANCE", typeof(string));
            dstab.Columns.Add(dc); 
            

            // These values carry over between rows. The name query runs only when EMPNR changes,
            // and rows are visited sorted by EMPNR, so an employee with three cards is queried
            // once and all three rows get the same values.
            string FirstName = "";
            string LastName = "";
            string EmplId = "";
            string DispName = "";
            string OldEmplId = "";
            string Birthdate = "";
            string Balance = "0";
            // Select returns an array, so removing rows from the table inside this loop does not
            // disturb the iteration.
            foreach (DataRow r in dstab.Select("", "EMPNR ASC"))
            {
                string cardnumber = r["CARDNUMBER"].ToString();

                // A card number of -1 means the row is dropped.
                if (cardnumber == "-1")
                {
                    dstab.Rows.Remove(r);
                    continue;
                }

                if (cardnumber.Length > 15)
                {
                    dstab.Rows.Remove(r);
                    continue;
                }

                // Card numbers are left-padded to 15 digits, which is the key length of the card
                // tables. Longer numbers are removed from the table.
                if (cardnumber.Length < 15)
                {
                    r["CARDNUMBER"] = cardnumber.PadLeft(15, '0');
                }
                string t1 = r["EMPNR"].ToString() ;
                if (t1 != OldEmplId)
                {
                    OldEmplId = t1;
                    // An employee without a name row gets no other employee's values
                    FirstName = "";
                    LastName = "";
                    EmplId = "";
                    Birthdate = "";
                    Balance = "0";

                    // The name query needs the initial call before the execute call. Together they
                    // return the name rows for the current employee.
                    cmd = SQL_strings.Synterm_Get_EmplName;
                    cmd = cmd.Replace("%1", OldEmplId);
                    parent.sql.data_command_executue_proc_initial(cmd);
                    DataTable dt2 = parent.sql.data_command_execute_proc_execute();
                    // If several rows come back, the last one wins. If none come back, the values
                    // cleared above stay empty and Balance stays "0".
                    foreach (DataRow r2 in dt2.Select())
                    {
                        FirstName = r2["FIRSTNAME"].ToString();
                        LastName = r2["LASTNAME"].ToString();
                        EmplId = r2["ID"].ToString();
                        Birthdate = r2["Birthdate"].ToString();
                        if (Birthdate == null)
                        {
                            Birthdate = "2000-12-31";
                        }
                        else
                        {
                            // Any birth date text that is not exactly ten characters is replaced
                            // by the fixed fallback. That includes the empty text a null column
                            // gives.
                            if (Birthdate.Length != 10)
                            {
                                Birthdate = "2000-12-31";
                            }
                        }
                        Balance = r2["BALANCE"].ToString();
                    }
                }

                r["EMPID"] = EmplId;
                r["FIRSTNAME"] = FirstName;
                r["LASTNAME"] = LastName;
                r["BALANCE"] = Balance;

                // The display name is first name, space, last name, or just the last name when
                // there is no first name. If that is over 16 characters, the first name shrinks to
                // its initial plus ". ". A 9-letter first and last name give 19 characters,
                // shortened to 12 and then padded to 16. A name still too long is cut at 16 after
                // character replacement.
                DispName = "";
                if (FirstName.Length > 0)
                    DispName = FirstName + " " + LastName;
                else
                    DispName = LastName;
                if (DispName.Length > 16)
                {
                    if (FirstName.Length > 0)
                        DispName = FirstName.Substring(0, 1) + ". " + LastName;
                }
                DispName = FixReplacementChar(DispName);
                if (DispName.Length > 16) DispName = DispName.Substring(0, 16);
                if (DispName.Length < 16) DispName = DispName.PadRight(16, ' ');
                r["DISPNAME"] = DispName;
                r["BIRTHDATE"] = Birthdate;
            }
            return dstab;
        }

        private void Build_VLD02(Header H, string Filename, Terminal T, DataTable Empl)
        {
            // Writes the card numbers of rows with ENROLL = 1, sorted ascending; each is already
            // 15 characters from GetEmployeesInTerminal. If 23 + 15 per card would pass 99999, the
            // lowest card numbers are skipped. At most 6665 cards fit, since 23 + 6665 × 15 =
            // 99998.
            DataRow[] Names = Empl.Select("ENROLL = 1", "CARDNUMBER ASC");

            int start = 0;
            int numberofnames = Names.Length;
            int numberofbytes = 15;
            int nrofbytes = (numberofnames * numberofbytes) + 23;
            if (nrofbytes > 99999)
            {
                while (nrofbytes > 99999)
                {
                    start++;
                    numberofnames--;
                    nrofbytes -= numberofbytes;
                }
            }
            // Counts above 999 do not fit three digits, so the hundreds become one character
            // counted up from '0'. For 1234, i2 is 12, and '0' + 12 is '<'; i1 is 34, so it is
            // written as <34. The largest possible count here, 6665, becomes r65.
            string nrofrecs = "";
            if (numberofnames > 999)
            {
                int i1 = numberofnames % 100;
                int i2 = numberofnames / 100;
                int c = Convert.ToInt32('0'); c += i2;
                char c2 = Convert.ToChar(c);
                nrofrecs = c2.ToString() + i1.ToString().PadLeft(2, '0');
            }
            else
            {
                nrofrecs = numberofnames.ToString().PadLeft(3, '0');
            }

            StreamWriter SW = new StreamWriter(Filename, false);
            SW.WriteLine("d");
            SW.WriteLine("102");
            SW.WriteLine(nrofbytes.ToString().PadLeft(5, '0'));
            SW.WriteLine("A");
            SW.WriteLine("23");
            SW.WriteLine("15");
            SW.WriteLine(nrofrecs);
            // A key length of 15 matches the card number width.
            SW.WriteLine("15");
            SW.WriteLine("00");
            SW.WriteLine("03");

            for (int i = start; i < Names.Length; i++)
            {
                string cardnumber = Names[i]["CARDNUMBER"].ToString();
                SW.WriteLine(cardnumber);
            }
            SW.Close();
        }

        /// <summary>
        /// Writes one 35-character record per employee row. The record holds the 15-character card,
        /// the birth date and valid-to date as ddMMyy (6 each), and an 8-character enroll field.
        /// </summary>
        private void Build_JD002(Header H, string Filename, Terminal T, DataTable Emps)
        {
            int numberofnames = Emps.Rows.Count;
            int numberofbytes = 35;
            int nrofbytes = (numberofnames * numberofbytes) + 23;
            // If the total would pass 99999, rows are removed from the front of the shared table
            // in stored order, not card order. Those rows stay removed for Build_JD005. At most
            // 2856 records remain, since 23 + 2856 × 35 = 99983.
            if (nrofbytes > 99999)
            {
                // We have to cut away the first records
                while (nrofbytes > 99999)
                {
                    Emps.Rows.Remove(Emps.Rows[0]);
                    numberofnames--;
                    nrofbytes -= numberofbytes;
                }
            }
            string nrofrecs = "";
            if (numberofnames > 999)
            {
                int i1 = numberofnames % 100;
                int i2 = numberofnames / 100;
                int c = Convert.ToInt32('0'); c += i2;
                char c2 = Convert.ToChar(c);
                nrofrecs = c2.ToString() + i1.ToString().PadLeft(2, '0');
            }
            else
            {
                nrofrecs = numberofnames.ToString().PadLeft(3, '0');
            }

            StreamWriter SW = new StreamWriter(Filename, false);
            SW.WriteLine("d");
            SW.WriteLine("002");
            SW.WriteLine(nrofbytes.ToString().PadLeft(5, '0'));
            SW.WriteLine("A");
            SW.WriteLine("23");
            SW.WriteLine("35");
            SW.WriteLine(nrofrecs);
            SW.WriteLine("15");
            SW.WriteLine("00");
            SW.WriteLine("03");

            foreach (DataRow r in Emps.Select("", "CARDNUMBER ASC"))
            {
                StringBuilder sb = new StringBuilder();

                string cardnumber = r["CARDNUMBER"].ToString();
                cardnumber = cardnumber.PadLeft(15, '0');
                sb.Append(cardnumber);
                DateTime d = new DateTime(2000, 1, 1);
                // Convert.ToDateTime parses using the current culture. Text it cannot parse falls
                // back to a fixed date instead of stopping the file.
                try
                {
                    d = Convert.ToDateTime(r["BIRTHDATE"].ToString());
                }
                catch (Exception e)
                {
                    d = new DateTime(2000, 1, 1);
                }
                sb.Append(d.Date.Day.ToString().PadLeft(2, '0'));
                sb.Append(d.Date.Month.ToString().PadLeft(2, '0'));
                // The year is padded to four digits, and only its last two digits are kept.
                string year = d.Date.Year.ToString().PadLeft(4, '0');
                year = year.Substring(2, 2);
                sb.Append(year);
                d = new DateTime(2000, 1, 1);
                try
                {
                    d = Convert.ToDateTime(r["TODATE"].ToString());
                }
                catch (Exception e)
                {
                    d = new DateTime(2000, 1, 1);
                }
                sb.Append(d.Date.Day.ToString().PadLeft(2, '0'));
                sb.Append(d.Date.Month.ToString().PadLeft(2, '0'));
                year = d.Date.Year.ToString().PadLeft(4, '0');
                year = year.Substring(2, 2);
                sb.Append(year);

                // The last eight digits are written only for fingerprint terminals whose row has
                // CHECKFINGER 1, and only when the first seven digits are zeros. So
                // 000000012345678 writes 12345678, while 000000112345678 writes 00000000.
                string enroll = cardnumber.Substring(cardnumber.Length - 8);
                if (T.Finger && r["CHECKFINGER"].ToString() == "1")
                {
                    if(cardnumber == enroll.PadLeft(15, '0'))
                        sb.Append(enroll);
                    else
                        sb.Append("00000000");
                }
                else
                {
                    sb.Append("00000000");
                }

                SW.WriteLine(sb.ToString());
            }
            SW.Close();
        }

        /// <summary>
        /// Header-only table: total 00023, record size 32, no records and key length 10.
        /// </summary>
        private void Build_JD006(string Filename)
        {
            StreamWriter SW = new StreamWriter(Filename, false);
            SW.WriteLine("d");
            SW.WriteLine("006");
            SW.WriteLine("00023");
            SW.WriteLine("A");
            SW.WriteLine("23");
            SW.WriteLine("32");
            SW.WriteLine("000");
            SW.WriteLine("10");
            SW.WriteLine("00");
            SW.WriteLine("00");
            SW.Close();
        }

        /// <summary>
        /// Header-only table: total 00023, record size 18, no records and key length 2.
        /// </summary>
        private void Build_JD009(string Filename)
        {
            StreamWriter SW = new StreamWriter(Filename, false);
            SW.WriteLine("d");
            SW.WriteLine("009");
            SW.WriteLine("00023");
            SW.WriteLine("A");
            SW.WriteLine("23");
            SW.WriteLine("18");
            SW.WriteLine("000");
            SW.WriteLine("02");
            SW.WriteLine("00");
            SW.WriteLine("02");
            SW.Close();
        }

        /// <summary>
        /// Header-only table: total 00023, record size 20, no records and key length 4.
        /// </summary>
        private void Build_JD015(string Filename)
        {
            StreamWriter SW = new StreamWriter(Filename, false);
            SW.WriteLine("d");
            SW.WriteLine("015");
            SW.WriteLine("00023");
            SW.WriteLine("A");
            SW.WriteLine("23");
            SW.WriteLine("20");
            SW.WriteLine("000");
            SW.WriteLine("04");
            SW.WriteLine("00");
            SW.WriteLine("02");
            SW.Close();
        }

        private void Build_JD003(string Filename)
        {
            // Todate text line in reader "Period";
            string date = parent.DateToString(DateTime.Now);
            // Takes characters 8-9, 5-6 and 2-3 of DateToString's text. For a year-month-day
            // string with dashes, that gives day, month and two-digit year.
            string pDate = date.Substring(8, 2);
            pDate = pDate + date.Substring(5, 2);
            pDate = pDate + date.Substring(2, 2);
            // End Todate

            StreamWriter SW = new StreamWriter(Filename, false);
            SW.WriteLine("d");
            SW.WriteLine("003");
            // Seven fixed records, each with a 15-character key, a 16-character label and a
            // six-character date, make 37 characters each. The total 00282 is 23 + 7 × 37.
            SW.WriteLine("00282");
            SW.WriteLine("A");
            SW.WriteLine("23");
            SW.WriteLine("37");
            SW.WriteLine("007");
            SW.WriteLine("15");
            SW.WriteLine("00");
            SW.WriteLine("02");
            SW.WriteLine("999999999999990" + "Ange Jobb       " + pDate);
            SW.WriteLine("999999999999994" + "Balans          " + pDate);
            SW.WriteLine("999999999999995" + "Total OT        " + pDate);
            SW.WriteLine("999999999999996" + "Total M         " + pDate);
            SW.WriteLine("999999999999997" + "Total P         " + pDate);
            SW.WriteLine("999999999999998" + "Total D         " + pDate);
            SW.WriteLine("999999999999999" + "Per             " + pDate);
            SW.Close();
        }

        /// <summary>
        /// Builds records from the JD010 language rows: a four-character code line and a text line
        /// cut or padded to TEXTLENGTH. The header assumes 20 characters per record, so 3 rows give
        /// 23 + 60 = 83, written as 00083.
        /// </summary>
        private void Build_JD010(string Filename)
        {
            int numberofrec = 0;
            int size = 23;
            int recsize = 20;

            // Padding SYNELCODE to four characters inside the shared SynelLang first lets a text
            // column sort in numeric order: 7 becomes 0007 and sorts before 0012.
            foreach (DataRow r in SynelLang.Select("SYNELTABLE = 'JD010'"))
            {
                string sn = r["SYNELCODE"].ToString().PadLeft(4, '0'); ;
                r["SYNELCODE"] = sn;
            }

            StringBuilder sb = new StringBuilder();
            foreach (DataRow r in SynelLang.Select("SYNELTABLE = 'JD010'", "SYNELCODE ASC"))
            {
                string name = r["SYNELCODE"].ToString();
                // Convert.ToInt32 throws if TEXTLENGTH is null.
                int textlen = Convert.ToInt32(r["TEXTLENGTH"]);
                string t = r["TEXT"].ToString();
                t = FixReplacementChar(t);
                if (t.Length > textlen) t = t.Substring(0, textlen);
                if (t.Length < textlen) t = t.PadRight(textlen, ' ');
                sb.AppendLine(name);
                sb.AppendLine(t);

                numberofrec++;
                size += recsize;
            }

            StreamWriter SW = new StreamWriter(Filename, false);
            SW.WriteLine("d");
            SW.WriteLine("010");
            SW.WriteLine(size.ToString().PadLeft(5, '0'));
            SW.WriteLine("A");
            SW.WriteLine("23");
            SW.WriteLine(recsize.ToString().PadLeft(2, '0'));
            SW.WriteLine(numberofrec.ToString().PadLeft(3, '0'));
            SW.WriteLine("04");
            SW.WriteLine("00");
            SW.WriteLine("02");
            string[] test = sb.ToString().Split(new string[] { "\r\n" }, StringSplitOptions.None);
            foreach (string v in test)
            {
                SW.WriteLine(v);
            }
            SW.Close();
        }

        /// <summary>
        /// Writes one 55-character record per employee. Each record is the 15-character card, the
        /// 16-character display name, two six-character zero fields and two six-character balance
        /// fields.
        /// </summary>
        private void Build_JD005(Header H, string Filename, DataTable E)
        {
            int numberdatasets = E.Rows.Count;
            int recsize = 55;
            int nrofchars = 23 + (numberdatasets * recsize);
            // Rows are removed from index 0 of the table until the total fits in five digits.
            // These are the rows first in stored order, not the lowest cards.
            while (nrofchars > 99999)
            {
                E.Rows.RemoveAt(0);
                nrofchars -= recsize;
                numberdatasets--;
            }
            string nrofrecs = "";
            if (numberdatasets > 999)
            {
                int i1 = numberdatasets % 100;
                int i2 = numberdatasets / 100;
                int c = Convert.ToInt32('0'); c += i2;
                char c2 = Convert.ToChar(c);
                nrofrecs = c2.ToString() + i1.ToString().PadLeft(2, '0');
            }
            else
            {
                nrofrecs = numberdatasets.ToString().PadLeft(3, '0');
            }

            StreamWriter SW = new StreamWriter(Filename, false);
            SW.WriteLine("d");
            SW.WriteLine("005");
            SW.WriteLine(nrofchars.ToString().PadLeft(5, '0'));
            SW.WriteLine("A");
            SW.WriteLine("23");
            SW.WriteLine(recsize.ToString().PadLeft(2, '0'));
            SW.WriteLine(nrofrecs);
            SW.WriteLine("15");
            SW.WriteLine("00");
            SW.WriteLine("02");

            foreach (DataRow r in E.Select("", "CARDNUMBER ASC"))
            {
                string key = r["CARDNUMBER"].ToString();
                string name = r["DISPNAME"].ToString();
                string balance = r["BALANCE"].ToString();
                Int32 balanceint = 0;
                // BALANCE is read as whole minutes. Text that fails to parse counts as 0 and gives
                // P00000.
                Int32.TryParse(balance, out balanceint);
                string bstring = "P";
                // The sign becomes P or M, and the size is capped at 59999 so the hours fit three
                // digits. For -135 the sign is M with 2 hours and 15 minutes, giving M00215. The
                // second field swaps the sign for 0, giving 000215.
                if (balanceint < 0)
                {
                    bstring = "M";
                    balanceint = -balanceint;
                }
                if (balanceint >= 60000)
                {
                    balanceint = 59999;
                }
                Int32 hours = balanceint / 60;
                Int32 minutes = balanceint % 60;
                bstring = bstring + hours.ToString().PadLeft(3, '0');
                bstring = bstring + minutes.ToString().PadLeft(2, '0');
                string ot = "0" + bstring.Substring(1);

                SW.WriteLine(key);
                SW.WriteLine(name);
                SW.WriteLine("000000");
                SW.WriteLine("000000");
                SW.WriteLine(bstring);
                SW.WriteLine(ot);
            }
            SW.Close();
        }

        /// <summary>
        /// Header-only table: total 00023, record size 55, no records and key length 15.
        /// </summary>
        private void Build_JD011(string Filename)
        {
            StreamWriter SW = new StreamWriter(Filename, false);
            SW.WriteLine("d");
            SW.WriteLine("011");
            SW.WriteLine("00023");
            SW.WriteLine("A");
            SW.WriteLine("23");
            SW.WriteLine("55");
            SW.WriteLine("000");
            SW.WriteLine("15");
            SW.WriteLine("00");
            SW.WriteLine("02");
            SW.Close();
        }

        /// <summary>
        /// Lists in-codes as 26-character records. The code is padded left to two characters and
        /// right to ten with zeros (7 becomes 0700000000), followed by a 16-character name.
        /// </summary>
        private void Build_VL101(string Filename)
        {
            string cmd = SQL_strings.Synterm_Get_Incodes;
            DataTable dstab = parent.sql.get_data_singel_command(cmd);
            int numberdatasets = dstab.Rows.Count;
            int recordsize = 26;
            int nrofchars = 23 + (numberdatasets * recordsize);

            StreamWriter SW = new StreamWriter(Filename, false);
            SW.WriteLine("V");
            SW.WriteLine("101");
            SW.WriteLine(nrofchars.ToString().PadLeft(5, '0'));
            SW.WriteLine("A");
            SW.WriteLine("23");
            SW.WriteLine(recordsize.ToString().PadLeft(2, '0'));
            SW.WriteLine(numberdatasets.ToString().PadLeft(3, '0'));
            SW.WriteLine("02");
            SW.WriteLine("00");
            SW.WriteLine("02");

            foreach (DataRow r in dstab.Select("", "CODE ASC"))
            {
                string id = r["CODE"].ToString();
                id = id.PadLeft(2, '0');
                id = id.PadRight(10, '0');
                string name = r["NAME"].ToString();
                name = FixReplacementChar(name);
                if (name.Length > 16) name = name.Substring(0, 16);
                if (name.Length < 16) name = name.PadRight(16, ' ');
                SW.WriteLine(id + name);
            }
            SW.Close();
        }

        /// <summary>
        /// Same layout as Build_VL101, using the out-code query and table id 102.
        /// </summary>
        private void Build_VL102(string Filename)
        {
            string cmd = SQL_strings.Synterm_Get_Outcodes;
            DataTable dstab = parent.sql.get_data_singel_command(cmd);
            int numberdatasets = dstab.Rows.Count;
            int recordsize = 26;
            int nrofchars = 23 + (numberdatasets * recordsize);

            StreamWriter SW = new StreamWriter(Filename, false);
            SW.WriteLine("V");
            SW.WriteLine("102");
            SW.WriteLine(nrofchars.ToString().PadLeft(5, '0'));
            SW.WriteLine("A");
            SW.WriteLine("23");
            SW.WriteLine(recordsize.ToString().PadLeft(2, '0'));
            SW.WriteLine(numberdatasets.ToString().PadLeft(3, '0'));
            SW.WriteLine("02");
            SW.WriteLine("00");
            SW.WriteLine("02");

            foreach (DataRow r in dstab.Select("", "CODE ASC"))
            {
                string id = r["CODE"].ToString();
                id = id.PadLeft(2, '0');
                id = id.PadRight(10, '0');
                string name = r["NAME"].ToString();
                name = FixReplacementChar(name);
                if (name.Length > 16) name = name.Substring(0, 16);
                if (name.Length < 16) name = name.PadRight(16, ' ');
                SW.WriteLine(id + name);
            }
            SW.Close();
        }

        /// <summary>
        /// Keeps only rows with ABSENCE = 0, sorted by ID. Ids are padded left to four and right to
        /// ten with zeros, so 12 becomes 0012000000.
        /// </summary>
        private void Build_VL103(string Filename)
        {
            string cmd = SQL_strings.Synterm_Get_TCLS;
            DataTable dstab = parent.sql.get_data_singel_command(cmd);
            DataRow[] notabsence = dstab.Select("ABSENCE = 0", "ID ASC");

            int numberdatasets = notabsence.Length;
            int recordsize = 26;
            int nrofchars = 23 + (numberdatasets * recordsize);
            StreamWriter SW = new StreamWriter(Filename, false);
            SW.WriteLine("V");
            SW.WriteLine("103");
            SW.WriteLine(nrofchars.ToString().PadLeft(5, '0'));
            SW.WriteLine("A");
            SW.WriteLine("23");
            SW.WriteLine(recordsize.ToString().PadLeft(2, '0'));
            SW.WriteLine(numberdatasets.ToString().PadLeft(3, '0'));
            SW.WriteLine("04");
            SW.WriteLine("00");
            SW.WriteLine("02");

            foreach (DataRow r in notabsence)
            {
                string id = r["ID"].ToString();
                id = id.PadLeft(4, '0');
                id = id.PadRight(10, '0');
                string name = r["NAME"].ToString();
                name = FixReplacementChar(name);
                if (name.Length > 16) name = name.Substring(0, 16);
                if (name.Length < 16) name = name.PadRight(16, ' ');
                SW.WriteLine(id + name);
            }
            SW.Close();
        }

        /// <summary>
        /// Same query and layout as Build_VL103, but writes every row whatever its ABSENCE value.
        /// </summary>
        private void Build_VL104(string Filename)
        {
            string cmd = SQL_strings.Synterm_Get_TCLS;
            DataTable dstab = parent.sql.get_data_singel_command(cmd);
            DataRow[] onlyNotAbsence = dstab.Select("", "ID ASC");

            int numberdatasets = onlyNotAbsence.Length;
            int recordsize = 26;
            int nrofchars = 23 + (numberdatasets * recordsize);

            StreamWriter SW = new StreamWriter(Filename, false);
            SW.WriteLine("V");
            SW.WriteLine("104");
            SW.WriteLine(nrofchars.ToString().PadLeft(5, '0'));
            SW.WriteLine("A");
            SW.WriteLine("23");
            SW.WriteLine(recordsize.ToString().PadLeft(2, '0'));
            SW.WriteLine(numberdatasets.ToString().PadLeft(3, '0'));
            SW.WriteLine("04");
            SW.WriteLine("00");
            SW.WriteLine("02");

            foreach (DataRow r in onlyNotAbsence)
            {
                string id = r["ID"].ToString();
                id = id.PadLeft(4, '0');
                id = id.PadRight(10, '0');
                string name = r["NAME"].ToString();
                name = FixReplacementChar(name);
                if (name.Length > 16) name = name.Substring(0, 16);
                if (name.Length < 16) name = name.PadRight(16, ' ');
                SW.WriteLine(id + name);
            }
            SW.Close();
        }

        /// <summary>
        /// Each record is the IDNR padded to ten digits plus a 16-character name. If the total
        /// would pass 99999, the lowest IDNR rows are skipped. At most 3845 rows fit, since 23 +
        /// 3845 × 26 = 99993.
        /// </summary>
        private void Build_VL105(string Filename)
        {
            string cmd = SQL_strings.Synterm_Get_CC;
            DataTable dstab = parent.sql.get_data_singel_command(cmd);
            DataRow[] onlyNotAbsence = dstab.Select("", "IDNR ASC");

            int numberdatasets = onlyNotAbsence.Length;
            int recordsize = 26;
            int nrofchars = 23 + (numberdatasets * recordsize);
            int start = 0;
            // fix datasize
            while (nrofchars > 99999)
            {
                start++;
                nrofchars -= recordsize;
                numberdatasets--;
            }
            string nrsize = numberdatasets.ToString().PadLeft(3, '0');
            // Counts above 999 use the same one-character hundreds encoding as Build_VLD02, so
            // 3845 becomes V45.
            if (numberdatasets > 999)
            {
                int i1 = numberdatasets % 100;
                int i2 = numberdatasets / 100;
                int c = Convert.ToInt32('0'); c += i2;
                char c2 = Convert.ToChar(c);
                nrsize = c2.ToString() + i1.ToString().PadLeft(2, '0');
            }

            StreamWriter SW = new StreamWriter(Filename, false);
            SW.WriteLine("V");
            SW.WriteLine("105");
            SW.WriteLine(nrofchars.ToString().PadLeft(5, '0'));
            SW.WriteLine("A");
            SW.WriteLine("23");
            SW.WriteLine(recordsize.ToString().PadLeft(2, '0'));
            SW.WriteLine(nrsize);
            SW.WriteLine("10");
            SW.WriteLine("00");
            SW.WriteLine("02");            

            // The rows skipped from start (the lowest ids) are not written.
            for (int i = start; i < onlyNotAbsence.Length; i++)
            {
                DataRow r = onlyNotAbsence[i];
                string id = r["IDNR"].ToString();
                id = id.PadLeft(10, '0');
                string name = r["COSTCENTER_NAME"].ToString();
                name = FixReplacementChar(name);
                if (name.Length > 16) name = name.Substring(0, 16);
                if (name.Length < 16) name = name.PadRight(16, ' ');
                SW.WriteLine(id + name);
            }
            SW.Close();
        }

        /// <summary>
        /// Same as Build_VL105, using the project query, table id 106 and PROJECT_NAME.
        /// </summary>
        private void Build_VL106(string Filename)
        {
            string cmd = SQL_strings.Synterm_Get_PROJ;
            DataTable dstab = parent.sql.get_data_singel_command(cmd);
            DataRow[] onlyNotAbsence = dstab.Select("", "IDNR ASC");



            int numberdatasets = onlyNotAbsence.Length;
            int recordsize = 26;
            int nrofchars = 23 + (numberdatasets * recordsize);
            int start = 0;
            // fix datasize
            while (nrofchars > 99999)
            {
                start++;
                nrofchars -= recordsize;
                numberdatasets--;
            }
            string nrsize = numberdatasets.ToString().PadLeft(3, '0');
            if (numberdatasets > 999)
            {
                int i1 = numberdatasets % 100;
                int i2 = numberdatasets / 100;
                int c = Convert.ToInt32('0'); c += i2;
                char c2 = Convert.ToChar(c);
                nrsize = c2.ToString() + i1.ToString().PadLeft(2, '0');
            }

            StreamWriter SW = new StreamWriter(Filename, false);
            SW.WriteLine("V");
            SW.WriteLine("106");
            SW.WriteLine(nrofchars.ToString().PadLeft(5, '0'));
            SW.WriteLine("A");
            SW.WriteLine("23");
            SW.WriteLine(recordsize.ToString().PadLeft(2, '0'));
            SW.WriteLine(nrsize);
            SW.WriteLine("10");
            SW.WriteLine("00");
            SW.WriteLine("02");

            // The rows skipped from start (the lowest ids) are not written.
            for (int i = start; i < onlyNotAbsence.Length; i++)
            {
                DataRow r = onlyNotAbsence[i];
                string id = r["IDNR"].ToString();
                id = id.PadLeft(10, '0');
                string name = r["PROJECT_NAME"].ToString();
                name = FixReplacementChar(name);
                if (name.Length > 16) name = name.Substring(0, 16);
                if (name.Length < 16) name = name.PadRight(16, ' ');
                SW.WriteLine(id + name);
            }
            SW.Close();
        }      

        /// <summary>
        /// Counts every non-newline body character on top of the 23-character header, and counts
        /// each line break as a record. The record size is the length of the first line without its
        /// CR, unless a record count is passed. Then the size becomes body characters divided by
        /// that count.
        /// </summary>
        private void WriteFile(Header H, StringBuilder Data, string Filename, int nr_of_rec)
        {
            int numberofnames = 0;
            int nrofchars = 23;

            int Recordsize = 0;
            for (int i = 0; i < Data.Length; i++)
            {
                if (Data[i] != '\n' && Data[i] != '\r')
                {
                    nrofchars++;
                }
                if (Data[i] == '\n')
                {
                    // At the first \n, index i minus one skips the preceding \r. For "0001ABC\r\n"
                    // the \n is at index 8, so the size is 7.
                    if (numberofnames == 0)
                        Recordsize = i - 1;
                    numberofnames++;
                }
            }
            H.NrofCharacters = nrofchars;
            H.Recordsize = Recordsize;
            if (nr_of_rec == 0)
            {
                H.NrOfRecordsInTable = numberofnames;
            }
            else
            {
                // With 5 records and 90 body characters the size becomes 18. Integer division
                // drops any remainder.
                H.NrOfRecordsInTable = nr_of_rec;
                // We have to calculate the record size!
                H.Recordsize = (nrofchars - 23) / nr_of_rec;
            }

            StreamWriter SW = new StreamWriter(Filename, false);
            SW.WriteLine(H.type);
            SW.WriteLine(H.TableId);
            string nrofcharswrite = H.NrofCharacters.ToString().PadLeft(5, '0');
            SW.WriteLine(nrofcharswrite);
            SW.WriteLine(H.Version);
            SW.WriteLine(H.Headersize);
            SW.WriteLine(H.Recordsize.ToString().PadLeft(2, '0'));
            string nrofrecwrite = H.NrOfRecordsInTable.ToString().PadLeft(3, '0');
            // For more than 999 records, the first two digits of the count become one character
            // counted up from '0'. For 1234, "12" becomes '<', followed by 34, giving <34.
            if (H.NrOfRecordsInTable > 999)
            {
                string s = nrofrecwrite.Substring(0, 2);
                char c = Convert.ToChar(Convert.ToInt32('0') + Convert.ToInt32(s));
                int i = H.NrOfRecordsInTable % 100;
              nrofrecwrite = c.ToString() + i.ToString().PadLeft(2, '0');
            }
            SW.WriteLine(nrofrecwrite.ToString());
            SW.WriteLine(H.keylength.ToString().PadLeft(2, '0'));
            SW.WriteLine(H.keyoffset);
            SW.WriteLine(H.format);
            SW.WriteLine(Data.ToString());
            SW.Close();
        }

        /// <summary>
        /// Applies each substitution from rows with FIELDNR = 2: the first character of SYNELCODE
        /// is replaced everywhere by the first character of SYNELTABLE. An empty SYNELTABLE deletes
        /// that character instead. Then every character above code 127 and every underscore becomes
        /// a space, which leaves the length unchanged.
        /// </summary>
        private string FixReplacementChar(string inp)
        {
            foreach (DataRow dr in SynelLang.Select("FIELDNR = 2"))
            {
                string code = dr["SYNELCODE"].ToString();
                if (code.Length > 1)
                    code = code.Substring(0, 1);
                string text = dr["SYNELTABLE"].ToString();
                if (text.Length > 0)
                    text = text.Substring(0, 1);
                inp = inp.Replace(code, text);
            }

            // Remove chars not in ASCII 7
            foreach (char c in inp)
            {
                // The loop walks the string as it was before this loop. Each Replace swaps every
                // copy of that character at once, so later repeats of it change nothing more.
                Int32 i = Convert.ToInt32(c);
                if (i > 127)
                    inp = inp.Replace(c, ' ');
                if (c == '_')
                    inp = inp.Replace(c, ' ');
            }
            return inp;
        }
    }
}
