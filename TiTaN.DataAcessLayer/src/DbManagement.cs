/*
 * Builds and runs MySQL statements for the web application, keeping one connection, one shared
 * command and one transaction per thread in ThreadStatic fields, so every call on a thread reuses
 * them. GetSingle, ExecuteNonQuery and GetData run raw SQL text on their own commands. The DML
 * methods assemble select, insert, update and delete text from a ColumnsDetails description and
 * bind values as @parameterN and @conditionParameterN through AddComparisonOperator. Each DML
 * method then records its final text and parameters in CurrentSqlStatement and
 * CurrentSqlParameters. BeginTransaction has to run before the writes that should share a
 * transaction, and CommitTransaction or RollbackTransaction ends it. The write methods set an
 * application-state flag per cache key to true, and SelectRecords uses that flag to decide between
 * the ASP.NET Cache and a fresh query.
 */
using System;
using System.Data;
using System.Web.Security;
using System.Data.SqlClient;
using System.Collections;
using System.Configuration;
using System.Web;
using MySql.Data.MySqlClient;
using System.Web.Caching;


namespace TiTaN.DataAcessLayer
{
    /// <summary>
    /// All members are static and all mutable state sits in ThreadStatic fields, so state is shared
    /// by every call made on one thread and never seen by another thread.
    /// </summary>
    public static class DbManagement
    {
        //each thread, so each request, keeps its own connection, command and transaction
        [ThreadStatic] private static MySqlConnection threadConnection;
        /// <summary>
        /// Shared command used by the insert, update and delete methods and GetLastInsertedID.
        /// BeginTransaction replaces it with a command created from the connection so that it
        /// carries the transaction.
        /// </summary>
        [ThreadStatic] private static MySqlCommand threadCommand;
        /// <summary>
        /// Non-null from BeginTransaction until a successful commit or rollback on this thread.
        /// </summary>
        [ThreadStatic] private static MySqlTransaction sqlTrans;
        /// <summary>
        /// Created on the first access on each thread from the DatabaseConnectionString app
        /// setting, but not opened here. The same object is then reused, and opened and closed, for
        /// the rest of the thread's life.
        /// </summary>
        private static MySqlConnection sqlCon { get { return threadConnection ?? (threadConnection = new MySqlConnection(ConfigurationSettings.AppSettings["DatabaseConnectionString"])); } }
        /// <summary>
        /// The getter creates an empty command on first access. The setter exists so
        /// BeginTransaction can swap in a command bound to the connection.
        /// </summary>
        private static MySqlCommand sqlCmd { get { return threadCommand ?? (threadCommand = new MySqlCommand()); } set { threadCommand = value; } }

        #region Data Access Parameter
        //Check that there is any transaction execiting
        [field: ThreadStatic] private static bool UseTransaction { get; set; }

        //stores a population of param name and value for the consequitive sql statment
        [field: ThreadStatic] public static string CurrentSqlStatement { get; set;}
        /// <summary>
        /// Backing field for CurrentSqlParameters, created on first access.
        /// </summary>
        [ThreadStatic] private static Hashtable threadSqlParameters;
        /// <summary>
        /// Maps parameter name to value for the last statement built by SelectRecords or a write
        /// method. Their finally blocks clear and refill it, so it reflects the latest call even
        /// when that call threw.
        /// </summary>
        public static Hashtable CurrentSqlParameters { get { return threadSqlParameters ?? (threadSqlParameters = new Hashtable()); } }

        /// <summary>
        /// Return the current database connection state.
        /// </summary>
        /// <returns>Returns connection enumeration value.</returns>
        public static ConnectionState CurrentConnectionState { get { return sqlCon.State; } }

        #endregion

        #region Connection Management

        /// <summary>
        /// Opens a database connection , mainly used by Transactions but can be used 
        /// on a stand alone instance
        /// </summary>
        /// <returns>Returns a bool value specifing if the connection status was established</returns>
        public static bool OpenConnection()
        {
            // The result is true only when this call opened the connection; false means the
            // connection was already open.
            bool ConnectionOpen = false;
            // Any state other than Open, such as Broken, is first reset to Closed, so Open always
            // starts from a closed connection.
            if (sqlCon.State != ConnectionState.Open)
            {
               //make sure that the old connection is closed
                CloseConnection();
                sqlCon.Open();
                ConnectionOpen = true;
            }
            return ConnectionOpen;
        }

        /// <summary>
        /// Closes is connection status is opened.
        /// </summary>
        /// <returns>Returns a bool value depending if the connection actually closed</returns> 
        public static bool CloseConnection()
        {
            // The result is true only when this call actually called Close.
            bool ConnectionClosed = false;
            // This also closes connections in non-Closed states other than Open, which is what
            // OpenConnection relies on to reset a broken connection.
            if (sqlCon.State != ConnectionState.Closed)
            {
                sqlCon.Close();
                ConnectionClosed = true;
            }
            return ConnectionClosed;
        }

        #endregion

        #region Transactional Access Layer

        //Nearly for insert and update statements when it is required to use a database transaction cycle.
        public static bool BeginTransaction()
        {
            // Always returns true when it returns at all; failures from Open or BeginTransaction
            // propagate as exceptions.
            bool _TransactionStarted = false;

            //make sure that there is no transaction in progress
            if (sqlTrans != null)
            {
                // A transaction still pending from an earlier BeginTransaction on this thread is
                // abandoned by closing its connection instead of by a commit or rollback. This
                // lets OpenConnection below start from a closed connection.
                CloseConnection();
            }

            OpenConnection();

            // Replaces the thread's shared command, so the insert, update and delete methods and
            // GetLastInsertedID run inside the transaction from here on.
            sqlCmd = sqlCon.CreateCommand();

            // Serializable is the strictest isolation level, so rows read inside the transaction
            // stay locked against other writers until commit or rollback.
            sqlTrans = sqlCon.BeginTransaction(IsolationLevel.Serializable);

            // Connection and Transaction are set explicitly. The write methods leave these two
            // properties alone while UseTransaction is true.
            sqlCmd.Connection = sqlCon;
            sqlCmd.Transaction = sqlTrans;
            // This flag is what the write methods check before they reset the command's
            // transaction to null.
            UseTransaction = true;
            _TransactionStarted = true;

            return _TransactionStarted;
        }

