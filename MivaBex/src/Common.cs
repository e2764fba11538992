/*
 * Defines plain data holders that carry device results, task progress, connection settings,
 * schedules and import or export templates, plus one set of wait handles for signaling between
 * threads. Each class sets its defaults in its constructor and exposes public fields or simple
 * properties. Callers fill and read these directly, and nothing here validates them.
 * CommunicationsInfo can hold a reference to a CDataCenterData, and both are marked serializable.
 * CSyncEvents creates its handles once and hands out those same instances.
 * CVirtualDeviceEntryCodeMapping is the one class with logic: it translates an incoming entry code
 * through a table of switchable slots.
 */
using System;
using System.Xml.Serialization;
using System.Data.Common;
using System.Threading;
using PADeviceClient;

namespace MivaBex
{
    //----------------------///////////////////------------------------\\\\\\\\\\\\\\\\\\\\\
    [Serializable]
    public class CDataCenterData
    {
        #region Variables
        public string sDeviceName;
        public DeviceType enDeviceType;
        public CCalviTroPacket.CalviTroCommand enCommand;
        public string sResponse;
        #endregion
        #region Methods
        /// <summary>
        /// Strings start empty rather than null, so a new instance can be read as text straight
        /// away. The literal 0 converts implicitly to any enum, so both enum fields take their
        /// zero-valued member, whatever it is named.
        /// </summary>
        public CDataCenterData()
        {
            sDeviceName="";
            enDeviceType=0;
            enCommand=0;
            sResponse="";
        }
        #endregion
    }
    //----------------------///////////////////------------------------\\\\\\\\\\\\\\\\\\\\\
    [Serializable]
    public class CommunicationsInfo
    {
        //Fields...
        EHostToClientDelegateType _DelegateType;
        /// <summary>
        /// Stays Timeout unless one of the two task constructors or the TaskState setter replaces
        /// it. An info built only from a message or a value therefore reports Timeout.
        /// </summary>
        private ETaskState enTaskState = ETaskState.Timeout;
        private string sMessage = "";
        /// <summary>
        /// Zero unless it is set by the int constructor or the Value setter.
        /// </summary>
        private int nValue;

        /// <summary>
        /// DelegateType
        /// </summary>
        public EHostToClientDelegateType DelegateType
        {
            // Read-only: the delegate type can be fixed only through a constructor.
            get
            {
                return _DelegateType;
            }
        }
        //Constructors...
        public CommunicationsInfo(EHostToClientDelegateType DelegateType)
        {
            _DelegateType = DelegateType;
        }
        /// <summary>
        /// Sets only the value and the delegate type. Task type, data record and message keep their
        /// field defaults.
        /// </summary>
        public CommunicationsInfo(int value, EHostToClientDelegateType DelegateType)
        {
            nValue = value;
            _DelegateType = DelegateType;
        }
        /// <summary>
        /// Stores the given message as passed, so a null argument replaces the empty-string default
        /// with null.
        /// </summary>
        public CommunicationsInfo(string message, EHostToClientDelegateType DelegateType)
        {
            sMessage = message;
            _DelegateType = DelegateType;
        }
        /// <summary>
        /// Sets the data record to null explicitly. Callers reading DataCenterData from an instance
        /// built this way must expect null.
        /// </summary>
        public CommunicationsInfo(ETaskType tasktype, ETaskState taskstate, EHostToClientDelegateType DelegateType)
        {
            enTaskType = tasktype;
            enTaskState = taskstate;
            cDataCenterData = null;
            _DelegateType = DelegateType;
        }
        /// <summary>
        /// Stores the given record by reference, so later changes made to that object elsewhere
        /// show up through DataCenterData.
        /// </summary>
        public CommunicationsInfo(ETaskType tasktype, ETaskState taskstate, CDataCenterData dataCenterData, EHostToClientDelegateType DelegateType)
        {
            enTaskType = tasktype;
            enTaskState = taskstate;
            cDataCenterData = dataCenterData;
            _DelegateType = DelegateType;
        }
        /// <summary>
        /// The only constructor that takes no delegate type, so _DelegateType keeps the enum's
        /// zero-valued member.
        /// </summary>
        public CommunicationsInfo(string message)
        {
            sMessage = message;
        }
        /// <summary>
        /// Value
        /// </summary>
        public int Value
        {
            // Plain field access with no range check; any int, including negatives, is kept as
            // given.
            set
            {
                nValue=value;
            }
            get
            {
                return nValue;
            }
        }
        /// <summary>
        /// TaskType
        /// </summary>
        private ETaskType enTaskType;        
        /// <summary>
        /// Backed by the field declared just above. It starts at the enum's zero-valued member
        /// unless a task constructor or this setter changes it.
        /// </summary>
        public ETaskType TaskType
        {
            get
            {
                return enTaskType;
            }
            set
            {
                enTaskType = value;
            }
        }
        /// <summary>
        /// TaskState
        /// </summary>
        public ETaskState TaskState
        {
            get
            {
                return enTaskState;
            }
            set
            {
                enTaskState = value;
            }
        }
        /// <summary>
        /// DataCenterData
        /// </summary>
        private CDataCenterData cDataCenterData;
        /// <summary>
        /// Assigning replaces the reference rather than copying the record. It is null after the
        /// task constructor without data and after every constructor that never sets it.
        /// </summary>
        public CDataCenterData DataCenterData
        {
            get
            {
                return cDataCenterData;
            }
            set
            {
                cDataCenterData = value;
            }
        }
        /// <summary>
        /// Message
        /// </summary>
        public string Message
        {
            // Defaults to an empty string, but both the setter and the string constructors accept
            // null, so readers should not assume a non-null value.
            get
            {
                return sMessage;
            }
            set
            {
                sMessage = value;
            }
        }
    }
    //----------------------///////////////////------------------------\\\\\\\\\\\\\\\\\\\\\
    public class CCommon
    {
        #region Methods

