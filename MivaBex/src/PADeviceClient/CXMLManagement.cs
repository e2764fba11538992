using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using MivaBex;

namespace PADeviceClient
{
    /// <summary>
    /// Writes, reads and checks the XML property files. The constructor picks the path and what the
    /// file holds: one properties object, or a CARRAYLIST of items. Each object is stored as an
    /// element named after its class, with one child element per public field; a list is stored as
    /// those elements under one root. A read fills the caller's own object or list in place.
    /// Every method returns False on failure with the reason in oMessage.
    /// </summary>
    public class CXMLManagement
    {
        #region Variables
        private string sPath;
        /// <summary>
        /// The caller's object or list; null when only the existence of the file is checked.
        /// </summary>
        private object oProperties;
        #endregion

        #region Constructors
        /// <summary>
        /// Works on the connection properties file.
        /// </summary>
        public CXMLManagement(string sPath, CClientConnectionProperties ClientConnectionProperties)
        {
            this.sPath = sPath;
            oProperties = ClientConnectionProperties;
        }

        /// <summary>
        /// Works on the synchronization time table file; the items are CSynchronizationTimeTableProperties.
        /// </summary>
        public CXMLManagement(string sPath, CARRAYLIST SynchronizationTimeTableProperties)
        {
            this.sPath = sPath;
            oProperties = SynchronizationTimeTableProperties;
        }

        /// <summary>
        /// Works on the schedule tasks items file; the items are CScheduleTasksItems.
        /// The flag only tells this overload apart from the time table one.
        /// </summary>
        public CXMLManagement(string sPath, CARRAYLIST ScheduleTasksItems, bool bScheduleTasks)
        {
            this.sPath = sPath;
            oProperties = ScheduleTasksItems;
        }

        /// <summary>
        /// Works on the devices cameras link file; the items are CDevicesCamerasLinkProperties.
        /// The flags only tell this overload apart from the other CARRAYLIST ones.
        /// </summary>
        public CXMLManagement(string sPath, CARRAYLIST DevicesCamerasLinkProperties, bool bDevices, bool bCameras)
        {
            this.sPath = sPath;
            oProperties = DevicesCamerasLinkProperties;
        }

        /// <summary>
        /// Works on the synchronization properties file.
        /// </summary>
        public CXMLManagement(string sPath, CSynchronizationProperties SynchronizationProperties)
        {
            this.sPath = sPath;
            oProperties = SynchronizationProperties;
        }

        /// <summary>
        /// Works on the virtual device data center properties file.
        /// </summary>
        public CXMLManagement(string sPath, CVirtualDeviceDataCenterProperties VirtualDeviceDataCenterProperties)
        {
            this.sPath = sPath;
            oProperties = VirtualDeviceDataCenterProperties;
        }

        /// <summary>
        /// Works on the virtual device entry code mapping file.
        /// </summary>
        public CXMLManagement(string sPath, CVirtualDeviceEntryCodeMapping VirtualDeviceEntryCodeMapping)
        {
            this.sPath = sPath;
            oProperties = VirtualDeviceEntryCodeMapping;
        }
        #endregion

        #region Client connection properties
        public bool WriteClientConnectionPropertyFile(ref object oMessage)
        {
            return WriteObjectFile(ref oMessage);
        }

        public bool ReadClientConnectionPropertyFile(ref object oMessage)
        {
            return ReadObjectFile(ref oMessage);
        }

        public bool CheckClientConnectionPropertyFileExist(ref object oMessage)
        {
            return CheckFileExist(ref oMessage);
        }
        #endregion

        #region Synchronization time table properties
        public bool WriteSynchronizationTimeTablePropertiesFile(ref object oMessage)
        {
            return WriteListFile("SynchronizationTimeTable", ref oMessage);
        }

        public bool ReadSynchronizationTimeTablePropertiesFile(ref object oMessage)
        {
            return ReadListFile("SynchronizationTimeTable", typeof(CSynchronizationTimeTableProperties), ref oMessage);
        }