        //Commit the current database transaction, this should only be called after the
        //begin transaction is called
        public static bool CommitTransaction()
        {
            // Returns false without doing anything when the connection is closed or no transaction
            // is pending. The connection stays open after a commit.
            bool _returnResult = false;
            if (sqlCon.State == ConnectionState.Closed)
            {
            }
            else
            {
                if (sqlTrans != null)
                {
                    // If Commit throws, UseTransaction and sqlTrans keep their values, so the
                    // transaction still counts as pending.
                    sqlTrans.Commit();
                    // The shared command still references the finished transaction. Clearing
                    // UseTransaction makes the next write method set that reference to null before
                    // running.
                    UseTransaction = false;
                    _returnResult = true;
                    // Clearing the field means the next BeginTransaction skips its close step.
                    sqlTrans = null;
                }
            }

            return _returnResult;
        }

        //Rollback the current database transaction, this should only be called after the
        //begin transaction is called
        public static bool RollbackTransaction()
        {
            // Mirrors CommitTransaction: returns false when the connection is closed or no
            // transaction is pending, and leaves the connection open.
            bool _returnResult = false;
            if (sqlCon.State == ConnectionState.Closed)
            {
            }
            else
            {
                if (sqlTrans != null)
                {
                    // A throwing Rollback leaves UseTransaction and sqlTrans set, just as a failed
                    // commit does.
                    sqlTrans.Rollback();
                    UseTransaction = false;
                    _returnResult = true;
                    sqlTrans = null;
                }
            }

            return _returnResult;

        }

        #endregion

        #region Executers

        //Executes the passed sql statement and return a the first colmn of the first row in the result set
        public static object GetSingle(string sqlQuery)
        {
            // ExecuteScalar returns null when the query yields no rows and DBNull when the first
            // column of the first row is NULL, so callers see either value as the result.
            object result = null;
            MySqlCommand myCommand = null;
            try
            {
                // Opens the thread connection on demand and leaves it open after the call.
                if (sqlCon.State != ConnectionState.Open) OpenConnection();
                // Uses its own command rather than the shared one, so the shared command's text
                // and parameters are left untouched.
                myCommand = new MySqlCommand();
                myCommand.Connection = sqlCon;
                myCommand.CommandType = CommandType.Text;
                myCommand.CommandText = sqlQuery;
                result = myCommand.ExecuteScalar();
            }
            catch (Exception e)
            {
                // Rethrows after the finally block disposes the command.
                throw (e);
            }
            finally
            {
                if (myCommand != null)
                {
                    myCommand.Dispose();
                    myCommand = null;
                }
            }
            return result;
        }

        //Executes the passed sql statement and returns true when at least one row is affected by the query
        public static bool ExecuteNonQuery(string sqlQuery)
        {
            // Returns true only when the statement reports at least one affected row. For example,
            // an update whose where clause matches nothing returns false without throwing.
            bool _returnResult = false;
            MySqlCommand myCommand = null;
            try
            {
                // The connection is opened here if needed and is not closed afterwards.
                if (sqlCon.State != ConnectionState.Open)
                    OpenConnection();
                myCommand = new MySqlCommand();
                myCommand.Connection = sqlCon;
                myCommand.CommandType = CommandType.Text;
                myCommand.CommandText = sqlQuery;
                // ExecuteNonQuery returns the affected row count, so 0 maps to false and any
                // positive count maps to true.
                if (myCommand.ExecuteNonQuery() > 0)
                    _returnResult = true;
            }
            catch (Exception e)
            {
                throw (e);
            }
            finally
            {
                if (myCommand != null)
                {
                    myCommand.Dispose();
                    myCommand = null;
                }
            }
            return _returnResult;
        }

        //Executes the passed sql statement and returns a ms table containing the result set of rows
        public static DataTable GetData(string sqlQuery)
        {
            // No connection is opened in this method. Fill opens a closed connection itself and
            // closes it again, so the connection ends in the same state it started in.
            DataTable DT = null;
            MySqlCommand myCommand = null;
            MySqlDataAdapter adapte = null;
            try
            {
                DT = new DataTable();
                myCommand = new MySqlCommand();
                myCommand.Connection = sqlCon;
                myCommand.CommandType = CommandType.Text;
                myCommand.CommandText = sqlQuery;
                adapte = new MySqlDataAdapter(myCommand);
                // When the query returns no rows, the table gets its columns but stays empty; it
                // is never null on return.
                adapte.Fill(DT);
            }
            catch (Exception e)
            {
                throw (e);
            }
            finally
            {
                if (myCommand != null)
                {
                    myCommand.Dispose();
                    myCommand = null;
                }

                if (adapte != null)
                {
                    adapte.Dispose();
                    adapte = null;
                }
            }
            return DT;
        }

        #endregion

        #region DML Operations