        #endregion
    }
    //----------------------///////////////////------------------------\\\\\\\\\\\\\\\\\\\\\
    public class CSyncEvents
    {
        #region Variables
        // Declare the event handle.
        private volatile EventWaitHandle _currentStateChangedEvent;
        // Declare the event handle.
        private volatile EventWaitHandle _servicePausedEvent;
        // Declare the event handle.
        private volatile EventWaitHandle _serviceResumedEvent;
        // Declare the event handle.
        private volatile EventWaitHandle _exitThreadEvent;
        /// <summary>
        /// Holds only three of the four handles; the current-state-changed event is left out.
        /// Waiting on this array therefore never wakes for a state change.
        /// </summary>
        private volatile WaitHandle[] _eventArray;
        #endregion
        #region Methods
        /// <summary>
        /// Each AutoResetEvent starts unsignaled and resets itself after releasing one waiter. One
        /// Set wakes one thread, and a second waiter keeps blocking until the next Set.
        /// </summary>
        public CSyncEvents()
        {
            _currentStateChangedEvent = new AutoResetEvent(false);
            _servicePausedEvent = new AutoResetEvent(false);
            _serviceResumedEvent = new AutoResetEvent(false);
            _exitThreadEvent = new AutoResetEvent(false);
            _eventArray = new WaitHandle[3];
            // The order is fixed. If this array is passed to WaitHandle.WaitAny, index 0 means
            // exit, 1 paused and 2 resumed. When several are signaled at once, WaitAny reports the
            // lowest index, so exit takes precedence.
            _eventArray[0] = _exitThreadEvent;
            _eventArray[1] = _servicePausedEvent;
            _eventArray[2] = _serviceResumedEvent;
        }
        public EventWaitHandle ExitThreadEvent
        {
            get
            {
                return _exitThreadEvent;
            }
        }
        public EventWaitHandle ServicePausedEvent
        {
            get
            {
                return _servicePausedEvent;
            }
        }
        public EventWaitHandle ServiceResumedEvent
        {
            get
            {
                return _serviceResumedEvent;
            }
        }
        /// <summary>
        /// Returns the live array, not a copy, so a caller that writes into it changes what every
        /// other caller waits on.
        /// </summary>
        public WaitHandle[] EventArray
        {
            get
            {
                return _eventArray;
            }
        }
        /// <summary>
        /// Reachable only through this property because it is not in EventArray; a thread must wait
        /// on it separately.
        /// </summary>
        public EventWaitHandle CurrentStateChangedEvent
        {
            get
            {
                return _currentStateChangedEvent;
            }
        }
        #endregion
    }
    //----------------------///////////////////------------------------\\\\\\\\\\\\\\\\\\\\\
    public class CClientConnectionProperties
    {
        #region Constructor & Destructor
        /// <summary>
        /// The defaults point a client at the local machine on port 10000, with a separate
        /// status-monitoring port of 33445. Both ports fit the ushort range 0 to 65535.
        /// </summary>
        public CClientConnectionProperties()
        {
            usServerPort = 10000;//default value
            sServerIP="127.000.000.001";//default value
            usServiceStatusMonitoringPort = 33445;
            sTag = "Data Center";//default value
            // Defaults to 3. This class does not fix the unit; it is up to the code that reads the
            // field.
            nReconnectingTimeout = 3;//default value
            bResolveConnectionProblem = false;//default value
        }
        #endregion
        #region Fields
        public ushort usServerPort;//uint16 - 0...65535
        public String sServerIP;//server ip address
        public ushort usServiceStatusMonitoringPort;//uint16
        public String sTag;//instrument descriptor 
        public int nReconnectingTimeout;//reconnecting timeout
        public bool bResolveConnectionProblem;//resolve Connection Problem 
        #endregion
    }
    //----------------------///////////////////------------------------\\\\\\\\\\\\\\\\\\\\\
    public class CSynchronizationTimeTableProperties
    {
        #region Constructor & Destructor
        public CSynchronizationTimeTableProperties()
        {
            // byMonth and byDay start at 0, which lies outside 1-based calendar ranges, and
            // sTimeInterval starts empty. A new entry therefore holds no concrete date or time
            // until these are filled in.
            bActivate = true;//default value
            sSynchronizationName = "";//default value
            byMonth = 0;//default value
            byDay = 0;//default value
            sTimeInterval = "";//default value
            bSpecifiedTime = true;//default value
            byPeriodicTimeValue = 10;//default value
            // The periodic unit defaults to 1 here, whereas CScheduleTasksItems defaults it to 0.
            // Shared handling of the two classes must not assume the same default unit.
            byPeriodicTimeUnit = 1;//default value
            byTargetType = 0;//default value
            sTargets = "";//default value
            enDeviceType = 0;//default value
        }
        #endregion
        #region Fields
        public bool bActivate;
        public String sSynchronizationName;
        public byte byMonth;
        public byte byDay;
        public String sTimeInterval;
        public bool bSpecifiedTime;
        public byte byPeriodicTimeValue;
        public byte byPeriodicTimeUnit;
        public byte byTargetType;
        public String sTargets;
        public DeviceType enDeviceType;
        #endregion
    }
    //----------------------///////////////////------------------------\\\\\\\\\\\\\\\\\\\\\
    public class CSynchronizationProperties
    {
        #region Constructor & Destructor
        public CSynchronizationProperties()
        {
            // Logging starts off with no file name, so enabling the flag without also setting a
            // name leaves the name empty.
            bMessageLogEnabled=false;//default value
            sLogFileName="";//default value
        }
        #endregion
        #region Fields
        /// <summary>
        /// volatile makes each read see the latest write from any thread. Updating both fields is
        /// still not atomic, so a reader may see a new flag alongside an old file name.
        /// </summary>
        public volatile bool bMessageLogEnabled;
        public volatile String sLogFileName;
        #endregion
    }
    //----------------------///////////////////------------------------\\\\\\\\\\\\\\\\\\\\\
    public class CScheduleTasksItems
    {
        #region Constructor & Destructor
        public CScheduleTasksItems()
        {
            // Matches the time-table defaults for activation, date, interval and periodic value.
            // The task type starts as NotSpecified.
            bActivate = true;//default value
            enScheduleTaskType = EScheduleTaskType.NotSpecified;//default value
            sScheduleTaskName = "";//default value
            byMonth = 0;//default value
            byDay = 0;//default value
            sTimeInterval = "";//default value
            bSpecifiedTime = true;//default value
            byPeriodicTimeValue = 10;//default value
            byPeriodicTimeUnit = 0;//default value
            sTemplateName = "";//default value
            // 128 sets only the highest bit of the byte, binary 10000000. CExportDataTemplate
            // starts its own mask at 0 instead.
            byExportFlagMask = 128; //default value
        }
        #endregion
        #region Fields
        public bool bActivate;
        public EScheduleTaskType enScheduleTaskType;
        public String sScheduleTaskName;
        public byte byMonth;
        public byte byDay;
        public String sTimeInterval;
        public bool bSpecifiedTime;
        public byte byPeriodicTimeValue;
        public byte byPeriodicTimeUnit;
        public String sTemplateName;
        public byte byExportFlagMask;
        #endregion
    }
    //----------------------///////////////////------------------------\\\\\\\\\\\\\\\\\\\\\
    public class CExportDataTemplate
    {
        #region Constructor & Destructor
        public CExportDataTemplate()
        {
            // Both ends start as NotSelected, so a new template names no source or destination
            // until a caller sets them.
            enSource = EDataType.NotSelected;//default value
            enDestination = EMediaType.NotSelected;//default value
            bDataUseQuery = false;//default value
            bTextFileWriteOptionsOverwriteExist = true;//default value
            sDestinationFileName = "";//default value
            bFirstRowHasColumnNames = false;//default value
            sFieldQualifier = "";//default value
            sColumnDelimiter = "";//default value
            sRowDelimiter = "";//default value

            // All three lists are created in the constructor, so callers can add entries at once
            // without checking for null.
            arItems = new CARRAYLIST();

            bDateTypePersian = false;//default value
            // The date and time pattern strings use the same characters as the separator fields
            // next to them. Changing a separator does not rewrite the pattern text.
            sDateFormat = "YYYY/MM/DD";//default value
            sDateSeparator = "/";//default value
            bSuppressDateSeparator = false;//default value
            sTimeFormat = "HH:MM:SS";//default value
            sTimeSeparator = ":";//default value
            bSuppressTimeSeparator = false;//default value

            arFieldMapping = new CARRAYLIST();
            arQueryFields = new CARRAYLIST();

            nSourceCheckedItems = 0;//default value
            sQuery = "";//default value
            bQuery = false;
            byExportFlagMask = 0;
        }
        #endregion
        #region Fields

