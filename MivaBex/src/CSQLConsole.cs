using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Diagnostics;

using PADeviceClient;
using DatabaseManager;
namespace MivaBex
{
	#region sql console
	/// <summary>
	/// Writes console lines to the Sql Database.
	/// </summary>
	public sealed class CSQLConsole
	{
		#region variables
		private string sConnectionString;
		
		#endregion
		
		#region constructors
		/// <summary>
		/// Constructor CSQLConsole for attributes initializing.
		/// </summary>
		public CSQLConsole()
		{
			// An empty string means Write(source, message) fails until a real connection string is
			// set.
			this.sConnectionString="";
		}
	
		/// <summary>
		/// Initialises the connectionstring.
		/// </summary>	
		/// <param name="connectionstring">A SQL connection string.</param>	
		public CSQLConsole(string connectionstring)
		{
			this.sConnectionString=connectionstring;
		}
		#endregion
		
		#region properties
		/// <summary>
		/// Set a write only connection string.
		/// </summary>
		public string ConnectionString
		{
			// The property is write-only, so the stored connection string cannot be read back.
			set 
			{ 
				sConnectionString = value;
			}
		}
		#endregion
		
		#region public
		/// <summary>
		/// Add line in the Sql Database.
		/// </summary>
		/// <param name="source">Trace source.</param>
		/// <param name="message">Trace message.</param>
		public void Write(string source,string message)
		{
			// This uses whatever connection string is stored when it runs, which may have been
			// replaced through ConnectionString.
			Write(sConnectionString,source,message);
		}
		
		/// <summary>
		/// Add line in the Sql Database.
		/// </summary>
		/// <param name="connectionstring">A SQL connection string.</param>
		/// <param name="source">Trace source.</param>
		/// <param name="message">Trace message.</param>
		public void Write(string connectionstring,string source,string message)
		{
			// Every exception is swallowed, so a logging failure never reaches the caller and
			// nothing shows that the line was lost.
			try
			{
				// Both parameters are declared NVarChar with size 4000, for the stored procedure's
				// parameters.
				SqlParameter ParamSource = new SqlParameter("@Source", SqlDbType.NVarChar, 4000);
				ParamSource.Value = source;

				SqlParameter ParamMessage = new SqlParameter("@Message", SqlDbType.NVarChar, 4000);
				ParamMessage.Value = message;

				SqlParameter[] SqlParam = new SqlParameter[2] { ParamSource, ParamMessage };

				// The ";1" suffix is SQL Server's procedure group number, so this calls group 1 of
				// sp_Console_Write.
				SqlHelper.ExecuteNonQuery(connectionstring, CommandType.StoredProcedure, "sp_Console_Write;1",SqlParam);
			}
			catch
			{
			}
		}
		#endregion
	}
	
	#endregion
}