        /// <summary>
        /// Builds "select table.col [as 'alias'] , ... from table [joins] [where ...]", binds the
        /// condition values and fills a DataTable. The table is read from the query or from the
        /// Cache, depending on the application flag under cacheKey. When tableName is empty,
        /// columns is null or no column names are given, the method returns an empty table without
        /// touching the database.
        /// </summary>
        public static DataTable SelectRecords(string tableName, ColumnsDetails columns, string cacheKey, ref HttpApplicationState application, ref Cache cache)
        {
            DataTable DT = new DataTable();
            // A missing CacheEnabled setting becomes an empty string, which never equals "true" in
            // the comparisons below, so caching is off.
            string cacheEnabled = (ConfigurationSettings.AppSettings["CacheEnabled"]) != null ?
                                   ConfigurationSettings.AppSettings["CacheEnabled"] : string.Empty;
            string selectStatement = string.Empty;
            // Condition parameters are numbered from 1, so the first comparison binds
            // @conditionParameter1.
            int count = 1;
            // Set when a condition's joiner falls to the default case, which signals that a
            // trailing " and " must be cut off later.
            bool added = false;

            if ((tableName != string.Empty) && (columns != null) && (columns.ColumnName.Count > 0))
            {
                MySqlCommand myCommand = null;
                MySqlDataAdapter adapter = null;
                try
                {
                    // A fresh command is used here, not the shared thread command, so a select
                    // does not disturb a pending write's parameters.
                    myCommand = new MySqlCommand();
                    myCommand.Connection = sqlCon;
                    myCommand.CommandType = CommandType.Text;

                    selectStatement = "select ";

                    // Each column is qualified with the base table, and the display name at the
                    // same index becomes an alias when it is present. For example, tableName
                    // users, columns id and name, and display names "" and Name give "select
                    // users.id , users.name as 'Name' , ".
                    for (int i = 0; i < columns.ColumnName.Count; i++)
                    {
                       //check that have column display name 
                        if ((columns.ColumnDisplayName.Count - i >= 1)
                          && (columns.ColumnDisplayName[i] != string.Empty))
                        {
                            selectStatement = selectStatement +
                                             string.Format("{0}.", tableName) + columns.ColumnName[i] + " as '" + columns.ColumnDisplayName[i] + "' , ";
                        }
                        else
                            selectStatement = selectStatement +
                                           string.Format("{0}.", tableName) + columns.ColumnName[i] + " , ";

                    }//end of for statement

                    //check that there is join statement
                    for (int i = 0; i < columns.JoinDetails.Count; i++)
                    {
                        //check that col display name 
                        if (columns.JoinDetails[i].RequiredColumnDisplayName == string.Empty)
                            selectStatement = selectStatement +
                                              string.Format("{0}.", columns.JoinDetails[i].JoinTableName) + columns.JoinDetails[i].RequiredColumnName + " , ";
                        else
                            selectStatement = selectStatement +
                                         string.Format("{0}.", columns.JoinDetails[i].JoinTableName) + columns.JoinDetails[i].RequiredColumnName + " as '" + columns.JoinDetails[i].RequiredColumnDisplayName + "' , ";
                    }

                    // Cuts at the last comma, which removes the trailing separator that the column
                    // and join loops leave, giving "select users.id , users.name as 'Name' ".
                    selectStatement = selectStatement.Substring(0, selectStatement.LastIndexOf(","));

                    //append the from clause
                    selectStatement = selectStatement + "  from " + tableName + " ";

                    // Records each joined table so that it gets a single join clause even when
                    // several JoinDetails entries name it. The select list above still includes
                    // the columns of every entry.
                    ArrayList joinedTables = new ArrayList();
                    //check that there is join statement
                    for (int i = 0; i < columns.JoinDetails.Count; i++)
                    {
                        //prevent duplicate join statement for same joined table
                        if (!(joinedTables.Contains(columns.JoinDetails[i].JoinTableName)))
                        {
                            joinedTables.Add(columns.JoinDetails[i].JoinTableName);
                            // The join keyword comes from JoinStatementType, and a value not
                            // listed here gets " left outer join ".
                            switch (columns.JoinDetails[i].JoinStatementType)
                            {
                                case JoinType.InnerJoinStatement:
                                    selectStatement += " inner join ";
                                    break;
                                case JoinType.CrossJoinStatement:
                                    selectStatement = selectStatement + " cross join ";
                                    break;
                                case JoinType.LeftOutertJoinStatement:
                                    selectStatement += " left outer join ";
                                    break;
                                case JoinType.RightOuterJoinStatement:
                                    selectStatement += " right outer join ";
                                    break;
                                default:
                                    selectStatement += " left outer join ";
                                    break;
                            }

                            // The joined table's name follows the join keyword directly, for
                            // example " left outer join roles".
                            selectStatement = selectStatement + columns.JoinDetails[i].JoinTableName;

                            // Only inner, left outer and right outer joins receive an on clause; a
                            // cross join gets none.
                            if ((columns.JoinDetails[i].JoinStatementType == JoinType.InnerJoinStatement)
                                || (columns.JoinDetails[i].JoinStatementType == JoinType.LeftOutertJoinStatement)
                                || (columns.JoinDetails[i].JoinStatementType == JoinType.RightOuterJoinStatement))
                            {
                                // An empty CurrentJoinTableName takes the left side of the on
                                // clause from the base table. Otherwise the left side comes from
                                // the named table, which allows chaining off another joined table.
                                if (columns.JoinDetails[i].CurrentJoinTableName == string.Empty)
                                    selectStatement = selectStatement + " on " + string.Format("{0}.{1}", tableName, columns.JoinDetails[i].CurrentJoinColumnName);
                                else
                                    selectStatement = selectStatement + " on " + string.Format("{0}.{1}", columns.JoinDetails[i].CurrentJoinTableName, columns.JoinDetails[i].CurrentJoinColumnName);

                                // Completes the join condition, for example " left outer join
                                // roles on users.roleId = roles.id".
                                selectStatement = selectStatement + " = " + string.Format("{0}.{1}", columns.JoinDetails[i].JoinTableName, columns.JoinDetails[i].JoinColumnName);
                            }
                        }//end of preventing duplicated join statement 
                    }

                    //check that a new select statement is used
                    if ((columns.SelectConditionString == null) || (columns.SelectConditionString == string.Empty))
                    {
                        // Adds " where " once, and only when at least one condition applies to
                        // selects (Select or AllTypes), so conditions for other statement types
                        // alone add no where clause.
                        foreach (ConditionColumn condition in columns.ConditionColumns)
                        {
                            if ((condition.ConditionFor == StatementType.Select)
                                    || (condition.ConditionFor == StatementType.AllTypes))
                            {
                                selectStatement += "  where ";
                                break;
                            }
                        }

                        // With several conditions, each included one is followed by its joiner.
                        // The single-condition branch below appends no joiner at all.
                        if (columns.ConditionColumns.Count > 1)
                        {
                            for (int i = 0; i < columns.ConditionColumns.Count; i++)
                            {
                                if ((columns.ConditionColumns[i].ConditionFor == StatementType.AllTypes)
                                    || (columns.ConditionColumns[i].ConditionFor == StatementType.Select))
                                {

                                    // A condition without ConditionColumnTable is qualified with
                                    // the base table; otherwise its own table prefixes the column.
                                    // AddComparisonOperator also binds the value on myCommand.
                                    if (columns.ConditionColumns[i].ConditionColumnTable == string.Empty)
                                        selectStatement += AddComparisonOperator(string.Format("{0}.", tableName) + columns.ConditionColumns[i].CondtionColumnName, columns.ConditionColumns[i].ConditionComparisonOperator, columns.ConditionColumns[i].ConditionColumnValue, count, ref myCommand);
                                    else
                                        selectStatement += AddComparisonOperator(string.Format("{0}.", columns.ConditionColumns[i].ConditionColumnTable) + columns.ConditionColumns[i].CondtionColumnName, columns.ConditionColumns[i].ConditionComparisonOperator, columns.ConditionColumns[i].ConditionColumnValue, count, ref myCommand);

                                    // The counter advances only for included conditions, so
                                    // parameter numbers run 1, 2, 3 without gaps across the
                                    // conditions that are used.
                                    count++;

                                    // A joiner is appended after every included condition, the
                                    // last one too. A condition with a joiner other than And or Or
                                    // gets " and " and sets added.
                                    switch (columns.ConditionColumns[i].ConditionAndOr)
                                    {
                                        case AndOrCondition.AndCondition:
                                            selectStatement += " and ";
                                            break;
                                        case AndOrCondition.OrCondition:
                                            selectStatement += " or ";
                                            break;
                                        default:
                                            selectStatement += " and ";
                                            added = true;
                                            break;
                                    }



                                }

                            }

                            if (added == true)
                            {
                                // When added is set, everything from the last "and" onward is cut.
                                // For example, "users.id = @conditionParameter1 and users.name =
                                // @conditionParameter2 and " loses its final " and ".
                                selectStatement = selectStatement.Substring(0, selectStatement.LastIndexOf("and"));
                            }

                        }
                        else if (columns.ConditionColumns.Count == 1)
                        {
                            // A lone condition is used only when it targets Select or AllTypes,
                            // and it is appended without a joiner.
                            if ((columns.ConditionColumns[0].ConditionFor == StatementType.AllTypes)
                                    || (columns.ConditionColumns[0].ConditionFor == StatementType.Select))
                            {
                                if (columns.ConditionColumns[0].ConditionColumnTable == string.Empty)
                                    selectStatement += AddComparisonOperator(string.Format("{0}.", tableName) + columns.ConditionColumns[0].CondtionColumnName, columns.ConditionColumns[0].ConditionComparisonOperator, columns.ConditionColumns[0].ConditionColumnValue, count, ref myCommand);
                                else
                                    selectStatement += AddComparisonOperator(string.Format("{0}.", columns.ConditionColumns[0].ConditionColumnTable) + columns.ConditionColumns[0].CondtionColumnName, columns.ConditionColumns[0].ConditionComparisonOperator, columns.ConditionColumns[0].ConditionColumnValue, count, ref myCommand);

                            }
                        }

                    }
                    else
                    {
                        // A non-empty SelectConditionString replaces all generated conditions
                        // verbatim. No where keyword is added and AddComparisonOperator is not
                        // called, so the string must carry its own where and its values.
                        selectStatement = selectStatement + "  " + columns.SelectConditionString;
                    }

                    // The text is assigned only after all conditions are built, because
                    // AddComparisonOperator has already bound their parameters on myCommand.
                    myCommand.CommandText = selectStatement;
                    adapter = new MySqlDataAdapter(myCommand);
                    // Reload path: the application holds an entry for cacheKey, caching is
                    // enabled, and either a write has set the flag to true or the Cache no longer
                    // holds the table.
                    if ((application[cacheKey] != null) && (((bool)application[cacheKey] == true) || (cache[cacheKey] == null)) && (cacheEnabled.ToLower() == "true"))
                    {
                        // Fill opens and closes the connection when it is closed, as in GetData.
                        adapter.Fill(DT);

                        // Insert replaces any earlier table stored under cacheKey.
                        cache.Insert(cacheKey, DT);

                        // The lock serializes the flag write with the writes in the insert, update
                        // and delete methods. Setting the flag to false marks the cached table as
                        // current.
                        application.Lock();
                        if (application[cacheKey] != null)
                            application[cacheKey] = false;
                        application.UnLock();
                    }
                    else if ((application[cacheKey] != null) && ((bool)application[cacheKey] == false) && (cacheEnabled.ToLower() == "true"))
                    {
                        // Only reached when the flag is false and the Cache holds the table,
                        // because a missing entry takes the reload path above. The same DataTable
                        // object is returned to every caller that hits this path.
                        DT = (DataTable)cache[cacheKey];
                    }
                    else
                    {
                        // With no application entry for cacheKey, or with caching disabled, the
                        // query runs every time and nothing is cached.
                        adapter.Fill(DT);
                    }
                }
                catch (Exception exp)
                {
                    throw (exp);
                }
                finally
                {
                    // Runs even when building or filling threw, so CurrentSqlStatement holds the
                    // text as far as it was built.
                    CurrentSqlStatement = string.Empty;
                    CurrentSqlStatement = selectStatement;
                    CurrentSqlParameters.Clear();
                    // Copies the parameters bound on this call's command into
                    // CurrentSqlParameters.
                    foreach (MySqlParameter p in myCommand.Parameters)
                    {
                        CurrentSqlParameters.Add(p.ParameterName, p.Value);
                    }

                    // Both the command and the adapter are disposed here; the connection stays
                    // with the thread.
                    if (myCommand != null)
                    {
                        myCommand.Dispose();
                        myCommand = null;
                    }

                    if (adapter != null)
                    {
                        adapter.Dispose();
                        adapter = null;
                    }
                }

            }//end checking parameters are valid

            return DT;

        }//end of select table records

