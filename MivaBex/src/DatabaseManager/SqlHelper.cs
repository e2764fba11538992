using System;
using System.Data;
using System.Data.SqlClient;

namespace DatabaseManager
{
    /// <summary>
    /// Runs commands against SQL Server through System.Data.SqlClient. Each call that takes a
    /// connection string opens its own connection and closes it; each call that takes a connection
    /// uses the caller's open one and leaves it open.
    /// </summary>
    public sealed class SqlHelper
    {
        #region constructor
        private SqlHelper() { }
        #endregion

        #region ExecuteNonQuery
        /// <summary>
        /// Runs the command and returns the number of rows affected. Output and return-value
        /// parameters are filled in place, so the caller reads them from its own array.
        /// </summary>
        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (SqlConnection oConnection = new SqlConnection(connectionString))
            {
                oConnection.Open();
                return ExecuteNonQuery(oConnection, commandType, commandText, commandParameters);
            }
        }

        public static int ExecuteNonQuery(SqlConnection connection, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (SqlCommand oCommand = PrepareCommand(connection, commandType, commandText, commandParameters))
            {
                int nResult = oCommand.ExecuteNonQuery();
                oCommand.Parameters.Clear();
                return nResult;
            }
        }
        #endregion

        #region ExecuteDataset
        public static DataSet ExecuteDataset(SqlConnection connection, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            DataSet dsResult = new DataSet();
            using (SqlCommand oCommand = PrepareCommand(connection, commandType, commandText, commandParameters))
            using (SqlDataAdapter daAdapter = new SqlDataAdapter(oCommand))
            {
                daAdapter.Fill(dsResult);
            }
            return dsResult;
        }
        #endregion

        #region FillDataset
        /// <summary>
        /// Fills the first result set into tableNames[0], the second into tableNames[1], and so on.
        /// Rows are added to a table the DataSet already holds under that name.
        /// </summary>
        public static void FillDataset(string connectionString, CommandType commandType, string commandText, DataSet dataSet, string[] tableNames, params SqlParameter[] commandParameters)
        {
            using (SqlConnection oConnection = new SqlConnection(connectionString))
            {
                oConnection.Open();
                using (SqlCommand oCommand = PrepareCommand(oConnection, commandType, commandText, commandParameters))
                using (SqlDataAdapter daAdapter = new SqlDataAdapter(oCommand))
                {
                    if (tableNames != null && tableNames.Length > 0)
                    {
                        string sTableName = "Table";
                        for (int nIndex = 0; nIndex < tableNames.Length; nIndex++)
                        {
                            daAdapter.TableMappings.Add(sTableName, tableNames[nIndex]);
                            sTableName = "Table" + (nIndex + 1).ToString();
                        }
                    }
                    daAdapter.Fill(dataSet);
                    oCommand.Parameters.Clear();
                }
            }
        }
        #endregion

        #region private methods
        private static SqlCommand PrepareCommand(SqlConnection connection, CommandType commandType, string commandText, SqlParameter[] commandParameters)
        {
            SqlCommand oCommand = new SqlCommand(commandText, connection);
            oCommand.CommandType = commandType;
            if (commandParameters != null)
            {
                foreach (SqlParameter oParameter in commandParameters)
                {
                    oCommand.Parameters.Add(oParameter);
                }
            }
            return oCommand;
        }
        #endregion
    }
}