        public bool CheckSynchronizationTimeTablePropertiesFileExist(ref object oMessage)
        {
            return CheckFileExist(ref oMessage);
        }
        #endregion

        #region Schedule tasks items
        public bool WriteScheduleTasksItemsPropertyFile(ref object oMessage)
        {
            return WriteListFile("ScheduleTasks", ref oMessage);
        }

        public bool ReadScheduleTasksItemsPropertyFile(ref object oMessage)
        {
            return ReadListFile("ScheduleTasks", typeof(CScheduleTasksItems), ref oMessage);
        }

        public bool CheckScheduleTasksItemsPropertyFileExist(ref object oMessage)
        {
            return CheckFileExist(ref oMessage);
        }
        #endregion

        #region Devices cameras link properties
        public bool WriteDevicesCamerasLinkPropertiesFile(ref object oMessage)
        {
            return WriteListFile("DevicesCamerasLinks", ref oMessage);
        }

        public bool ReadDevicesCamerasLinkPropertiesFile(ref object oMessage)
        {
            return ReadListFile("DevicesCamerasLinks", typeof(CDevicesCamerasLinkProperties), ref oMessage);
        }

        public bool CheckDevicesCamerasLinkPropertiesFileExist(ref object oMessage)
        {
            return CheckFileExist(ref oMessage);
        }
        #endregion

        #region Synchronization properties
        public bool WriteSynchronizationPropertiesFile(ref object oMessage)
        {
            return WriteObjectFile(ref oMessage);
        }

        public bool ReadSynchronizationPropertiesFile(ref object oMessage)
        {
            return ReadObjectFile(ref oMessage);
        }

        public bool CheckSynchronizationPropertiesFileExist(ref object oMessage)
        {
            return CheckFileExist(ref oMessage);
        }
        #endregion

        #region Virtual device data center properties
        public bool WriteVirtualDeviceDataCenterPropertiesFile(ref object oMessage)
        {
            return WriteObjectFile(ref oMessage);
        }

        public bool ReadVirtualDeviceDataCenterPropertiesFile(ref object oMessage)
        {
            return ReadObjectFile(ref oMessage);
        }

        public bool CheckVirtualDeviceDataCenterPropertiesFileExist(ref object oMessage)
        {
            return CheckFileExist(ref oMessage);
        }
        #endregion

        #region Virtual device entry code mapping
        public bool WriteVirtualDeviceEntryCodeMappingFile(ref object oMessage)
        {
            return WriteObjectFile(ref oMessage);
        }

        public bool ReadVirtualDeviceEntryCodeMappingFile(ref object oMessage)
        {
            return ReadObjectFile(ref oMessage);
        }

        public bool CheckVirtualDeviceEntryCodeMappingFileExist(ref object oMessage)
        {
            return CheckFileExist(ref oMessage);
        }
        #endregion

