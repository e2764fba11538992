/*
 * Reads rows from one of two database tables and writes the selected columns to a delimited text
 * file. The rows can be filtered by a parameterised WHERE clause built from the template. The
 * template also sets the field qualifier, delimiters, date and time layout, value mapping and
 * padding. The caller sets ConnectionString, subscribes to the events and calls
 * DoExportDataToTextFile, which reports progress and log text only through those events and ends
 * by raising TaskDone with one success flag. When the template has an export flag mask, each
 * exported row gets the mask bits OR-ed into its ReadCounter through a stored procedure, so the
 * next run skips it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DatabaseManager;

namespace MivaBex
{
    /// <summary>
    /// Export data from tblInOutData and tblElectronicPurseData
    /// then write data spesefic table to text file
    /// </summary>
    public class CExportData
    {
	    #region Declare Delagate

        /// <summary>
        /// Callback signatures for progress and logging. Most message arguments are resource-style
        /// keys such as message_query rather than display text; the exceptions are the raw query
        /// text, the record count and exception text.
        /// </summary>
        public delegate void DClearMessages();
        public delegate void DProgressMessage(String message);
        public delegate void DProgressMarquee();
        public delegate void DProgressInit(int nMaximum);
        public delegate void DProgressIncrement();
        public delegate void DTaskDone(bool bCompleted);
        public delegate void DMessageLog(String message);
    	#endregion

	    #region Declare Private Variable
        /// <summary>
        /// Set only through ConnectionString and read when an export starts, where every occurrence
        /// of master in it is replaced with dbDataCenter before the connection is built.
        /// </summary>
        private String sConnectionString;
    	#endregion

        #region Implement Interface
        /// <summary>
        /// The export raises these events without any null check. The constructor's empty handlers
        /// keep each one non-null even when the caller subscribes to nothing.
        /// </summary>
        public event DClearMessages ClearMessages;
        public event DProgressMessage Progress1Message;
        public event DProgressMarquee Progress1Marquee;
        public event DProgressInit Progress1Init;
        public event DProgressIncrement Progress1Increment;
        public event DTaskDone TaskDone;
        public event DMessageLog LogError;
        public event DMessageLog LogMessage;
        public event DMessageLog LogWarning;
        #endregion

        /// <summary>
        /// Attaches a do-nothing handler to every event so that raising one can never throw a
        /// NullReferenceException. Handlers the caller adds later run alongside these empty ones.
        /// </summary>
        public CExportData()
        {
            sConnectionString = "";
            ClearMessages += new DClearMessages(CExportData_ClearMessages);
            Progress1Message += new DProgressMessage(CExportData_Progress1Message);
            Progress1Marquee += new DProgressMarquee(CExportData_Progress1Marquee);
            Progress1Init += new DProgressInit(CExportData_Progress1Init);
            Progress1Increment += new DProgressIncrement(CExportData_Progress1Increment);
            TaskDone += new DTaskDone(CExportData_TaskDone);
            LogError += new DMessageLog(CExportData_LogError);
            LogMessage += new DMessageLog(CExportData_LogMessage);
            LogWarning += new DMessageLog(CExportData_LogWarning);
        }

        #region Implement of Event
        /// <summary>
        /// Empty placeholder handlers whose only job is to give each event a subscriber; they have
        /// no effect on the export.
        /// </summary>
        void CExportData_LogWarning(string message)
        {
        }

        void CExportData_LogMessage(string message)
        {
        }

        void CExportData_LogError(string message)
        {
        }

        void CExportData_TaskDone(bool bCompleted)
        {
        }

        void CExportData_Progress1Increment()
        {
        }

        void CExportData_Progress1Init(int nMaximum)
        {
        }

        void CExportData_Progress1Marquee()
        {
        }

        void CExportData_Progress1Message(string message)
        {
        }

        void CExportData_ClearMessages()
        {
        }
        #endregion

        #region Public Method  : Modified 2007-05-21
        /// <summary>
        /// Write-only property with no getter. It must be set before DoExportDataToTextFile,
        /// because the export builds its SqlConnection from this value.
        /// </summary>
        public String ConnectionString
        {
            set { sConnectionString = value; }
        }

        /// <summary>
        /// Export data to Text file
        /// 2007-04-01:
        /// 1.Source转用规格化的值,量化运作;未用中文值，以便程序能跨语种工作
        /// 2.export事件输出也用规格化的值，以便程序能跨语种工作
        /// </summary>
        public void DoExportDataToTextFile(CExportDataTemplate _CExportDataTemplate)
        {
            // Single success flag for the whole run. Each later stage runs only while it is true,
            // and its final value is what TaskDone reports.
            Boolean bTestResult = true;
            // Clears old messages, then puts the progress display into marquee mode, because the
            // row count is unknown until the query returns.
            ClearMessages();
            Progress1Message("message_read_data_from_database");
            Progress1Marquee();

            // Read data from database
            SqlConnection objSqlConnection = new SqlConnection(sConnectionString.Replace("master", "dbDataCenter"));
            DataSet objDataSet = new DataSet();
            // Holds one SqlParameter per filter field. It stays empty when no filter is used, and
            // the same list is passed to the query either way.
            System.Collections.Generic.List<SqlParameter> arQueryParameter = new System.Collections.Generic.List<SqlParameter>();
            try 
            {
                #region Build SQL command
                // Selects every column. Which columns are written, and in what order, comes later
                // from the template's arItems, not from this statement.
                String sSQL = "SELECT * FROM ";
                switch (_CExportDataTemplate.enSource)
                {
                    case EDataType.InOutData:
                        sSQL += "tblInOutData";
                        break;
                    case EDataType.ElectronicPurseData:
                        sSQL += "tblElectronicPurseData";
                        break;
                    // Any other source value stops the export before the database is touched, and
                    // TaskDone then reports false.
                    default:
                        bTestResult = false;
                        LogError("message_unrecognize_source_table");
                        break;
                }
                if (bTestResult)
                {
                    // Without bDataUseQuery, every row of the chosen table is read.
                    if (_CExportDataTemplate.bDataUseQuery)
                    {
                        // A template with the query option on must also have bQuery set; otherwise
                        // the filter is rejected as invalid further down.
                        bTestResult = _CExportDataTemplate.bQuery;
                        LogMessage("message_query");
                        LogMessage(_CExportDataTemplate.sQuery);
                        // sQuery is the filter's text; the filter itself is built from arQueryFields:
                        // each column name quoted, each operator one of SQL's comparisons, joined
                        // by AND or OR, and each value a parameter.
                        String sWhere = "";
                        // Builds the clause one field at a time and stops at the first invalid
                        // operator. For two fields it yields text such as [CardID] = @Query0 AND
                        // [Date] >= @Query1.
                        for (int ii = 0; bTestResult && ii < _CExportDataTemplate.arQueryFields.Count; ii++)
                        {
                            CExportDataTemplate.SQueryFields objQueryFields = (CExportDataTemplate.SQueryFields)_CExportDataTemplate.arQueryFields[ii];
                            String sMathOperator = objQueryFields.sMathOperator.Trim();
                            switch (sMathOperator)
                            {
                                // Only these six comparison operators are accepted, after
                                // trimming. Anything else, including LIKE or an empty string,
                                // makes the query invalid.
                                case "=" : case "<>" : case "<" : case "<=" : case ">" : case ">=" : break;
                                default : bTestResult = false; break;
                            }
                            // The first field's logical operator is ignored. From the second field
                            // on it must be AND or OR, in any letter case, and it is written
                            // uppercased.
                            if (ii > 0)
                            {
                                String sLogicalOperator = objQueryFields.sLogicalOperator.Trim().ToUpper();
                                bTestResult = bTestResult && (sLogicalOperator == "AND" || sLogicalOperator == "OR");
                                sWhere += " " + sLogicalOperator + " ";
                            }
                            // Bracketing the column name and doubling any closing bracket keeps
                            // the name a single identifier. The value never enters the SQL text;
                            // only its parameter name does.
                            sWhere += "[" + objQueryFields.sColumnName.Trim().Replace("]", "]]") + "] " + sMathOperator + " @Query" + ii.ToString();
                            arQueryParameter.Add(new SqlParameter("@Query" + ii.ToString(), objQueryFields.sDataValue));
                        }
                        // A filter with no fields counts as invalid, as does any failed operator
                        // check, so a query-enabled template needs at least one valid field.
                        if (bTestResult && arQueryParameter.Count > 0)
                        {
                            sSQL += " WHERE " + sWhere;
                        }
                        else
                        {
                            bTestResult = false;
                            LogError("message_invalid_query");
                        }
                    }
                }
                #endregion
                if (bTestResult)
                {
                    // The connection is open only for this read. It is reopened later, once per
                    // row, when read counters are updated.
                    objSqlConnection.Open();
                    // The parameter array is passed even when empty, and the filled DataSet
                    // replaces the empty one created above.
                    objDataSet = SqlHelper.ExecuteDataset(objSqlConnection, CommandType.Text, sSQL, arQueryParameter.ToArray());
                    objSqlConnection.Close();
                }
            }
            catch (Exception e)
            {
                // A failure while building or running the query closes the connection if it is
                // open, logs the exception and skips the file stage entirely.
                if (objSqlConnection.State != ConnectionState.Closed) objSqlConnection.Close();
                bTestResult = false;
                // Exception ToString includes the type, message and stack trace, and all of it
                // goes to LogError.
                LogError(e.ToString());
            }
            if (bTestResult)
            {
                // Exactly one result table is expected. Zero or several tables lead only to a
                // warning, and bTestResult stays true, so TaskDone still reports success.
                if (objDataSet.Tables.Count == 1) 
                {
                    Progress1Message("message_writing_data_to_file");
                    // The progress maximum is the total row count, but only exported rows advance
                    // it. Rows skipped by the flag mask therefore leave the bar short of its
                    // maximum.
                    Progress1Init(objDataSet.Tables[0].Rows.Count);
                    LogMessage("message_number_of_record");
                    LogMessage(objDataSet.Tables[0].Rows.Count.ToString());
                    // Write data to text file
                    System.IO.StreamWriter objStreamWriter = null;
                    int nStartPos   = 0;
                    int nEndPos     = 0;
                    int nFieldLen   = 0;
                    char cPadChar   = ' ';
                    String sFixText = "";
                    String sData    = "";
                    int nColumnCount = 0;
                    // A column delimiter follows each written column until this many columns have
                    // been written. This count must match the number of checked items actually
                    // written per row, or delimiters go missing or trail.
                    int nItemCheckedCount = _CExportDataTemplate.nSourceCheckedItems;
                    try
                    {
                        // Open StreamWriter File
                        if (_CExportDataTemplate.bTextFileWriteOptionsOverwriteExist)
                        {
                            // CreateText replaces any existing file. Like AppendText, it writes
                            // UTF-8.
                            objStreamWriter = System.IO.File.CreateText(_CExportDataTemplate.sDestinationFileName);
                        }
                        else
                        {
                            // AppendText adds to the end of an existing file and creates the file
                            // when it is absent.
                            objStreamWriter = System.IO.File.AppendText(_CExportDataTemplate.sDestinationFileName);
                        }

                        // Use column name as first row
                        if (_CExportDataTemplate.bFirstRowHasColumnNames)
                        {
                            // Header row: each checked item's caption, in arItems order, wrapped
                            // in the field qualifier and separated by the column delimiter.
                            // Captions are written unchanged.
                            nColumnCount = 0;
                            for (int ii = 0; ii < _CExportDataTemplate.arItems.Count; ii++)
                            {
                                CExportDataTemplate.SItems objItems = (CExportDataTemplate.SItems)_CExportDataTemplate.arItems[ii];
                                if (objItems.bChecked)
                                {
                                    nColumnCount++;
                                    // Qualifier and delimiter settings are matched as exact
                                    // display strings. A value not listed writes nothing, which is
                                    // how a no-qualifier or no-delimiter choice behaves.
                                    switch (_CExportDataTemplate.sFieldQualifier)
                                    {
                                        case "Double Quote {\"}" : objStreamWriter.Write('\"'); break;
                                        case "Single Quote {'}" : objStreamWriter.Write('\''); break;
                                        default : break;
                                    }
                                    sData = objItems.sCaption;
                                    objStreamWriter.Write(sData);
                                    switch (_CExportDataTemplate.sFieldQualifier)
                                    {
                                        case "Double Quote {\"}" : objStreamWriter.Write('\"'); break;
                                        case "Single Quote {'}" : objStreamWriter.Write('\''); break;
                                        default : break;
                                    }
                                    if (nColumnCount < nItemCheckedCount)
                                    {
                                        switch (_CExportDataTemplate.sColumnDelimiter)
                                        {
                                            case "Comma" : objStreamWriter.Write(','); break;
                                            case "Semicolon" : objStreamWriter.Write(';'); break;
                                            case "Tab" : objStreamWriter.Write('\t'); break;
                                            case "Vertical Bar" : objStreamWriter.Write('|'); break;
                                            case "Space Bar" : objStreamWriter.Write(' '); break;
                                            default : break;
                                        }
                                    }
                                }
                            }
                            // Ends the header with the same row delimiter used for data rows. That
                            // delimiter may be a line break or a single separator character.
                            switch (_CExportDataTemplate.sRowDelimiter)
                            {
                                case "{CR}{LF}" : objStreamWriter.Write("\r\n"); break;
                                case "{CR}" : objStreamWriter.Write('\r'); break;
                                case "{LF}" : objStreamWriter.Write('\n'); break;
                                case "Comma" : objStreamWriter.Write(','); break;
                                case "Semicolon" : objStreamWriter.Write(';'); break;
                                case "Tab" : objStreamWriter.Write('\t'); break;
                                case "Vertical Bar" : objStreamWriter.Write('|'); break;
                                default : break;
                            }
                        }

                        // Write data
                        foreach (DataRow drData in objDataSet.Tables[0].Rows) 
                        {
                            // Restarts the column count for each row. A row is exported when the
                            // mask is zero or when ReadCounter lacks at least one mask bit. With
                            // mask 0x02, a ReadCounter of 0x01 gives 0x01 & 0x02 = 0, so the row
                            // is written. A ReadCounter of 0x03 gives 0x02, so the row is skipped,
                            // with no output, no row delimiter and no progress step. ReadCounter
                            // is cast to byte only when the mask is non-zero.
                            nColumnCount = 0;
                            // Check if exists unread flag
                            if ((_CExportDataTemplate.byExportFlagMask == 0) || 
                                (((byte)drData["ReadCounter"] & _CExportDataTemplate.byExportFlagMask) != _CExportDataTemplate.byExportFlagMask))
                            {
                                // modified 2007-04-01 : export with designed fields order
                                for (int ii = 0; ii < _CExportDataTemplate.arItems.Count; ii++)
                                {
                                    // Columns are written in arItems order, not dataset order.
                                    // Each item is matched to a dataset column by exact,
                                    // case-sensitive name, and an item with no matching column
                                    // writes nothing.
                                    CExportDataTemplate.SItems objItems = (CExportDataTemplate.SItems)_CExportDataTemplate.arItems[ii];
                                    foreach (DataColumn dcItems in objDataSet.Tables[0].Columns)
                                    {
                                        if ((objItems.sText.Equals(dcItems.ColumnName)))
                                        {
                                            // An unchecked item ends the column scan at once, so
                                            // it contributes no qualifier, data or delimiter.
                                            if (!objItems.bChecked) break;
                                            nColumnCount++;
                                            switch (_CExportDataTemplate.sFieldQualifier)
                                            {
                                                case "Double Quote {\"}" : objStreamWriter.Write('\"'); break;
                                                case "Single Quote {'}" : objStreamWriter.Write('\''); break;
                                                default : break;
                                            }
                                            // Binary columns become uppercase hex, two digits per
                                            // byte: bytes 0x0A and 0xFF give 0AFF, and a null
                                            // gives an empty field. Every other type uses its
                                            // trimmed string form and may then be remapped.
                                            switch (dcItems.DataType.Name.Trim().ToLower())
                                            {
                                                case "byte[]" :
                                                    sData = "";
                                                    if (drData[dcItems] != System.DBNull.Value) 
                                                    {
                                                        foreach (Byte byTmp in (byte[])drData[dcItems])
                                                        {
                                                            sData += byTmp.ToString("X2");
                                                        }
                                                    }
                                                    break;
                                                default :
                                                    // A database null turns into an empty string here,
                                                    // so it can only be remapped if a mapping entry's
                                                    // old value matches empty text, which the mapping
                                                    // rules exclude.
                                                    sData = drData[dcItems].ToString().Trim(); // process  string 
                                                    // field mapping
                                                    for (int jj = 0; jj < _CExportDataTemplate.arFieldMapping.Count; jj++)
                                                    {
                                                        // The first mapping entry for this column whose old
                                                        // value equals the data, ignoring case, replaces the
                                                        // data and ends the search. The column name must
                                                        // match exactly, and entries with any empty part are
                                                        // skipped, so nothing can be mapped to an empty
                                                        // string.
                                                        CExportDataTemplate.SFieldMapping objFieldMapping = (CExportDataTemplate.SFieldMapping)_CExportDataTemplate.arFieldMapping[jj];
                                                        if ((objFieldMapping.sColumnName.Length != 0) &&
                                                            (objFieldMapping.sOldValue.Length != 0) &&
                                                            (objFieldMapping.sNewValue.Length != 0) &&
                                                            objFieldMapping.sColumnName.Equals(dcItems.ColumnName) &&
                                                            (sData.ToLower().Equals(objFieldMapping.sOldValue.ToLower())))
                                                        {
                                                            sData = objFieldMapping.sNewValue;
                                                            break;
                                                        }
                                                    }
                                                    break;
                                            }

                                            #region Date
                                            // A column named date, in any letter case, is rebuilt
                                            // from its integer value. This overrides both the text
                                            // form and any mapping result above.
                                            if (dcItems.ColumnName.ToLower().Equals("date"))
                                            {
                                                // The cast requires the date column to hold an
                                                // Int32. Any other type throws, which ends the
                                                // export through the outer catch.
                                                Int32 nDateTime = (Int32)drData[dcItems];
                                                // Adding 20000000 turns the stored six-digit value
                                                // into an eight-digit number read as year, month and
                                                // day: 112233 becomes 20112233, which splits into
                                                // year 2011, month part 22 and day part 33 below.
                                                nDateTime += 20000000;
                                                // Chaneg Date to Persian
                                                if (_CExportDataTemplate.bDateTypePersian)
                                                {
                                                    // Persian option: the number is formatted as
                                                    // year/month/day text and converted by
                                                    // CDateTimeUtility. The result is split on '/' and
                                                    // packed back into one number as year*10000 +
                                                    // month*100 + day, so the converted text must have
                                                    // three numeric parts separated by '/'.
                                                    int nTmp = 0;
                                                    nTmp = nDateTime / 10000;
                                                    sData = nTmp.ToString().Trim().PadLeft(2, '0') + "/";
                                                    nTmp = (nDateTime % 10000) / 100;
                                                    sData += nTmp.ToString().Trim().PadLeft(2, '0') + "/";
                                                    nTmp = nDateTime % 100;
                                                    sData += nTmp.ToString().Trim().PadLeft(2, '0');
                                                    sData = General.CDateTimeUtility.ConvertGregorianToPersianDateTimeString(sData);
                                                    String[] aDate = sData.Split('/');
                                                    nDateTime = Int32.Parse(aDate[0]) * 10000;
                                                    nDateTime += Int32.Parse(aDate[1]) * 100;
                                                    nDateTime += Int32.Parse(aDate[2]);
                                                }

                                                sData = "";
                                                int nCount = 0;
                                                // The format is split on the configured separator. A
                                                // format of YYYY/MM/DD with separator / gives the
                                                // tokens YYYY, MM and DD, which are matched in any
                                                // letter case.
                                                String[] arDateFormat = _CExportDataTemplate.sDateFormat.Split(new string[] { _CExportDataTemplate.sDateSeparator }, StringSplitOptions.None);
                                                foreach (String sFormat in arDateFormat)
                                                {
                                                    switch (sFormat.ToUpper())
                                                    {
                                                        case "YYYY":
                                                            {
                                                                // A separator goes before every recognised token
                                                                // except the first, unless suppressed. With
                                                                // suppression on, 20112233 in YYYY-MM-DD form gives
                                                                // 20112233.
                                                                if ((nCount != 0) && !_CExportDataTemplate.bSuppressDateSeparator) sData += _CExportDataTemplate.sDateSeparator;
                                                                int nTmp = nDateTime / 10000;
                                                                sData += nTmp.ToString().Trim().PadLeft(2, '0');
                                                            }
                                                            break;
                                                        case "YY":
                                                            {
                                                                if ((nCount != 0) && !_CExportDataTemplate.bSuppressDateSeparator) sData += _CExportDataTemplate.sDateSeparator;
                                                                // Keeps only the last two year digits: 20112233 %
                                                                // 1000000 = 112233, and 112233 / 10000 = 11.
                                                                int nTmp = (nDateTime % 1000000) / 10000;
                                                                sData += nTmp.ToString().Trim().PadLeft(2, '0');
                                                            }
                                                            break;
                                                        case "MM":
                                                            {
                                                                if ((nCount != 0) && !_CExportDataTemplate.bSuppressDateSeparator) sData += _CExportDataTemplate.sDateSeparator;
                                                                // Month part: 20112233 % 10000 = 2233, and 2233 /
                                                                // 100 = 22.
                                                                int nTmp = (nDateTime % 10000) / 100;
                                                                sData += nTmp.ToString().Trim().PadLeft(2, '0');
                                                            }
                                                            break;
                                                        case "DD":
                                                            {
                                                                if ((nCount != 0) && !_CExportDataTemplate.bSuppressDateSeparator) sData += _CExportDataTemplate.sDateSeparator;
                                                                int nTmp = nDateTime % 100;
                                                                sData += nTmp.ToString().Trim().PadLeft(2, '0');
                                                            }
                                                            break;
                                                        // An unrecognised token writes nothing. Because it
                                                        // skips the nCount increment, it also doesn't count
                                                        // as the first token when deciding where separators
                                                        // go.
                                                        default:
                                                            continue;
                                                    }
                                                    nCount++;
                                                }
                                            }
                                            #endregion
                                            #region Time
                                            // A column named time is read as an Int32 in
                                            // hours-minutes-seconds digit form and laid out like
                                            // the date; here MM means minutes.
                                            if (dcItems.ColumnName.ToLower().Equals("time"))
                                            {
                                                Int32 nDateTime = (Int32)drData[dcItems];
                                                sData = "";
                                                int nCount = 0;
                                                String[] arTimeFormat = _CExportDataTemplate.sTimeFormat.Split(new string[] { _CExportDataTemplate.sTimeSeparator }, StringSplitOptions.None);
                                                foreach (String sFormat in arTimeFormat)
                                                {
                                                    switch (sFormat.ToUpper())
                                                    {
                                                        case "HH":
                                                            {
                                                                if ((nCount != 0) && !_CExportDataTemplate.bSuppressTimeSeparator) sData += _CExportDataTemplate.sTimeSeparator;
                                                                // For 93015, HH is 93015 / 10000 = 9, padded to 09.
                                                                // MM is 3015 / 100 = 30, and SS is 15.
                                                                int nTmp = nDateTime / 10000;
                                                                sData += nTmp.ToString().Trim().PadLeft(2, '0');
                                                            }
                                                            break;
                                                        case "MM":
                                                            {
                                                                if ((nCount != 0) && !_CExportDataTemplate.bSuppressTimeSeparator) sData += _CExportDataTemplate.sTimeSeparator;
                                                                int nTmp = (nDateTime % 10000) / 100;
                                                                sData += nTmp.ToString().Trim().PadLeft(2, '0');
                                                            }
                                                            break;
                                                        case "SS":
                                                            {
                                                                if ((nCount != 0) && !_CExportDataTemplate.bSuppressTimeSeparator) sData += _CExportDataTemplate.sTimeSeparator;
                                                                int nTmp = nDateTime % 100;
                                                                sData += nTmp.ToString().Trim().PadLeft(2, '0');
                                                            }
                                                            break;
                                                        default:
                                                            continue;
                                                    }
                                                    nCount++;
                                                }
                                            }
                                            #endregion 
         
                                            // Added 2004-02-27 , Custom Padding function 
                                            nStartPos = 0;
                                            // The padding string may hold any mix of HEX(, LEFT(,
                                            // RIGHT(, BEFORE( and AFTER( directives. They are
                                            // applied in that fixed order, whatever order they
                                            // appear in, and each is found by its first occurrence
                                            // only.
                                            nEndPos = 0;
                                            // "HEX(", byte to HexString 
                                            #region HEX
                                            nStartPos = objItems.sPadding.IndexOf("HEX(");
                                            if (nStartPos >= 0)
                                            {
                                                nStartPos += 4;
                                                nEndPos = objItems.sPadding.IndexOf(",", nStartPos);
                                                try 
                                                {
                                                    // Turns decimal text into uppercase hex, so 255
                                                    // becomes FF. Text that isn't a valid Int64 is left
                                                    // unchanged.
                                                    sData = Int64.Parse(sData).ToString("X");
                                                }
                                                catch 
                                                {
                                                }
                                            }
                                            #endregion 
                                            // "LEFT(", LEFT(12,'0') , LEFT padding , total 12 characters 
                                            #region LEFT
                                            nStartPos = objItems.sPadding.IndexOf("LEFT(");
                                            if (nStartPos >= 0)
                                            {
                                                nStartPos += 5;
                                                nEndPos = objItems.sPadding.IndexOf(",", nStartPos);
                                                // LEFT(12,'0'): the number between the parenthesis
                                                // and the comma is the total width, and the pad
                                                // character is the one right after the next quote. A
                                                // malformed directive throws and ends the export.
                                                nFieldLen = Int32.Parse(objItems.sPadding.Substring(nStartPos, nEndPos - nStartPos).Trim());
                                                nStartPos = nEndPos + 1;
                                                nEndPos = objItems.sPadding.IndexOf("'", nStartPos);
                                                cPadChar = Char.Parse(objItems.sPadding.Substring(nEndPos + 1, 1));
                                                // PadLeft never shortens, so 45 becomes
                                                // 000000000045, while data longer than 12 characters
                                                // stays whole.
                                                sData = sData.PadLeft(nFieldLen, cPadChar);
                                            }
                                            #endregion 
                                            // "RIGHT(", RIGHT(12,'0') , RIGHT padding , total 12 characters 
                                            #region RIGHT
                                            nStartPos = objItems.sPadding.IndexOf("RIGHT(");
                                            if (nStartPos >= 0)
                                            {
                                                nStartPos += 6;
                                                nEndPos = objItems.sPadding.IndexOf(",", nStartPos);
                                                nFieldLen = Int32.Parse(objItems.sPadding.Substring(nStartPos, nEndPos - nStartPos).Trim());
                                                nStartPos = nEndPos + 1;
                                                nEndPos = objItems.sPadding.IndexOf("'", nStartPos);
                                                cPadChar = Char.Parse(objItems.sPadding.Substring(nEndPos + 1, 1));
                                                // Same parsing as LEFT, but padding on the right.
                                                // When both are present, LEFT runs first and RIGHT
                                                // sees the already padded text.
                                                sData = sData.PadRight(nFieldLen, cPadChar);
                                            }
                                            #endregion 
                                            #region BEFORE
                                            nStartPos = objItems.sPadding.IndexOf("BEFORE(");
                                            if (nStartPos >= 0)
                                            {
                                                // BEFORE('<e',As Field)
                                                nStartPos += 8;
                                                // The start offset skips BEFORE( and its opening
                                                // quote, and the text runs up to the next quote
                                                // followed by a comma. So BEFORE('<e',As Field)
                                                // yields the fixed text <e.
                                                nEndPos = objItems.sPadding.IndexOf("',", nStartPos);
                                                sFixText = objItems.sPadding.Substring(nStartPos, nEndPos - nStartPos);
                                                nStartPos = nEndPos + 1;
                                                // As Field) is searched for only within the 11
                                                // characters after the quote; a result of -1 means
                                                // it is absent.
                                                nEndPos = objItems.sPadding.IndexOf("As Field)", nStartPos, 11);
                                                // The fixed text comes after this column's opening
                                                // qualifier. Without As Field, it therefore sits
                                                // inside the same qualified field as the data.
                                                objStreamWriter.Write(sFixText);
                                                // With As Field, the fixed text becomes its own
                                                // field: it is closed with the qualifier, a column
                                                // delimiter follows, and the qualifier opens again
                                                // for the real data.
                                                if (nEndPos > 0)
                                                {
                                                    switch (_CExportDataTemplate.sFieldQualifier)
                                                    {
                                                        case "Double Quote {\"}" : objStreamWriter.Write('\"'); break;
                                                        case "Single Quote {'}" : objStreamWriter.Write('\''); break;
                                                        default : break;
                                                    }
                                                    switch (_CExportDataTemplate.sColumnDelimiter)
                                                    {
                                                        case "Comma" : objStreamWriter.Write(','); break;
                                                        case "Semicolon" : objStreamWriter.Write(';'); break;
                                                        case "Tab" : objStreamWriter.Write('\t'); break;
                                                        case "Vertical Bar" : objStreamWriter.Write('|'); break;
                                                        case "Space Bar" : objStreamWriter.Write(' '); break;
                                                        default : break;
                                                    }
                                                    switch (_CExportDataTemplate.sFieldQualifier)
                                                    {
                                                        case "Double Quote {\"}" : objStreamWriter.Write('\"'); break;
                                                        case "Single Quote {'}" : objStreamWriter.Write('\''); break;
                                                        default : break;
                                                    }
                                                }
                                            }
                                            #endregion 
                                            // Write column data
                                            objStreamWriter.Write(sData);
                                            #region AFTER
                                            // Mirror of BEFORE. With As Field, the data field is
                                            // closed, a delimiter is written and a new qualified
                                            // field opens before the fixed text. Without it, the
                                            // text is appended directly to the data inside the
                                            // same field.
                                            nStartPos = objItems.sPadding.IndexOf("AFTER(");
                                            if (nStartPos >= 0)
                                            {
                                                // AFTER('>e',As Field)
                                                nStartPos += 7;
                                                nEndPos = objItems.sPadding.IndexOf("',", nStartPos);
                                                sFixText = objItems.sPadding.Substring(nStartPos, nEndPos - nStartPos);
                                                nStartPos = nEndPos + 1;
                                                nEndPos = objItems.sPadding.IndexOf("As Field)", nStartPos, 11);
                                                if (nEndPos > 0)
                                                {
                                                    switch (_CExportDataTemplate.sFieldQualifier)
                                                    {
                                                        case "Double Quote {\"}" : objStreamWriter.Write('\"'); break;
                                                        case "Single Quote {'}" : objStreamWriter.Write('\''); break;
                                                        default : break;
                                                    }
                                                    switch (_CExportDataTemplate.sColumnDelimiter)
                                                    {
                                                        case "Comma" : objStreamWriter.Write(','); break;
                                                        case "Semicolon" : objStreamWriter.Write(';'); break;
                                                        case "Tab" : objStreamWriter.Write('\t'); break;
                                                        case "Vertical Bar" : objStreamWriter.Write('|'); break;
                                                        case "Space Bar" : objStreamWriter.Write(' '); break;
                                                        default : break;
                                                    }
                                                    switch (_CExportDataTemplate.sFieldQualifier)
                                                    {
                                                        case "Double Quote {\"}" : objStreamWriter.Write('\"'); break;
                                                        case "Single Quote {'}" : objStreamWriter.Write('\''); break;
                                                        default : break;
                                                    }
                                                }
                                                // The closing qualifier written next ends whichever
                                                // field is open at this point, the data's own or the
                                                // one holding the fixed text.
                                                objStreamWriter.Write(sFixText);
                                            }
                                            #endregion 
                                            switch (_CExportDataTemplate.sFieldQualifier)
                                            {
                                                case "Double Quote {\"}" : objStreamWriter.Write('\"'); break;
                                                case "Single Quote {'}" : objStreamWriter.Write('\''); break;
                                                default : break;
                                            }
                                            // A delimiter follows every written column but the
                                            // last, judged against nSourceCheckedItems. Extra
                                            // fields added by BEFORE or AFTER are not counted.
                                            if (nColumnCount < nItemCheckedCount)
                                            {
                                                switch (_CExportDataTemplate.sColumnDelimiter)
                                                {
                                                    case "Comma" : objStreamWriter.Write(','); break;
                                                    case "Semicolon" : objStreamWriter.Write(';'); break;
                                                    case "Tab" : objStreamWriter.Write('\t'); break;
                                                    case "Vertical Bar" : objStreamWriter.Write('|'); break;
                                                    case "Space Bar" : objStreamWriter.Write(' '); break;
                                                    default : break;
                                                }
                                            }
                                        }
                                    }
                                }
                                // Written once per exported row, including the last one, so the
                                // file ends with a row delimiter.
                                switch (_CExportDataTemplate.sRowDelimiter)
                                {
                                    case "{CR}{LF}" : objStreamWriter.Write("\r\n"); break;
                                    case "{CR}" : objStreamWriter.Write('\r'); break;
                                    case "{LF}" : objStreamWriter.Write('\n'); break;
                                    case "Comma" : objStreamWriter.Write(','); break;
                                    case "Semicolon" : objStreamWriter.Write(';'); break;
                                    case "Tab" : objStreamWriter.Write('\t'); break;
                                    case "Vertical Bar" : objStreamWriter.Write('|'); break;
                                    default : break;
                                }
                                // Only exported rows advance the progress bar.
                                Progress1Increment();

                                //=============================================
                                // Update Read counter if exports unread flag
                                //=============================================
                                if (_CExportDataTemplate.byExportFlagMask != 0)
                                {
                                    try
                                    {
                                        SqlParameter spCardID = new SqlParameter("@CardID", SqlDbType.BigInt);
                                        // These casts expect CardID as a 64-bit integer, Date and
                                        // Time as Int32 and ReadCounter as a byte. A mismatch
                                        // throws, is caught below and stops the export.
                                        spCardID.Value = (long)drData["CardID"];
                                        SqlParameter spDate = new SqlParameter("@Date", SqlDbType.Int);
                                        spDate.Value = (int)drData["Date"];
                                        SqlParameter spTime = new SqlParameter("@Time", SqlDbType.Int);
                                        spTime.Value = (int)drData["Time"];
                                        SqlParameter spReadCounter = new SqlParameter("@ReadCounter", SqlDbType.TinyInt);
                                        // OR-ing in the mask sets the flag bits so the row is
                                        // skipped on the next run: 0x01 | 0x02 = 0x03.
                                        spReadCounter.Value = (byte)((byte)drData["ReadCounter"] | _CExportDataTemplate.byExportFlagMask);
                                        SqlParameter spReturnValue = new SqlParameter("@Result", SqlDbType.Int);
                                        spReturnValue.Value = 0;
                                        // The ReturnValue direction lets the procedure's return
                                        // code be read after the call; any value other than 1
                                        // counts as failure.
                                        spReturnValue.Direction = ParameterDirection.ReturnValue;

                                        // The same SqlConnection object is opened and closed again
                                        // for every row that gets updated.
                                        objSqlConnection.Open();
                                        SqlParameter[] arParameter = null;
                                        switch (_CExportDataTemplate.enSource)
                                        {
                                            case EDataType.InOutData:
                                                arParameter = new SqlParameter[]
                                                    {
                                                        spCardID,
                                                        spDate,
                                                        spTime,
                                                        spReadCounter,
                                                        spReturnValue
                                                    };
                                                SqlHelper.ExecuteNonQuery(objSqlConnection, CommandType.StoredProcedure, "sp_UpdateInOutCardData;1", arParameter);
                                                break;
                                            case EDataType.ElectronicPurseData:
                                                arParameter = new SqlParameter[]
                                                    {
                                                        spCardID,
                                                        spDate,
                                                        spTime,
                                                        spReadCounter,
                                                        spReturnValue
                                                    };
                                                SqlHelper.ExecuteNonQuery(objSqlConnection, CommandType.StoredProcedure, "sp_UpdateElectronicPurseCardData;1", arParameter);
                                                break;
                                            default:
                                                bTestResult = false;
                                                LogError("message_unrecognize_source_table");
                                                break;
                                        }
                                        objSqlConnection.Close();
                                        // The row is already in the file when this check runs, so
                                        // a failed update leaves that row in the output with its
                                        // flag unset.
                                        if ((int)spReturnValue.Value != 1)
                                        {
                                            bTestResult = false;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        if (objSqlConnection.State != ConnectionState.Closed) objSqlConnection.Close();
                                        bTestResult = false;
                                        LogError(e.ToString());
                                    }
                                    // Any update failure stops the loop. Rows already written stay
                                    // in the file, the file is still flushed and closed, and
                                    // TaskDone reports false.
                                    if (!bTestResult) break;
                                }//Update Read counter if exports unread flag
                            }//Check if exists unread flag
                        }//foreach
                        // Flush before Close pushes any buffered text out to the file.
                        objStreamWriter.Flush();
                        objStreamWriter.Close();
                    }
                    catch (Exception e)
                    {
                        // The rows written so far are kept.
                        if (objStreamWriter != null) objStreamWriter.Close();
                        // Failures from opening the file, type casts or malformed padding
                        // directives end up here and fail the run.
                        bTestResult = false;
                        LogError(e.ToString());
                    }
                }
                else
                {
                    // Only a warning is logged here; no file is opened or created.
                    LogWarning("message_source_table_not_found");
                }
            }
            // Raised on every path through the method, failures included, so a handler can treat
            // it as the single signal that the run is complete.
            TaskDone(bTestResult);
        }

	    #endregion
    }
}
