/*
 * Drives the program's instruction run through Harness. Each test starts a Form1, seeds terminal
 * and lookup tables with Sql, queues SYNELINSTR rows with Instruction(id, instruction number, ...)
 * and calls RunInstructions. It then checks the database, the files written for the terminal and
 * the log. Log entries are expected as instruction number, result code and detail joined by
 * colons, such as 0:3: after a fetch. The punch tests build terminal buffer lines with Record and
 * Group. Fetch writes them to terminal 1's buffer.txt and queues instruction 0, so each test's
 * table inserts come before its Fetch call.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;
using static Eltavik.Tests.Harness;

namespace Eltavik.Tests
{
    public class InstructionTests
    {
        /// <summary>
        /// Today as ddMMyy, so every record built here is dated today; a rejected group's PU_ERR
        /// row also begins with it.
        /// </summary>
        static readonly string Stamp = DateTime.Today.ToString("ddMMyy");

        /// <summary>
        /// Builds one fixed-width punch group: A, a three-digit code, an hhmm time, the card
        /// left-padded with zeros to 15 and ten info digits. Group("201", "0830", "12345") gives
        /// A2010830, then 000000000012345, then 0000000000, 33 characters in all.
        /// </summary>
        static string Group(string code, string time, string card, string info = "0000000000")
        {
            return "A" + code + time + card.PadLeft(15, '0') + info;
        }

        /// <summary>
        /// A terminal record of today with its punch groups
        /// </summary>
        static string Record(params string[] groups)
        {
            // The groups are joined with no separator, so one record can carry several punches.
            return "00000001" + Stamp + string.Concat(groups);
        }

        /// <summary>
        /// Puts the records into terminal 1's buffer and fetches them
        /// </summary>
        static void Fetch(Form1 form, params string[] records)
        {
            // The folder is created first because WriteAllLines does not create missing
            // directories; the queued instruction 0 then reads the buffer during RunInstructions.
            Directory.CreateDirectory(Path.Combine(Folder, "Terminal1"));
            File.WriteAllLines(TerminalFile("buffer.txt"), records);
            Instruction(1, 0);
            RunInstructions(form);
        }

        static string[] PhLines()
        {
            // Today's collect file with extension .001; the fetch tests count its lines and the
            // asterisk-marked ones among them.
            return File.ReadAllLines(Path.Combine(Folder, "Collect", "ph" + DateTime.Today.ToString("yyyyMMdd") + ".001"));
        }

        static string[] Punches()
        {
            // Each punch becomes type/code, sorted ordinally so insert order does not matter;
            // character-by-character comparison puts 20/420 before 21/0 and 3/7 after both.
            return Sql("select P_TYPE, P_CODE from CLOCK_PUNCHES").Rows.Cast<DataRow>()
                .Select(r => r[0] + "/" + r[1]).OrderBy(s => s, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void DueInstructionsRunThenGoOrMoveOn()
        {
            using (Form1 form = Start())
            {
                Terminal();
                Sql("insert into SYNELTERMINALS (IDREF, ACTIVETERM, STATIONID) values (2, 2, 2)");
                string threeDaysAgo = DateTime.Today.AddDays(-3).ToString("yyyy-MM-dd");
                string tomorrow = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
                // Instruction 1 has no repeat; 2 has intervall 1 and period 3600; 3 is dated three
                // days back with time 100, intervall 2 and period 2; 4 has intervall 3 and time
                // 200; 5 is dated tomorrow; 6 belongs to terminal 2.
                Instruction(1, 5);
                Instruction(2, 5, intervall: 1, period: 3600);
                Instruction(3, 5, date: threeDaysAgo, time: 100, intervall: 2, period: 2);
                Instruction(4, 5, time: 200, intervall: 3);
                Instruction(5, 5, date: tomorrow);
                Instruction(6, 5, term: 2);
                RunInstructions(form);

                DataRow[] rows = Sql("select * from SYNELINSTR order by INSTR_ID").Select();
                // Only instruction 1 is gone, since it ran and has no repeat.
                Assert.Equal(new[] { 2, 3, 4, 5, 6 }, rows.Select(r => (int)r["INSTR_ID"]));
                // The next run is P_DATE plus P_TIME seconds. For 2 it is expected about 3600
                // seconds from now, with slack below for the test's own run time.
                DateTime next = ((DateTime)rows[0]["P_DATE"]).AddSeconds((int)rows[0]["P_TIME"]);
                Assert.InRange(next, DateTime.Now.AddSeconds(3590), DateTime.Now.AddSeconds(3601));
                // For 3 the date moves from three days ago to tomorrow, -3 + 2 + 2 = +1, and time
                // 100 is kept.
                Assert.Equal(DateTime.Today.AddDays(1), rows[1]["P_DATE"]);
                Assert.Equal(100, rows[1]["P_TIME"]);
                // For 4 the date moves one month ahead, keeping time 200.
                Assert.Equal(DateTime.Today.AddMonths(1), rows[2]["P_DATE"]);
                Assert.Equal(200, rows[2]["P_TIME"]);
                // 5 keeps tomorrow's date and 6 keeps today's date, so neither has run.
                Assert.Equal(DateTime.Today.AddDays(1), rows[3]["P_DATE"]);
                Assert.Equal(DateTime.Today, rows[4]["P_DATE"]);
                // Four 5:0: entries, one each for instructions 1 to 4.
                Assert.Equal(4, Log().Count(l => l.StartsWith("5:0:")));
            }
        }

        [Fact]
        public void FetchTakesThePunchesIntoTheDatabase()
        {
            using (Form1 form = Start())
            {
                Terminal();
                // With this row, the stored punch for code 201 is expected to get P_TYPE 1 and
                // P_CODE 3.
                Sql("insert into TERMINALFUNK values (3, 1, 0, 'Ind')");
                // Three records: a 201 punch, a 999 group that is expected to be rejected, and a
                // 235 group whose info 0000000042 carries employee 42 for card 777.
                Fetch(form, Record(Group("201", "0830", "12345")), Record(Group("999", "0900", "12345")),
                    Record(Group("235", "0915", "777", "0000000042")));

                DataRow punch = Sql("select * from CLOCK_PUNCHES").Rows.Cast<DataRow>().Single();
                // P_TIME 510 is 08:30 in minutes, 8 * 60 + 30.
                Assert.Equal(new object[] { "12345", DateTime.Today, 510, 1, 3, 1 },
                    new[] { punch["BADGENUMBER"], punch["P_DATE"], punch["P_TIME"], punch["P_TYPE"], punch["P_CODE"], punch["TERMID"] });
                // The rejected group is kept in PU_ERR as today's stamp followed by the raw group.
                Assert.Equal(Stamp + Group("999", "0900", "12345"), Sql("select ERR from PU_ERR").Rows[0][0]);
                // Collect lines follow record order, and only the second record, the rejected one,
                // starts with an asterisk.
                Assert.Equal(new[] { false, true, false }, PhLines().Select(l => l.StartsWith("*")));
                DataRow card = Sql("select * from CARDNUMBERS").Rows.Cast<DataRow>().Single();
                // The 235 group creates a card row for employee 42, valid from today to seven days
                // later; the hash is compared as a fixed value.
                Assert.Equal(new object[] { 42, "777", 1, DateTime.Today, DateTime.Today.AddDays(7), "f1c1592588411002af340cbaedd6fc33" },
                    new[] { card["EMPNR"], card["CARDNUMBER"], card["TERMINALID"], card["FROMDATE"], card["TODATE"], card["CARDHASH"] });
                Assert.Equal(new[] { "0:3:" }, Log());
                // After the fetch, the buffer file is left empty.
                Assert.Equal("", File.ReadAllText(TerminalFile("buffer.txt")));
            }
        }

        [Fact]
        public void PunchCodes()
        {
            using (Form1 form = Start())
            {
                Terminal();
                // Lookup rows that the info digits resolve through: TERMINALFUNK numbers 5, 1, 2
                // and 6, cost centre 42 and project 7.
                Sql("insert into TERMINALFUNK values (12, 5, 0, 'Ind 5')");
                Sql("insert into TERMINALFUNK values (11, 1, 0, 'Ind')");
                Sql("insert into TERMINALFUNK values (21, 2, 1, 'Ud')");
                Sql("insert into TERMINALFUNK values (22, 6, 1, 'Ud 6')");
                Sql("insert into COSTCENTRE values (42, 420, 'Lager', 1)");
                Sql("insert into PROJECT values (7, 70, 'Bro', 1)");
                // Valid groups are mixed with ones expected to be rejected, among them time 2561,
                // time 08x0 and a last record dated 320199, day 32.
                Fetch(form,
                    Record(Group("201", "0830", "1"), Group("204", "0830", "1", "0500000000"), Group("205", "0830", "1", "0042000000")),
                    Record(Group("207", "0830", "1", "0007000000"), Group("202", "0830", "1"), Group("203", "0830", "1", "0600000000"),
                        Group("201", "0830", "99")),
                    Record(Group("206", "0830", "1", "0042000000"), Group("208", "0830", "1", "0007000000"), Group("210", "0830", "1", "0000000042")),
                    Record(Group("220", "0830", "1"), Group("211", "0830", "1", "0000000007"), Group("221", "0830", "1")),
                    Record(Group("298", "0830", "1"), Group("299", "0830", "1"), Group("233", "0830", "1")),
                    Record(Group("236", "0830", "1"), Group("204", "0830", "1", "0900000000"), Group("201", "2561", "1")),
                    Record(Group("201", "08x0", "1")),
                    Record(Group("204", "0830", "1", "0000000000"), Group("203", "0830", "1", "0000000000"), Group("210", "0830", "1")),
                    Record(Group("211", "0830", "1")),
                    "00000001320199" + Group("201", "0830", "1"));

                // Twelve stored punches. For example, plain 201 becomes 1/11 through the
                // TERMINALFUNK row numbered 1, and 204 with info 05 becomes 1/12 through the row
                // numbered 5.
                Assert.Equal(new[] { "1/11", "1/12", "2/21", "2/22", "20/420", "21/0", "3/7", "30/70", "31/0", "4/42", "5/42", "6/7" }, Punches());
                // Eight rejections, each expected once in PU_ERR and once as an asterisk line
                // among the 24 collect lines.
                Assert.Equal(8L, Sql("select count(*) from PU_ERR").Rows[0][0]);
                Assert.Equal(24, PhLines().Length);
                Assert.Equal(8, PhLines().Count(l => l.StartsWith("*")));
                Assert.Equal(new[] { "0:3:" }, Log());
            }
        }

        [Fact]
        public void ATerminalThatCantBeOpened()
        {
            using (Form1 form = Start())
            {
                // With commedium 0 the terminal cannot be opened, so the fetch is logged with
                // result 4 and nothing else runs.
                Terminal(commedium: 0);
                Instruction(1, 0);
                RunInstructions(form);
                Assert.Equal(new[] { "0:4:" }, Log());
            }
        }

        /// <summary>
        /// Seeds what a full program run needs for terminal 1: button setting 0x3F0, three
        /// SYNELCODE files holding bytes 1, 2, 3, a SYNELLANG row and a SYNELFONTS row.
        /// </summary>
        static void TerminalTables()
        {
            Terminal(buttons: 0x3F0);
            foreach (string file in new[] { "JL785", "JR785", "ML785" })
            {
                Sql("insert into SYNELCODE values (@p0, @p1)", file, new byte[] { 1, 2, 3 });
            }
            Sql("insert into SYNELLANG values (1, 'VLD10520', '1', 'Fravær', 16, 1)");
            Sql("insert into SYNELFONTS values (1, 65, 0, 9)");
        }

        [Fact]
        public void ProgramTerminalSendsEveryTable()
        {
            using (Form1 form = Start())
            {
                TerminalTables();
                Instruction(1, 1);
                RunInstructions(form);
                // Each table name gets 001 and .RDY appended for terminal 1.
                foreach (string table in "FT785 JD001 JD004 JL785 JR785 ML785 VLD105 VLD997 PR001 TP001 VLD02 JD002 JD006 JD009 JD015 JD010 JD003 JD005 JD011 VL101 VL102 VL103 VL104 VL105 VL106".Split(' '))
                {
                    Assert.True(File.Exists(TerminalFile(table + "001.RDY")), table);
                }
                // Code files are written byte for byte from SYNELCODE.
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(TerminalFile("JL785001.RDY")));
                Assert.Equal(new[] { "1:0:" }, Log());
            }
        }

        [Fact]
        public void AMissingTableIsTriedThreeTimes()
        {
            using (Form1 form = Start())
            {
                TerminalTables();
                Sql("delete from SYNELCODE where FILENAME = 'JL785'");
                Instruction(1, 1);
                RunInstructions(form);
                // The missing JL785 is logged with result 6 and its name three times. JR785, which
                // comes after it, is never written, so the run stops there.
                Assert.Equal(new[] { "1:6:JL785", "1:6:JL785", "1:6:JL785" }, Log());
                Assert.False(File.Exists(TerminalFile("JR785001.RDY")));
            }
        }

        [Fact]
        public void ProgramEmployeesSendsTheCardTables()
        {
            using (Form1 form = Start())
            {
                Terminal();
                Sql("insert into EMP values (42, 'Anna', 'Berg', '1980-05-17', -125)");
                // A card valid from today to 2030-01-31, with CHECKFINGER 0, ENROLL 1 and terminal
                // 9999.
                Sql("insert into CARDNUMBERS (EMPNR, CARDNUMBER, FROMDATE, TODATE, CHECKFINGER, ENROLL, TERMINALID) values (42, '12345', @p0, '2030-01-31', 0, 1, 9999)", Today);
                Instruction(1, 2);
                RunInstructions(form);
                // The card number is left-padded to 15.
                Assert.Contains("000000000012345", File.ReadAllLines(TerminalFile("vld02001.rdy")));
                // Padded card, birth date 1980-05-17 as 170580, end date 2030-01-31 as 310130,
                // then eight zeros because CHECKFINGER is 0.
                Assert.Contains("00000000001234517058031013000000000", File.ReadAllLines(TerminalFile("jd002001.rdy")));
                string[] jd005 = File.ReadAllLines(TerminalFile("JD005001.rdy"));
                // The name is padded to 16; balance -125 appears as M00205.
                Assert.Contains("Anna Berg       ", jd005);
                Assert.Contains("M00205", jd005);
                Assert.True(File.Exists(TerminalFile("JD003001.rdy")));
                Assert.Equal(new[] { "2:0:" }, Log());
            }
        }

        [Theory]
        [InlineData(3, "COSTCENTRE", "VL105001.rdy", "0000000042Lager           ")]
        [InlineData(4, "PROJECT", "VL106001.rdy", "0000000042Bro             ")]
        public void ProgramCostCentresAndProjectsSendsTheVisibleOnes(int instrnr, string table, string file, string record)
        {
            using (Form1 form = Start())
            {
                Terminal();
                // The visible row (last column 1) takes its text from the expected record; the row
                // with 0 must not be sent.
                Sql("insert into " + table + " values (42, 420, @p0, 1)", record.Substring(10).Trim());
                Sql("insert into " + table + " values (43, 430, 'Skjult', 0)");
                Instruction(1, instrnr);
                RunInstructions(form);
                string[] lines = File.ReadAllLines(TerminalFile(file));
                Assert.Equal(record, lines.Last());
                Assert.Equal("001", lines[6]);
                Assert.Equal(new[] { instrnr + ":0:" }, Log());
            }
        }

        [Fact]
        public void ProgramInOutSendsTheCodes()
        {
            using (Form1 form = Start())
            {
                Terminal();
                Sql("insert into TERMINALFUNK values (11, 1, 0, 'Ind')");
                Sql("insert into TERMINALFUNK values (21, 2, 1, 'Ud')");
                // TCLS rows 25 and 26 differ in the third column. VL103 is expected to hold only
                // 26, whose value there is 0, while VL104 holds both.
                Sql("insert into TCLS values (25, 'Syg', 1, 1)");
                Sql("insert into TCLS values (26, 'Kursus', 0, 1)");
                Instruction(1, 6);
                RunInstructions(form);
                // TERMINALFUNK number 1 becomes 01 followed by eight zeros, with the text padded
                // to 16.
                Assert.Equal("0100000000Ind             ", File.ReadAllLines(TerminalFile("VL101001.rdy")).Last());
                Assert.Equal("0200000000Ud              ", File.ReadAllLines(TerminalFile("VL102001.rdy")).Last());
                Assert.Equal("0026000000Kursus          ", File.ReadAllLines(TerminalFile("VL103001.rdy")).Last());
                // Skip(10) passes the ten header lines.
                Assert.Equal(new[] { "0025000000Syg             ", "0026000000Kursus          " }, File.ReadAllLines(TerminalFile("VL104001.rdy")).Skip(10));
                Assert.Equal(new[] { "6:0:" }, Log());
            }
        }

        [Fact]
        public void SetTimeGivesTheTerminalTheServersClock()
        {
            using (Form1 form = Start())
            {
                Terminal();
                Instruction(1, 5);
                RunInstructions(form);
                string clock = File.ReadAllText(TerminalFile("clock.txt"));
                // The log entry repeats Today and then the clock text after its 10-character date,
                // leading space included.
                Assert.Matches("^" + DateTime.Today.ToString("dd/MM/yyyy") + @" \d\d:\d\d:\d\d$", clock);
                Assert.Equal(new[] { "5:0:" + Today + clock.Substring(10) }, Log());
            }
        }

        [Fact]
        public void ProgramTemplatesSendsThoseOfTheValidCards()
        {
            using (Form1 form = Start())
            {
                Terminal();
                Sql("insert into CARDNUMBERS (EMPNR, CARDNUMBER, FROMDATE, TODATE, TERMINALID) values (42, '12345', @p0, @p0, 1)", Today);
                // Card 12345 is valid only today; card 999 ended in 2000.
                Sql("insert into CARDNUMBERS (EMPNR, CARDNUMBER, FROMDATE, TODATE, TERMINALID) values (43, '999', '2000-01-01', '2000-12-31', 1)");
                Sql("insert into FPTEMPLATES values ('12345', 2, 'BBBB')");
                Sql("insert into FPTEMPLATES values ('12345', 1, 'AAAA')");
                Sql("insert into FPTEMPLATES values ('999', 1, 'CCCC')");
                Instruction(1, 7);
                RunInstructions(form);
                // Templates are written in FPINDEX order, AAAA before BBBB even though they were
                // inserted the other way round. Each file is named after the card padded to ten
                // digits; the expired card gets no file.
                Assert.Equal(new[] { "AAAA", "BBBB" }, File.ReadAllLines(TerminalFile("0000012345.tpl")));
                Assert.False(File.Exists(TerminalFile("0000000999.tpl")));
                Assert.Equal(new[] { "7:0:" }, Log());
            }
        }

        [Fact]
        public void TemplatesPartlyOrWhollyRefused()
        {
            using (Form1 form = Start())
            {
                Terminal();
                // A card for terminal 9999 with one real template and one null template.
                Sql("insert into CARDNUMBERS (EMPNR, CARDNUMBER, FROMDATE, TODATE, TERMINALID) values (42, '12345', @p0, @p0, 9999)", Today);
                Sql("insert into FPTEMPLATES values ('12345', 1, 'AAAA')");
                Sql("insert into FPTEMPLATES values ('12345', 2, null)");
                Instruction(1, 7);
                RunInstructions(form);
                Sql("delete from FPTEMPLATES where FPINDEX = 1");
                Instruction(2, 7);
                RunInstructions(form);
                // The first run, with AAAA and the null template, logs result 11 with detail 1.
                // The second run, with only the null template left, logs result 10.
                Assert.Equal(new[] { "7:11:1", "7:10:" }, Log());
            }
        }
    }
}
