/*
 * Keeps SQL statement templates as public static strings for the rest of the program to read. The
 * %1, %2 and later markers are placeholders that nothing here replaces, so each must be
 * substituted before a statement runs. Quoted markers such as '%1' take text and unquoted ones
 * take numbers. A marker may occur more than once, and markers need not appear in numeric order.
 */
using System.Linq;

namespace Eltavik
{
    public class SQL_strings
    {
        /// <summary>
        /// Nothing is set up here, because every field is static and needs no instance.
        /// </summary>
        public SQL_strings() { }

        /* Status and general strings */
        public static string GETSYSSTATUS = "Select State,Timeintervall from SYSTEMSTATE;";
        /// <summary>
        /// The value %2 is written to the row whose ID is %1, even though %2 appears first in the
        /// text.
        /// </summary>
        public static string SETSTATE = "UPDATE ELTAVIK SET STATECURRENT = %2 where ID = %1;";
        public static string Teststring = "Select * from EMP;";
        public static string Languages = "Select LANG_ID, LANGUAGE from LANGUAGE order by LANG_ID;";
        public static string LoadLang = "Select TABNR,TEXT from TRANSLATION where SCREEN = 'ELTAVIK_SETUP' and LANGID = %1 order by TABNR;";

        /* Synel-strings on DB */
        public static string Get_Terminals = "Select * from Synelterminals where ACTIVETERM = %1;";
        /// <summary>
        /// Ends with an open parenthesis, so a caller must append further conditions and close it.
        /// Rows qualify when P_Date is before date %1, or equals %1 with P_Time at most %2.
        /// </summary>
        public static string Get_Valid_Instructions = "Select * from SynelInstr where (P_Date < '%1' or (P_Date = '%1' and P_Time <= %2)) and (";
        public static string Del_Instr = "Delete from SynelInstr where INSTR_ID = %1;";
        /// <summary>
        /// %1 selects the row by INSTR_ID, and %2 and %3 are its new date and time.
        /// </summary>
        public static string Upd_Instr = "Update SynelInstr Set P_date = '%2', P_Time = %3 where INSTR_ID = %1;";
        public static string Synterm_Get_INOUTcodes = "Select NR,CODE,FUNC from TERMINALFUNK;";
        public static string Synterm_Get_CC_Codes = "Select IDNR,NR from COSTCENTRE;";
        public static string Synterm_Get_PRJ_Codes = "Select IDNR,NR from PROJECT;";
        /// <summary>
        /// EMPNR is fixed at -1, PRIO at 1 and STATUS at 0, and the seven markers fill the other
        /// columns in column order.
        /// </summary>
        public static string Synterm_InsertClock = "Insert into CLOCK_PUNCHES (EMPNR,BADGENUMBER,P_DATE,P_TIME,P_TYPE,P_CODE,TERMID,FREETXT,PRIO,STATUS) VALUES (-1,'%1','%2',%3,%4,%5,%6,'%7',1,0);";
        public static string Synterm_Insert_Card = "Select RES from INSERT_CARDNUMBER(%1,'%2',%3,'%4','%5','%6',0,0);";
        public static string Synterm_Punch_Error = "Insert into PU_ERR (ERR) VALUES ('%1');";
        public static string SynLOG_Ins = "Select RES from INSERT_SYNLOG(%1,%2,'%3','%4',%5,%6,%7,'%8');";
        public static string SynTerm_Get = "Select TermType, Fingerprint,StationId,Termlanguage,FonTable,BtnFunc,Cardmedium,CardTotLength,CardOffset,CardLength from SYNELTERMINALS where IDREF = %1;";
        public static string Synterm_Lang = "Select * from SYNELLANG where LANGID = %1;";
        public static string Synterm_Get_JL785 = "Select SYNELFILE from SYNELCODE where FILENAME = 'JL785';";
        public static string Synterm_Get_JR785 = "Select SYNELFILE from SYNELCODE where FILENAME = 'JR785';";
        public static string Synterm_Get_ML785 = "Select SYNELFILE from SYNELCODE where FILENAME = 'ML785';";
        public static string Synterm_Get_Fonts = "Select FONTSIGN, ROWNR,FONTROW from SYNELFONTS where FONTTABLENR = %1 and FONTSIGN <> 0;";
        /// <summary>
        /// %2 is used twice, so a card qualifies only when that date lies between FROMDATE and
        /// TODATE inclusive. A TERMINALID of 9999 matches whatever terminal %1 is.
        /// </summary>
        public static string Synterm_Get_Cardnumbers = "Select EMPNR, CARDNUMBER, TODATE, CHECKFINGER,ENROLL from CARDNUMBERS where CARDNUMBER <> '-1' and FROMDATE <= '%2' and TODATE >= '%2' and (TERMINALID=9999 or TERMINALID = %1);";
        public static string Synterm_Get_EmplName = "Select * from GET_EMPL_TERMINALDATA(%1);";
        public static string Synterm_Get_Incodes = "Select Name, Code from TERMINALFUNK where FUNC = 0;";
        public static string Synterm_Get_Outcodes = "Select Name, Code from TERMINALFUNK where FUNC = 1;";
        public static string Synterm_Get_TCLS = "Select ID, NAME, ABSENCE from TCLS where VISIBLE = 1;";
        public static string Synterm_Get_CC = "Select IDNR, COSTCENTER_NAME from COSTCENTRE where IDNR > 0 and VISIBLE =1;";
        public static string Synterm_Get_PROJ = "Select IDNR, PROJECT_NAME from PROJECT where IDNR > 0 and VISIBLE =1;";
        public static string Synterm_GetTime = "Select Pdate, Ptime from GET_TIME;";
        /// <summary>
        /// First(1) limits the result to one row, and with no ORDER BY the row returned is not
        /// fixed.
        /// </summary>
        public static string Synterm_Version = "Select First(1) VERSIONSW from FTERMSW;";
        public static string Synterm_NewRelease = "Select First(1) SOFTWARE from FTERMSW;";
        public static string Synterm_DelReleases = "Delete from FTERMSW;";
        /// <summary>
        /// %1 picks the row by ID, and %2 to %6 fill the listed columns in order.
        /// </summary>
        public static string Synterm_UpdateInfo = "Update Eltavik Set LASTRUN = '%2',REVISION = '%3',IPADRESS = '%4', DNSNAME = '%5', STATECURRENT = %6 where ID = %1;";
        public static string SyntermGetFPfromDB = "Select * from Get_FP_IN_DB(%1,'%2');";
    }
}