        public static bool InsertNewRecord(string tableName, ColumnsDetails columns, ref HttpApplicationState application, string cacheKey)
        {
            bool result = false;
            string cacheEnabled = (ConfigurationSettings.AppSettings["CacheEnabled"]) != null ?
                       ConfigurationSettings.AppSettings["CacheEnabled"] : string.Empty;
            int count = 1;
            string insertStatemet = string.Empty;

            if ((tableName != string.Empty) && (columns != null) && (columns.ColumnName.Count > 0))
            {

                try
                {
                    // Removes parameters left on the shared command by the previous call, which
                    // would otherwise be sent again with this statement.
                    sqlCmd.Parameters.Clear();

                    //check that there is transaction going on
                    if (!UseTransaction)
                    {
                        // Outside a transaction, the command is detached from any finished
                        // transaction and bound to the thread connection. Inside one, the command
                        // keeps the binding from BeginTransaction.
                        sqlCmd.Transaction = null;
                        sqlCmd.Connection = sqlCon;
                    }

                    sqlCmd.CommandType = CommandType.Text;
                    insertStatemet = "insert into " + tableName + " (";
                    // Columns listed in EliminatedColumns are left out of both the column list and
                    // the values list.
                    for (int i = 0; i < columns.ColumnName.Count; i++)
                    {
                        //check that the column name is not a column to eliminate
                        if (!columns.EliminatedColumns.Contains(columns.ColumnName[i]))
                            insertStatemet = insertStatemet + columns.ColumnName[i] + " , ";
                    }

                    // Cuts at the last comma, removing the trailing " , " before the closing
                    // parenthesis is added.
                    insertStatemet = insertStatemet.Substring(0, insertStatemet.LastIndexOf(","));
                    insertStatemet += " ) values ( ";
                    for (int i = 0; i < columns.ColumnName.Count; i++)
                    {
                        //check that the column name is not a column to eliminate
                        if (!columns.EliminatedColumns.Contains(columns.ColumnName[i]))
                        {
                            // ColumnValue is indexed in parallel with ColumnName, and count
                            // advances for every column, eliminated ones included. With columns a,
                            // b and c where b is eliminated, the text is "(a , c) values
                            // (@parameter1 , @parameter3 )".
                            insertStatemet = insertStatemet + string.Format("@parameter{0}", count) + " , ";
                            sqlCmd.Parameters.AddWithValue(string.Format("@parameter{0}", count), columns.ColumnValue[i]);
                        }
                        count++;

                    }

                    insertStatemet = insertStatemet.Substring(0, insertStatemet.LastIndexOf(","));
                    insertStatemet += " )";
                    sqlCmd.CommandText = insertStatemet;

                    // Opens the connection if needed and leaves it open afterwards.
                    if (sqlCon.State != ConnectionState.Open)
                        OpenConnection();
                    // A positive affected-row count counts as success; only then is the cache flag
                    // touched.
                    if (sqlCmd.ExecuteNonQuery() > 0)
                    {
                        result = true;
                        //check that caching status is set to true and enabled
                        if (cacheEnabled.ToLower() == "true")
                        {
                            application.Lock();
                            // Only a key the application already holds is set to true, so the next
                            // SelectRecords for it reloads from the database.
                            if (application[cacheKey] != null)
                                application[cacheKey] = true;
                            application.UnLock();
                        }
                    }
                }
                catch (Exception exp)
                {
                    throw (exp);
                }
                finally
                {

                    // Records the statement and its parameters even when execution threw.
                    CurrentSqlStatement = string.Empty;
                    CurrentSqlStatement = insertStatemet;
                    CurrentSqlParameters.Clear();
                    foreach (MySqlParameter p in sqlCmd.Parameters)
                    {
                        CurrentSqlParameters.Add(p.ParameterName, p.Value);
                    }
                }

            }//end checking the passed params

            return result;
        }//end of insert method

