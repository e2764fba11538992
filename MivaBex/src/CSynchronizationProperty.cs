using System;
using PADeviceClient;

namespace MivaBex
{
	/// <summary>
	/// Class that contains methods to Write / Read / Check the synchronization properties.
	/// </summary>
	public class CSynchronizationProperty
	{
		#region constructor
		public CSynchronizationProperty(){}
		#endregion
		
		#region public methods
		
		/// <summary>
		/// A method to write synchronization time table properties.
		/// Returns a the boolean value True if the synchronization time properties file 
		/// has been written successfully otherwise the boolean value False
		/// is returned.
		/// </summary>
		/// <param name="sPath">
		/// The absolute path of the synchronization time properties file.
		/// </param>
		/// <param name="SynchronizationTimeTableProperties">
		/// The synchronization time table properties that need to be written
		/// to the XML file.
		/// </param>
		/// <param name="oMessage">Stores error messages (output).</param>
		public bool WriteSynchronizationTimeTablePropertiesFile(string sPath,CARRAYLIST SynchronizationTimeTableProperties,ref object oMessage)
		{			
			// The time table shares the CARRAYLIST type with other lists, and this two-argument
			// constructor form picks the overload used for it here.
			CXMLManagement DCXMLManagement=new CXMLManagement(sPath,SynchronizationTimeTableProperties);
			// Unlike the connection helpers, this passes the caller's oMessage through, so the
			// caller can read the failure reason.
			return DCXMLManagement.WriteSynchronizationTimeTablePropertiesFile(ref oMessage);
		}
		
		/// <summary>
		/// A method to read synchronization time table properties.
		/// Returns a the boolean value True if the synchronization time table
		/// properties file has been read successfully into the SynchronizationTimeTableProperties
		/// otherwise the boolean value False is returned.
		/// </summary>
		/// <param name="sPath">
		/// The absolute path of the synchronization time table properties file.
		/// </param>
		/// <param name="SynchronizationTimeTableProperties">
		/// Array that stores the synchronization time table properties.
		/// </param>
		/// <param name="oMessage">Stores error messages (output).</param>
		public bool ReadSynchronizationTimeTablePropertiesFile(string sPath,CARRAYLIST SynchronizationTimeTableProperties,ref object oMessage)
		{			
			// The caller's list is handed over to be filled, so it must exist before the call.
			CXMLManagement DCXMLManagement=new CXMLManagement(sPath,SynchronizationTimeTableProperties);
			return DCXMLManagement.ReadSynchronizationTimeTablePropertiesFile(ref oMessage);
		}
		
		/// <summary>
		/// A method to check if the synchronization time TABLE properties file exist.
		/// Returns a the boolean value True if the synchronization time table
		/// properties file exist otherwise the boolean value False is returned.
		/// </summary>
		/// <param name="sPath">
		/// The absolute path of the synchronization time table properties file.
		/// </param>
		/// <param name="oMessage">Stores error messages (output).</param>
		public bool CheckSynchronizationTimeTablePropertiesFileExist(string sPath,ref object oMessage)
		{			
			// A typed null picks the CARRAYLIST constructor overload; no data is needed just to
			// test whether the file exists.
			CARRAYLIST SynchronizationTimeTableProperties=null;
			// Any existence check needs only the path; the properties slot stays null.
			CXMLManagement DCXMLManagement=new CXMLManagement(sPath,SynchronizationTimeTableProperties);
			return DCXMLManagement.CheckSynchronizationTimeTablePropertiesFileExist(ref oMessage);
		}

		/// <summary>
		/// A method to write synchronization properties.
		/// Returns a the boolean value True if the synchronization properties file 
		/// has been written successfully otherwise the boolean value False
		/// is returned.
		/// </summary>
		/// <param name="sPath">
		/// The absolute path of the synchronization properties file.
		/// </param>
		/// <param name="SynchronizationProperties">
		/// The synchronization properties that need to be written
		/// to the XML file.
		/// </param>
		/// <param name="oMessage">Stores error messages (output).</param>
		public bool WriteSynchronizationPropertiesFile(string sPath,CSynchronizationProperties SynchronizationProperties,ref object oMessage)
		{			
			// The CSynchronizationProperties type of the argument selects its own constructor
			// overload, separate from the time table list.
			CXMLManagement DCXMLManagement=new CXMLManagement(sPath,SynchronizationProperties);
			return DCXMLManagement.WriteSynchronizationPropertiesFile(ref oMessage);
		}
		
		/// <summary>
		/// A method to read synchronization properties.
		/// Returns a the boolean value True if the synchronization properties
		/// file has been read successfully into the SynchronizationProperties
		/// otherwise the boolean value False is returned.
		/// </summary>
		/// <param name="sPath">
		/// The absolute path of the synchronization properties file.
		/// </param>
		/// <param name="SynchronizationProperties">
		/// Object that stores the synchronization properties.
		/// </param>
		/// <param name="oMessage">Stores error messages (output).</param>
		public bool ReadSynchronizationPropertiesFile(string sPath,CSynchronizationProperties SynchronizationProperties,ref object oMessage)
		{			
			// The object passed in is filled in place, and any error text is returned through
			// oMessage.
			CXMLManagement DCXMLManagement=new CXMLManagement(sPath,SynchronizationProperties);
			return DCXMLManagement.ReadSynchronizationPropertiesFile(ref oMessage);
		}

		/// <summary>
		/// A method to check if the synchronization properties file exist.
		/// Returns a the boolean value True if the synchronization properties
		/// file exist otherwise the boolean value False is returned.
		/// </summary>
		/// <param name="sPath">
		/// The absolute path of the synchronization properties file.
		/// </param>
		/// <param name="oMessage">Stores error messages (output).</param>
		public bool CheckSynchronizationPropertiesFileExist(string sPath,ref object oMessage)
		{			
			// The variable is typed so the call binds to the CSynchronizationProperties overload,
			// not the CARRAYLIST one used for the time table.
			CSynchronizationProperties SynchronizationProperties=null;
			CXMLManagement DCXMLManagement=new CXMLManagement(sPath,SynchronizationProperties);
			return DCXMLManagement.CheckSynchronizationPropertiesFileExist(ref oMessage);
		}
		#endregion
	}
}
