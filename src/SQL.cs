using System.Data;

namespace Eltavik
{
    /// <summary>
    /// Interface class to the database. A failed call writes an ERROR line to the debug file
    /// and gives an empty DataTable, -1 or false, with Database_OK false.
    /// </summary>
    public abstract class SQL
    {
        /// <summary>
        /// True when the last call reached the database
        /// </summary>
        public bool Database_OK { get; protected set; }

        /// <summary>
        /// Returns the rows of the command
        /// </summary>
        public abstract DataTable get_data_singel_command(string command);

        /// <summary>
        /// Sets the command that data_command_execute runs
        /// </summary>
        public abstract void data_command_initial(string command);

        /// <summary>
        /// Runs the command set by data_command_initial and returns the number of rows changed
        /// </summary>
        public abstract int data_command_execute();

        /// <summary>
        /// Sets the procedure select that data_command_execute_proc_execute runs
        /// </summary>
        public abstract void data_command_executue_proc_initial(string command);

        /// <summary>
        /// Runs the procedure select set by data_command_executue_proc_initial and returns its rows
        /// </summary>
        public abstract DataTable data_command_execute_proc_execute();

        /// <summary>
        /// Writes the BLOB of the first row's first column to the file
        /// </summary>
        public abstract bool Read_BLOB_to_file(string command, string filename);

        public abstract void close_connection();
    }
}