        /// <summary>
        /// Same flow as InsertNewRecord, but without a column list, so the values have to match the
        /// table's own column order. Every column is used, because EliminatedColumns is not
        /// consulted.
        /// </summary>
        public static bool InsertValuesRecord(string tableName, ColumnsDetails columns, ref HttpApplicationState application, string cacheKey)
        {
            bool result = false;
            string cacheEnabled = (ConfigurationSettings.AppSettings["CacheEnabled"]) != null ?
                       ConfigurationSettings.AppSettings["CacheEnabled"] : string.Empty;
            int count = 1;
            string insertStatemet = string.Empty;

            if ((tableName != string.Empty) && (columns != null) && (columns.ColumnName.Count > 0))
            {

                try
                {
                    sqlCmd.Parameters.Clear();

                    //check that there is transaction going on
                    if (!UseTransaction)
                    {
                        sqlCmd.Transaction = null;
                        sqlCmd.Connection = sqlCon;
                    }

                    sqlCmd.CommandType = CommandType.Text;
                    insertStatemet = "insert into " + tableName + " values (";
                    
                    // One placeholder per column, numbered from 1. Three values give "insert into
                    // t values (@parameter1 , @parameter2 , @parameter3 )".
                    for (int i = 0; i < columns.ColumnName.Count; i++)
                    {
                        insertStatemet = insertStatemet + string.Format("@parameter{0}", count) + " , ";
                        sqlCmd.Parameters.AddWithValue(string.Format("@parameter{0}", count), columns.ColumnValue[i]);
                        count++;

                    }

                    // Removes the trailing comma before the closing parenthesis.
                    insertStatemet = insertStatemet.Substring(0, insertStatemet.LastIndexOf(","));
                    insertStatemet += " )";
                    sqlCmd.CommandText = insertStatemet;

                    // The connection is opened on demand and left open.
                    if (sqlCon.State != ConnectionState.Open)
                        OpenConnection();
                    if (sqlCmd.ExecuteNonQuery() > 0)
                    {
                        result = true;
                        //check that caching status is set to true and enabled
                        if (cacheEnabled.ToLower() == "true")
                        {
                            // As in InsertNewRecord, a successful insert marks an existing cache
                            // key as changed.
                            application.Lock();
                            if (application[cacheKey] != null)
                                application[cacheKey] = true;
                            application.UnLock();
                        }
                    }
                }
                catch (Exception exp)
                {
                    throw (exp);
                }
                finally
                {

                    // Records the statement and its parameters for this call, even on failure.
                    CurrentSqlStatement = string.Empty;
                    CurrentSqlStatement = insertStatemet;
                    CurrentSqlParameters.Clear();
                    foreach (MySqlParameter p in sqlCmd.Parameters)
                    {
                        CurrentSqlParameters.Add(p.ParameterName, p.Value);
                    }
                }

            }//end checking the passed params

            return result;
        }//end of insert method