        public EDataType enSource;
        public EMediaType enDestination;
        public bool bDataUseQuery;
        public bool bTextFileWriteOptionsOverwriteExist;
        public String sDestinationFileName;
        public bool bFirstRowHasColumnNames;
        public String sFieldQualifier;
        public String sColumnDelimiter;
        public String sRowDelimiter;
        public CARRAYLIST arItems;
        /// <summary>
        /// These are nested struct types. CImportDataTemplate declares structs with identical
        /// fields, but they are distinct types, so a value of one cannot be assigned to the other
        /// without copying field by field.
        /// </summary>
        public struct SItems
        {
            public bool bChecked;
            public String sText;
            public String sCaption;
            public String sPadding;
        }
        public bool bDateTypePersian;
        public String sDateFormat;
        public String sDateSeparator;
        public bool bSuppressDateSeparator;
        public String sTimeFormat;
        public String sTimeSeparator;
        public bool bSuppressTimeSeparator;
        public CARRAYLIST arFieldMapping;
        /// <summary>
        /// Holds a column name with an old value and its replacement; being a struct, it is copied
        /// whenever it is read out or stored.
        /// </summary>
        public struct SFieldMapping
        {
            public String sColumnName;
            public String sOldValue;
            public String sNewValue;
        }
        public CARRAYLIST arQueryFields;
        /// <summary>
        /// Each entry pairs a column with a comparison operator and a value, plus a logical
        /// operator to join it to its neighbour. All four are free text with no checking here.
        /// </summary>
        public struct SQueryFields
        {
            public String sLogicalOperator;
            public String sColumnName;
            public String sMathOperator;
            public String sDataValue;
        }
        /// <summary>
        /// Starts at 0, and this class does not keep it in step with arItems. Whoever changes
        /// bChecked must also update the count.
        /// </summary>
        public int nSourceCheckedItems;
        public String sQuery;
        /// <summary>
        /// Separate from bDataUseQuery; both default to false, and nothing here links the two.
        /// </summary>
        public bool bQuery;
        public byte byExportFlagMask;
        #endregion
    }
    //----------------------///////////////////------------------------\\\\\\\\\\\\\\\\\\\\\
    public class CImportDataTemplate
    {
        #region Constructor & Destructor
        /// <summary>
        /// Mirrors CExportDataTemplate with the enum types of source and destination swapped: the
        /// source is a media type and the destination a data type.
        /// </summary>
        public CImportDataTemplate()
        {
            enSource = EMediaType.NotSelected;//default value
            enDestination = EDataType.NotSelected;//default value
            bDataUseQuery = false;//default value
            // Step logging is on by default, while the other flags here start off.
            bTextFileReadOptionsLogTaskSteps = true;// default value
            sSourceFileName = "";//default value
            bFirstRowHasColumnNames = false;//default value
            sFieldQualifier = "";//default value
            sColumnDelimiter = "";//default value
            sRowDelimiter = "";//default value

            arItems = new CARRAYLIST();

            bDateTypePersian = false;//default value
            sDateFormat = "YYYY/MM/DD";//default value
            sDateSeparator = "/";//default value
            bSuppressDateSeparator = false;//default value
            sTimeFormat = "HH:MM:SS";//default value
            sTimeSeparator = ":";//default value
            bSuppressTimeSeparator = false;//default value

            arFieldMapping = new CARRAYLIST();
            arQueryFields = new CARRAYLIST();

            nSourceCheckedItems = 0;//default value
            sQuery = "";//default value
            bQuery = false;
            // The import mask starts with no bits set.
            byImportFlagMask = 0;
        }
        #endregion
        #region Fields

