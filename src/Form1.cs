/*
 * Runs a terminal as a tray application: a hidden settings window plus a timer-driven background
 * loop against a Firebird database. At construction it reads the connection settings through Crypt
 * from setting.txt in the startup folder, builds a FireBirdSql connection, tests it and starts
 * timer1. Each tick polls the system status. While the status says halt, the form stays hidden and
 * the tray menu is disabled. Otherwise, while the form is hidden, it reports terminal info and
 * checks for a new release once per clock minute, then lets TermInstruction process instructions
 * for this id. Edits in the window enable Save and Reload; control texts and messages are replaced
 * from database rows of the chosen language.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Net;
using System.IO;
using System.Windows.Forms;

namespace Eltavik
{
    /// <summary>
    /// Main form for EltaVik
    /// </summary>
    public class Form1 : System.Windows.Forms.Form
    {
        #region Common Variable
        /// <summary>
        /// debug class to add tekst information
        /// </summary>
        public DEBUG.Debug_to_file debug;
        /// <summary>
        /// Interface Class to Database
        /// </summary>
        public SQL sql;
        private TermInstruction TermInstr; // Classe to execute the instructions
        /// <summary>
        /// Set by Test_Connection and by each timer tick from the latest database result;
        /// Test_Connection keeps its previous value to reload the language list only when the
        /// connection comes back.
        /// </summary>
        private Boolean Connected;
        /// <summary>
        /// True while the status row reports halt; timer1_Tick compares it with the newly read
        /// state so UpdateInfo(1) and UpdateInfo(0) are sent only when the state changes.
        /// </summary>
        private Boolean Sleeping;
        /// <summary>
        /// Clock minute of the last upgrade check; -1 never equals DateTime.Minute (0 to 59), so
        /// the first hidden, non-halted tick always reports info and checks for an upgrade.
        /// </summary>
        private int Minute = -1;
        /// <summary>
        /// Ip Address for the Firebird Server
        /// </summary>
        private string Hostname = "localhost";
        /// <summary>
        /// Portnr. for Firebird server
        /// </summary>
        private string Portnr = "3050";
        /// <summary>
        /// Sql recource Database patn and name
        /// </summary>
        private string SqlPath = "FEROXTID";
        /// <summary>
        /// Username for SQL database login
        /// </summary>
        private string SqlUser = "ELTAVIK";
        /// <summary>
        /// Password for SQL Username for login
        /// </summary>
        private string SqlPass = "SQL_PASSWORD_PLACEHOLDER";
        /// <summary>
        /// recource text loaded from db language string
        /// </summary>
        string lang = "1";
        /// <summary>
        /// Id for the terminal in the database
        /// </summary>
        private string id = "1";
        /// <summary>
        /// Stored in the setting file; "1" means debug off and any other value checks chkDebug;
        /// checkBox1_CheckedChanged sets it to "4" or "1".
        /// </summary>
        private string debugLevel = "1";

        /// <summary>
        /// Default message texts; cmbLang_SelectedIndexChanged overwrites them from the database
        /// rows of the selected language.
        /// </summary>
        private String msg_DB_OK = "Database Connection OK";
        private String msg_DB_Not_OK = "No Database Connection";
        private String msg_DB_ID = "Database Conn. Ok, Id wrong";
        private String msg_DB_Hdr = "Database Connection Test";
        private String msg_Sav_changes = "Save changes before exit?";
        private String msg_Sav_changes_hdr = "Save Changes";

       /// <summary>
       /// Startup folder with a trailing backslash, used to build the debug, setting and executable
       /// file paths.
       /// </summary>
       private string ApplicationPath = "";
        /// <summary>
        /// The fule name for eas file
        /// </summary>
        private string CryptFile = "";

        #endregion

        #region Controls
        /// <summary>
        /// Container for the non-visual components (tray icon, context menu, tooltip, timer),
        /// disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panel_Databasesetting;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox txtBoxPort;
        private System.Windows.Forms.Label Label_password;
        private System.Windows.Forms.TextBox txt_Password;
        private System.Windows.Forms.TextBox txt_User_Name;
        private System.Windows.Forms.Label label_User_name;
        private System.Windows.Forms.Label label_portnr;
        private System.Windows.Forms.TextBox txt_Hostname;
        private System.Windows.Forms.Label label_hostname;
        private System.Windows.Forms.StatusStrip statusStrip1;
        /// <summary>
        /// Its visibility serves as the connection flag for loadCmbItems: Test_Connection shows it
        /// before testing and hides it on success.
        /// </summary>
        private System.Windows.Forms.ToolStripStatusLabel StripConn;
        private System.Windows.Forms.TextBox txt_Path;
        private System.Windows.Forms.Label label_Path;
        private System.Windows.Forms.Button btn_Test;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnSAve;
        private System.Windows.Forms.ToolStripButton btnReload;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripLabel lblLang;
        private System.Windows.Forms.ToolStripComboBox cmbLang;
        /// <summary>
        /// Tray icon carrying contextMenuStrip1, through which the hidden form is reopened or the
        /// application is exited.
        /// </summary>
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem Setting;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Timer timer1;
        /// <summary>
        /// Numeric id box, limited to 0..999999 in InitializeComponent; its textChange event is
        /// wired to txtId_textChange.
        /// </summary>
        private MelvinixTid.TextBoxNr txtId;
        private System.Windows.Forms.Label lblId;
        private System.Windows.Forms.CheckBox chkDebug;
        #endregion

        /// <summary>
        /// Creates the form and loads the settings
        /// </summary>
        public Form1()
        {
            // Starts false so the first successful Test_Connection counts as a new connection and
            // fills the language list.
            Connected = false;
            try
            {
                InitializeComponent();
                // Normalized to end in a backslash so file names can be appended directly.
                ApplicationPath = Application.StartupPath;
                if (!ApplicationPath.EndsWith("\\"))
                {
                    ApplicationPath += "\\";
                }
                // Debug output goes to debug.txt in the startup folder; older debug files are
                // pruned right after.
                debug = new DEBUG.Debug_to_file(this, ApplicationPath + "debug.txt", 1, true,true);
                debug.remove_old_debug_files(2);

                // The ref fields serve as defaults and receive the loaded values when load_setting
                // succeeds.
                CryptFile = ApplicationPath + "setting.txt";
                Crypt Cr = new Crypt();
                // Stays 3050 when no settings load; after a load TryParse replaces it, and a
                // non-numeric Portnr yields 0 because TryParse writes 0 on failure.
                int port = 3050;
                if (Cr.load_setting(CryptFile, ref Hostname,ref Portnr, ref SqlPath, ref SqlUser, ref SqlPass, ref lang,ref id,ref debugLevel))
                {
                    Int32.TryParse(Portnr, out port);
                    sql = new FireBirdSql(this, Hostname, SqlPath, SqlUser, SqlPass,port, false);
                    // Changing Checked raises checkBox1_CheckedChanged, which applies the level to
                    // debug and enables Save; Save is reset at the end of the constructor.
                    if (debugLevel != "1")
                    {
                        chkDebug.Checked = true;
                    }
                    else
                    {
                        chkDebug.Checked = false;
                    }
                }
                else
                {
                    // Without loaded settings the connection uses the field defaults and port
                    // 3050, and chkDebug keeps its designer state.
                    sql = new FireBirdSql(this, Hostname, SqlPath, SqlUser, SqlPass, port, false);
                }

                // Filling the boxes raises their TextChanged handlers, which enable Save and
                // Reload.
                load_txt_boxes();

                TermInstr = new TermInstruction(this);    // Classe to execute the instructions
                // State 0 is written to the terminal info row; on success the language list is
                // loaded and an entry selected, which loads the UI texts.
                Connected = Test_Connection(0);
                cmbLang.SelectedIndexChanged += new System.EventHandler(this.cmbLang_SelectedIndexChanged);
                // The first tick follows after the designer interval of 1000 ms.
                timer1.Start();
                // Reset after the box filling and language selection above, so only later edits
                // count as unsaved changes.
                btnSAve.Enabled = false;
                btnReload.Enabled = false;
            }
            catch (Exception ex)
            {

                // Failures are only logged; the form keeps whatever was set before the exception.
                debug.Add_text("ERROR: Form1 Exception : " + ex.Message);
            }
        }

        /// <summary>
        /// In this procedure the inouttext boxes is filled
        /// </summary>
        private void load_txt_boxes()
        {
            // Each assignment raises that box's TextChanged handler, so callers reset btnSAve and
            // btnReload afterwards.
            txt_Hostname.Text = Hostname;
            txtBoxPort.Text = Portnr;
            txt_Password.Text = SqlPass;
            txt_Path.Text = SqlPath;
            txt_User_Name.Text = SqlUser;
            txtId.Text = id;
        }

        /// <summary>
        /// load the language dropdown item with the avaible languages.
        /// Called ever time the database have been connected
        /// </summary>
        private void loadCmbItems()
        {
            // Cleared first so repeated connects don't duplicate entries; refilled only when
            // StripConn is hidden, which Test_Connection does after a successful test.
            cmbLang.Items.Clear();
            if (!StripConn.Visible)
            {
                string sqlCommand = SQL_strings.Languages;
                DataTable dataTable = sql.get_data_singel_command(sqlCommand);
                foreach (DataRow row in dataTable.Select())
                {
                    // Entries read "<LANG_ID> - <LANGUAGE>", the format that
                    // cmbLang_SelectedIndexChanged and btnSave_Click split on " - "; for example
                    // "2 - Name" yields "2".
                    cmbLang.Items.Add(row["LANG_ID"].ToString() + " - " + row["LANGUAGE"].ToString());
                }
            }
        }

        /// <summary>
        /// If language dropdown item have been changed
        /// load the language string from database
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbLang_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndex is -1 after Items.Clear or with nothing chosen; no texts load then.
            if (cmbLang.SelectedIndex < 0)
            {
                return;
            }
            // A language change counts as an unsaved setting; Test_Connection restores the earlier
            // Save state after its own selection.
            btnSAve.Enabled = true;
            btnReload.Enabled = true;
            string langx = cmbLang.SelectedItem.ToString();
            // The id is the text before " - "; if it isn't an integer, lang keeps its previous
            // value.
            langx = langx.Substring(0, langx.IndexOf(" - "));
            int l;
            if (Int32.TryParse(langx, out l))
            {
                lang = langx;
            }
            string sqlCommand = SQL_strings.LoadLang;
            // The language id is put in place of %1 in the LoadLang query.
            sqlCommand = sqlCommand.Replace("%1", lang);

            DataTable dataTabel = sql.get_data_singel_command(sqlCommand);

            string strTabNr;
            string strText;

            foreach (DataRow row in dataTabel.Select())
            {
                strTabNr = row["TABNR"].ToString();
                strText = row["TEXT"].ToString();
                // Each row's TABNR picks which control text, tooltip or message string receives
                // TEXT; numbers without a case are ignored.
                switch (strTabNr)
                {
                    case "40":     // Description Headline
                        break;
                    case "41":     // Group box Database Setting headline
                        groupBox1.Text = strText;
                        break;
                    case "42":     // Tooltip for save button
                        btnSAve.ToolTipText = strText;
                        break;
                    case "43":     // Tooltip for Reload
                        btnReload.ToolTipText = strText;
                        break;
                    case "44":     // Language header
                        lblLang.Text = strText;
                        break;
                    case "45":     // Settings context menu item
                        Setting.Text = strText;
                        break;
                    case "46":     // Exit context menu item
                        exitToolStripMenuItem.Text = strText;
                        break;
                    case "47":     // Hostname
                        label_hostname.Text = strText;
                        break;
                    case "48":     // tooltip hostname
                        toolTip1.SetToolTip(label_hostname, strText);
                        break;
                    case "49":     // PortNr
                        label_portnr.Text = strText;
                        break;
                    case "50":     // toltip Portnr
                        toolTip1.SetToolTip(label_portnr, strText);
                        break;
                    case "51":     // Username
                        label_User_name.Text = strText;
                        break;
                    case "52":     // tooltip Username
                        toolTip1.SetToolTip(label_User_name, strText);
                        break;
                    case "53":     // Save changes
                        msg_Sav_changes = strText;
                        break;
                    case "54":     // Save changes
                        msg_Sav_changes_hdr = strText;
                        break;
                    case "55":     // Password
                        Label_password.Text = strText;
                        break;
                    case "56":     // Tooltip Password
                        toolTip1.SetToolTip(Label_password, strText);
                        break;
                    case "57":     // Path
                        label_Path.Text = strText;
                        break;
                    case "58":     // Tooltip  path
                        toolTip1.SetToolTip(label_Path, strText);
                        break;
                    case "61":     // Test SQL connection button
                        btn_Test.Text = strText;
                        break;
                    case "62":     // Tootip of Test conenction button
                        toolTip1.SetToolTip(btn_Test, strText);
                        break;
                    case "63":
                        msg_DB_Hdr = strText;
                        break;
                    case "64":
                        msg_DB_OK = strText;
                        break;
                    case "65":
                        msg_DB_ID = strText;
                        break;

                    case "66":
                        msg_DB_Not_OK = strText;
                        break;
                    case "67":
                        StripConn.Text = strText;
                        break;

                    default:
                        break;
                }
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Copies the edited boxes into the fields that Crypt saves and the new connection
            // uses.
            Hostname = txt_Hostname.Text;
            Portnr = txtBoxPort.Text;
            SqlPass = txt_Password.Text;
            SqlPath = txt_Path.Text;
            SqlUser = txt_User_Name.Text;
            // With no language selected, SelectedItem is null and ToString throws; without " - ",
            // IndexOf returns -1 and Substring throws; in both cases language "1" is saved.
            try
            {
                lang = cmbLang.SelectedItem.ToString();
                lang = lang.Substring(0, lang.IndexOf(" - "));

            }
            catch (Exception)
            {
                lang = "1";
            }
            id = txtId.Text;
            Crypt Cr = new Crypt();
            // Writes all settings, including the current debugLevel from chkDebug.
            Cr.Save_Setting(CryptFile, Hostname, Portnr, SqlPath, SqlUser, SqlPass, lang, id, debugLevel);
            btnSAve.Enabled = false;
            btnReload.Enabled = false;

            // The connection is rebuilt from the saved values; a non-numeric port becomes 0
            // through TryParse.
            int port = 3050;
            Int32.TryParse(Portnr, out port);
            sql = new FireBirdSql(this, Hostname, SqlPath, SqlUser, SqlPass, port, false);

        }

        /// <summary>
        /// If Form is ready to close, a check is made to see if any
        /// changes have been made and this is not saved yet
        /// </summary>
        /// <param name="e"></param>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // btnSAve.Enabled serves as the unsaved-changes flag.
            if (btnSAve.Enabled)
            {
                DialogResult result = MessageBox.Show(msg_Sav_changes, msg_Sav_changes_hdr, MessageBoxButtons.YesNo);
                if (result == DialogResult.Yes)
                {
                    // Saving or reloading before the close leaves no edits held only in the boxes.
                    btnSave_Click(null, null);
                }
                else
                {
                    // Answering No discards edits by rereading the setting file.
                    btnReload_Click(null,null);
                }
            }
            // A user close of a visible form only hides it and cancels, keeping the tray process
            // and timer alive; a hidden form, or another close reason such as Application.Exit,
            // closes normally.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                if (this.Visible)
                {
                    this.Visible = false;
                    e.Cancel = true;
                    return;
                }
                base.OnFormClosing(e);
                return;
            }
            base.OnFormClosing(e);
        }

        /// <summary>
        /// When form is shown then make sure Form is invisible
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Form1_Shown(object sender, EventArgs e)
        {
            // Hides the form right after its first show, so the application starts in the tray;
            // Setting_Click shows it again.
            this.Visible = false;
        }

        /// <summary>
        /// Setting argument from context menu
        /// Menu is show
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Setting_Click(object sender, EventArgs e)
        {
            // An open form is only focused; otherwise showing it makes timer1_Tick skip sending
            // data until it is hidden again.
            if (this.Visible)
            {
                this.Focus();
                return;
            }
            this.Visible = true;
        }

        /// <summary>
        /// Called from context menu with exit
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The timer is stopped first so no tick runs between reporting state 2 and the exit.
            timer1.Stop();
            UpdateInfo(2);
            Application.Exit();
        }

        private void btnReload_Click(object sender, EventArgs e)
        {
            Crypt Cr = new Crypt();
            int port = 3050;
            // Rereads the setting file into the fields, discarding edits, then refreshes chkDebug,
            // the boxes and the connection the same way as the constructor.
            Cr.load_setting(CryptFile, ref Hostname, ref Portnr, ref SqlPath, ref SqlUser, ref SqlPass, ref lang, ref id, ref debugLevel);
            if (debugLevel == "1")
            {
                chkDebug.Checked = false;
            }
            else
            {
                chkDebug.Checked = true;
            }
            load_txt_boxes();
            // Reset after load_txt_boxes, whose text changes enable the buttons again.
            btnReload.Enabled = false;
            btnSAve.Enabled = false;
            Int32.TryParse(Portnr, out port);
            sql = new FireBirdSql(this, Hostname, SqlPath, SqlUser, SqlPass, port, false);
        }

        private void btn_Test_Click(object sender, EventArgs e)
        {
            // The test also writes the terminal info row with state 0.
            bool test = Test_Connection(0);
            if (!test)
            {
                MessageBox.Show(msg_DB_Not_OK, msg_DB_Hdr);
                return;
            }
            MessageBox.Show(msg_DB_OK, msg_DB_Hdr);
        }

        /// <summary>
        /// The connection counts as working when UpdateInfo's update affects one row; State is
        /// passed straight through to it.
        /// </summary>
        private bool Test_Connection(int State)
        {
            // The previous flag is kept so the language list is reloaded only on a false-to-true
            // change.
            Boolean Connected1 = Connected;
            // StripConn stays visible unless the test succeeds; loadCmbItems reads that
            // visibility.
            this.StripConn.Visible = true;
            int port = 3050;
            Int32.TryParse(txtBoxPort.Text, out port);
            bool testconn = UpdateInfo(State);
            if (testconn)
            {
                this.StripConn.Visible = false;
                Connected = true;
                if (!Connected1)             //Before connection was false now later test later actual status
                {
                    // Selecting an entry below raises the language handler, which enables Save;
                    // the earlier state is restored so a reconnect doesn't look like an edit.
                    Boolean changed = btnSAve.Enabled;
                    // With no selection (-1) the first language is taken; a kept index of 3 with
                    // only 2 languages after the reload falls back to 0.
                    int idx = this.cmbLang.SelectedIndex;
                    if (idx < 0)
                    {
                        idx = 0;
                    }
                    loadCmbItems();
                    if (cmbLang.Items.Count > idx)
                    {
                        cmbLang.SelectedIndex = idx;
                    }
                    else if (cmbLang.Items.Count > 0)
                    {
                        cmbLang.SelectedIndex = 0;
                    }
                    btnSAve.Enabled = changed;
                }
            }
            else
            {
                Connected = false;
                // Without a connection the list is emptied, so SelectedIndex becomes -1.
                cmbLang.Items.Clear();
            }
            // The connection is closed after each test.
            sql.close_connection();
            return testconn;
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            try
            {
                // The status query runs first; sql.Database_OK afterwards tells whether the
                // database answered.
                string sqlCommand = SQL_strings.GETSYSSTATUS;
                DataTable result = sql.get_data_singel_command(sqlCommand);
                Boolean sleep = Sleeping;
                int Intervall = 1;
                if (sql.Database_OK)
                    Connected = true;
                else
                {
                    Connected = false;
                    debug.Add_text("INFO: No connection to database");
                    // Without a database it retries every second and skips all other work.
                    timer1.Interval = 1000;
                    timer1.Start();
                    return;
                }
                // STATE "1" means halt with TIMEINTERVALL seconds between ticks (0 becomes 1);
                // STATE "0" means run at 1 s; other values keep the previous Sleeping state at 1
                // s; no row means run.
                if (result.Rows.Count > 0)
                {
                    if (result.Rows[0]["STATE"].ToString() == "1")
                    {
                        sleep = true;
                        // A non-numeric interval throws here, and the catch below restarts the
                        // timer at 1 s.
                        Intervall = Convert.ToInt32(result.Rows[0]["TIMEINTERVALL"].ToString());
                        if (Intervall == 0)
                        {
                            Intervall = 1;
                        }
                    }
                    if (result.Rows[0]["STATE"].ToString() == "0")
                    {
                        sleep = false;
                        Intervall = 1;
                    }
                }
                else
                {
                    sleep = false;
                }
                // Transitions are reported once: entering halt sends state 1, leaving it sends
                // state 0.
                if (!Sleeping)
                {
                    if (sleep)
                    {
                        Sleeping = true;
                        UpdateInfo(1);
                        debug.Add_text("INFO: System Halt, Time: " + Intervall);
                    }
                }
                if (Sleeping)
                {
                    if (!sleep)
                    {
                        Sleeping = false;
                        UpdateInfo(0);
                        debug.Add_text("INFO: System Started");
                    }
                }
                // While halted the form is forced hidden and the tray menu disabled; the timer
                // keeps running, and for example a TIMEINTERVALL of 30 gives 30000 ms.
                if (Sleeping)
                {
                    this.Visible = false;
                    contextMenuStrip1.Enabled = false;
                    timer1.Interval = Intervall * 1000;
                    return;
                }
                contextMenuStrip1.Enabled = true;
                if (this.Visible)                // If Form is Visible, then dont send data
                {
                    return;
                }
                // Stopped while the work runs and restarted after it, so the next tick comes 1 s
                // after the work ends.
                timer1.Stop();
                int Mins = DateTime.Now.Minute;
                // Runs once per change of the clock minute: ticks at 10:15:01 and 10:15:59 check
                // once, and 10:16:00 checks again.
                if (Mins != Minute)
                {
                    debug.Add_text("INFO: Time to check Upgrade");
                    Minute = Mins;
                    UpdateInfo(0);   // Setting 0
                    CheckUpgrade();
                }
                debug.Add_text("INFO: Check Instructions");
                // Instructions for this terminal id are processed on every hidden, non-halted
                // tick.
                TermInstr.CheckInstructions(id);

                timer1.Interval = 1000;
                timer1.Start();
            }
            catch (Exception ex)
            {
                debug.Add_text("ERROR: Exception in Timer Tick: " + ex.Message);
                timer1.Interval = 1000;
                timer1.Start();
            }
        }

        /// <summary>
        /// Compares the release row in the database with Application.ProductVersion and, if the
        /// release is newer, swaps the executable on disk and exits; exceptions pass up to the
        /// catch in timer1_Tick.
        /// </summary>
        private void CheckUpgrade()
        {
            string sqlCommand = SQL_strings.Synterm_Version;
            DataTable dtable = sql.get_data_singel_command(sqlCommand);
            // Two or more release rows trigger Synterm_DelReleases and no upgrade this round, so
            // only a single row is ever compared.
            if (dtable.Rows.Count >= 2)
            {
                sqlCommand = SQL_strings.Synterm_DelReleases;
                sql.data_command_initial(sqlCommand);
                sql.data_command_execute();
                return;
            }
            foreach (DataRow row in dtable.Select())
            {
                string ReleaseVersion = row["VERSIONSW"].ToString();
                string CurrentVersion = Application.ProductVersion;
                string[] CurrParam = CurrentVersion.Split('.');
                string[] ReleaseParam = ReleaseVersion.Split('.');
                Boolean newrelease = false;
                int p;
                for (p = 0; p < CurrParam.Length; p++)
                {
                    // A non-numeric part throws here and ends the check through the caller's
                    // catch.
                    int current = Convert.ToInt32(CurrParam[p]);
                    if (ReleaseParam.Length <= p)
                    {
                        break;
                    }
                    int Release = Convert.ToInt32(ReleaseParam[p]);
                    if (Release > current)
                    {
                        newrelease = true;
                        break;
                    }
                    else if (Release < current)
                    {
                        break;
                    }
                }
                if (newrelease)
                {
                    debug.Add_text("INFO: Upgrading from version: " + CurrentVersion + " to version: " + ReleaseVersion);
                    string path = Application.StartupPath;
                    if (!path.EndsWith("\\"))
                    {
                        path += "\\";
                    }
                    string currentFile = path + "Eltavik.exe";
                    string FileTmp = path + "Eltavik_new.exe";
                    string FileSave = path + "Eltavik_old.exe";

                    // Leftovers from earlier upgrades are removed, since File.Move throws when the
                    // target already exists.
                    if (File.Exists(FileSave))
                    {
                        File.Delete(FileSave);
                    }
                    if (File.Exists(FileTmp))
                    {
                        File.Delete(FileTmp);
                    }
                    // The new binary is written to Eltavik_new.exe first; the running executable
                    // is then renamed to Eltavik_old.exe and the new file takes its name.
                    if (sql.Read_BLOB_to_file(SQL_strings.Synterm_NewRelease, FileTmp))
                    {
                        debug.Add_text("INFO: New version downloaded");
                        try
                        {
                            File.Move(currentFile, FileSave);
                        }
                        catch (Exception ex)
                        {
                            debug.Add_text("ERROR: Exception in File Move: " + ex.Message);
                            // break leaves the foreach, so the upgrade is abandoned for this
                            // round.
                            break;
                        }
                        try
                        {
                            File.Move(FileTmp, currentFile);
                        }
                        catch (Exception ex)
                        {
                            debug.Add_text("ERROR: Exception in File Move: " + ex.Message);
                            // If the new file can't take the name, the old executable is moved
                            // back.
                            File.Move(FileSave, currentFile);
                            break;
                        }
                        File.Delete(FileTmp);
                        debug.Add_text("INFO: Upgarde completed, application restart");
                        // Exits after the swap, so the new executable takes effect at the next
                        // start.
                        Application.Exit();
                    }
                }
            }
        }

        /// <summary>
        /// Writes this terminal's info row through Synterm_UpdateInfo and returns true only when
        /// the command reports exactly 1; exceptions are logged and give false. Callers pass 0 when
        /// running, 1 when halted and 2 on exit.
        /// </summary>
        private bool UpdateInfo(int State)      //State ON/OFF
        {
            Boolean result = false;
            int vRetval = 0;
            try
            {
                DateTime Value = DateTime.Now;
                // Timestamp is the date from DateToString plus hours, minutes and seconds, each
                // padded to two digits.
                string strDate = DateToString(Value);
                strDate = strDate + " " + Value.Hour.ToString().PadLeft(2, '0') + ":" +
                                Value.Minute.ToString().PadLeft(2, '0') + ":" + Value.Second.ToString().PadLeft(2, '0');
                string sqlCommand = SQL_strings.Synterm_UpdateInfo;
                sqlCommand = sqlCommand.Replace("%2", strDate);
                sqlCommand = sqlCommand.Replace("%3", Application.ProductVersion);
                // The host name is resolved through localhost, and its address list is scanned for
                // the first address that isn't IPv6 link-local; if every address is link-local,
                // "IPV6" is sent instead.
                IPHostEntry localIP = Dns.GetHostEntry("localhost");
                string hostname = localIP.HostName;
                localIP = Dns.GetHostEntry(hostname);
                string ipAdr = "";
                string ipAdr6 = "";
                foreach (IPAddress ip in localIP.AddressList)
                {
                    ipAdr6 = ip.ToString();
                    if (!ip.IsIPv6LinkLocal)
                    {
                        ipAdr = ip.ToString();
                        break;
                    }
                }
                if ((ipAdr == "") && (ipAdr6 != ""))
                {
                    ipAdr = "IPV6";
                }
                sqlCommand = sqlCommand.Replace("%4", ipAdr);
                sqlCommand = sqlCommand.Replace("%5", hostname);
                sqlCommand = sqlCommand.Replace("%6", State.ToString());
                sqlCommand = sqlCommand.Replace("%1", id);
                sql.data_command_initial(sqlCommand);
                vRetval = sql.data_command_execute();
                if (vRetval == 1)
                {
                    result = true;
                    debug.Add_text("INFO: Updated database with INFO OK");
                }
                else
                {
                    debug.Add_text("INFO: Failed to update database with info");
                }
            }
            catch (Exception ex)
            {
                debug.Add_text("ERROR: Exception in Update Info: " + ex.Message);
            }
            return result;
        }

        private void txt_Hostname_TextChanged(object sender, EventArgs e)
        {
            // Shared by the hostname, port, password, user and path boxes; any edit marks the
            // settings unsaved.
            btnSAve.Enabled = true;
            btnReload.Enabled = true;
        }

        private void txtId_textChange(object sender)
        {
            // Same for the id box, through its own event signature.
            btnSAve.Enabled = true;
            btnReload.Enabled = true;
        }

        /// <summary>
        /// Return date formated as YYYY-MM-DD without '
        /// </summary>
        /// <param name="Date"></param>
        /// <returns></returns>
        public string DateToString(DateTime Date)
        {
            string DateStr;
            // Month and day are padded to two digits and the year is used as is, so month 3 and
            // day 9 become "03" and "09".
            DateStr = Date.Year.ToString();
            DateStr = DateStr + "-";
            DateStr = DateStr + Date.Month.ToString().PadLeft(2, '0') + "-";
            DateStr = DateStr + Date.Day.ToString().PadLeft(2, '0');
            return DateStr;
        }

     

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            // Checked applies level 4 and unchecked level 1 to the debug writer at once; the level
            // reaches the setting file only on Save.
            if (chkDebug.Checked)
            {
                debugLevel = "4";
                debug.On_Off_debug(4);
            }
            else
            {
                debugLevel = "1";
                debug.On_Off_debug(1);
            }
            btnSAve.Enabled = true;
        }

        #region Form layout

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container and with it the tray icon, context menu, tooltip and
            // timer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and wires their events; txtId is limited to 0..999999 and
        /// txt_Password masks input with '*'.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.panel_Databasesetting = new System.Windows.Forms.Panel();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.StripConn = new System.Windows.Forms.ToolStripStatusLabel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.chkDebug = new System.Windows.Forms.CheckBox();
            this.txtId = new MelvinixTid.TextBoxNr();
            this.lblId = new System.Windows.Forms.Label();
            this.txt_Path = new System.Windows.Forms.TextBox();
            this.btn_Test = new System.Windows.Forms.Button();
            this.label_Path = new System.Windows.Forms.Label();
            this.txtBoxPort = new System.Windows.Forms.TextBox();
            this.Label_password = new System.Windows.Forms.Label();
            this.txt_Password = new System.Windows.Forms.TextBox();
            this.txt_User_Name = new System.Windows.Forms.TextBox();
            this.label_User_name = new System.Windows.Forms.Label();
            this.label_portnr = new System.Windows.Forms.Label();
            this.txt_Hostname = new System.Windows.Forms.TextBox();
            this.label_hostname = new System.Windows.Forms.Label();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnSAve = new System.Windows.Forms.ToolStripButton();
            this.btnReload = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.lblLang = new System.Windows.Forms.ToolStripLabel();
            this.cmbLang = new System.Windows.Forms.ToolStripComboBox();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.Setting = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.panel_Databasesetting.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel_Databasesetting
            // 
            this.panel_Databasesetting.BackColor = System.Drawing.SystemColors.Window;
            this.panel_Databasesetting.Controls.Add(this.statusStrip1);
            this.panel_Databasesetting.Controls.Add(this.groupBox1);
            this.panel_Databasesetting.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel_Databasesetting.Location = new System.Drawing.Point(0, 25);
            this.panel_Databasesetting.Name = "panel_Databasesetting";
            this.panel_Databasesetting.Size = new System.Drawing.Size(292, 249);
            this.panel_Databasesetting.TabIndex = 0;
            // 
            // statusStrip1
            // 
            this.statusStrip1.BackColor = System.Drawing.SystemColors.InactiveCaptionText;
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.StripConn});
            this.statusStrip1.Location = new System.Drawing.Point(0, 227);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(292, 22);
            this.statusStrip1.TabIndex = 18;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // StripConn
            // 
            this.StripConn.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.StripConn.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.StripConn.Name = "StripConn";
            this.StripConn.Size = new System.Drawing.Size(69, 17);
            this.StripConn.Text = "Connection:";
            this.StripConn.TextImageRelation = System.Windows.Forms.TextImageRelation.TextAboveImage;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.chkDebug);
            this.groupBox1.Controls.Add(this.txtId);
            this.groupBox1.Controls.Add(this.lblId);
            this.groupBox1.Controls.Add(this.txt_Path);
            this.groupBox1.Controls.Add(this.btn_Test);
            this.groupBox1.Controls.Add(this.label_Path);
            this.groupBox1.Controls.Add(this.txtBoxPort);
            this.groupBox1.Controls.Add(this.Label_password);
            this.groupBox1.Controls.Add(this.txt_Password);
            this.groupBox1.Controls.Add(this.txt_User_Name);
            this.groupBox1.Controls.Add(this.label_User_name);
            this.groupBox1.Controls.Add(this.label_portnr);
            this.groupBox1.Controls.Add(this.txt_Hostname);
            this.groupBox1.Controls.Add(this.label_hostname);
            this.groupBox1.Location = new System.Drawing.Point(11, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(269, 216);
            this.groupBox1.TabIndex = 19;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Database Setting";
            // 
            // chkDebug
            // 
            this.chkDebug.AutoSize = true;
            this.chkDebug.Location = new System.Drawing.Point(155, 157);
            this.chkDebug.Name = "chkDebug";
            this.chkDebug.Size = new System.Drawing.Size(58, 17);
            this.chkDebug.TabIndex = 20;
            this.chkDebug.Text = "Debug";
            this.chkDebug.UseVisualStyleBackColor = true;
            this.chkDebug.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // txtId
            // 
            this.txtId.AutoSize = true;
            this.txtId.BackColor = System.Drawing.Color.Transparent;
            this.txtId.Location = new System.Drawing.Point(9, 157);
            this.txtId.Max = 999999;
            this.txtId.Min = 0;
            this.txtId.Name = "txtId";
            this.txtId.negative_value = false;
            this.txtId.Readonly = false;
            this.txtId.Size = new System.Drawing.Size(34, 20);
            this.txtId.TabIndex = 19;
            this.txtId.textChange += new MelvinixTid.TextBoxNr.textChanged(this.txtId_textChange);
            // 
            // lblId
            // 
            this.lblId.AutoSize = true;
            this.lblId.Location = new System.Drawing.Point(6, 141);
            this.lblId.Name = "lblId";
            this.lblId.Size = new System.Drawing.Size(16, 13);
            this.lblId.TabIndex = 18;
            this.lblId.Text = "Id";
            // 
            // txt_Path
            // 
            this.txt_Path.Location = new System.Drawing.Point(9, 118);
            this.txt_Path.Name = "txt_Path";
            this.txt_Path.Size = new System.Drawing.Size(247, 20);
            this.txt_Path.TabIndex = 14;
            this.txt_Path.Tag = "111";
            this.txt_Path.TextChanged += new System.EventHandler(this.txt_Hostname_TextChanged);
            // 
            // btn_Test
            // 
            this.btn_Test.Location = new System.Drawing.Point(6, 183);
            this.btn_Test.Name = "btn_Test";
            this.btn_Test.Size = new System.Drawing.Size(121, 23);
            this.btn_Test.TabIndex = 17;
            this.btn_Test.Tag = "114";
            this.btn_Test.Text = "Test Connection";
            this.btn_Test.UseVisualStyleBackColor = true;
            this.btn_Test.Click += new System.EventHandler(this.btn_Test_Click);
            // 
            // label_Path
            // 
            this.label_Path.AutoSize = true;
            this.label_Path.Location = new System.Drawing.Point(6, 102);
            this.label_Path.Name = "label_Path";
            this.label_Path.Size = new System.Drawing.Size(156, 13);
            this.label_Path.TabIndex = 15;
            this.label_Path.Tag = "104";
            this.label_Path.Text = "Database: Alias or File Location";
            // 
            // txtBoxPort
            // 
            this.txtBoxPort.Location = new System.Drawing.Point(156, 32);
            this.txtBoxPort.Name = "txtBoxPort";
            this.txtBoxPort.Size = new System.Drawing.Size(100, 20);
            this.txtBoxPort.TabIndex = 9;
            this.txtBoxPort.TextChanged += new System.EventHandler(this.txt_Hostname_TextChanged);
            // 
            // Label_password
            // 
            this.Label_password.AutoSize = true;
            this.Label_password.Location = new System.Drawing.Point(153, 60);
            this.Label_password.Name = "Label_password";
            this.Label_password.Size = new System.Drawing.Size(53, 13);
            this.Label_password.TabIndex = 13;
            this.Label_password.Tag = "103";
            this.Label_password.Text = "Password";
            // 
            // txt_Password
            // 
            this.txt_Password.Location = new System.Drawing.Point(155, 77);
            this.txt_Password.Name = "txt_Password";
            this.txt_Password.PasswordChar = '*';
            this.txt_Password.Size = new System.Drawing.Size(100, 20);
            this.txt_Password.TabIndex = 12;
            this.txt_Password.Tag = "110";
            this.txt_Password.TextChanged += new System.EventHandler(this.txt_Hostname_TextChanged);
            // 
            // txt_User_Name
            // 
            this.txt_User_Name.Location = new System.Drawing.Point(8, 77);
            this.txt_User_Name.Name = "txt_User_Name";
            this.txt_User_Name.Size = new System.Drawing.Size(121, 20);
            this.txt_User_Name.TabIndex = 10;
            this.txt_User_Name.Tag = "109";
            this.txt_User_Name.TextChanged += new System.EventHandler(this.txt_Hostname_TextChanged);
            // 
            // label_User_name
            // 
            this.label_User_name.AutoSize = true;
            this.label_User_name.Location = new System.Drawing.Point(5, 61);
            this.label_User_name.Name = "label_User_name";
            this.label_User_name.Size = new System.Drawing.Size(55, 13);
            this.label_User_name.TabIndex = 11;
            this.label_User_name.Tag = "102";
            this.label_User_name.Text = "Username";
            // 
            // label_portnr
            // 
            this.label_portnr.AutoSize = true;
            this.label_portnr.Location = new System.Drawing.Point(152, 16);
            this.label_portnr.Name = "label_portnr";
            this.label_portnr.Size = new System.Drawing.Size(35, 13);
            this.label_portnr.TabIndex = 8;
            this.label_portnr.Tag = "101";
            this.label_portnr.Text = "Portnr";
            // 
            // txt_Hostname
            // 
            this.txt_Hostname.Location = new System.Drawing.Point(9, 32);
            this.txt_Hostname.Name = "txt_Hostname";
            this.txt_Hostname.Size = new System.Drawing.Size(121, 20);
            this.txt_Hostname.TabIndex = 3;
            this.txt_Hostname.Tag = "107";
            this.txt_Hostname.Text = "localhost";
            this.txt_Hostname.TextChanged += new System.EventHandler(this.txt_Hostname_TextChanged);
            // 
            // label_hostname
            // 
            this.label_hostname.AutoSize = true;
            this.label_hostname.Location = new System.Drawing.Point(6, 16);
            this.label_hostname.Name = "label_hostname";
            this.label_hostname.Size = new System.Drawing.Size(82, 13);
            this.label_hostname.TabIndex = 2;
            this.label_hostname.Tag = "100";
            this.label_hostname.Text = "Server: IP/DNS";
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnSAve,
            this.btnReload,
            this.toolStripSeparator1,
            this.lblLang,
            this.cmbLang});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(292, 25);
            this.toolStrip1.TabIndex = 17;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnSAve
            // 
            this.btnSAve.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSAve.Image = ((System.Drawing.Image)(resources.GetObject("btnSAve.Image")));
            this.btnSAve.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSAve.Name = "btnSAve";
            this.btnSAve.Size = new System.Drawing.Size(23, 22);
            this.btnSAve.Text = "Save";
            this.btnSAve.ToolTipText = "Save Changes done";
            this.btnSAve.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnReload
            // 
            this.btnReload.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnReload.Image = ((System.Drawing.Image)(resources.GetObject("btnReload.Image")));
            this.btnReload.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnReload.Name = "btnReload";
            this.btnReload.Size = new System.Drawing.Size(23, 22);
            this.btnReload.Text = "Reload";
            this.btnReload.ToolTipText = "Undo Changes";
            this.btnReload.Click += new System.EventHandler(this.btnReload_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // lblLang
            // 
            this.lblLang.Name = "lblLang";
            this.lblLang.Size = new System.Drawing.Size(54, 22);
            this.lblLang.Text = "Language";
            // 
            // cmbLang
            // 
            this.cmbLang.Name = "cmbLang";
            this.cmbLang.Size = new System.Drawing.Size(121, 25);
            this.cmbLang.SelectedIndexChanged += new System.EventHandler(this.cmbLang_SelectedIndexChanged);
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.notifyIcon1.BalloonTipText = "Test\r\n";
            this.notifyIcon1.BalloonTipTitle = "Title";
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "Eltavik";
            this.notifyIcon1.Visible = true;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.Setting,
            this.exitToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(120, 48);
            // 
            // Setting
            // 
            this.Setting.Image = ((System.Drawing.Image)(resources.GetObject("Setting.Image")));
            this.Setting.Name = "Setting";
            this.Setting.Size = new System.Drawing.Size(119, 22);
            this.Setting.Text = "Setting";
            this.Setting.Click += new System.EventHandler(this.Setting_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("exitToolStripMenuItem.Image")));
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(119, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // toolTip1
            // 
            this.toolTip1.AutomaticDelay = 200;
            this.toolTip1.AutoPopDelay = 5000;
            this.toolTip1.InitialDelay = 200;
            this.toolTip1.ReshowDelay = 40;
            this.toolTip1.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 274);
            this.Controls.Add(this.panel_Databasesetting);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form1";
            this.ShowInTaskbar = false;
            this.Text = "Eltavik";
            this.Shown += new System.EventHandler(this.Form1_Shown);
            this.panel_Databasesetting.ResumeLayout(false);
            this.panel_Databasesetting.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