        /// <summary>
        /// MySQL's LAST_INSERT_ID is kept per connection session, so this returns the id generated
        /// by an insert run earlier on this thread's connection, as long as the connection has not
        /// been reopened in between.
        /// </summary>
        public static string GetLastInsertedID()
        {
            string result = string.Empty;

            try
            {
                // Reuses the shared command, so inside a transaction the query runs in that same
                // transaction. Clearing the parameters drops the ones left by the last write.
                sqlCmd.CommandType = CommandType.Text;
                sqlCmd.CommandText = "SELECT LAST_INSERT_ID() as 'id'";
                sqlCmd.Parameters.Clear();
  
                if (sqlCon.State != ConnectionState.Open)
                    OpenConnection();
                // The scalar is converted to its string form, for example "42".
                result = sqlCmd.ExecuteScalar().ToString();
            }
            catch (Exception exp)
            {
                throw (exp);
            }
            finally
            {

            }

            return result;
        }//end of select 

        public static bool UpdateRecord(string tableName, ColumnsDetails columns, ref HttpApplicationState application, string cacheKey)
        {
            bool result = false;
            string cacheEnabled = (ConfigurationSettings.AppSettings["CacheEnabled"]) != null ?
                       ConfigurationSettings.AppSettings["CacheEnabled"] : string.Empty;
            string updateStatment = string.Empty;
            // Numbers the set placeholders; it advances for eliminated columns too, so the numbers
            // can skip.
            int countUpatedColumns = 1;
            // Numbers the where placeholders separately. @conditionParameterN names cannot clash
            // with @parameterN names because of their different prefixes.
            int countConditionedColumns = 1;
            //added variable to trace if and clause is added
            bool added = false;

            //check to see if the passed values are not null
            if ((tableName != string.Empty) && (columns != null) && (columns.ColumnName.Count > 0))
            {
                try
                {
                    // Clears parameters from the previous statement. This access through sqlCmd
                    // also makes sure threadCommand exists before it is passed by reference below.
                    sqlCmd.Parameters.Clear();

                    //check that there is transaction going on
                    if (!UseTransaction)
                    {
                        // Outside a transaction, the command drops any earlier transaction and
                        // binds to the thread connection.
                        sqlCmd.Transaction = null;
                        sqlCmd.Connection = sqlCon;
                    }

                    sqlCmd.CommandType = CommandType.Text;
                    updateStatment = "update  " + tableName + " set ";
                    for (int i = 0; i < columns.ColumnName.Count; i++)
                    {
                        //check that the col to update is not in the list
                        if (!columns.EliminatedColumns.Contains(columns.ColumnName[i]))
                        {
                            // Columns a and b with values 1 and 2 give "update  t set a =
                            // @parameter1 , b = @parameter2 , ".
                            updateStatment += columns.ColumnName[i] + " = " + string.Format("@parameter{0}", countUpatedColumns) + " , ";
                            //make sure that the param count is not skipped
                            sqlCmd.Parameters.AddWithValue(string.Format("@parameter{0}", countUpatedColumns), columns.ColumnValue[i]);
                        }
                        countUpatedColumns++;
                    }

                    // Cuts at the last comma, removing the trailing separator of the set list.
                    updateStatment = updateStatment.Substring(0, updateStatment.LastIndexOf(","));

                    ////check if there is already an update condition string 
                    //to replace all the conditions logic , this means that the addComparisonParameter is not called
                    //, which is required to add sql params to parameters
                    if ((columns.UpdateConditionString == null) || (columns.UpdateConditionString == string.Empty))
                    {
                        // Adds " where " once, and only when some condition targets Update or
                        // AllTypes.
                        foreach (ConditionColumn condition in columns.ConditionColumns)
                        {
                            if ((condition.ConditionFor == StatementType.Update)
                                || (condition.ConditionFor == StatementType.AllTypes))
                            {
                                updateStatment += " where ";
                                break;
                            }
                        }

                        if (columns.ConditionColumns.Count > 1)
                        {
                            for (int i = 0; i < columns.ConditionColumns.Count; i++)
                            {
                                if ((columns.ConditionColumns[i].ConditionFor == StatementType.AllTypes)
                                    || (columns.ConditionColumns[i].ConditionFor == StatementType.Update))
                                {

                                    // Unlike in SelectRecords, condition columns are not qualified
                                    // with a table name here. The value is bound on the shared
                                    // command through threadCommand.
                                    updateStatment += AddComparisonOperator(columns.ConditionColumns[i].CondtionColumnName, columns.ConditionColumns[i].ConditionComparisonOperator, columns.ConditionColumns[i].ConditionColumnValue, countConditionedColumns, ref threadCommand);
                                    // Advances only for included conditions, giving
                                    // @conditionParameter1, @conditionParameter2 and so on.
                                    countConditionedColumns++;

                                    // Every included condition gets a joiner; the default case
                                    // appends " and " and sets added.
                                    switch (columns.ConditionColumns[i].ConditionAndOr)
                                    {
                                        case AndOrCondition.AndCondition:
                                            updateStatment += " and ";
                                            break;
                                        case AndOrCondition.OrCondition:
                                            updateStatment += " or ";
                                            break;
                                        default:
                                            added = true;
                                            updateStatment += " and ";
                                            break;
                                    }



                                }

                            }

                            if (added == true)
                            {
                                // When added is set, the text from the last "and" onward is cut,
                                // dropping the trailing joiner.
                                updateStatment = updateStatment.Substring(0, updateStatment.LastIndexOf("and"));
                            }

                        }
                        else if (columns.ConditionColumns.Count == 1)
                        {
                            if ((columns.ConditionColumns[0].ConditionFor == StatementType.AllTypes)
                                    || (columns.ConditionColumns[0].ConditionFor == StatementType.Update))
                            {
                                // This branch numbers from countUpatedColumns, which after the set
                                // loop equals the column count plus one. Two set columns therefore
                                // give @conditionParameter3.
                                updateStatment += AddComparisonOperator(columns.ConditionColumns[0].CondtionColumnName, columns.ConditionColumns[0].ConditionComparisonOperator, columns.ConditionColumns[0].ConditionColumnValue, countUpatedColumns, ref threadCommand);
                            }
                        }
                    }
                    else
                    {
                        // A non-empty UpdateConditionString is appended verbatim, with no where
                        // keyword added and no condition parameters bound.
                        updateStatment += columns.UpdateConditionString;
                    }

                    sqlCmd.CommandText = updateStatment;

                    if (sqlCon.State != ConnectionState.Open)
                        OpenConnection();
                    // The connection is opened above if needed, and success is a positive
                    // affected-row count.
                    if (sqlCmd.ExecuteNonQuery() > 0)
                    {
                        result = true;
                        //check that caching status is set to true and enabled
                        if (cacheEnabled.ToLower() == "true")
                        {
                            application.Lock();
                            // A successful update sets an existing cache key to true, so the
                            // cached select for it is reloaded.
                            if (application[cacheKey] != null)
                                application[cacheKey] = true;
                            application.UnLock();
                        }
                    }
                }
                catch (Exception exp)
                {
                    throw (exp);
                }
                finally
                {

                    // Records the final statement and every bound parameter, including when
                    // execution threw.
                    CurrentSqlStatement = string.Empty;
                    CurrentSqlStatement = updateStatment;
                    CurrentSqlParameters.Clear();
                    foreach (MySqlParameter p in sqlCmd.Parameters)
                    {
                        CurrentSqlParameters.Add(p.ParameterName, p.Value);
                    }

                }
            }//ends of checking params values

            return result;
        }
        /// <summary>
        /// Builds "delete from table [where ...]" on the shared command. It runs only when some
        /// condition targets Delete or AllTypes, or when DeleteConditionString is set; otherwise it
        /// returns false without touching the database.
        /// </summary>
        public static bool DeleteRecord(string tableName, ColumnsDetails columns, ref HttpApplicationState application, string cacheKey)
        {
            bool result = false;
            string cacheEnabled = (ConfigurationSettings.AppSettings["CacheEnabled"]) != null ?
                     ConfigurationSettings.AppSettings["CacheEnabled"] : string.Empty;
            string deleteStatment = string.Empty;
            int count = 1;
            //added variable to trace if and clause is added
            bool added = false;

            //check to see if the passed values are not null
            if (((tableName != string.Empty) && (columns != null) && (columns.ConditionColumns.Exists(c => (c.ConditionFor == StatementType.Delete) || (c.ConditionFor == StatementType.AllTypes))))
                || !string.IsNullOrEmpty(columns.DeleteConditionString))
            {
                try
                {
                    // Clears parameters left from the previous statement on the shared command.
                    sqlCmd.Parameters.Clear();
                    //check that there is transaction going on
                    if (!UseTransaction)
                    {
                        // Outside a transaction, the command is unbound from any old transaction
                        // and pointed at the thread connection.
                        sqlCmd.Transaction = null;
                        sqlCmd.Connection = sqlCon;
                    }

                    sqlCmd.CommandType = CommandType.Text;
                    // The trailing space separates the table name from the where clause or the
                    // custom condition string.
                    deleteStatment = "delete from " + tableName + " ";

                    ////check if there is already a delete condition string 
                    //to replace all the conditions logic , this means that the addComparisonParameter is not called
                    //, which is required to add sql params to parameters
                    if ((columns.DeleteConditionString == null) || (columns.DeleteConditionString == string.Empty))
                    {

                        // Adds " where " once, and only when some condition targets Delete or
                        // AllTypes.
                        foreach (ConditionColumn condition in columns.ConditionColumns)
                        {
                            if ((condition.ConditionFor == StatementType.Delete)
                                || (condition.ConditionFor == StatementType.AllTypes))
                            {
                                deleteStatment += " where ";
                                break;
                            }
                        }

                        // There is no separate single-condition branch here, so a lone condition
                        // also gets a joiner appended after it.
                        for (int i = 0; i < columns.ConditionColumns.Count; i++)
                        {
                            if ((columns.ConditionColumns[i].ConditionFor == StatementType.AllTypes)
                                || (columns.ConditionColumns[i].ConditionFor == StatementType.Delete))
                            {
                                // As in UpdateRecord, column names are used unqualified and each
                                // value is bound as @conditionParameterN on the shared command.
                                deleteStatment += AddComparisonOperator(columns.ConditionColumns[i].CondtionColumnName, columns.ConditionColumns[i].ConditionComparisonOperator, columns.ConditionColumns[i].ConditionColumnValue, count, ref threadCommand);
                                count++;

                                // An And or Or joiner is appended as given; any other value
                                // appends " and " and sets added.
                                switch (columns.ConditionColumns[i].ConditionAndOr)
                                {
                                    case AndOrCondition.AndCondition:
                                        deleteStatment += " and ";
                                        break;
                                    case AndOrCondition.OrCondition:
                                        deleteStatment += " or ";
                                        break;
                                    default:
                                        added = true;
                                        deleteStatment += " and ";
                                        break;
                                }


                            }
                        }

                        if (added == true)
                        {
                            // With added set, the text from the last "and" onward is removed,
                            // dropping the trailing joiner.
                            deleteStatment = deleteStatment.Substring(0, deleteStatment.LastIndexOf("and"));
                        }

                    }
                    else
                    {
                        // A non-empty DeleteConditionString is appended verbatim, with no where
                        // added and no parameters bound.
                        deleteStatment += columns.DeleteConditionString;
                    }

                    sqlCmd.CommandText = deleteStatment;

                    if (sqlCon.State != ConnectionState.Open)
                        OpenConnection();
                    // Success means at least one row was deleted.
                    if (sqlCmd.ExecuteNonQuery() > 0)
                    {
                        result = true;
                        //check that caching status is set to true and enabled
                        if (cacheEnabled.ToLower() == "true")
                        {
                            application.Lock();
                            // Only an existing cache key is set to true, so the cached select for
                            // it is reloaded.
                            if (application[cacheKey] != null)
                                application[cacheKey] = true;
                            application.UnLock();
                        }
                    }
                }
                catch (Exception exp)
                {
                    throw (exp);
                }
                finally
                {

                    // Records the delete text and its parameters whatever the outcome.
                    CurrentSqlStatement = string.Empty;
                    CurrentSqlStatement = deleteStatment;
                    CurrentSqlParameters.Clear();
                    foreach (MySqlParameter p in sqlCmd.Parameters)
                    {
                        CurrentSqlParameters.Add(p.ParameterName, p.Value);
                    }
                }

            }//ends of checking params values

            return result;

        }//end of delete statement

