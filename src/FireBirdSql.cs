/*
 * Runs SQL against one Firebird connection, built once from the host, port, database, user and
 * password with the UTF8 character set. Every query goes through Run, which opens the connection
 * when it is not open, does the work in a transaction of its own, commits, and sets Database_OK.
 * On failure Run writes an ERROR line through parent.debug and closes the connection, so the next
 * call opens it again. Each initial/execute pair keeps its command in a field, so an execute call
 * runs whatever was set last, or the empty string if nothing was set.
 */
using System;
using System.Data;
using System.IO;
using FirebirdSql.Data.FirebirdClient;

namespace Eltavik
{
    /// <summary>
    /// SQL against a Firebird server. Every call commits what it changes.
    /// </summary>
    public class FireBirdSql : SQL
    {
        private Form1 parent;
        private FbConnection connection;
        private string dataCommand = "";
        private string procCommand = "";

        /// <param name="pooling">Keep closed connections in the client's pool</param>
        public FireBirdSql(Form1 parent, string Hostname, string Database, string User, string Password, int Port, bool pooling)
        {
            this.parent = parent;
            FbConnectionStringBuilder cs = new FbConnectionStringBuilder();
            cs.DataSource = Hostname;
            cs.Port = Port;
            cs.Database = Database;
            cs.UserID = User;
            cs.Password = Password;
            cs.Charset = "UTF8";
            cs.Pooling = pooling;
            connection = new FbConnection(cs.ToString());
        }

        public override DataTable get_data_singel_command(string command)
        {
            DataTable table = new DataTable();
            // The table exists before Run, so a failed call still returns a DataTable and never
            // null.
            Run(command, delegate(FbCommand cmd) { new FbDataAdapter(cmd).Fill(table); });
            return table;
        }

        public override void data_command_initial(string command)
        {
            dataCommand = command;
        }

        public override int data_command_execute()
        {
            // Stays -1 when Run fails, because the delegate that sets it never completes.
            int rows = -1;
            Run(dataCommand, delegate(FbCommand cmd) { rows = cmd.ExecuteNonQuery(); });
            return rows;
        }

        public override void data_command_executue_proc_initial(string command)
        {
            procCommand = command;
        }

        public override DataTable data_command_execute_proc_execute()
        {
            // Runs the procedure select like any other query, with its own transaction and the
            // same error handling.
            return get_data_singel_command(procCommand);
        }

        public override bool Read_BLOB_to_file(string command, string filename)
        {
            bool written = false;
            Run(command, delegate(FbCommand cmd)
            {
                using (FbDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // A NULL BLOB makes this cast throw; Run catches that like any SQL error,
                        // so the method returns false and Database_OK becomes false.
                        File.WriteAllBytes(filename, (byte[])reader[0]);
                        written = true;
                    }
                }
            });
            return written;
        }

        public override void close_connection()
        {
            // After this, the next call's Run finds the connection not open and reopens it.
            connection.Close();
        }

        /// <summary>
        /// Runs the command in a transaction of its own and commits it
        /// </summary>
        private void Run(string command, Action<FbCommand> work)
        {
            try
            {
                // Needed after close_connection or after a failed call, both of which leave the
                // connection closed.
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }
                using (FbTransaction transaction = connection.BeginTransaction())
                using (FbCommand cmd = new FbCommand(command, connection, transaction))
                {
                    work(cmd);
                    // Reached only if the work returns; when it throws, the transaction is
                    // disposed without a commit.
                    transaction.Commit();
                }
                Database_OK = true;
            }
            catch (Exception ex)
            {
                Database_OK = false;
                parent.debug.Add_text("ERROR: SQL: " + ex.Message + " Command: " + command);
                // Closing drops a connection that may be broken, so the next Run starts with a
                // fresh Open.
                connection.Close();
            }
        }
    }
}
