/*
 * Round-trips each MivaBex property file through a temporary folder. Every fact checks that the
 * file is absent, writes an object whose public fields were all moved off their defaults, checks
 * that the file now exists, reads the file into a fresh object and compares each field. Four files
 * hold a single object and three hold CARRAYLIST collections of two items. The last fact feeds one
 * truncated XML file to all seven readers and expects each to return false. xUnit builds a new
 * instance for each fact, so each fact gets its own folder, which Dispose deletes.
 */
using System;
using System.IO;
using System.Reflection;
using MivaBex;
using PADeviceClient;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The seven property files, written, checked and read back through the MivaBex classes.
    /// </summary>
    public class PropertyFileTests : IDisposable
    {
        #region Variables
        /// <summary>
        /// Unique to each instance, so facts never read each other's files.
        /// </summary>
        private readonly string sFolder;
        #endregion

        #region Constructor & Dispose
        public PropertyFileTests()
        {
            // The N format gives the GUID as 32 hex digits without hyphens, which keeps the folder
            // name short.
            sFolder = Path.Combine(Path.GetTempPath(), "PropertyFileTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sFolder);
        }

        public void Dispose()
        {
            // The recursive flag removes the written files as well; without it Delete throws on a
            // folder that is not empty.
            Directory.Delete(sFolder, true);
        }
        #endregion

        #region Helpers
        /// <summary>
        /// A new T with every public field moved off its default: strings get text with spaces and
        /// Persian letters, bools are flipped, enums and numbers are raised.
        /// </summary>
        private static T NewChanged<T>(int nSeed) where T : new()
        {
            T oItem = new T();
            // Only public fields are visited, so the round trips check public fields alone;
            // properties and private fields keep their defaults.
            foreach (FieldInfo fiField in typeof(T).GetFields())
            {
                object oValue = fiField.GetValue(oItem);
                Type tField = fiField.FieldType;
                // The field name and seed go into the text, so every string field differs from the
                // others and from the same field in a second item. The leading and trailing spaces
                // check that whitespace survives the file.
                if (tField == typeof(string))
                    oValue = " " + fiField.Name + nSeed + " \u062a\u0633\u062a";
                else if (tField == typeof(bool))
                    oValue = !(bool)oValue;
                else if (tField.IsEnum)
                    oValue = Enum.ToObject(tField, Convert.ToInt32(oValue) + 1);
                else
                    oValue = Convert.ChangeType(Convert.ToInt32(oValue) + nSeed + 1, tField);
                // For a number field at 0 with seed 1 the new value is 0 + 1 + 1 = 2, and with
                // seed 2 it is 3.
                fiField.SetValue(oItem, oValue);
            }
            return oItem;
        }

        /// <summary>
        /// Compares "name=value" strings, so a failed assert names the field. Values are compared
        /// by their ToString text.
        /// </summary>
        private static void AssertSameFields(object oExpected, object oActual)
        {
            foreach (FieldInfo fiField in oExpected.GetType().GetFields())
                Assert.Equal(fiField.Name + "=" + fiField.GetValue(oExpected), fiField.Name + "=" + fiField.GetValue(oActual));
        }

        /// <summary>
        /// Counts are checked first, so indexing stays in range. Items are then compared position
        /// by position, so a reader must keep the written order.
        /// </summary>
        private static void AssertSameItems(CARRAYLIST arExpected, CARRAYLIST arActual)
        {
            Assert.Equal(arExpected.Count, arActual.Count);
            for (int nIndex = 0; nIndex < arExpected.Count; nIndex++)
                AssertSameFields(arExpected[nIndex], arActual[nIndex]);
        }

        /// <summary>
        /// Seeds 1 and 2 make the two items differ, so a reader that repeats one item or swaps
        /// their order fails the comparison.
        /// </summary>
        private static CARRAYLIST NewChangedList<T>() where T : new()
        {
            CARRAYLIST arItems = new CARRAYLIST();
            arItems.Add(NewChanged<T>(1));
            arItems.Add(NewChanged<T>(2));
            return arItems;
        }
        #endregion

        #region Round trips
        [Fact]
        public void ConnectionAndVirtualDeviceFiles_ReadBackWhatWasWritten()
        {
            string sConnection = Path.Combine(sFolder, "Connection.xml");
            string sDataCenter = Path.Combine(sFolder, "DataCenter.xml");
            string sMapping = Path.Combine(sFolder, "EntryCodeMapping.xml");
            CConnectionProperty oConnection = new CConnectionProperty();
            CVirtualDeviceProperty oVirtualDevice = new CVirtualDeviceProperty();

            // The folder is new, so every check must report the file as missing before it is
            // written.
            Assert.False(oConnection.CheckClientConnectionPropertyFileExist(sConnection));
            Assert.False(oVirtualDevice.CheckDataCenterPropertyFileExist(sDataCenter));
            Assert.False(oVirtualDevice.CheckEntryCodeMappingFileExist(sMapping));

            CClientConnectionProperties oConnectionWritten = NewChanged<CClientConnectionProperties>(1);
            CVirtualDeviceDataCenterProperties oDataCenterWritten = NewChanged<CVirtualDeviceDataCenterProperties>(1);
            CVirtualDeviceEntryCodeMapping oMappingWritten = NewChanged<CVirtualDeviceEntryCodeMapping>(1);
            Assert.True(oConnection.WriteClientConnectionPropertyFile(sConnection, oConnectionWritten));
            Assert.True(oVirtualDevice.WriteDataCenterPropertyFile(sDataCenter, oDataCenterWritten));
            Assert.True(oVirtualDevice.WriteEntryCodeMappingFile(sMapping, oMappingWritten));

            Assert.True(oConnection.CheckClientConnectionPropertyFileExist(sConnection));
            Assert.True(oVirtualDevice.CheckDataCenterPropertyFileExist(sDataCenter));
            Assert.True(oVirtualDevice.CheckEntryCodeMappingFileExist(sMapping));

            // Read targets start at defaults, so any field the reader skips stays at its default
            // and fails against the changed value written.
            CClientConnectionProperties oConnectionRead = new CClientConnectionProperties();
            CVirtualDeviceDataCenterProperties oDataCenterRead = new CVirtualDeviceDataCenterProperties();
            CVirtualDeviceEntryCodeMapping oMappingRead = new CVirtualDeviceEntryCodeMapping();
            Assert.True(oConnection.ReadClientConnectionPropertyFile(sConnection, oConnectionRead));
            Assert.True(oVirtualDevice.ReadDataCenterPropertyFile(sDataCenter, oDataCenterRead));
            Assert.True(oVirtualDevice.ReadEntryCodeMappingFile(sMapping, oMappingRead));
            AssertSameFields(oConnectionWritten, oConnectionRead);
            AssertSameFields(oDataCenterWritten, oDataCenterRead);
            AssertSameFields(oMappingWritten, oMappingRead);
        }

        [Fact]
        public void SynchronizationFiles_ReadBackWhatWasWritten()
        {
            string sProperties = Path.Combine(sFolder, "Synchronization.xml");
            string sTimeTable = Path.Combine(sFolder, "TimeTable.xml");
            CSynchronizationProperty oSynchronization = new CSynchronizationProperty();
            // Passed by ref to the four calls that take it; the round-trip facts assert only on
            // the return values.
            object oMessage = null;

            Assert.False(oSynchronization.CheckSynchronizationPropertiesFileExist(sProperties, ref oMessage));
            Assert.False(oSynchronization.CheckSynchronizationTimeTablePropertiesFileExist(sTimeTable, ref oMessage));

            CSynchronizationProperties oPropertiesWritten = NewChanged<CSynchronizationProperties>(1);
            CARRAYLIST arTimeTableWritten = NewChangedList<CSynchronizationTimeTableProperties>();
            Assert.True(oSynchronization.WriteSynchronizationPropertiesFile(sProperties, oPropertiesWritten, ref oMessage));
            Assert.True(oSynchronization.WriteSynchronizationTimeTablePropertiesFile(sTimeTable, arTimeTableWritten, ref oMessage));

            Assert.True(oSynchronization.CheckSynchronizationPropertiesFileExist(sProperties, ref oMessage));
            Assert.True(oSynchronization.CheckSynchronizationTimeTablePropertiesFileExist(sTimeTable, ref oMessage));

            CSynchronizationProperties oPropertiesRead = new CSynchronizationProperties();
            CARRAYLIST arTimeTableRead = new CARRAYLIST();
            Assert.True(oSynchronization.ReadSynchronizationPropertiesFile(sProperties, oPropertiesRead, ref oMessage));
            Assert.True(oSynchronization.ReadSynchronizationTimeTablePropertiesFile(sTimeTable, arTimeTableRead, ref oMessage));
            AssertSameFields(oPropertiesWritten, oPropertiesRead);
            AssertSameItems(arTimeTableWritten, arTimeTableRead);
        }

        [Fact]
        public void ScheduleTasksAndDevicesCamerasLinkFiles_ReadBackWhatWasWritten()
        {
            string sTasks = Path.Combine(sFolder, "ScheduleTasks.xml");
            string sLinks = Path.Combine(sFolder, "DevicesCamerasLinks.xml");
            CScheduleTasksItemsProperty oTasks = new CScheduleTasksItemsProperty();
            CDevicesCamerasLink oLinks = new CDevicesCamerasLink();
            object oMessage = null;

            Assert.False(oTasks.CheckScheduleTasksItemsPropertyFileExist(sTasks, ref oMessage));
            Assert.False(oLinks.CheckDevicesCamerasLinkPropertiesFileExist(sLinks, ref oMessage));

            CARRAYLIST arTasksWritten = NewChangedList<CScheduleTasksItems>();
            CARRAYLIST arLinksWritten = NewChangedList<CDevicesCamerasLinkProperties>();
            Assert.True(oTasks.WriteScheduleTasksItemsPropertyFile(sTasks, arTasksWritten, ref oMessage));
            Assert.True(oLinks.WriteDevicesCamerasLinkPropertiesFile(sLinks, arLinksWritten, ref oMessage));

            Assert.True(oTasks.CheckScheduleTasksItemsPropertyFileExist(sTasks, ref oMessage));
            Assert.True(oLinks.CheckDevicesCamerasLinkPropertiesFileExist(sLinks, ref oMessage));

            CARRAYLIST arTasksRead = new CARRAYLIST();
            CARRAYLIST arLinksRead = new CARRAYLIST();
            Assert.True(oTasks.ReadScheduleTasksItemsPropertyFile(sTasks, arTasksRead, ref oMessage));
            Assert.True(oLinks.ReadDevicesCamerasLinkPropertiesFile(sLinks, arLinksRead, ref oMessage));
            AssertSameItems(arTasksWritten, arTasksRead);
            AssertSameItems(arLinksWritten, arLinksRead);
        }
        #endregion

        #region Malformed file
        [Fact]
        public void MalformedFile_EveryReadGivesFalseWithReason()
        {
            string sPath = Path.Combine(sFolder, "Malformed.xml");
            // The element is never closed, so the XML is incomplete and every reader fails at
            // parsing, whatever type it expects.
            File.WriteAllText(sPath, "<CClientConnectionProperties><usServerPort>1");

            // These three readers report failure only through their return value.
            Assert.False(new CConnectionProperty().ReadClientConnectionPropertyFile(sPath, new CClientConnectionProperties()));
            Assert.False(new CVirtualDeviceProperty().ReadDataCenterPropertyFile(sPath, new CVirtualDeviceDataCenterProperties()));
            Assert.False(new CVirtualDeviceProperty().ReadEntryCodeMappingFile(sPath, new CVirtualDeviceEntryCodeMapping()));

            // The other four pass the reason back through oMessage.
            object oMessage = null;
            Assert.False(new CSynchronizationProperty().ReadSynchronizationPropertiesFile(sPath, new CSynchronizationProperties(), ref oMessage));
            Assert.False(string.IsNullOrEmpty(oMessage as string));
            // Reset before each call, so every check sees the message of its own read and not one
            // left from an earlier call.
            oMessage = null;
            Assert.False(new CSynchronizationProperty().ReadSynchronizationTimeTablePropertiesFile(sPath, new CARRAYLIST(), ref oMessage));
            Assert.False(string.IsNullOrEmpty(oMessage as string));
            oMessage = null;
            Assert.False(new CScheduleTasksItemsProperty().ReadScheduleTasksItemsPropertyFile(sPath, new CARRAYLIST(), ref oMessage));
            Assert.False(string.IsNullOrEmpty(oMessage as string));
            oMessage = null;
            Assert.False(new CDevicesCamerasLink().ReadDevicesCamerasLinkPropertiesFile(sPath, new CARRAYLIST(), ref oMessage));
            Assert.False(string.IsNullOrEmpty(oMessage as string));
        }
        #endregion
    }
}