        private static string AddComparisonOperator(string columnName, ComparisonOperator comparisonOperator, string columnValue, int parameterCount, ref MySqlCommand cmd)
        {
            string comparison = string.Empty;

            switch (comparisonOperator)
            {
                case ComparisonOperator.Equal:

                    // For example, column users.id with count 2 gives "users.id =
                    // @conditionParameter2".
                    comparison = columnName + " = " + string.Format("@conditionParameter{0}", parameterCount);
                    break;
                case ComparisonOperator.NotEqual:
                    comparison = columnName + " != " + string.Format("@conditionParameter{0}", parameterCount);
                    break;
                case ComparisonOperator.Like:
                    // The wildcards are added in SQL through concat, so the bound value stays raw.
                    // Value ab with count 1 matches any text containing ab.
                    comparison = columnName + " like " + string.Format("concat('%', @conditionParameter{0}, '%')", parameterCount);
                    break;
                case ComparisonOperator.NotLike:
                    comparison = columnName + " not like " + string.Format("concat('%', @conditionParameter{0}, '%')", parameterCount);
                    break;
                case ComparisonOperator.StartWith:
                    // Only a trailing wildcard is added, so the column has to begin with the bound
                    // value.
                    comparison = columnName + " like " + string.Format("concat(@conditionParameter{0}, '%')", parameterCount);
                    break;
                case ComparisonOperator.EndWith:
                    // Only a leading wildcard is added, so the column has to end with the bound
                    // value.
                    comparison = columnName + "  like " + string.Format("concat('%', @conditionParameter{0})", parameterCount);
                    break;
                case ComparisonOperator.GreaterThan:
                    comparison = columnName + " > " + string.Format("@conditionParameter{0}", parameterCount);
                    break;
                case ComparisonOperator.LessThan:
                    comparison = columnName + " < " + string.Format("@conditionParameter{0}", parameterCount);
                    break;
                case ComparisonOperator.GreaterThanOrEqual:
                    comparison = columnName + " >= " + string.Format("@conditionParameter{0}", parameterCount);
                    break;
                case ComparisonOperator.LesThanOrEqual:
                    comparison = columnName + " <= " + string.Format("@conditionParameter{0}", parameterCount);
                    break;
                case ComparisonOperator.IsNull:
                    // The null tests put no placeholder in the text, but the statement below still
                    // binds a parameter under the same name.
                    comparison = columnName + " is null ";
                    break;
                case ComparisonOperator.IsNotNull:
                    comparison = columnName + " is not null ";
                    break;
                default:
                    // An unlisted operator falls back to equality.
                    comparison = columnName + " = " + string.Format("@conditionParameter{0}", parameterCount);
                    break;
            }

            // Every branch reaches this line, so exactly one parameter is added per call.
            cmd.Parameters.AddWithValue(string.Format("@conditionParameter{0}", parameterCount), columnValue);

            return comparison;
        }

        #endregion

    }
}
