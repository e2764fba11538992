using System;
using PADeviceClient;
namespace MivaBex
{
	/// <summary>
	/// Class that contains methods to Write / Read / Check the virtual device properties.
	/// </summary>
	public class CVirtualDeviceProperty
	{
		#region constructor
		public CVirtualDeviceProperty(){}
		#endregion
		#region public methods
		//virtual device
	
		/// <summary>
		/// A method to write the data centre properties for a
		/// virtual device.
		/// Returns a the boolean value True if the data centre property file 
		/// has been written successfully otherwise the boolean value False
		/// is returned.
		/// </summary>
		/// <param name="sPath">The absolute path of the property file.</param>
		/// <param name="VirtualDeviceDataCenterProperties">
		/// The data centre properties that need to be written to the XML file.
		/// </param>
		public bool WriteDataCenterPropertyFile(string sPath,CVirtualDeviceDataCenterProperties VirtualDeviceDataCenterProperties)
		{
			// The error message is local and thrown away; callers get only True or False.
			object oMessage=null;			
			// The data centre type selects its own constructor overload.
			CXMLManagement DCXMLManagement=new CXMLManagement(sPath,VirtualDeviceDataCenterProperties);
			return DCXMLManagement.WriteVirtualDeviceDataCenterPropertiesFile(ref oMessage);				
		}
	
	
		/// <summary>
		/// A method to read the data centre properties for a
		/// virtual device.
		/// Returns a the boolean value True if the data centre property file 
		/// has been read successfully into the VirtualDeviceDataCenterProperties otherwise the
		/// boolean value False is returned.
		/// </summary>
		/// <param name="sPath">
		/// The absolute path of the data centre property file.
		/// </param>
		/// <param name="VirtualDeviceDataCenterProperties">
		/// The data centre properties that are filled from the XML file.
		/// </param>
		public bool ReadDataCenterPropertyFile(string sPath,CVirtualDeviceDataCenterProperties VirtualDeviceDataCenterProperties)
		{
			// The passed-in properties object is filled in place; its reference does not change.
			object oMessage=null;
			CXMLManagement DCXMLManagement=new CXMLManagement(sPath,VirtualDeviceDataCenterProperties);
			return DCXMLManagement.ReadVirtualDeviceDataCenterPropertiesFile(ref oMessage);
		}
	
	
		/// <summary>
		/// A method to check if the data centre properties file exist for
		/// a virtual device.
		/// Returns a the boolean value True if the data centre property file 
		/// exist otherwise the boolean value False is returned.
		/// </summary>
		/// <param name="sPath">
		/// The absolute path of the property file.
		/// </param>
		public bool CheckDataCenterPropertyFileExist(string sPath)
		{
			object oMessage=null;			
			// The variable is typed so the overload resolves to the data centre form.
			CVirtualDeviceDataCenterProperties VirtualDeviceDataCenterProperties=null;
			CXMLManagement DCXMLManagement=new CXMLManagement(sPath,VirtualDeviceDataCenterProperties);
			return DCXMLManagement.CheckVirtualDeviceDataCenterPropertiesFileExist(ref oMessage);
		}
		#endregion

		#region entry code mapping
		/// <summary>
		/// A method to write the entry code mapping file.
		/// Returns a the boolean value True if the entry code mapping file 
		/// has been written successfully otherwise the boolean value False
		/// is returned.
		/// </summary>
		/// <param name="sPath">The absolute path of the file.</param>
		/// <param name="VirtualDeviceEntryCodeMapping">
		/// The entry code mappping array that need to be written to the XML file.
		/// </param>
		public bool WriteEntryCodeMappingFile(string sPath,CVirtualDeviceEntryCodeMapping VirtualDeviceEntryCodeMapping)
		{
			// As with the data centre methods, any failure text stays here and is not returned.
			object oMessage=null;			
			// CVirtualDeviceEntryCodeMapping selects a separate constructor overload from the data
			// centre properties.
			CXMLManagement DCXMLManagement=new CXMLManagement(sPath,VirtualDeviceEntryCodeMapping);
			return DCXMLManagement.WriteVirtualDeviceEntryCodeMappingFile(ref oMessage);				
		}
	
	
		/// <summary>
		/// A method to read the entry code mapping file.
		/// Returns a the boolean value True if the entry code mappping file 
		/// has been read successfully into the Array otherwise the
		/// boolean value False is returned.
		/// </summary>
		/// <param name="sPath">
		/// The absolute path of the entry code mapping file.
		/// </param>
		/// <param name="VirtualDeviceEntryCodeMapping">
		/// The entry code mapping properties that are filled from the XML file.
		/// </param>
		public bool ReadEntryCodeMappingFile(string sPath,CVirtualDeviceEntryCodeMapping VirtualDeviceEntryCodeMapping)
		{
			object oMessage=null;
			// The mapping object must already exist; the read fills it in place.
			CXMLManagement DCXMLManagement=new CXMLManagement(sPath,VirtualDeviceEntryCodeMapping);
			return DCXMLManagement.ReadVirtualDeviceEntryCodeMappingFile(ref oMessage);
		}
	
	
		/// <summary>
		/// A method to check if the entry code mapping file exist.
		/// Returns a the boolean value True if the entry code mappingfile 
		/// exist otherwise the boolean value False is returned.
		/// </summary>
		/// <param name="sPath">
		/// The absolute path of the file.
		/// </param>
		public bool CheckEntryCodeMappingFileExist(string sPath)
		{
			object oMessage=null;			
			// A typed null keeps the existence check on the entry code mapping overload.
			CVirtualDeviceEntryCodeMapping VirtualDeviceEntryCodeMapping=null;
			CXMLManagement DCXMLManagement=new CXMLManagement(sPath,VirtualDeviceEntryCodeMapping);
			return DCXMLManagement.CheckVirtualDeviceEntryCodeMappingFileExist(ref oMessage);
		}
		#endregion
	}
}
