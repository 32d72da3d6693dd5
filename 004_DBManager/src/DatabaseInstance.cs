/*
 * Stores the SQL Server connection settings for a table of computer records and runs the reads and
 * writes on that table. The static constructor loads the settings once per process from an XML
 * file, and the password comes from a private secret store. Each instance opens its own
 * connection, which RecheckDBConnection reopens before each read. ChangeSettings checks or creates
 * the database, runs a default-values script, saves the XML file and the password, and only then
 * updates the shared values. Reads use the view, writes use the table, and every record query or
 * update on the instance connection locks on the DatabaseInstance type.
 */
using System;
using System.Data.Common;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Diagnostics;
using DBManager.DatabaseElements;
using PrivaLio;

namespace DBManager
{
    public class DatabaseInstance
    {
        private static readonly string FormatComputerStatusScriptPath;
        private static readonly string SettingsFilePath;
        private static readonly string CreateScriptFileName;
        private static readonly string DefaultValuesScriptPath;
        /// <summary>
        /// Secret store that holds only the password; the password is never written to the XML
        /// settings file.
        /// </summary>
        private static readonly LSA_Utils privateDataStore;
        private static readonly bool ShowAdditionalMessages;

        #region Database linking instance variables:
        /// <summary>
        /// One connection per instance, shared by every record read and write. It stays null when
        /// the settings are incomplete and is replaced by RecheckDBConnection whenever it is not
        /// open.
        /// </summary>
        private System.Data.SqlClient.SqlConnection dbConnection;
        #endregion

        /// <summary>
        /// These settings are static, so every instance in the process uses the same values. The
        /// defaults below apply until the static constructor or ChangeSettings overwrites them.
        /// </summary>
        private static string settingsServer;
        private static string settingsDatabase;
        private static string settingsSchema;
        private static string settingsComputersTable;
        private static string settingsComputersView;
        private static string settingsUsername;
        private static bool UseWindowsSecurity;
        private static string exceptionText;