        public EMediaType enSource;
        public EDataType enDestination;
        public bool bDataUseQuery;
        public bool bTextFileReadOptionsLogTaskSteps;
        public String sSourceFileName;
        public bool bFirstRowHasColumnNames;
        public String sFieldQualifier;
        public String sColumnDelimiter;
        public String sRowDelimiter;

        public CARRAYLIST arItems;
        /// <summary>
        /// Distinct from CExportDataTemplate.SItems even though the fields match; this template's
        /// lists take this nested type.
        /// </summary>
        public struct SItems
        {
            public bool bChecked;
            public String sText;
            public String sCaption;
            public String sPadding;
        }
        public bool bDateTypePersian;
        public String sDateFormat;
        public String sDateSeparator;
        public bool bSuppressDateSeparator;
        public String sTimeFormat;
        public String sTimeSeparator;
        public bool bSuppressTimeSeparator;
        public CARRAYLIST arFieldMapping;
        public struct SFieldMapping
        {
            public String sColumnName;
            public String sOldValue;
            public String sNewValue;
        }
        public CARRAYLIST arQueryFields;
        public struct SQueryFields
        {
            public String sLogicalOperator;
            public String sColumnName;
            public String sMathOperator;
            public String sDataValue;
        }
        public int nSourceCheckedItems;
        public String sQuery;
        public bool bQuery;
        public byte byImportFlagMask;
        #endregion
    }
    //----------------------///////////////////------------------------\\\\\\\\\\\\\\\\\\\\\
    public class CDevicesCamerasLinkProperties
    {
        /// <summary>
        /// Stored as a byte. Members take the values 0 to 7 in declaration order, so inserting or
        /// reordering a member renumbers every later one and changes any stored or transmitted
        /// value.
        /// </summary>
        public enum EPacketType : byte
        {
            Unspecified,
            StoreData,
            CheckAccount,
            CheckPassword,
            CheckFingerPrint,
            Login,
            VehicleInput,
            VehicleOutput
        }

