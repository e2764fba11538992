using PADeviceClient;

namespace MivaBex
{
	/// <summary>
	/// Class that contains methods to Write / Read / Check the connection properties.
	/// </summary>
	public class CConnectionProperty
	{
		#region constructor
		public CConnectionProperty(){}
		#endregion
		#region public methods
		/// <summary>
		/// A method to write connection properties.
		/// Returns a the boolean value True if the connection property file 
		/// has been written successfully otherwise the boolean value False
		/// is returned.
		/// </summary>
		/// <param name="sPath">The absolute path of the connection property file.</param>
		/// <param name="ClientConnectionProperties">
		/// The connection properties that need to be written to the XML file.
		/// </param>
		public bool WriteClientConnectionPropertyFile(string sPath,CClientConnectionProperties ClientConnectionProperties)
		{
			// The message slot is local and discarded, so a caller sees only the returned flag and
			// never the reason for a failure.
			object oMessage=null;			
			// A new CXMLManagement is built for each call, so no state carries over between writes
			// or reads.
			CXMLManagement DCXMLManagement=new CXMLManagement(sPath,ClientConnectionProperties);
			return DCXMLManagement.WriteClientConnectionPropertyFile(ref oMessage);				
		}
	
	
		/// <summary>
		/// A method to read connection properties.
		/// Returns a the boolean value True if the connection property file 
		/// has been read successfully into the ClientConnectionProperties otherwise the
		/// boolean value False is returned.
		/// </summary>
		/// <param name="sPath">
		/// The absolute path of the connection property file.
		/// </param>
		/// <param name="ClientConnectionProperties">
		/// The connection properties that are filled from the XML file.
		/// </param>
		public bool ReadClientConnectionPropertyFile(string sPath,CClientConnectionProperties ClientConnectionProperties)
		{
			// Any error message set during the read is dropped here; only the boolean reaches the
			// caller.
			object oMessage=null;
			// The caller's object is passed in to be filled, so it must be created before the call
			// rather than returned.
			CXMLManagement DCXMLManagement=new CXMLManagement(sPath,ClientConnectionProperties);
			return DCXMLManagement.ReadClientConnectionPropertyFile(ref oMessage);
		}
	
	
		/// <summary>
		/// A method to check if the connection properties file exist.
		/// Returns a the boolean value True if the connection property file 
		/// exist otherwise the boolean value False is returned.
		/// </summary>
		/// <param name="sPath">
		/// The absolute path of the connection property file.
		/// </param>
		public bool CheckClientConnectionPropertyFileExist(string sPath)
		{
			object oMessage=null;			
			// The typed null variable is there so the call binds to the constructor overload
			// taking CClientConnectionProperties; a bare null literal could match more than one
			// overload.
			CClientConnectionProperties ClientConnectionProperties=null;
			CXMLManagement DCXMLManagement=new CXMLManagement(sPath,ClientConnectionProperties);
			return DCXMLManagement.CheckClientConnectionPropertyFileExist(ref oMessage);
		}
		#endregion
	}
}