        static DatabaseInstance()
        {
            DBManager.DatabaseInstance.settingsServer = null;
            DBManager.DatabaseInstance.settingsDatabase = null;
            DBManager.DatabaseInstance.settingsSchema = "dbo";
            DBManager.DatabaseInstance.settingsComputersTable = "AD_Computers";
            DBManager.DatabaseInstance.settingsComputersView = "AD_Computers_View";
            DBManager.DatabaseInstance.settingsUsername = null;
            DBManager.DatabaseInstance.UseWindowsSecurity = false;

            // The settings that ChangeSettings saves, read back at start (shared by the web
            // services and the monitoring service of this computer).
            SettingsFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                + "\\EllaVan\\USBBlocker\\DBManager.xml";
            // Reads and writes of the password go through this store under a fixed key name, so
            // every instance reads the same stored secret.
            privateDataStore = new LSA_Utils("L$DBManager");
            XMLPropertySaver.XMLClient settings = XMLPropertySaver.XMLClient.GetClient(SettingsFilePath,
                XMLPropertySaver.XMLClient.Rights.ReadRights);
            try
            {
                // A null client means no readable settings file, so server and database stay null
                // and new instances skip connecting.
                if (settings != null)
                {
                    // These keys are the same ones ChangeSettings writes, so a saved configuration
                    // reloads here.
                    setDatabase(settings[EncodedStrings.GetString(1307031606)]);
                    setServer(settings[EncodedStrings.GetString(1307032011)]);
                    setSchema(settings[EncodedStrings.GetString(1307032030)]);
                    setUsername(settings[EncodedStrings.GetString(1307032017)]);
                    // ChangeSettings stores the flag as bool.ToString(), so "True" round-trips to
                    // true. Any other text, including a missing value, gives false.
                    setUseIntegratedAuthorisation(settings[EncodedStrings.GetString(1307032034)] == true.ToString());
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Opens the instance connection with the shared settings. It never throws: any failure is
        /// only traced, and later calls recover through RecheckDBConnection.
        /// </summary>
        public DatabaseInstance()
        {
            try
            {
                string server = Server;
                // With no server or database there is nothing to connect to. dbConnection stays
                // null, which RecheckDBConnection treats as a connection still to be made.
                if (string.IsNullOrEmpty(server) || string.IsNullOrEmpty(DatabaseName))
                {
                    Trace.WriteLine(EncodedStrings.GetString(1307032986));
                    return;
                }
                this.dbConnection = new System.Data.SqlClient.SqlConnection(ComposeConnectionString());

                this.dbConnection.Open();
            }
            catch (Exception ex)
            {
                if (ShowAdditionalMessages)
                {
                    string pattern = @"Cannot connect to {0} on the {1} server. Server error: {2}";
                    Trace.WriteLine(
                        string.Format(pattern,
                            DatabaseName, Server, ex.Message));
                }
                // After a failed Open the connection object is kept but closed. Its state is not
                // Open, so the next RecheckDBConnection replaces it.
                if (this.dbConnection != null)
                {
                    this.dbConnection.Close();
                }
            }
        }

        #region Connection arguments (Server, DB, User)

        public static string Server
        {
            get
            {
                return DBManager.DatabaseInstance.settingsServer;
            }
        }

        private static void setServer(string value)
        {
            DBManager.DatabaseInstance.settingsServer = value;
        }
         
        public static string DatabaseName
        {
            get
            {
                return DBManager.DatabaseInstance.settingsDatabase;
            }
        }

        private static void setDatabase(string value)
        {
            DBManager.DatabaseInstance.settingsDatabase = value;
        }

        public static string Schema
        {
            get
            {
                return DBManager.DatabaseInstance.settingsSchema;
            }
        }

        private static void setSchema(string value)
        {
            DBManager.DatabaseInstance.settingsSchema = value;
        }

        public static string ComputerTableName
        {
            get
            {
                return DBManager.DatabaseInstance.settingsComputersTable;
            }
        }

        private static void setComputersTable(string value)
        {
            DBManager.DatabaseInstance.settingsComputersTable = value;
        }

        public static string ComputerViewName
        {
            get
            {
                return settingsComputersView;
            }
        }

        private static void setComputersView(string value)
        {
            DBManager.DatabaseInstance.settingsComputersView = value;
        }

        public static string Username
        {
            get
            {
                return DBManager.DatabaseInstance.settingsUsername;
            }
        }

        private static void setUsername(string value)
        {
            DBManager.DatabaseInstance.settingsUsername = value;
        }

        /// <summary>
        /// Has no cached copy: every call reads the secret store again. Errors are traced and
        /// rethrown to the caller.
        /// </summary>
        public static string Password
        {
            get
            {
                string result;
                try
                {
                    result = DBManager.DatabaseInstance.privateDataStore.ReadPrivateData();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                    throw ex;
                }
                
                return result;
            }
        }

        /// <summary>
        /// Writes the password to the secret store only. Errors are traced and rethrown, so
        /// ChangeSettings reports them through its outer catch.
        /// </summary>
        private static void setPassword(string value)
        {
            try
            {
                DBManager.DatabaseInstance.privateDataStore.SavePrivateData(value);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                throw ex; 
            }
        }

        public static bool UseIntegratedAuthorisation
        {
            get
            {
                return DBManager.DatabaseInstance.UseWindowsSecurity;
            }
        }

        private static void setUseIntegratedAuthorisation(bool value)
        {
            DBManager.DatabaseInstance.UseWindowsSecurity = value;
        }
        #endregion

        /// <summary>
        /// Returns error string if some settings are incorrect.
        /// Returns string.Empty if all settings are correct.
        /// </summary>
        public string CheckSettings(string server, string databaseName, 
            string username, string password, bool integratedAuth)
        {
            System.Data.SqlClient.SqlConnection sqlConnection = null;
            string result;
            try
            {
                sqlConnection = new System.Data.SqlClient.SqlConnection(
                    ComposeConnectionString(server, databaseName, username, password, integratedAuth)
                    );
                sqlConnection.Open();

                if (this.IsExist(server, databaseName, username, password, integratedAuth))
                {
                    result = string.Empty;
                }
                else
                {
                    result = EncodedStrings.GetString(1307032187);
                }
            }
            catch (Exception ex)
            {
                result = EncodedStrings.GetString(1307032109) + ex.Message;
            }
            finally
            {
                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Connects to the server alone: the empty database name leaves Database out of the
        /// connection string. An empty result means the login succeeded; otherwise the result is a
        /// message followed by the exception text.
        /// </summary>
        public string IsPinged(string server, string username, string password, bool integratedAuth)
        {
            System.Data.SqlClient.SqlConnection sqlConnection = null;
            try
            {
                sqlConnection = new System.Data.SqlClient.SqlConnection(
                    ComposeConnectionString(server, string.Empty, username, password, integratedAuth));
                sqlConnection.Open();
                return string.Empty;
            }
            catch (Exception ex)
            {
                return EncodedStrings.GetString(1307032518) + ex.Message;
            }
            finally
            {
                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                }
            }
        }

        /// <summary>
        /// Connects with the database already named in the connection string, so a missing or
        /// unreachable database already fails at Open. Any exception gives false, so the result
        /// cannot tell an unreachable server from a missing database.
        /// </summary>
        public bool IsExist(string server, string databaseName, 
            string username, string password, bool integratedAuth)
        {
            System.Data.SqlClient.SqlConnection sqlConnection = null;
            bool result;
            try
            {
                sqlConnection = new System.Data.SqlClient.SqlConnection(
                    ComposeConnectionString(server, databaseName, username, password, integratedAuth));
                sqlConnection.Open();

                System.Data.SqlClient.SqlCommand sqlCommand = sqlConnection.CreateCommand();
                // Only the single quotes in the name are doubled before it goes into the query
                // text. For example, O'Brien becomes O''Brien.
                sqlCommand.CommandText = string.Format(EncodedStrings.GetString(1307032548), EscapeSqlLiteral(databaseName));

                // Existence means the query returned at least one row. The reader is closed
                // together with the connection in the finally block.
                result = sqlCommand.ExecuteReader().HasRows;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(string.Format(
                    EncodedStrings.GetString(1307032491), ex.Message, ex.StackTrace));
                result = false;
            }
            finally
            {
                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Returns error string if something goes wrong.
        /// Returns string.Empty in success case.
        /// </summary>
        private string CreateDatabase(string server, string databaseName,
            string username, string password, bool integratedAuth)
        {
            System.Data.SqlClient.SqlConnection sqlConnection = null;
            try
            {
                try
                {
                    sqlConnection = new System.Data.SqlClient.SqlConnection(
                        ComposeConnectionString(server, string.Empty, username, password, integratedAuth));
                    sqlConnection.Open();
                }
                catch (Exception ex)
                {
                    // An open failure returns at once. The outer finally still runs, but
                    // sqlConnection may be null at that point, which it checks.
                    string err = EncodedStrings.GetString(1307032431) + ex.Message;
                    System.Diagnostics.Trace.TraceError(err + EncodedStrings.GetString(1307032333) + ex.StackTrace);
                    return err;
                }

                try
                {
                    System.Data.SqlClient.SqlCommand sqlCommand = sqlConnection.CreateCommand();
                    string text = new StreamReader(CreateScriptFileName).ReadToEnd();
                    // The script is used as a string.Format pattern with the database name as {0}.
                    // Any literal braces in the script must therefore be doubled.
                    sqlCommand.CommandText = string.Format(text, databaseName);
                    System.Data.SqlClient.SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
                    // An empty result from the script counts as success. Any returned row is
                    // reported as an error message that includes the database name.
                    if (!sqlDataReader.HasRows)
                    {
                        return string.Empty;
                    }
                    string text2 = EncodedStrings.GetString(1307032350);
                    return string.Format(text2, databaseName);
                }
                catch (Exception ex2)
                {
                    string err = string.Format(EncodedStrings.GetString(1307031783) + ex2.Message, new object[0]);
                    System.Diagnostics.Trace.TraceError(err + EncodedStrings.GetString(1307031711) + ex2.StackTrace);
                    return err;
                }
            }
            finally
            {
                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                }
            }
        }

        /// <summary>
        /// Returns an empty string on success or an error message. It has no partial success: the
        /// shared settings change only after the database is ready, the defaults script has run and
        /// the settings file is saved.
        /// </summary>
        public string ChangeSettings(string server, string databaseName, string username, 
            string password, bool integratedAuth)
        {
            //Checks whether database with such name exists.
            //Returns IsExist() == true if there is successfull connection to the Server
            //and such database exists.
            if (!this.IsExist(server, databaseName, username, password, integratedAuth))
            {
                //we need to create database at the server
                string result = this.CreateDatabase(
                    server,  databaseName, username, password, integratedAuth);
                // A non-empty result from CreateDatabase stops the change here, so the file and
                // the in-memory settings keep their old values.
                if (!string.IsNullOrEmpty(result))
                {
                    return result;
                }
            }

            // Empties the connection pools, so the connections opened next are new physical
            // connections and not pooled ones from earlier settings.
            System.Data.SqlClient.SqlConnection.ClearAllPools();
            System.Data.SqlClient.SqlConnection sqlConnection = null;

            try
            {
                try
                {
                    try
                    {
                        sqlConnection = new System.Data.SqlClient.SqlConnection(
                            ComposeConnectionString(server, databaseName, username, password, integratedAuth));
                        sqlConnection.Open();
                    }
                    catch (Exception ex)
                    {
                        string err = EncodedStrings.GetString(1307032431) + ex.Message;
                        System.Diagnostics.Trace.TraceError(err + EncodedStrings.GetString(1307032333) + ex.StackTrace);
                        return err;
                    }

                    try
                    {
                        string text = new StreamReader(DefaultValuesScriptPath).ReadToEnd();
                        // Splits the defaults script into batches at lines that hold only GO. For
                        // example, "A\r\nGO\r\nB" runs as two commands, "A" and "B".
                        // RemoveEmptyEntries drops the empty pieces between separators that follow
                        // each other.
                        string[] array = text.Split(new string[]
						{
							"\r\nGO\r\n", "\r\nGO \r\n", "\nGO\n", "\r\nGO\r\n"
						}, StringSplitOptions.RemoveEmptyEntries);

                        // The batches run in file order with no transaction. If one fails, the
                        // batches before it stay applied and the method returns the error.
                        foreach (string statement in array)
                        {
                            System.Data.SqlClient.SqlCommand sqlCommand = sqlConnection.CreateCommand();
                            sqlCommand.CommandText = statement;
                            sqlCommand.ExecuteNonQuery();
                        }

                    }
                    catch (Exception ex)
                    {
                        string err = EncodedStrings.GetString(1307031617) + ex.Message;
                        System.Diagnostics.Trace.TraceError(err + EncodedStrings.GetString(1307032333) + ex.StackTrace);
                        return err;
                    }

                    //Ensure that the settings file directory exists:
                    Directory.CreateDirectory(SettingsFilePath.Remove(SettingsFilePath.LastIndexOf('\\')));

                    //Update settings file:
                    XMLPropertySaver.XMLClient XMLClient = 
                        XMLPropertySaver.XMLClient.GetClient(SettingsFilePath, 
                        XMLPropertySaver.XMLClient.Rights.WriteRights);
                    if (XMLClient == null)
                    {
                        System.Diagnostics.Trace.WriteLine(
                            EncodedStrings.GetString(1307031651) + SettingsFilePath 
                            + EncodedStrings.GetString(1307031579));
                        return EncodedStrings.GetString(1307031571);
                    }
                    XMLClient[EncodedStrings.GetString(1307031606)] = databaseName;
                    XMLClient[EncodedStrings.GetString(1307032011)] = server;
                    // Schema is written back with its current value, because this method takes no
                    // schema argument.
                    XMLClient[EncodedStrings.GetString(1307032030)] = Schema;
                    XMLClient[EncodedStrings.GetString(1307032017)] = username;
                    XMLClient[EncodedStrings.GetString(1307032034)] = integratedAuth.ToString();

                    if (!XMLClient.Save())
                    {
                        System.Diagnostics.Trace.WriteLine(
                            EncodedStrings.GetString(1307031937) + SettingsFilePath
                            + EncodedStrings.GetString(1307031579));

                        return EncodedStrings.GetString(1307031903);
                    }
                    
                    // The in-memory settings change only after a successful save, so the file and
                    // the memory agree. The password goes to the secret store, and if that fails
                    // the outer catch returns an error after the file is already saved.
                    setDatabase(databaseName);
                    setServer(server);
                    setUseIntegratedAuthorisation(
                        integratedAuth);
                    setUsername(username);
                    setPassword(password);
                    // Opens a new connection only when the current one is missing or not open. An
                    // already open connection is kept.
                    this.RecheckDBConnection();
                }
                catch (Exception ex)
                {
                    string err = string.Format(EncodedStrings.GetString(1307031816), ex.Message, ex.StackTrace);
                    System.Diagnostics.Trace.TraceError(err);
                    return EncodedStrings.GetString(1307033285) + ex.Message;
                }
            }
            finally
            {
                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                }
            }
            System.Diagnostics.Trace.WriteLine(EncodedStrings.GetString(1307033296));
            return string.Empty;
        }


        #region Privates for internal use only

        /// <summary>
        /// Builds a connection string from the parts. Example: server srv, database db and
        /// integrated auth give "Server = srv;Database = db;Integrated Security = SSPI;". Without
        /// integrated auth the end becomes "User ID = u;password = p;". An empty or null database
        /// leaves the Database part out.
        /// </summary>
        private static string ComposeConnectionString(string server,
            string database, string username, string password, bool useIntegratedAuth)
        {
            string result = "Server = " + server + ";";
            if (!string.IsNullOrEmpty(database))
            {
                result = result + "Database = " + database + ";";
            }
            if (useIntegratedAuth)
            {
                result += "Integrated Security = SSPI;";
            }
            else
            {
                result = string.Concat(new string[]
				{
					result, 
                    "User ID = ", 
                    username, 
                    ";password = ", 
                    password, 
                    ";"
				});
            }
            return result;
        }

        /// <summary>
        /// Composes statement by filter string.
        /// </summary>
        /// <param name="filter">Filter string.</param>
        private static string ComposeStatement(string filter, int state)
        {
            string call = ResourceTexts.QuinaryText;
            if (state > 0)
            {
                call = call + EncodedStrings.GetString(1307033050) + state.ToString();
            }
            return string.Format(call, EscapeSqlLiteral(filter.ToLower().Replace('*', '%')));
        }

        private static string EscapeSqlLiteral(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL string, and
            // returns null for null.
            return value == null ? null : value.Replace("'", "''");
        }

        private static string QuoteSqlIdentifier(string name)
        {
            // Wraps a name in brackets and doubles each closing bracket: "a]b" becomes "[a]]b]",
            // and null becomes "[]".
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        private static string GetExceptionString()
        {
            return DatabaseInstance.exceptionText;
        }

        private static void SetExceptionString(string value)
        {
            DatabaseInstance.exceptionText = value;
        }

        /// <summary>
        /// Builds the string from the saved settings. Password is read even when integrated
        /// authentication is on, so a failure in the secret store makes this throw in both modes.
        /// </summary>
        private static string ComposeConnectionString()
        {
            return DatabaseInstance.ComposeConnectionString(
                DatabaseInstance.Server, DatabaseName, Username, Password, 
                UseIntegratedAuthorisation);
        }

        /// <summary>
        /// Builds the three-part table name without quoting. With the defaults and a database named
        /// Db it gives "Db.dbo.AD_Computers".
        /// </summary>
        private static string ComposeColumnName()
        {
            return DatabaseInstance.DatabaseName + '.' + DatabaseInstance.Schema + '.' + DatabaseInstance.ComputerTableName;
        }

        /// <summary>
        /// Gives the same three-part form for the view, for example "Db.dbo.AD_Computers_View".
        /// Every read queries this view.
        /// </summary>
        private static string ComposeViewName()
        {
            return DatabaseInstance.DatabaseName + '.' + DatabaseInstance.Schema + '.' + DatabaseInstance.ComputerViewName;
        }

        /// <summary>
        /// Never throws. When the reconnect fails, dbConnection may be null or closed, and the
        /// calling method's own catch handles the failed command.
        /// </summary>
        private void RecheckDBConnection()
        {
            try
            {
                if (this.dbConnection == null || this.dbConnection.State != System.Data.ConnectionState.Open)
                {
                    this.dbConnection = new System.Data.SqlClient.SqlConnection(
                        ComposeConnectionString());
                    dbConnection.Open();
                }
            }
            catch (Exception ex)
            {
                // The extra-messages flag decides whether the full exception, with its stack
                // trace, or only the message is traced.
                if (ShowAdditionalMessages)
                {
                    System.Diagnostics.Trace.WriteLine(EncodedStrings.GetString(1307033060) + ex.ToString());
                }
                else System.Diagnostics.Trace.WriteLine(EncodedStrings.GetString(1307033060) + ex.Message);

            }
        }
        #endregion	//Privates


        #region Basic methods API implementation
        public ICollection<Computer> GetComputers()
        {
            string selectRecords =
                @"SELECT * FROM {0}";
            // Reads every row of the view with no filter and no paging.
            return this.ComputerTableEnquire(string.Format(selectRecords, ComposeViewName()));
        }

        /// <summary>
        /// Выбирает из БД компьтеры, заданные колекцией
        /// </summary>
        public ICollection<Computer> GetComputers(IEnumerable<int> ids)
        {
            string selectRecords =
                @"SELECT * FROM {0} WHERE ID IN ({1})";

            // Builds a comma list from the ids. For example, 4, 9 gives "4, 9, ", and cutting two
            // characters leaves "4, 9". The ids are ints, so they are written as digits.
            StringBuilder idString = new StringBuilder();
            foreach (int i in ids)
            {
                idString.AppendFormat(@"{0}, ", i);
            }

            //Если в коллекции не было экземпляров
            if (idString.Length == 0)
                return new List<Computer>();
            
            //Удаляем лишнюю запятую в конце
            idString.Length -= 2;

            // Each id in the list matches the view's ID column in the IN clause.
            return this.ComputerTableEnquire(string.Format(selectRecords,
                ComposeViewName(),
                idString.ToString() ));
        }

        /// <summary>
        /// Reads one page of rows. The format from ResourceTexts.QuaternaryText gets begin as {0},
        /// end as {1}, the filter clause as {2}, the ORDER BY list as {3} and the view name as {4}.
        /// </summary>
        public ICollection<Computer> GetComputers(int begin, int end, 
            IEnumerable<KeyValuePair<string, bool>> orderColumns, string filterValue, int state)
        {
            String statement = ComposeStatement(filterValue, state);

            StringBuilder ordercolumns = new StringBuilder();
            // Each key is bracket-quoted and followed by one of two fragments chosen by the bool,
            // then a comma. For example, ("Name", true) adds "[Name]", the fragment for true, and
            // ",". The last comma is left on the list.
            foreach (KeyValuePair<string, bool> pair in orderColumns)
            {
                ordercolumns.Append(QuoteSqlIdentifier(pair.Key));
                if (pair.Value)
                {
                    ordercolumns.Append(EncodedStrings.GetString(1307026162));
                }
                else
                {
                    ordercolumns.Append(EncodedStrings.GetString(1307026055));
                }
                ordercolumns.Append(@",");
            }

            string text = ResourceTexts.QuaternaryText;
            string selectRecords = string.Format(text,
                begin,
                end,
                statement,
                ordercolumns,
                ComposeViewName());

            return this.ComputerTableEnquire(selectRecords);
        }

        /// <summary>
        /// Runs one SELECT on the instance connection and turns each row into a Computer. It
        /// returns null if any row fails to parse. If the query throws, it returns the rows read so
        /// far, which can be an empty list.
        /// </summary>
        private ICollection<Computer> ComputerTableEnquire(string selectRecords)
        {
            Trace.WriteLineIf(ShowAdditionalMessages, "selectRecords: \r\n\r\n" + selectRecords);
            List<Computer> result = new List<Computer>();

            DbDataReader dataReader = null;

            // The lock on the type is shared with every other record method, including those on
            // other instances. Only one of them touches the database at a time in this process.
            lock (typeof(DatabaseInstance))
            {
                try
                {
                    // preparing datareader
                    this.RecheckDBConnection();

                    DbCommand dbCmd = this.dbConnection.CreateCommand();
                    dbCmd.CommandText = selectRecords;

                    dbCmd.Prepare();
                    dataReader = dbCmd.ExecuteReader();

                    while (dataReader.Read())
                    {
                        Computer computer = Computer.ParseDBStrings(dataReader);
                        if (computer == null)
                        {
                            // The whole result is dropped on the first row that does not parse.
                            // The finally block still closes the reader before the return.
                            return null;
                        }
                        result.Add(computer);
                    }
                }
                catch (Exception ex)
                {
                    if (ShowAdditionalMessages)
                    {
                        System.Diagnostics.Trace.WriteLine(ex.Message);
                    }
                }
                finally
                {
                    if (dataReader != null)
                    {
                        dataReader.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null when no row has that ID, when the row does not parse, or when the query
        /// throws. Only the first row is read.
        /// </summary>
        public Computer GetComputer(int id)
        {
            string value = "SELECT * FROM {0} WHERE ID={1}";
            Computer result = null;
            DbDataReader sqlDataReader = null;

            lock (typeof(DatabaseInstance))
            {
                try
                {
                    this.RecheckDBConnection();
                    DbCommand sqlCommand = this.dbConnection.CreateCommand();
                    // The id is an int, so it goes into the query text as digits.
                    sqlCommand.CommandText = string.Format(value, ComposeViewName(), id);

                    sqlCommand.Prepare();
                    sqlDataReader = sqlCommand.ExecuteReader();
                    if (sqlDataReader.Read())
                    {
                        result = Computer.ParseDBStrings(sqlDataReader);
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLineIf(ShowAdditionalMessages, ex.ToString());
                    result = null;
                    return result;
                }
                finally
                {
                    if (sqlDataReader != null)
                    {
                        sqlDataReader.Close();
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Counts the view rows that match the same filter clause GetComputers uses, so paging
        /// totals agree with the pages. It returns -1 on any error or when no row comes back.
        /// </summary>
        public int RowCount(string filterValue, int state)
        {
            string statement = ComposeStatement(filterValue, state);

            const string selectCount = @"SELECT COUNT(*) FROM {0} {1}";

            DbDataReader dataReader = null;

            lock (typeof(DatabaseInstance))
            {
                try
                {
                    this.RecheckDBConnection();

                    DbCommand dbCmd = this.dbConnection.CreateCommand();
                    dbCmd.CommandText = string.Format(selectCount, ComposeViewName(), statement);

                    dbCmd.Prepare();
                    dataReader = dbCmd.ExecuteReader();

                    if (dataReader.Read())
                        return (int)dataReader[0];

                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLineIf(ShowAdditionalMessages, ex.ToString());
                    return -1;
                }
                finally
                {
                    if (dataReader != null)
                    {
                        dataReader.Close();
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Maps the status to the stored code: Suscess is 1, Failed is 3, and any other status is
        /// -1. The blocked flag becomes "1" or "0". It returns false when the statement throws or
        /// changes no row.
        /// </summary>
        public bool UpdateComputer(Computer comp)
        {
            int value;
            switch (comp.CurrentStatus)
            {
                case DBManager.DatabaseElements.Computer.Status.Suscess:
                    value = 1;
                    break;
                case DBManager.DatabaseElements.Computer.Status.Failed:
                    value = 3;
                    break;
                default:
                    value = -1;
                    break;
            }
            string value2 = comp.HasBlockedDevice ? "1" : "0";
            Type obj;
            // Entering and leaving the monitor by hand is the same as a lock on the type, so
            // updates never overlap reads.
            System.Threading.Monitor.Enter(obj = typeof(DatabaseInstance));
            try
            {
                // The ResourceTexts.TertiaryText format gets the table as {0}, the name as {1},
                // the status code as {2}, the extra info as {3}, the blocked flag as {4} and the
                // ID as {5}. Only the two text values are quote-escaped.
                string commandText = string.Format(ResourceTexts.TertiaryText,
                    ComposeColumnName(),
                    EscapeSqlLiteral(comp.Name),
                    value,
                    EscapeSqlLiteral(comp.AdditionalInfo),
                    value2,
                    comp.ID);

                // Unlike the read methods, this does not call RecheckDBConnection first. A closed
                // or null connection makes the command throw, and the method returns false.
                System.Data.SqlClient.SqlCommand sqlCommand = new System.Data.SqlClient.SqlCommand(
                    commandText,
                    this.dbConnection);
                try
                {
                    int num = sqlCommand.ExecuteNonQuery();
                    if (num < 1)
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    if (ShowAdditionalMessages)
                    {
                        System.Diagnostics.Trace.WriteLine(
                            EncodedStrings.GetString(1307025937) + ex.ToString());
                    }
                    return false;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(obj);
            }
            return true;
        }

        /// <summary>
        /// Inserts a record with the same status mapping and flag as UpdateComputer but without an
        /// ID. The format comes from ResourceTexts.SecondaryText, with {0} to {4} in the same order
        /// as in UpdateComputer.
        /// </summary>
        public bool AddComputer(Computer comp)
        {
            int value;
            switch (comp.CurrentStatus)
            {
                case DBManager.DatabaseElements.Computer.Status.Suscess:
                    value = 1;
                    break;
                case DBManager.DatabaseElements.Computer.Status.Failed:
                    value = 3;
                    break;
                default:
                    value = -1;
                    break;
            }
            string value2 = comp.HasBlockedDevice ? "1" : "0";
            Type obj;
            System.Threading.Monitor.Enter(obj = typeof(DatabaseInstance));
            try
            {
                string commandText = string.Format(
                    ResourceTexts.SecondaryText,
                    ComposeColumnName(),
                    EscapeSqlLiteral(comp.Name),
                    value,
                    EscapeSqlLiteral(comp.AdditionalInfo),
                    value2);
                // The statement is trimmed before it runs. Success means at least one row was
                // changed.
                System.Data.SqlClient.SqlCommand sqlCommand = new System.Data.SqlClient.SqlCommand(
                    commandText.Trim(), 
                    this.dbConnection);
                try
                {
                    int num = sqlCommand.ExecuteNonQuery();
                    if (num < 1)
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    if (ShowAdditionalMessages)
                    {
                        System.Diagnostics.Trace.WriteLine(
                            EncodedStrings.GetString(1307025971) + ex.ToString());
                    }
                    return false;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(obj);
            }
            return true;
        }

        /// <summary>
        /// Uses the ResourceTexts.PrimaryText format with the same five arguments as AddComputer,
        /// so the statement decides by name whether to add or update. Any exception gives false and
        /// is not traced.
        /// </summary>
        public bool AddOrUpdate(Computer comp)
        {
            int value;
            switch (comp.CurrentStatus)
            {
                case DBManager.DatabaseElements.Computer.Status.Suscess:
                    value = 1;
                    break;
                case DBManager.DatabaseElements.Computer.Status.Failed:
                    value = 3;
                    break;
                default:
                    value = -1;
                    break;
            }
            string value2 = comp.HasBlockedDevice ? "1" : "0";
            Type obj;
            System.Threading.Monitor.Enter(obj = typeof(DatabaseInstance));
            try
            {
                string statementFormat = ResourceTexts.PrimaryText;
                    object[] statementArgs = new object[5];
                    statementArgs[0] = ComposeColumnName();
                    statementArgs[1] = EscapeSqlLiteral(comp.Name);
                    statementArgs[2] = value;
                    statementArgs[3] = EscapeSqlLiteral(comp.AdditionalInfo);
                    statementArgs[4] = value2;
                string statement = string.Format(statementFormat, statementArgs).Trim();
                if (ShowAdditionalMessages)
                {
                    System.Diagnostics.Trace.WriteLine(statement);
                }
                System.Data.SqlClient.SqlCommand sqlCommand = new System.Data.SqlClient.SqlCommand(statement, this.dbConnection);
                try
                {
                    int num = sqlCommand.ExecuteNonQuery();
                    if (num < 1)
                    {
                        return false;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(obj);
            }
            return true;
        }

        public bool RemoveComputer(Computer comp)
        {
            // Wraps the single record in an array, so it follows the same rules as a batch delete
            // of one record.
            return this.RemoveComputers(new Computer[]
			{
				comp
			});
        }

        /// <summary>
        /// An empty collection returns true without touching the database, and a null collection
        /// throws at Count. The result is true when at least one row was deleted, even if fewer
        /// than requested.
        /// </summary>
        public bool RemoveComputers(ICollection<Computer> computers)
        {
            if (computers.Count == 0)
            {
                return true;
            }
            string text = EncodedStrings.GetString(1307026392);
            foreach (Computer current in computers)
            {
                // Each ID is added as digits between two fixed fragments. Cutting the last two
                // characters afterwards removes the separator left after the final ID.
                text = text + EncodedStrings.GetString(1307026316) + current.ID.ToString() + EncodedStrings.GetString(1307026335);
            }
            text = text.Remove(text.Length - 2);
            lock (typeof(DatabaseInstance))
            {
                // The built text is itself a format pattern whose {0} becomes the table name. The
                // command runs on the instance connection without RecheckDBConnection.
                System.Data.SqlClient.SqlCommand sqlCommand = new System.Data.SqlClient.SqlCommand(
                    string.Format(text, ComposeColumnName()), this.dbConnection);
                try
                {
                    int num = sqlCommand.ExecuteNonQuery();
                    if (num < 1)
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(ex.Message);
                    return false;
                }
            }
            return true;
        }

#endregion //Basic methods API implementation

    }
}
