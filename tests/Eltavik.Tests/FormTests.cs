/*
 * Drives Form1 through reflection against the Firebird test database: private handlers are invoked
 * directly and private controls are set directly. Each test first resets the tables, the dated
 * debug files and setting.txt through Harness.Start. It then checks what the form leaves behind:
 * its ELTAVIK row, setting.txt, today's debug file, SYNELINSTR, and the program file beside the
 * tests.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static Eltavik.Tests.Harness;

namespace Eltavik.Tests
{
    public class FormTests
    {
        [Fact]
        public void StartReportsItselfInItsRow()
        {
            using (Form1 form = Start())
            {
                DataRow row = Sql("select * from ELTAVIK where ID = 1").Rows[0];
                Assert.Equal(0, row["STATECURRENT"]);
                Assert.Equal("1.0.0.0", row["REVISION"]);
                Assert.InRange((DateTime)row["LASTRUN"], DateTime.Now.AddMinutes(-1), DateTime.Now.AddSeconds(1));
                Assert.NotEqual("", row["DNSNAME"].ToString());
                Assert.DoesNotContain("ERROR", DebugText());
            }
        }

        [Fact]
        public void SaveWritesTheSettingsReloadBringsThemBackCloseHides()
        {
            // Start is used only for its reset and is disposed at once. It writes debug level 1,
            // so the saved level of 4 can only come from checking chkDebug.
            Start(debug: "1").Dispose();
            Sql("insert into LANGUAGE values (1, 'English')");
            Sql("insert into LANGUAGE values (2, 'Dansk')");
            // Gives id 7 a row, so the STATECURRENT check after the save has something to read.
            Sql("insert into ELTAVIK (ID) values (7)");
            using (Form1 form = new Form1())
            {
                Field<TextBox>(form, "txt_Hostname").Text = "127.0.0.1";
                Field<MelvinixTid.TextBoxNr>(form, "txtId").Text = "7";
                Field<CheckBox>(form, "chkDebug").Checked = true;
                // Index 1 is the second language, which must be saved as "2".
                Field<ToolStripComboBox>(form, "cmbLang").SelectedIndex = 1;
                Assert.True(Field<ToolStripButton>(form, "btnSAve").Enabled);
                // Kept so the test can show that saving replaces form.sql with a new object.
                SQL before = form.sql;
                Click(form, "btnSave_Click");

                string host = "", port = "", path = "", user = "", pass = "", lang = "", id = "", debug = "";
                Assert.True(new Crypt().load_setting(Path.Combine(Folder, "setting.txt"), ref host, ref port, ref path, ref user, ref pass, ref lang, ref id, ref debug));
                // The values follow load_setting's ref order: host, port, path, user, password,
                // language, id, debug. Port and path come from the setting.txt that Start wrote,
                // not from any field set here.
                Assert.Equal(new[] { "127.0.0.1", "3050", "ELTAVIK_TEST", "ELTAVIK", Password, "2", "7", "4" },
                    new[] { host, port, path, user, pass, lang, id, debug });
                Assert.NotSame(before, form.sql);
                Assert.True((bool)Call(form, "Test_Connection", 0));
                Assert.Equal(0, Sql("select STATECURRENT from ELTAVIK where ID = 7").Rows[0][0]);

                Field<TextBox>(form, "txt_Hostname").Text = "elsewhere";
                Click(form, "btnReload_Click");
                Assert.Equal("127.0.0.1", Field<TextBox>(form, "txt_Hostname").Text);

                // Show alone must leave the form hidden; only the Setting handler makes it
                // visible.
                form.Show();
                Assert.False(form.Visible);
                Click(form, "Setting_Click");
                Assert.True(form.Visible, "visible");
                // A user close must be cancelled and must hide the form rather than close it.
                FormClosingEventArgs e = new FormClosingEventArgs(CloseReason.UserClosing, false);
                Call(form, "OnFormClosing", e);
                Assert.True(e.Cancel, "cancel");
                Assert.False(form.Visible);
            }
        }

        [Fact]
        public void TestConnectionFailsWithAWrongPassword()
        {
            using (Form1 form = Start())
            {
                Assert.True((bool)Call(form, "Test_Connection", 0));
                Field<TextBox>(form, "txt_Password").Text = "wrong";
                // Saving a wrong password must make the next connection test fail and set
                // Database_OK to false.
                Click(form, "btnSave_Click");
                Assert.False((bool)Call(form, "Test_Connection", 0));
                Assert.False(form.sql.Database_OK);
            }
        }

        [Fact]
        public void ChoosingALanguageTranslatesTheCaptions()
        {
            Start().Dispose();
            Sql("insert into LANGUAGE values (1, 'English')");
            Sql("insert into LANGUAGE values (2, 'Dansk')");
            Sql("insert into TRANSLATION values ('ELTAVIK_SETUP', 2, 41, 'Databaseopsætning')");
            Sql("insert into TRANSLATION values ('ELTAVIK_SETUP', 2, 61, 'Test forbindelse')");
            // This row belongs to a different form key, so label_hostname must keep its own
            // caption.
            Sql("insert into TRANSLATION values ('OTHER', 2, 47, 'Vært')");
            using (Form1 form = new Form1())
            {
                ToolStripComboBox combo = Field<ToolStripComboBox>(form, "cmbLang");
                // The items must read "id - name", in the order of the LANGUAGE rows.
                Assert.Equal(new object[] { "1 - English", "2 - Dansk" }, combo.Items.Cast<object>());
                combo.SelectedIndex = 1;
                Assert.Equal("Databaseopsætning", Field<GroupBox>(form, "groupBox1").Text);
                Assert.Equal("Test forbindelse", Field<Button>(form, "btn_Test").Text);
                Assert.Equal("Server: IP/DNS", Field<Label>(form, "label_hostname").Text);

                SQL connected = form.sql;
                // A FireBirdSql with a wrong password makes the tick see no database. The language
                // chosen before must survive that tick and the reconnection.
                form.sql = new FireBirdSql(form, "localhost", "ELTAVIK_TEST", "ELTAVIK", "wrong", 3050, false);
                Click(form, "timer1_Tick");
                form.sql = connected;
                Assert.True((bool)Call(form, "Test_Connection", 0));
                Assert.Equal(1, combo.SelectedIndex);
            }
        }

        [Fact]
        public void DebugLevelOneWritesOnlyErrorsTheBoxTurnsEveryLineOn()
        {
            // A wrong password at level 1 makes the start write ERROR lines. Today's file is then
            // deleted, so only the new form's lines are counted.
            Start("wrong", "1").Dispose();
            string old = Path.Combine(Folder, "debug_" + DateTime.Today.AddDays(-3).ToString("yyyyMMdd") + ".txt");
            string recent = Path.Combine(Folder, "debug_" + DateTime.Today.AddDays(-2).ToString("yyyyMMdd") + ".txt");
            File.WriteAllText(old, "");
            File.WriteAllText(recent, "");
            File.Delete(Path.Combine(Folder, "debug_" + DateTime.Today.ToString("yyyyMMdd") + ".txt"));
            using (Form1 form = new Form1())
            {
                // remove_old_debug_files deletes dates strictly before today minus its day count.
                // A file 3 days old is removed and one 2 days old is kept only when that count is
                // 2.
                Assert.False(File.Exists(old));
                Assert.True(File.Exists(recent));
                Assert.Contains("ERROR: ", DebugText());
                Assert.DoesNotContain("INFO: ", DebugText());
                // Checking the box must raise the level to every line, so the failing tick's INFO
                // line is written.
                Field<CheckBox>(form, "chkDebug").Checked = true;
                Click(form, "timer1_Tick");
                Assert.Contains("INFO: No connection to database", DebugText());
            }
        }

        [Fact]
        public void SystemStateOneHaltsZeroStartsAgain()
        {
            using (Form1 form = Start())
            {
                Terminal();
                Instruction(1, 5);
                Sql("insert into SYSTEMSTATE values (1, 5)");
                Click(form, "timer1_Tick");
                // SYSTEMSTATE 1 must halt the form: it reports state 1, the timer runs at 5000 ms,
                // and the waiting instruction stays unrun.
                Assert.Equal(1, Sql("select STATECURRENT from ELTAVIK").Rows[0][0]);
                Assert.Equal(5000, Field<Timer>(form, "timer1").Interval);
                Assert.Equal(1L, Sql("select count(*) from SYNELINSTR").Rows[0][0]);

                Sql("update SYSTEMSTATE set STATE = 0");
                Click(form, "timer1_Tick");
                Assert.Equal(0, Sql("select STATECURRENT from ELTAVIK").Rows[0][0]);
                // Back at state 0, the form reports 0 and the instruction is taken from
                // SYNELINSTR.
                Assert.Equal(0L, Sql("select count(*) from SYNELINSTR").Rows[0][0]);
            }
        }

        [Fact]
        public void ANewerReleaseReplacesTheProgram()
        {
            string exe = Path.Combine(Folder, "Eltavik.exe");
            string old = Path.Combine(Folder, "Eltavik_old.exe");
            // The real program bytes are restored in finally, so later tests find the program as
            // before.
            byte[] program = File.ReadAllBytes(exe);
            byte[] release = { 77, 90, 1, 2, 3 };
            try
            {
                using (Form1 form = Start())
                {
                    // A release equal to the running version, or older, must leave the program
                    // untouched and make no _old copy.
                    foreach (string version in new[] { "1.0.0.0", "0.9.9" })
                    {
                        Sql("delete from FTERMSW");
                        Sql("insert into FTERMSW values (@p0, @p1)", version, release);
                        Call(form, "CheckUpgrade");
                        Assert.Equal(program, File.ReadAllBytes(exe));
                        Assert.False(File.Exists(old));
                    }
                    Sql("update FTERMSW set VERSIONSW = '1.0.1'");
                    Click(form, "timer1_Tick");
                    // After a tick sees a newer release, the program holds the BLOB and
                    // Eltavik_old.exe holds the previous bytes.
                    Assert.Equal(release, File.ReadAllBytes(exe));
                    Assert.Equal(program, File.ReadAllBytes(old));
                }
            }
            finally
            {
                File.WriteAllBytes(exe, program);
                File.Delete(old);
            }
        }

        [Fact]
        public void ExitReportsStateTwo()
        {
            using (Form1 form = Start())
            {
                Click(form, "exitToolStripMenuItem_Click");
                Assert.Equal(2, Sql("select STATECURRENT from ELTAVIK").Rows[0][0]);
            }
        }

        [Fact]
        public void RefusedSettingsFilesAndSeparatorsInValues()
        {
            string file = Path.Combine(Folder, "missing.txt");
            string[] values = new string[8];
            Crypt crypt = new Crypt();
            // The lambda reads file when it is called, so each reassignment below changes which
            // file is loaded.
            Func<bool> load = () => crypt.load_setting(file, ref values[0], ref values[1], ref values[2], ref values[3], ref values[4], ref values[5], ref values[6], ref values[7]);
            File.Delete(file);
            Assert.False(load());
            file = Path.Combine(Folder, "plain.txt");
            File.WriteAllText(file, "SQLServer=local;");
            // A file that exists but is not in Save_Setting's format must be refused.
            Assert.False(load());
            file = Path.Combine(Folder, "separators.txt");
            // The path and password contain ';', '=' and '\', which must come back unchanged after
            // a save and a load.
            crypt.Save_Setting(file, "localhost", "3050", "C:\\data;1\\x=y.fdb", "ELTAVIK", ";a=b;;", "1", "1", "1");
            Assert.True(load());
            Assert.Equal(new[] { "C:\\data;1\\x=y.fdb", ";a=b;;", "1" }, new[] { values[2], values[4], values[7] });
        }
    }
}
