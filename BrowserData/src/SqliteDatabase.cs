using System.IO;
using System.Data.Odbc;

namespace BrowserData
{
	/// <summary>
    /// Connecting to sqlite: Runs Database Provider for Sqlite ORM
	/// </summary>
	internal class SqliteDatabase
	{
        #region Members
		/// <summary>
		/// The database file is reached through a preconfigured ODBC data source; the file path is
		/// appended as its Database value.
		/// </summary>
		private const string ConnectionPrefix = "DSN=WD_SQL3 Datasource;Database=";
        public OdbcConnection Connection;
        #endregion

        #region Constructor
		/// <summary>
		/// Instantiate the class and oppen the sqlite connection.
		/// </summary>
		/// <param name="p_fn">Database file name with full path</param>
        public SqliteDatabase(string p_fn)
        {
            // Callers catch FileNotFoundException separately and log it only as a warning.
            if (!File.Exists(p_fn))
                throw new FileNotFoundException(ErrorMessages.Format("File_Not_Found", p_fn));

            // A file held open, such as by a running browser, is refused before connecting.
            if (FileHelper.IsFileLocked(p_fn)) throw new IOException(ErrorMessages.Format("File_Opened", p_fn));
            // The driver opens the file natively, where only the host's own separator stands.
            Connection = new OdbcConnection(ConnectionPrefix + p_fn.Replace('\\', Path.DirectorySeparatorChar));
            Connection.Open();
        }
		#endregion

        #region Methods (ORM)
		/// <summary>
		/// Closes the connection.
		/// </summary>
		public void Close()
		{
            if (Connection != null) Connection.Close();
		}
		/// <summary>
		/// Create instance of a sqlite command
		/// </summary>
		/// <param name="p_sql">query to execute</param>
        public OdbcCommand CreateCommand(string p_sql)
		{
            return new OdbcCommand(p_sql, Connection);
		}
		/// <summary>
		/// Create instance of a sqlite command and add parameters to it
		/// </summary>
		/// <param name="p_sql">query to execute</param>
		/// <param name="p_prm">query parameters</param>
        public OdbcCommand CreateParameterizedCommand(string p_sql, params OdbcParameter[] p_prm)
		{
            OdbcCommand com = CreateCommand(p_sql);
            AddParameters(com, p_prm);
            return com;
		}
		/// <summary>
		/// Adds parameters to command
		/// </summary>
		/// <param name="p_com">SQL command</param>
		/// <param name="p_prm">query parameters</param>
        public static void AddParameters(OdbcCommand p_com, params OdbcParameter[] p_prm)
		{
            // Each parameter is copied because an OdbcParameter can belong to only one command's
            // collection, and callers reuse one array for several commands.
            int len = p_prm.Length;
			if (len != 0)
			{
                var prms = new OdbcParameter[len];
				for (int i = 0; i < len; i++)
				{
                    prms[i] = new OdbcParameter();
                    prms[i].OdbcType = p_prm[i].OdbcType;
                    prms[i].Value = p_prm[i].Value;
				}
                p_com.Parameters.AddRange(prms);
			}
		}
        /// <summary>
        /// Execute VACUUM query
        /// </summary>
        public void Vacuum()
        {
            // Reclaims space freed by deletes so removed data does not remain in the file.
            OdbcCommand cmd = CreateCommand("VACUUM");
            cmd.ExecuteNonQuery();
        }
        #endregion
	}
}