        #region Variables
        public string sDeviceName;
        public DeviceType enDeviceType;
        public EPacketType enPacketType;
        public string sCameraName;
        public bool bReplaceCapturedImage;
        #endregion
        #region Constructors & Destructor
        public CDevicesCamerasLinkProperties()
        {
            sDeviceName = "";
            // The literal 0 selects the DeviceType member whose value is zero.
            enDeviceType = 0;
            enPacketType = EPacketType.Unspecified;
            sCameraName = "";
            bReplaceCapturedImage = false;
        }       
        #endregion        
    }
    //----------------------///////////////////------------------------\\\\\\\\\\\\\\\\\\\\\
    public class CVirtualDeviceDataCenterProperties
    {
        #region Variables
        public bool bAutomaticallySendFaceIDToDataCenter;
        public bool bMonitoring;
        public ushort usDataCenterStaticID;
        #endregion
        #region Constructors & Destructor
        /// <summary>
        /// Both flags start enabled, and the static ID starts at 1024, well within the ushort
        /// range.
        /// </summary>
        public CVirtualDeviceDataCenterProperties()
        {
            bAutomaticallySendFaceIDToDataCenter = true;
            bMonitoring = true;
            usDataCenterStaticID = 1024;
        }
        #endregion 
    }
    //----------------------///////////////------------------------\\\\\\\\\\\\\\\\\\\\\
    public class CVirtualDeviceEntryCodeMapping
    {
        /// <summary>
        /// Each byte field holds the incoming code a slot matches, and the bool with the same
        /// suffix switches that slot on. The pairs are public, so callers may change any slot's
        /// code or turn it on or off.
        /// </summary>
        public byte byNormal, byIn, byOut, byLateService;
        public byte byMission1, byMission2, byMission3, byMission4, byMission5, byMission6, byMission7, byMission8;
        public byte byLeave1, byLeave2, byLeave3, byLeave4, byLeave5, byLeave6, byLeave7, byLeave8;
        public bool bNormal, bIn, bOut, bLateService;
        public bool bMission1, bMission2, bMission3, bMission4, bMission5, bMission6, bMission7, bMission8;
        public bool bLeave1, bLeave2, bLeave3, bLeave4, bLeave5, bLeave6, bLeave7, bLeave8;
        public CVirtualDeviceEntryCodeMapping()
        {
            // The defaults give the 20 slots the distinct codes 0 through 19, in order.
            this.byNormal = 0;
            this.byIn = 1;
            this.byOut = 2;
            this.byLateService = 3;
            this.byMission1 = 4;
            this.byMission2 = 5;
            this.byMission3 = 6;
            this.byMission4 = 7;
            this.byMission5 = 8;
            this.byMission6 = 9;
            this.byMission7 = 10;
            this.byMission8 = 11;
            this.byLeave1 = 12;
            this.byLeave2 = 13;
            this.byLeave3 = 14;
            this.byLeave4 = 15;
            this.byLeave5 = 16;
            this.byLeave6 = 17;
            this.byLeave7 = 18;
            this.byLeave8 = 19;

            // Only In, Out, LateService, Mission1 and Leave1 start enabled; Normal and the other
            // mission and leave slots are off.
            this.bNormal = false;
            this.bIn = true;
            this.bOut = true;
            this.bLateService = true;
            this.bMission1 = true;
            this.bMission2 = false;
            this.bMission3 = false;
            this.bMission4 = false;
            this.bMission5 = false;
            this.bMission6 = false;
            this.bMission7 = false;
            this.bMission8 = false;
            this.bLeave1 = true;
            this.bLeave2 = false;
            this.bLeave3 = false;
            this.bLeave4 = false;
            this.bLeave5 = false;
            this.bLeave6 = false;
            this.bLeave7 = false;
            this.bLeave8 = false;
        }
        /// <summary>
        /// اگر مقدار کد ورودی شرایط تبادل را داشت مقدار کد ایستگاه را برایش نگه میدارد در صورتی که بخواهیم تبادل انجام نگیرد مقدار کد ورودی را عیناً نگهداری میکنیم
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public byte MapEntryCode(byte code)
        {
            // The checks run in this fixed order, and the first enabled slot whose code matches
            // wins. If two slots share a code, only the earlier one can apply. With the defaults,
            // code 2 matches byOut and returns 235. Code 0 fails because bNormal is false, so it
            // is returned unchanged.
            if (bNormal && code == byNormal) return 237;
            if (bIn && code == byIn) return 226;
            if (bOut && code == byOut) return 235;
            if (bLateService && code == byLateService) return 202;
            if (bMission1 && code == byMission1) return 204;
            if (bMission2 && code == byMission2) return 231;
            if (bMission3 && code == byMission3) return 232;
            if (bMission4 && code == byMission4) return 233;
            if (bMission5 && code == byMission5) return 197;
            if (bMission6 && code == byMission6) return 198;
            if (bMission7 && code == byMission7) return 199;
            if (bMission8 && code == byMission8) return 200;
            if (bLeave1 && code == byLeave1) return 236;
            if (bLeave2 && code == byLeave2) return 228;
            if (bLeave3 && code == byLeave3) return 229;
            if (bLeave4 && code == byLeave4) return 230;
            if (bLeave5 && code == byLeave5) return 193;
            if (bLeave6 && code == byLeave6) return 194;
            if (bLeave7 && code == byLeave7) return 195;
            if (bLeave8 && code == byLeave8) return 196;

            // Any code that no enabled slot claims passes through unchanged; with the defaults
            // that covers 0, 5 through 11, and 13 through 255. The result is never fed back
            // through the table, so a mapped value is returned as is.
            return code;
        }
    }
}
