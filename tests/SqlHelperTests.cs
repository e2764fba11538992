using System.Data;
using System.Data.SqlClient;
using DatabaseManager;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// DatabaseManager.SqlHelper against the SQL Server stand-in and the shipped scripts.
    /// </summary>
    public class SqlHelperTests
    {
        [Fact]
        public void Connection_OpensOnAScriptDatabaseAndIsRefusedOnAMissingOne()
        {
            using (SqlConnection oConnection = new SqlConnection(TestDatabase.ConnectionString("dbSecurityData")))
            {
                oConnection.Open();
                DataSet dsData = SqlHelper.ExecuteDataset(oConnection, CommandType.Text, "SELECT SoftwareCode, SoftwareName FROM tblSoftwareType");
                Assert.IsType<short>(dsData.Tables[0].Rows[0]["SoftwareCode"]);
            }

            SqlException exError = Assert.Throws<SqlException>(() => new SqlConnection(TestDatabase.ConnectionString("dbMissing")).Open());
            Assert.Equal(4060, exError.Number);
        }

        [Fact]
        public void FillDataset_AddsEachCallsRowsToTheNamedTable()
        {
            DataSet dsData = new DataSet();
            string sConnectionString = TestDatabase.ConnectionString("dbSecurityData");
            SqlHelper.FillDataset(sConnectionString, CommandType.StoredProcedure, "sp_selectSoftwareTypeData;1", dsData, new string[] { "SoftwareTypeTable" });
            int nRows = dsData.Tables["SoftwareTypeTable"].Rows.Count;
            SqlHelper.FillDataset(sConnectionString, CommandType.StoredProcedure, "sp_selectSoftwareTypeData;1", dsData, new string[] { "SoftwareTypeTable" });

            Assert.True(nRows > 0);
            Assert.Single(dsData.Tables);
            Assert.Equal(2 * nRows, dsData.Tables["SoftwareTypeTable"].Rows.Count);
        }
    }
}
