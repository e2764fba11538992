// PLACEHOLDER: signatures only, to be replaced by the real CXMLManagement
using MivaBex;
namespace PADeviceClient {
public class CXMLManagement {
public CXMLManagement(string sPath, CClientConnectionProperties o) { }
public bool WriteClientConnectionPropertyFile(ref object oMessage) { throw new System.NotImplementedException(); }
public bool ReadClientConnectionPropertyFile(ref object oMessage) { throw new System.NotImplementedException(); }
public bool CheckClientConnectionPropertyFileExist(ref object oMessage) { throw new System.NotImplementedException(); }
public CXMLManagement(string sPath, CARRAYLIST o) { }
public bool WriteSynchronizationTimeTablePropertiesFile(ref object oMessage) { throw new System.NotImplementedException(); }
public bool ReadSynchronizationTimeTablePropertiesFile(ref object oMessage) { throw new System.NotImplementedException(); }
public bool CheckSynchronizationTimeTablePropertiesFileExist(ref object oMessage) { throw new System.NotImplementedException(); }
public CXMLManagement(string sPath, CARRAYLIST o, bool b1) { }
public bool WriteScheduleTasksItemsPropertyFile(ref object oMessage) { throw new System.NotImplementedException(); }
public bool ReadScheduleTasksItemsPropertyFile(ref object oMessage) { throw new System.NotImplementedException(); }
public bool CheckScheduleTasksItemsPropertyFileExist(ref object oMessage) { throw new System.NotImplementedException(); }
public CXMLManagement(string sPath, CARRAYLIST o, bool b1, bool b2) { }
public bool WriteDevicesCamerasLinkPropertiesFile(ref object oMessage) { throw new System.NotImplementedException(); }
public bool ReadDevicesCamerasLinkPropertiesFile(ref object oMessage) { throw new System.NotImplementedException(); }
public bool CheckDevicesCamerasLinkPropertiesFileExist(ref object oMessage) { throw new System.NotImplementedException(); }
public CXMLManagement(string sPath, CSynchronizationProperties o) { }
public bool WriteSynchronizationPropertiesFile(ref object oMessage) { throw new System.NotImplementedException(); }
public bool ReadSynchronizationPropertiesFile(ref object oMessage) { throw new System.NotImplementedException(); }
public bool CheckSynchronizationPropertiesFileExist(ref object oMessage) { throw new System.NotImplementedException(); }
public CXMLManagement(string sPath, CVirtualDeviceDataCenterProperties o) { }
public bool WriteVirtualDeviceDataCenterPropertiesFile(ref object oMessage) { throw new System.NotImplementedException(); }
public bool ReadVirtualDeviceDataCenterPropertiesFile(ref object oMessage) { throw new System.NotImplementedException(); }
public bool CheckVirtualDeviceDataCenterPropertiesFileExist(ref object oMessage) { throw new System.NotImplementedException(); }
public CXMLManagement(string sPath, CVirtualDeviceEntryCodeMapping o) { }
public bool WriteVirtualDeviceEntryCodeMappingFile(ref object oMessage) { throw new System.NotImplementedException(); }
public bool ReadVirtualDeviceEntryCodeMappingFile(ref object oMessage) { throw new System.NotImplementedException(); }
public bool CheckVirtualDeviceEntryCodeMappingFileExist(ref object oMessage) { throw new System.NotImplementedException(); }
}}