        #region private methods
        /// <summary>
        /// Writes the one properties object as the root element of the file.
        /// </summary>
        private bool WriteObjectFile(ref object oMessage)
        {
            try
            {
                using (XmlTextWriter xtwWriter = CreateWriter())
                {
                    WriteItem(xtwWriter, oProperties);
                    xtwWriter.WriteEndDocument();
                }
                return true;
            }
            catch (Exception ex)
            {
                oMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Writes every item of the list under one root element named sRootName.
        /// </summary>
        private bool WriteListFile(string sRootName, ref object oMessage)
        {
            try
            {
                CARRAYLIST arItems = (CARRAYLIST)oProperties;
                using (XmlTextWriter xtwWriter = CreateWriter())
                {
                    xtwWriter.WriteStartElement(sRootName);
                    foreach (object oItem in arItems)
                        WriteItem(xtwWriter, oItem);
                    xtwWriter.WriteEndElement();
                    xtwWriter.WriteEndDocument();
                }
                return true;
            }
            catch (Exception ex)
            {
                oMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Fills the caller's object from the root element of the file.
        /// </summary>
        private bool ReadObjectFile(ref object oMessage)
        {
            try
            {
                ReadItem(LoadDocument().DocumentElement, oProperties);
                return true;
            }
            catch (Exception ex)
            {
                oMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Replaces the items of the caller's list with new objects of tItemType read from the file.
        /// The list is changed only when the whole file has been read.
        /// </summary>
        private bool ReadListFile(string sRootName, Type tItemType, ref object oMessage)
        {
            try
            {
                XmlElement xeRoot = LoadDocument().DocumentElement;
                if (xeRoot.Name != sRootName)
                    throw new XmlException("The root element is <" + xeRoot.Name + ">, not <" + sRootName + ">.");
                CARRAYLIST arRead = new CARRAYLIST();
                foreach (XmlNode xnItem in xeRoot.ChildNodes)
                {
                    if (xnItem.NodeType != XmlNodeType.Element)
                        continue;
                    object oItem = Activator.CreateInstance(tItemType);
                    ReadItem(xnItem, oItem);
                    arRead.Add(oItem);
                }
                CARRAYLIST arItems = (CARRAYLIST)oProperties;
                arItems.Clear();
                arItems.AddRange(arRead);
                return true;
            }
            catch (Exception ex)
            {
                oMessage = ex.Message;
                return false;
            }
        }

        private bool CheckFileExist(ref object oMessage)
        {
            if (File.Exists(sPath))
                return true;
            oMessage = "The file " + sPath + " does not exist.";
            return false;
        }

        private XmlTextWriter CreateWriter()
        {
            XmlTextWriter xtwWriter = new XmlTextWriter(sPath, Encoding.UTF8);
            xtwWriter.Formatting = Formatting.Indented;
            xtwWriter.WriteStartDocument();
            return xtwWriter;
        }

        /// <summary>
        /// Loads the file keeping white space, so strings made of spaces read back as written.
        /// </summary>
        private XmlDocument LoadDocument()
        {
            XmlDocument xdDocument = new XmlDocument();
            xdDocument.PreserveWhitespace = true;
            xdDocument.Load(sPath);
            return xdDocument;
        }

        /// <summary>
        /// Writes oItem as an element named after its class, with one child element per public field.
        /// Enums are written by name, other values in the invariant culture.
        /// </summary>
        private static void WriteItem(XmlTextWriter xtwWriter, object oItem)
        {
            xtwWriter.WriteStartElement(oItem.GetType().Name);
            foreach (FieldInfo fiField in oItem.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                xtwWriter.WriteElementString(fiField.Name, Convert.ToString(fiField.GetValue(oItem), CultureInfo.InvariantCulture));
            xtwWriter.WriteEndElement();
        }

        /// <summary>
        /// Fills the public fields of oItem from the child elements of xnItem. Every value is
        /// converted before any field is set, so a bad value leaves oItem as it was.
        /// </summary>
        private static void ReadItem(XmlNode xnItem, object oItem)
        {
            Type tType = oItem.GetType();
            if (xnItem.Name != tType.Name)
                throw new XmlException("The element is <" + xnItem.Name + ">, not <" + tType.Name + ">.");
            FieldInfo[] fiFields = tType.GetFields(BindingFlags.Public | BindingFlags.Instance);
            object[] oValues = new object[fiFields.Length];
            for (int nIndex = 0; nIndex < fiFields.Length; nIndex++)
            {
                XmlElement xeField = xnItem[fiFields[nIndex].Name];
                if (xeField == null)
                    throw new XmlException("The element <" + fiFields[nIndex].Name + "> is missing from <" + tType.Name + ">.");
                Type tField = fiFields[nIndex].FieldType;
                if (tField.IsEnum)
                    oValues[nIndex] = Enum.Parse(tField, xeField.InnerText);
                else
                    oValues[nIndex] = Convert.ChangeType(xeField.InnerText, tField, CultureInfo.InvariantCulture);
            }
            for (int nIndex = 0; nIndex < fiFields.Length; nIndex++)
                fiFields[nIndex].SetValue(oItem, oValues[nIndex]);
        }
        #endregion
    }
}
