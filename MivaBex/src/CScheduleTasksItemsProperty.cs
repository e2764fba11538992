using System;
using PADeviceClient;

namespace MivaBex
{
	/// <summary>
	/// Class that contains methods to Write / Read / Check the schedule tasks items.
	/// </summary>
	public class CScheduleTasksItemsProperty
	{
		#region constructor
		public CScheduleTasksItemsProperty(){}
		#endregion
		
		#region public methods

		/// <summary>
		/// A method to write schedule tasks items properties file.
		/// Returns a the boolean value True if the schedule tasks item properties file 
		/// has been written successfully otherwise the boolean value False
		/// is returned.
		/// </summary>
		/// <param name="sPath">
		/// The absolute path of the schedule tasks items properties file.
		/// </param>
		/// <param name="ScheduleTasksItems">
		/// The schedule tasks items properties that need to be written
		/// to the XML file.
		/// </param>
		/// <param name="oMessage">Stores error messages (output).</param>
		public bool WriteScheduleTasksItemsPropertyFile(string sPath,CARRAYLIST ScheduleTasksItems,ref object oMessage)
		{			
			// The extra false argument tells this overload apart from the two-argument CARRAYLIST
			// form used for the time table; changing the argument count would switch to a
			// different overload.
			CXMLManagement DCXMLManagement=new CXMLManagement(sPath,ScheduleTasksItems,false);
			return DCXMLManagement.WriteScheduleTasksItemsPropertyFile(ref oMessage);
		}
		
		/// <summary>
		/// A method to read schedule tasks items properties file.
		/// Returns a the boolean value True if the schedule tasks items
		/// properties file has been read successfully into the ScheduleTasksItems
		/// otherwise the boolean value False is returned.
		/// </summary>
		/// <param name="sPath">
		/// The absolute path of the schedule tasks items properties file.
		/// </param>
		/// <param name="ScheduleTasksItems">
		/// Array that stores the schedule tasks items properties.
		/// </param>
		/// <param name="oMessage">Stores error messages (output).</param>
		public bool ReadScheduleTasksItemsPropertyFile(string sPath,CARRAYLIST ScheduleTasksItems,ref object oMessage)
		{			
			// Read must use the same three-argument form as write so both work on the schedule
			// tasks list.
			CXMLManagement DCXMLManagement=new CXMLManagement(sPath,ScheduleTasksItems,false);
			return DCXMLManagement.ReadScheduleTasksItemsPropertyFile(ref oMessage);
		}
		
		/// <summary>
		/// A method to check if the schedule tasks items properties file exist.
		/// Returns a the boolean value True if the schedule tasks items
		/// properties file exist otherwise the boolean value False is returned.
		/// </summary>
		/// <param name="sPath">
		/// The absolute path of the schedule tasks items properties file.
		/// </param>
		/// <param name="oMessage">Stores error messages (output).</param>
		public bool CheckScheduleTasksItemsPropertyFileExist(string sPath,ref object oMessage)
		{			
			// A typed null together with the trailing false picks the same overload as read and
			// write, with nothing to fill.
			CARRAYLIST ScheduleTasksItems=null;
			CXMLManagement DCXMLManagement=new CXMLManagement(sPath,ScheduleTasksItems,false);
			return DCXMLManagement.CheckScheduleTasksItemsPropertyFileExist(ref oMessage);
		}
		#endregion
	}
}
