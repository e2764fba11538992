using System;

namespace Security.Tests
{
    /// <summary>
    /// The connection string of the SQL Server stand-in that ./test.sh starts; its port comes from
    /// SQLSERVER_PORT.
    /// </summary>
    internal static class TestDatabase
    {
        public static string ConnectionString(string sDatabase)
        {
            string sPort = Environment.GetEnvironmentVariable("SQLSERVER_PORT") ?? "14330";
            return "Data Source=127.0.0.1," + sPort + ";Initial Catalog=" + sDatabase + ";User ID=sa;Password=sa;";
        }
    }
}
