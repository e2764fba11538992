using PADeviceClient;

namespace MivaBex
{
	/// <summary>
	/// Class that contains methods to Write / Read / Check the devices cameras link properties.
	/// </summary>
	public class CDevicesCamerasLink
	{
		#region constructor
		public CDevicesCamerasLink(){}

		#endregion
		
		#region public methods

		/// <summary>
		/// A method to write devices cameras link properties file.
		/// Returns a the boolean value True if the devices to cameras link properties file 
		/// has been written successfully otherwise the boolean value False
		/// is returned.
		/// </summary>
		/// <param name="sPath">
		/// The absolute path of the device to camera link properties file.
		/// </param>
		/// <param name="DevicesCamerasLinkProperties">
		/// The device to camera properties that need to be written
		/// to the XML file.
		/// </param>
		/// <param name="oMessage">Stores error messages (output).</param>
		public bool WriteDevicesCamerasLinkPropertiesFile(string sPath,CARRAYLIST DevicesCamerasLinkProperties,ref object oMessage)
		{			
			// Two trailing false arguments pick the four-argument overload; device-camera links,
			// the time table and schedule tasks are all CARRAYLIST, so the argument count is what
			// sets them apart.
			CXMLManagement DCXMLManagement=new CXMLManagement(sPath,DevicesCamerasLinkProperties,false,false);
			return DCXMLManagement.WriteDevicesCamerasLinkPropertiesFile(ref oMessage);
		}
		
		/// <summary>
		/// A method to read devices cameras link properties file.
		/// Returns a the boolean value True if the device to camera 
		/// properties file has been read successfully into the 
		/// DevicesCamerasLinkProperties otherwise the boolean
		/// value False is returned.
		/// </summary>
		/// <param name="sPath">
		/// The absolute path of the device to camera 
		/// link properties file.
		/// </param>
		/// <param name="DevicesCamerasLinkProperties">
		/// The array that needs to be filled with items from
		/// the device to camera properties file.
		/// </param>
		/// <param name="oMessage">Stores error messages (output).</param>
		public bool ReadDevicesCamerasLinkPropertiesFile(string sPath,CARRAYLIST DevicesCamerasLinkProperties,ref object oMessage)
		{			
			// The same four-argument form as the write keeps the read on the device-camera link
			// overload.
			CXMLManagement DCXMLManagement=new CXMLManagement(sPath,DevicesCamerasLinkProperties,false,false);
			return DCXMLManagement.ReadDevicesCamerasLinkPropertiesFile(ref oMessage);
		}
		
		/// <summary>
		/// A method to check if the devices cameras link properties file exist.
		/// Returns a the boolean value True if the device to camera properties
		/// file exist otherwise the boolean value False is returned.
		/// </summary>
		/// <param name="sPath">
		/// The absolute path of the device to camera link properties file.
		/// </param>
		/// <param name="oMessage">Stores error messages (output).</param>
		public bool CheckDevicesCamerasLinkPropertiesFileExist(string sPath,ref object oMessage)
		{			
			// A typed null with two false flags keeps the existence check on the device-camera
			// link overload.
			CARRAYLIST DevicesCamerasLinkProperties=null;
			CXMLManagement DCXMLManagement=new CXMLManagement(sPath,DevicesCamerasLinkProperties,false,false);
			return DCXMLManagement.CheckDevicesCamerasLinkPropertiesFileExist(ref oMessage);
		}
		#endregion
	}
}
