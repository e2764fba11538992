/*
 * Imports card-reader records from a delimited text file into a database in two phases. The first
 * phase reads the file one character at a time into an in-memory list of rows. In that list every
 * column break, and every '.', is stored as the pair ",,". The second phase splits each buffered
 * row, maps and converts its fields by the template's checked items, and inserts each accepted row
 * through one of two stored procedures, opening a new connection for each row. All feedback leaves
 * through events that carry message keys, row text or exception text, plus an optional step log
 * file written beside the source file. The caller sets ConnectionString and subscribes to the
 * events before calling DoImportDataFromTextFile.
 */
using System;
using System.Data;
using System.Globalization;
using System.Data.SqlClient;
using System.IO;
using DatabaseManager;
using General;
using PADeviceClient;

namespace MivaBex
{
    /// <summary>
    /// This class imports card-reader rows from a delimited text file into the database and reports
    /// its progress only through events. ConnectionString must be set before calling
    /// DoImportDataFromTextFile.
    /// </summary>
    public class CImportData
    {
        /// <summary>
        /// Handler signatures for the events declared below. The progress delegates describe one
        /// progress display: DProgressInit receives the number of buffered rows and
        /// DProgressIncrement is raised once per row visited, the header row included. So when the
        /// run is not stopped early, the number of increments equals the Init value.
        /// </summary>
        public delegate void DProgressMessage(string message);
        /// <summary>
        /// DProgressMarquee carries no value. It is raised right after a phase message whose length
        /// is not known yet: step-log setup and file reading.
        /// </summary>
        public delegate void DProgressMarquee();
        public delegate void DProgressInit(int nMaximum);
        public delegate void DProgressIncrement();
        /// <summary>
        /// DTaskDone receives the run flag. It is false after a stopping error, after an empty
        /// file, or when the step log could not be set up, and true otherwise, even if some rows
        /// were skipped.
        /// </summary>
        public delegate void DTaskDone(bool bCompleted);
        public delegate void DClearMessages();
        /// <summary>
        /// DMessageLog is shared by the error, message and warning events. Calls pass either a
        /// message key such as message_invalid_date_format or full exception text. A per-row
        /// rejection raises LogError or LogWarning with the key, then LogMessage with the row text.
        /// </summary>
        public delegate void DMessageLog(string message);

        /// <summary>
        /// Holds the connection string exactly as set. It is read once per inserted row, when each
        /// row builds its own connection, so the text "master" is replaced only in that copy and
        /// the stored value never changes.
        /// </summary>
        string sConnectionString;
        /// <summary>
        /// Write-only property. The import reads the backing field directly each time it creates a
        /// row's connection, not once at the start of the run.
        /// </summary>
        public string ConnectionString
        {
            set { sConnectionString = value; }
        }

        /// <summary>
        /// Events are raised synchronously on the thread running the import. Each handler finishes
        /// before the import goes on. An exception thrown by a handler inside an import phase is
        /// caught by that phase's catch block and stops the run like any other unexpected error.
        /// </summary>
        public event DClearMessages ClearMessages;
        public event DProgressMessage Progress1Message;
        public event DProgressMarquee Progress1Marquee;
        public event DProgressInit Progress1Init;
        public event DProgressIncrement Progress1Increment;
        public event DTaskDone TaskDone;
        /// <summary>
        /// LogError, LogMessage and LogWarning only report problems. Nothing in this class reads
        /// back what a handler does, so a handler cannot skip a row or stop the run.
        /// </summary>
        public event DMessageLog LogError;
        public event DMessageLog LogMessage;
        public event DMessageLog LogWarning;

        /// <summary>
        /// A new instance starts with an empty connection string and every event wired to a private
        /// no-op handler. Handlers that callers add with += run alongside these placeholders, and
        /// the placeholders never return anything to the import.
        /// </summary>
        public CImportData()
        {
            sConnectionString = "";

            // Each event gets an empty handler so it is never null, and the raise calls below need
            // no null checks.
            ClearMessages+=new DClearMessages(CImportData_ClearMessages);
            Progress1Message+=new DProgressMessage(CImportData_Progress1Message);
            Progress1Marquee+=new DProgressMarquee(CImportData_Progress1Marquee);
            Progress1Init+=new DProgressInit(CImportData_Progress1Init);
            Progress1Increment+=new DProgressIncrement(CImportData_Progress1Increment);
            TaskDone+=new DTaskDone(CImportData_TaskDone);
            LogError+=new DMessageLog(CImportData_LogError);
            LogMessage+=new DMessageLog(CImportData_LogMessage);
            LogWarning+=new DMessageLog(CImportData_LogWarning);
        }

        /// <summary>
        /// The nine empty handlers below are the constructor's placeholder subscribers, one per
        /// event. They stay in each event's invocation list for the life of the object and do
        /// nothing when raised.
        /// </summary>
        private void CImportData_LogWarning(string message)
        {
        }

        private void CImportData_LogMessage(string message)
        {
        }

        private void CImportData_LogError(string message)
        {
        }

        private void CImportData_TaskDone(bool bCompleted)
        {
        }

        private void CImportData_Progress1Increment()
        {
        }

        private void CImportData_Progress1Init(int nMaximum)
        {
        }

        private void CImportData_Progress1Marquee()
        {
        }

        private void CImportData_Progress1Message(string message)
        {
        }

        private void CImportData_ClearMessages()
        {
        }

        /// <summary>
        /// This runs one import from a template: optionally open the step log, buffer the file into
        /// rows, then parse each row and insert it through a stored procedure. Per-row data errors
        /// are logged and skipped. Structural or unexpected errors stop the run. TaskDone always
        /// fires at the end with the overall result.
        /// </summary>
        public void DoImportDataFromTextFile(CImportDataTemplate _CImportDataTemplate)
        {
            // bResult is the single run flag. Any stage sets it false to stop the stages after it,
            // the row loop and the item loop test it in their conditions, and TaskDone reports it
            // at the end. Per-row rejections use separate flags and leave bResult true.
            bool bResult = true;

            // swLog stays null unless step logging is enabled and File.AppendText succeeds. Every
            // write below tests it for null, so the same code path serves runs with and without a
            // log.
            StreamWriter swLog = null;
            // ClearMessages is raised first, before any other event or log activity of this run,
            // so a receiver can drop output from a previous run.
            ClearMessages();

            // The step log is set up before any reading. If setting it up fails, bResult is false
            // and both import phases are skipped.
            if (_CImportDataTemplate.bTextFileReadOptionsLogTaskSteps == true)
            {
                // Message keys are passed to Progress1Message as they are, not as display text.
                Progress1Message("message_create_log_task_steps_text_file");
                // Marquee follows the message for phases whose length is unknown. Progress1Init is
                // raised only later, once the buffered row count is known.
                Progress1Marquee();

                try
                {
                    // The log file name is the source name with "__Task__Steps" inserted after the
                    // part of the file name before its first '.'. For example, "C:\in\data.txt"
                    // becomes "C:\in\data__Task__Steps.txt". A dot in the folder is kept as it is.
                    string[] strSourceFileNameArray = Path.GetFileName(_CImportDataTemplate.sSourceFileName).Split('.');
                    // Worked cases for the name built below: "data.old.txt" becomes
                    // "data__Task__Steps.old.txt", "README" with no dot becomes
                    // "README__Task__Steps", and ".csv" splits into "" and "csv", giving
                    // "__Task__Steps.csv".
                    string sLogTaskStepFileName = "";
                    // bFirst makes only the first piece receive the suffix. Every later piece is
                    // rejoined with the '.' that Split removed, so the rest of the name keeps its
                    // original form.
                    bool bFirst = false;
                    for (int i = 0; i < strSourceFileNameArray.Length; i++)
                    {
                        if (bFirst == false)
                        {
                            sLogTaskStepFileName += strSourceFileNameArray[i];
                            sLogTaskStepFileName += "__Task__Steps";
                            bFirst = true;
                        }
                        else
                        {
                            sLogTaskStepFileName += ".";
                            sLogTaskStepFileName += strSourceFileNameArray[i];
                        }
                    }
                    // AppendText creates the file if needed and adds each run to the end. If the
                    // log cannot be opened, the whole import is abandoned.
                    swLog = File.AppendText(Path.Combine(Path.GetDirectoryName(_CImportDataTemplate.sSourceFileName), sLogTaskStepFileName));

                    // The header is written only after the file has opened. A write failure here
                    // still lands in the catch below, with swLog already assigned.
                    swLog.WriteLine("*****************************************************************");
                    // The start stamp uses the machine's local time and the current culture's long
                    // date and time patterns, so its text changes with regional settings. The end
                    // stamp at the bottom is formatted the same way.
                    swLog.WriteLine("Task started at: " + DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString());
                    swLog.WriteLine("Import Data Wizard software, Copyright © Sample Systems Company 2009");
                    swLog.WriteLine("*****************************************************************");
                    swLog.WriteLine("");
                }
                catch (Exception exp)
                {
                    // Any failure here, including one while writing the header after the file
                    // opened, skips both import phases. If swLog was assigned before the failure,
                    // the closing section still writes the footer and closes the file.
                    bResult = false;
                    LogError(exp.ToString());
                }
            }
            // Phase one reads the whole file into arListRows. No database work starts until this
            // phase has finished without error and produced at least one row.
            if (bResult == true)
            {
                Progress1Message("message_read_data_from_text_file");
                Progress1Marquee();
                if (swLog != null)
                {
                    // Each phase writes a start line and, on success, a done line to the step log,
                    // so a log with a start line but no done line shows the phase that failed.
                    swLog.WriteLine("Reading data from text file ...");
                }

                StreamReader sr = null;
                // arListRows holds every row as one string with fields joined by ",,". A header
                // row, if any, is included here and is skipped later only by its index 0.
                CARRAYLIST arListRows = new CARRAYLIST();
                try
                {
                    // File.OpenText decodes the file as UTF-8 unless a byte order mark selects
                    // another Unicode encoding. A missing file or denied access throws into the
                    // catch below.
                    sr = File.OpenText(_CImportDataTemplate.sSourceFileName);
                    string sRow = "";
                    // nRead holds the code returned by StreamReader.Read and is compared straight
                    // with char literals. EndOfStream is tested before each Read, so -1 does not
                    // reach these comparisons.
                    int nRead = 0;
                    // bNextRow and bNextColumn are one-shot flags. The delimiter tests set them
                    // for the current character, and each is cleared as soon as it has been acted
                    // on.
                    bool bNextRow = false;
                    bool bNextColumn = false;
                    // nSign and bSignFound remember the first '+' or '-' of the current field, so
                    // that sign can be repeated at the start of the field that a '.' begins.
                    int nSign = 0;
                    bool bSignFound = false;
                    // The text is read one character at a time. Row and column breaks are detected
                    // per character, and the rows are collected in memory before any database work
                    // starts.
                    while (sr.EndOfStream != true && bResult != false)
                    {
                        // Exactly one character is consumed per pass, except in the {CR}{LF} case,
                        // which also consumes the LF that follows a CR.
                        nRead = sr.Read();

                        // Only the listed names are recognised. Any other delimiter name means no
                        // row break is ever found.
                        if (_CImportDataTemplate.sRowDelimiter != null)
                        {
                            // Names are matched exactly and case-sensitively. A null row delimiter
                            // skips the test entirely, so the whole file is gathered into the
                            // single row that is added after the loop.
                            switch (_CImportDataTemplate.sRowDelimiter)
                            {
                                // With {CR}{LF}, "a\r\nb" is buffered as the rows "a" and "b".
                                // Neither break character reaches any row.
                                case "{CR}{LF}":        //13and10
                                    // CR counts as a row break here only when the next character
                                    // is LF, and the LF is read now so it is not added to the next
                                    // row. A lone CR is kept as ordinary text. Peek returns -1 at
                                    // end of stream, and that cast never equals '\n'.
                                    if (nRead == '\r' && (char)sr.Peek() == '\n')
                                    {
                                        // This second Read consumes the LF. The row-break branch
                                        // below never appends nRead, so the '\n' now held there
                                        // does not appear in either row.
                                        nRead = sr.Read();
                                        bNextRow = true;
                                    }
                                    break;
                                // With {CR} on a file that uses CRLF, each LF stays as text:
                                // "a\r\nb" gives the rows "a" and "\nb", so the LF starts the next
                                // row's first field.
                                case "{CR}":            //13
                                    if (nRead == '\r')
                                    {
                                        bNextRow = true;
                                    }
                                    break;
                                // With {LF} on a file that uses CRLF, each CR stays at the end of
                                // its row, so the last field of every row ends in '\r'.
                                case "{LF}":            //10
                                    if (nRead == '\n')
                                    {
                                        bNextRow = true;
                                    }
                                    break;
                                // A printable row delimiter ends a row at every occurrence. With
                                // "Comma", "1,2,3" becomes three one-field rows "1", "2" and "3".
                                case "Comma":           //44
                                    if (nRead == ',')
                                    {
                                        bNextRow = true;
                                    }
                                    break;
                                case "Semicolon":       //59
                                    if (nRead == ';')
                                    {
                                        bNextRow = true;
                                    }
                                    break;
                                case "Tab":             //9
                                    if (nRead == '\t')
                                    {
                                        bNextRow = true;
                                    }
                                    break;
                                case "Vertical Bar":    //124
                                    if (nRead == '|')
                                    {
                                        bNextRow = true;
                                    }
                                    break;
                            }
                        }
                        // A row break is checked before the column delimiter. When the row and
                        // column delimiters are the same character, that character always ends the
                        // row.
                        if (bNextRow == true)
                        {
                            // The row is stored even when it is empty, so a blank line or two
                            // delimiters in a row add an empty row. That row splits into one empty
                            // field and is rejected by the column-count check when more than one
                            // item is checked.
                            arListRows.Add(sRow);
                            sRow = "";
                            bNextRow = false;
                            // The delimiter character itself is never appended. Column and sign
                            // state are cleared so that none of it carries into the next row.
                            bNextColumn = false;
                            bSignFound = false;
                        }
                        else
                        {
                            // Only these five names are column delimiters. "Space Bar" exists only
                            // here, and {CR} or {LF} exist only as row delimiters. A null or other
                            // name gives no column breaks, so only '.' splits fields.
                            if (_CImportDataTemplate.sColumnDelimiter != null)
                            {
                                switch (_CImportDataTemplate.sColumnDelimiter)
                                {
                                    case "Comma":           //44
                                        if (nRead == ',')
                                        {
                                            bNextColumn = true;
                                        }
                                        break;
                                    case "Semicolon":       //59
                                        if (nRead == ';')
                                        {
                                            bNextColumn = true;
                                        }
                                        break;
                                    case "Tab":             //9
                                        if (nRead == '\t')
                                        {
                                            bNextColumn = true;
                                        }
                                        break;
                                    case "Vertical Bar":    //124
                                        if (nRead == '|')
                                        {
                                            bNextColumn = true;
                                        }
                                        break;
                                    // With "Space Bar" every space is a break, so repeated spaces
                                    // give empty fields: "5  7" is stored as "5,,,,7" and splits
                                    // into "5", "" and "7".
                                    case "Space Bar":       //32
                                        if (nRead == ' ')
                                        {
                                            bNextColumn = true;
                                        }
                                        break;
                                }
                            }
                            if (bNextColumn == true)
                            {
                                // ",," is the internal column separator held in each buffered row.
                                // Every column delimiter, and every '.', becomes this pair. The
                                // rows are later split on ",," and never on the file's own
                                // delimiter.
                                sRow += ",,";
                               // Text ",," that already appears inside a field cannot be told
                               // apart from this separator, so a field containing it splits into
                               // extra fields when the row is split later.
                               bNextColumn = false;
                                bSignFound = false;
                            }
                            else
                            {
                                // Only the first '+' or '-' since the last row or column break or
                                // carried-over sign is remembered. The sign character itself is
                                // still appended to the field by the normal path below.
                                if (bSignFound == false)
                                {
                                    // The sign test runs before the '.' test and before the
                                    // qualifier step, so the sign is taken from the field's own
                                    // characters, and the sign character is also appended like any
                                    // other.
                                    if (nRead == '+' || nRead == '-')
                                    {
                                        // nSign keeps the raw character code so the char cast
                                        // below can write the same '+' or '-' back.
                                        nSign = nRead;
                                        bSignFound = true;
                                    }
                                }
                                // Trace of "-12.50": '-' is recorded and appended, giving "-12".
                                // At '.', ",," is appended and then '-' is copied, so the row
                                // continues as "-12,,-50" and splits into the fields "-12" and
                                // "-50".
                                if (nRead == '.')
                                {
                                    // A '.' outside a delimiter is itself turned into a column
                                    // break, so a value such as 12.50 arrives as two fields. If a
                                    // '+' or '-' was seen earlier in the field, that sign is written
                                    // at the start of the new field and then consumed, so only one
                                    // sign per '.' is carried over.
                                    sRow += ",,";
                                    if (bSignFound == true)
                                    {
                                        // The sign is used up here. "-1.2.3" is buffered as
                                        // "-1,,-2,,3", because the third field is not a new source
                                        // of sign and starts without one.
                                        sRow += char.ToString((char)nSign);
                                        bSignFound = false;
                                    }
                                }
                                else
                                {

                                    // Quote handling happens only on this path, after the row,
                                    // column and '.' tests, so a qualifier never protects a
                                    // delimiter or '.' inside quotes.
                                    if (_CImportDataTemplate.sFieldQualifier != null)
                                    {
                                        switch (_CImportDataTemplate.sFieldQualifier)
                                        {
                                            // With a quote qualifier, every quote character in the
                                            // data is dropped, including ones inside a field. A
                                            // delimiter inside quotes still splits, because
                                            // delimiters are tested before this point.
                                            case "Double Quote {\"}":           //34
                                                if (nRead != '"')
                                                {
                                                    sRow += (char)nRead;
                                                }
                                                break;
                                            case "Single Quote {'}":           //39
                                                if (nRead != '\'')
                                                {
                                                    sRow += (char)nRead;
                                                }
                                                break;
                                            // Any qualifier name other than the two above keeps
                                            // quote characters in the field. For example, a quoted
                                            // number then reaches the numeric parsing below with
                                            // its quotes still in place.
                                            default:
                                                sRow += (char)nRead;
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        sRow += (char)nRead;
                                    }
                                }
                            }
                        }
                    }
                    // The text after the last row delimiter is the final row.
                    if (sRow.Length > 0)
                    {
                        // The final row is kept only when it is not empty, so a row delimiter at
                        // the very end of the file adds no extra row. An empty row in the middle
                        // of the file is still kept.
                        arListRows.Add(sRow);
                    }
                    // The reader is not closed when an exception is thrown inside the loop.
                    sr.Close();
                }
                catch (Exception exp)
                {
                    // A read failure leaves bResult false, so rows buffered before the failure are
                    // never sent to the database.
                    bResult = false;
                    LogError(exp.ToString());
                    if (swLog != null)
                    {
                        swLog.WriteLine(exp.ToString());
                    }
                }
                // Phase two runs only when reading succeeded. It starts with the empty-file test
                // and then handles one buffered row per pass of the loop below.
                if (bResult == true)
                {
                    if (swLog != null)
                    {
                        swLog.WriteLine("Reading data from text file done.");
                    }

                    // An empty file ends the task with a warning and TaskDone(false). No database
                    // work is attempted.
                    if (arListRows.Count <= 0)
                    {
                        // bResult becomes false here, so TaskDone reports false for an empty file
                        // even though no error occurred.
                        bResult = false;
                        LogWarning("message_no_data_to_import");
                        if (swLog != null)
                        {
                            swLog.WriteLine("Warning! There is no data to import from file.");
                        }
                    }
                    else
                    {
                        Progress1Message("message_importing_data_to_database");
                        // The maximum counts every buffered row, the header included, because the
                        // header branch below also raises Progress1Increment once.
                        Progress1Init(arListRows.Count);
                        // The count is reported as two LogMessage calls: first the key, then the
                        // number as plain text.
                        LogMessage("message_number_of_record_to_import");
                        LogMessage(arListRows.Count.ToString());
                        if (swLog != null)
                        {
                            swLog.WriteLine("Importing data from text file to database ...");
                            swLog.WriteLine("Number of records to import: " + arListRows.Count.ToString());
                        }
                        try
                        {
                            // This sRow belongs to the database phase only. For each row it first
                            // holds the buffered text and is then overwritten with the ", "
                            // display form used in every message.
                            string sRow = "";
                            string[] strRowArray = null;
                            // i is the buffered-row index shared by the header skip and the main
                            // loop. Starting it at 1 is how the header row is excluded from
                            // parsing.
                            int i = 0;

                            // With a header row, the first buffered row is logged and counted for
                            // progress, and parsing starts at index 1.
                            if (_CImportDataTemplate.bFirstRowHasColumnNames == true)
                            {
                                // Only the first buffered row is treated as a header, whatever it
                                // contains. With a header and no data rows, the loop below never
                                // runs and TaskDone reports true.
                                i++;
                                Progress1Increment();
                                // The header is shown with ", " between fields only for logging.
                                // It is never split or checked against the template's items.
                                sRow = arListRows[0].ToString().Replace(",,", ", ");
                                LogMessage("message_skip_first_row");
                                LogMessage(sRow);
                                if (swLog != null)
                                {
                                    swLog.WriteLine("Skip first row which marked as Column Names. The row is: " + sRow);
                                }
                            }

                            // These values are reset at the start of every row, so a column
                            // missing from the template is sent as 0 or an empty string.
                            long lCardID = 0;
                            // iYear4Digits is an int because years exceed 255. The other date and
                            // time parts are bytes to match their TinyInt parameters, and
                            // byte.Parse throws on any value above 255.
                            int iYear4Digits = 0;
                            byte iYear = 0;
                            byte iMonth = 0;
                            byte iDay = 0;
                            byte iHour = 0;
                            byte iMinute = 0;
                            byte iSecond = 0;
                            byte iReaderType = 0;
                            string sDeviceName = "";
                            byte iEntryType = 0;
                            long lChange = 0;
                            // lChange and iDecimal are filled only by the change and decimal
                            // items. They are sent only for electronic purse rows, with iDecimal
                            // passed in a SmallInt parameter.
                            int iDecimal = 0;

                            // sField is the current item's field after mapping and HEX conversion.
                            // nFieldIndex counts the checked items already consumed in this row.
                            string sField = "";
                            int nFieldIndex = 0;

                            // Each bInvalid flag marks one kind of per-row rejection. Setting one
                            // does not end the item loop, so later items of the same row are still
                            // parsed, and a row with both a bad date and a bad time gives two
                            // error entries.
                            bool bInvalidDateFormat = false;
                            bool bInvalidTimeFormat = false;
                            bool bInvalidReaderTypeFormat = false;
                            bool bInvalidEntryTypeFormat = false;

                            // nPadding holds the position of "HEX(" in the item's padding text, or
                            // -1 when it is absent. Only its sign is used.
                            int nPadding = 0;

                            // bResult in the condition ends the loop after the first run-stopping
                            // error. Rows after that point are neither counted for progress nor
                            // logged.
                            while (i < arListRows.Count && bResult == true)
                            {
                                sRow = arListRows[i].ToString();
                                // StringSplitOptions.None keeps empty fields, so positions stay
                                // aligned with the checked items. For example, "1,,,,3" splits
                                // into "1", "" and "3".
                                strRowArray = sRow.Split(new string[] { ",," }, StringSplitOptions.None);

                                // The ",," separators are turned into ", " only for the text
                                // written to the log. strRowArray is split from the unchanged row.
                                sRow = sRow.Replace(",,", ", ");

                                // Progress advances before any validation, so rejected and skipped
                                // rows move the display as well as inserted ones.
                                Progress1Increment();
                                // Rows with fewer fields than checked items are skipped and
                                // logged. Extra fields are ignored.
                                if (strRowArray.Length < _CImportDataTemplate.nSourceCheckedItems)
                                {
                                    // Every per-row rejection reports the same way: LogError with
                                    // a key, LogMessage with the display row, and a "(Skipped)"
                                    // line in the step log.
                                    LogError("message_invalid_column_count");
                                    LogMessage(sRow);
                                    if (swLog != null)
                                    {
                                        swLog.WriteLine("Error! Invalid Column count(Skipped): " + sRow);
                                    }
                                }
                                else
                                {
                                    // The date and time parts reset here to 0 are set to the 0xFF
                                    // marker only while a date or time item is being parsed. They
                                    // stay 0 when no such item is checked.
                                    lCardID = 0;
                                    iYear4Digits = 0;
                                    iYear = 0;
                                    iMonth = 0;
                                    iDay = 0;
                                    iHour = 0;
                                    iMinute = 0;
                                    iSecond = 0;
                                    iReaderType = 0;
                                    sDeviceName = "";
                                    iEntryType = 0;
                                    lChange = 0;
                                    iDecimal = 0;


                                    sField = "";
                                    // nFieldIndex restarts at 0 for each row, so the first checked
                                    // item always reads the row's first field.
                                    nFieldIndex = 0;

                                    bInvalidDateFormat = false;
                                    bInvalidTimeFormat = false;
                                    bInvalidReaderTypeFormat = false;
                                    bInvalidEntryTypeFormat = false;

                                    nPadding = 0;

                                    // Items are visited in template order. The loop ends early
                                    // only when bResult turns false, as it does for an
                                    // unrecognised column, and not for per-row rejections.
                                    for (int j = 0; j < _CImportDataTemplate.arItems.Count && bResult != false; j++)
                                    {
                                        CImportDataTemplate.SItems sItems =
                                            (CImportDataTemplate.SItems)_CImportDataTemplate.arItems[j];

                                        // Unchecked items are skipped completely: no field is read
                                        // for them, and no mapping, HEX conversion or parsing
                                        // runs.
                                        if (sItems.bChecked == true)
                                        {
                                            // nFieldIndex advances only for checked items, so the n-th
                                            // checked template item reads the n-th field of the
                                            // row. Unchecked items consume no field. The earlier
                                            // count check against nSourceCheckedItems keeps this
                                            // index inside strRowArray.
                                            sField = strRowArray[nFieldIndex];
                                            // The template order of the checked items must
                                            // therefore match the column order in the file,
                                            // because nothing here matches fields by name.
                                            nFieldIndex++;

                                            // Mapping
                                            for (int j2 = 0;
                                                j2 < _CImportDataTemplate.arFieldMapping.Count; j2++)
                                            {
                                                CImportDataTemplate.SFieldMapping sFieldMapping =
                                                    (CImportDataTemplate.SFieldMapping)
                                                    _CImportDataTemplate.arFieldMapping[j2];
                                                // The first mapping whose column matches this item's
                                                // text, and whose old value matches the field
                                                // case-insensitively, replaces the field. Entries
                                                // with an empty column, old value or new value are
                                                // ignored.
                                                if (sFieldMapping.sColumnName.Length != 0
                                                    && sFieldMapping.sOldValue.Length != 0
                                                    && sFieldMapping.sNewValue.Length != 0
                                                    && sFieldMapping.sColumnName.Equals(sItems.sText)
                                                    && sField.ToLower().Equals(sFieldMapping.sOldValue.ToLower()))
                                                {
                                                    // The new value replaces the field as written, with
                                                    // no case change, and is what HEX conversion and
                                                    // parsing see. For example, mapping old "IN" to new
                                                    // "1" lets a field "in" reach byte.Parse as "1".
                                                    sField = sFieldMapping.sNewValue;
                                                    // Stopping at the first match means later mappings
                                                    // for the same column and value never apply, and a
                                                    // replaced value is not mapped a second time.
                                                    break;
                                                }
                                            }
                                            // Padding
                                            nPadding = 0;
                                                // 'HEX(' Parameters
                                            nPadding = sItems.sPadding.IndexOf("HEX(");
                                            // Only the presence of "HEX(" in sPadding matters, and
                                            // nothing after the parenthesis is read. sPadding is
                                            // read for every checked item, so a null value there
                                            // throws into the outer catch. With HEX( present, a
                                            // field "1A" becomes "26".
                                            if (nPadding >= 0)
                                            {
                                                try
                                                {
                                                    // NumberStyles.HexNumber accepts hex digits with
                                                    // surrounding spaces but no sign or "0x". Text it
                                                    // rejects stays unchanged because of the empty
                                                    // catch. Sixteen digits starting with 8 to F give a
                                                    // negative value: "FFFFFFFFFFFFFFFF" becomes "-1".
                                                    sField = long.Parse(
                                                    sField,
                                                    NumberStyles.HexNumber).ToString();
                                                }
                                                catch
                                                {
                                                }
                                            }

                                            // The item text is lowercased with the current culture
                                            // before matching, so "CardID" and "cardid" name the
                                            // same column.
                                            switch (sItems.sText.ToLower())
                                            {
                                                case "cardid":
                                                    // long.Parse allows surrounding spaces and a leading
                                                    // sign and throws on anything else. That exception
                                                    // is not caught per row, so it reaches the outer
                                                    // catch and ends the run.
                                                    lCardID = long.Parse(sField);
                                                    break;
                                                case "date":
                                                    // The format is split on the same separator as the
                                                    // data. With format "DD-MM-YYYY" and separator "-",
                                                    // the tokens are DD, MM and YYYY, and the data parts
                                                    // are read in that order.
                                                    string[] sDateFormatArray =
                                                        _CImportDataTemplate.sDateFormat.Split(
                                                            new string[] { _CImportDataTemplate.sDateSeparator },
                                                            StringSplitOptions.None);
                                                    string[] sDateArray;

                                                    // Suppress Date Separator
                                                    if (_CImportDataTemplate.bSuppressDateSeparator == true)
                                                    {
                                                        // With the date separator suppressed, the field is
                                                        // cut by the widths of the format tokens. For
                                                        // example, with format "YYYY/MM/DD" and separator
                                                        // "/", "14020315" splits as "1402", "03", "15". A
                                                        // field shorter than the sum of the widths throws,
                                                        // and that ends the whole import through the outer
                                                        // catch.
                                                        sDateArray = new string[sDateFormatArray.Length];
                                                        // In this mode sDateArray always has as many parts
                                                        // as the format has tokens, so the length test below
                                                        // always passes. Characters after the last token's
                                                        // width are ignored: "140203150" still gives "1402",
                                                        // "03" and "15".
                                                        int j2 = 0;
                                                        int nWidth = 0;
                                                        int nOffset = 0;
                                                        for (; j2 < sDateFormatArray.Length; j2++)
                                                        {
                                                            nWidth = sDateFormatArray[j2].Length;
                                                            sDateArray[j2] = sField.Substring(nOffset, nWidth);
                                                            nOffset += nWidth;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // In separated mode the part count must equal the
                                                        // token count. "12-5" against "YYYY-MM-DD" gives 2
                                                        // parts against 3 tokens, and the row is rejected.
                                                        sDateArray =
                                                            sField.Split(
                                                            new string[] { _CImportDataTemplate.sDateSeparator },
                                                            StringSplitOptions.None);
                                                    }

                                                    bInvalidDateFormat = false;
                                                    if (sDateFormatArray.Length != sDateArray.Length)
                                                    {
                                                        bInvalidDateFormat = true;
                                                    }
                                                    else
                                                    {
                                                        // 0xFF and -1 mark a part as not yet seen. A date
                                                        // format without a YYYY/YY, MM or DD token leaves a
                                                        // marker in place and the date is rejected below.
                                                        iYear4Digits = -1;
                                                        // A YY part that parses to exactly 255 equals this
                                                        // marker, so the date is treated as having no year
                                                        // and is rejected by the marker test below.
                                                        iYear = 0xFF;
                                                        iMonth = 0xFF;
                                                        iDay = 0xFF;
                                                        for (int j2 = 0; j2 < sDateFormatArray.Length; j2++)
                                                        {
                                                            // Tokens are compared uppercased, so "yyyy" also
                                                            // works. Any other token, such as "Y" or "M",
                                                            // matches no case, and its part is read but never
                                                            // used.
                                                            switch (sDateFormatArray[j2].ToUpper())
                                                            {
                                                                case "YYYY":
                                                                    // int.Parse and byte.Parse throw on text that is not
                                                                    // a number, or on a value above 255 for byte. That
                                                                    // exception is not caught per row, so it stops the
                                                                    // whole import instead of skipping the row.
                                                                    iYear4Digits =
                                                                        int.Parse(sDateArray[j2]);
                                                                    // Only the last two digits of the year are sent to
                                                                    // the database: 2023 gives 23, and 1402 gives 2.
                                                                    iYear =
                                                                        (byte)(iYear4Digits % 100);
                                                                    break;
                                                                // byte.Parse accepts values up to 255, so "150"
                                                                // gives iYear 150 and iYear4Digits 2150 for a
                                                                // Gregorian date. No range test applies to YY.
                                                                case "YY":
                                                                    iYear = byte.Parse(
                                                                        sDateArray[j2]);
                                                                    if (_CImportDataTemplate.bDateTypePersian == true)
                                                                    {
                                                                        // A two-digit year is placed in the 1300s for
                                                                        // Persian dates and in the 2000s for Gregorian
                                                                        // dates. For example, "02" becomes 1302 or 2002.
                                                                        iYear4Digits = 1300 + iYear;
                                                                    }
                                                                    else
                                                                    {
                                                                        iYear4Digits = 2000 + iYear;
                                                                    }
                                                                    break;
                                                                case "MM":
                                                                    // The month and day ranges are tested separately, so
                                                                    // a day up to 31 passes for any month. A failed
                                                                    // range test sets the flag, and the loop still
                                                                    // parses the remaining tokens.
                                                                    iMonth =
                                                                        byte.Parse(sDateArray[j2]);
                                                                    if (iMonth < 1 || iMonth > 12)
                                                                    {
                                                                        bInvalidDateFormat = true;
                                                                    }
                                                                    break;
                                                                case "DD":
                                                                    iDay =
                                                                        byte.Parse(sDateArray[j2]);
                                                                    if (iDay < 1 || iDay > 31)
                                                                    {
                                                                        bInvalidDateFormat = true;
                                                                    }
                                                                    break;
                                                            }
                                                        }
                                                        // The tokens are matched as a set, not in a fixed
                                                        // order, so "DD/MM/YYYY" and "YYYY/MM/DD" both work
                                                        // as long as the data parts follow the format's
                                                        // order.
                                                        if (iYear == 0xFF || iMonth == 0xFF || iDay == 0xFF)
                                                        {
                                                            bInvalidDateFormat = true;
                                                        }
                                                        else
                                                        {
                                                            // Persian dates are converted to Gregorian before
                                                            // storing, so the database always receives Gregorian
                                                            // year, month and day. Day 31 passes the range check
                                                            // above; whether it is valid for the month is left
                                                            // to the conversion call.
                                                            if (_CImportDataTemplate.bDateTypePersian == true)
                                                            {
                                                                // The conversion is given the full four-digit year,
                                                                // so a Persian YY year has already been placed in
                                                                // the 1300s by the code above. The Year, Month and
                                                                // Day of the returned DateTime replace the Persian
                                                                // values.
                                                                DateTime dtGregorianDateTime =
                                                                    CDateTimeUtility.ConvertPersianToGregorianDateTime(
                                                                    iYear4Digits,
                                                                    iMonth,
                                                                    iDay);
                                                                iYear4Digits = dtGregorianDateTime.Year;
                                                                // The converted Gregorian year is reduced to two
                                                                // digits again: a converted year of 2044 is sent as
                                                                // 44.
                                                                iYear = (byte)(iYear4Digits % 100);
                                                                iMonth = (byte)dtGregorianDateTime.Month;
                                                                iDay = (byte)dtGregorianDateTime.Day;
                                                            }
                                                        }
                                                    }
                                                    // The rejection is logged as soon as the date item
                                                    // is processed, before the row's remaining items are
                                                    // parsed.
                                                    if (bInvalidDateFormat == true)
                                                    {
                                                        LogError("message_invalid_date_format");
                                                        LogMessage(sRow);
                                                        if (swLog != null)
                                                        {
                                                            swLog.WriteLine("Error! Invalid date format(Skipped): " + sRow);
                                                        }
                                                    }
                                                    break;
                                                case "time":
                                                    // Time parsing follows the date pattern. With the
                                                    // separator suppressed, format "HH:MM:SS" and the
                                                    // field "083015" give "08", "30" and "15".
                                                    string[] sTimeFormatArray =
                                                        _CImportDataTemplate.sTimeFormat.Split(
                                                            new string[] { _CImportDataTemplate.sTimeSeparator },
                                                            StringSplitOptions.None);
                                                    string[] sTimeArray;

                                                    // Suppress Time Separator
                                                    if (_CImportDataTemplate.bSuppressTimeSeparator == true)
                                                    {
                                                        // A field shorter than the total token width makes
                                                        // Substring throw. As with dates, that exception
                                                        // reaches the outer catch and ends the run.
                                                        sTimeArray = new string[sTimeFormatArray.Length];
                                                        int j2 = 0;
                                                        int nWidth = 0;
                                                        int nOffset = 0;
                                                        for (; j2 < sTimeFormatArray.Length; j2++)
                                                        {
                                                            nWidth = sTimeFormatArray[j2].Length;
                                                            sTimeArray[j2] = sField.Substring(nOffset, nWidth);
                                                            nOffset += nWidth;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        sTimeArray =
                                                            sField.Split(
                                                            new string[] { _CImportDataTemplate.sTimeSeparator },
                                                            StringSplitOptions.None);
                                                    }

                                                    bInvalidTimeFormat = false;

                                                    // Format "HH:MM" against the field "08:30:15" gives
                                                    // 2 tokens against 3 parts and is rejected. Seconds
                                                    // may be left out of the data only when the format
                                                    // leaves them out too.
                                                    if (sTimeFormatArray.Length != sTimeArray.Length)
                                                    {
                                                        bInvalidTimeFormat = true;
                                                    }
                                                    else
                                                    {
                                                        // These are the same markers as in the date code: a
                                                        // part still at 0xFF after the token loop had no
                                                        // matching token in the format.
                                                        iHour = 0xFF;
                                                        iMinute = 0xFF;
                                                        iSecond = 0xFF;
                                                        for (int j2 = 0; j2 < sTimeFormatArray.Length; j2++)
                                                        {
                                                            switch (sTimeFormatArray[j2].ToUpper())
                                                            {
                                                                case "HH":
                                                                    iHour = byte.Parse(sTimeArray[j2]);
                                                                    // Byte values are never negative, so only the upper
                                                                    // bound does anything in these range checks.
                                                                    if (iHour < 0 || iHour > 23)
                                                                    {
                                                                        bInvalidTimeFormat = true;
                                                                    }
                                                                    break;
                                                                // In the time format MM means minutes. The same
                                                                // token means month only in the date switch above.
                                                                case "MM":
                                                                    iMinute =
                                                                        byte.Parse(sTimeArray[j2]);
                                                                    if (iMinute < 0 || iMinute > 59)
                                                                    {
                                                                        bInvalidTimeFormat = true;
                                                                    }
                                                                    break;
                                                                case "SS":
                                                                    iSecond =
                                                                        byte.Parse(
                                                                        sTimeArray[j2]);
                                                                    if (iSecond < 0 || iSecond > 59)
                                                                    {
                                                                        bInvalidTimeFormat = true;
                                                                    }
                                                                    break;
                                                            }
                                                        }
                                                        // Seconds are optional and default to 0. Hours and
                                                        // minutes must be present.
                                                        if (iSecond == 0xFF)    // Not Exist
                                                        {
                                                            // A format without SS therefore stores second 0. An
                                                            // SS value of exactly 255 never reaches this point
                                                            // as missing, because the range test above has
                                                            // already rejected it.
                                                            iSecond = 0;        // Default Value
                                                        }
                                                        if (iHour == 0xFF || iMinute == 0xFF)
                                                        {
                                                            bInvalidTimeFormat = true;
                                                        }
                                                    }
                                                    if (bInvalidTimeFormat == true)
                                                    {
                                                        LogError("message_invalid_time_format");
                                                        LogMessage(sRow);
                                                        if (swLog != null)
                                                        {
                                                            swLog.WriteLine("Error! Invalid time format(Skipped): " + sRow);
                                                        }
                                                    }
                                                    break;
                                                case "readertype":
                                                    {
                                                        // Only this parse is guarded, so a reader type that
                                                        // is not a whole number from 0 to 255 rejects just
                                                        // this row instead of ending the run.
                                                        bInvalidReaderTypeFormat = false;
                                                        try
                                                        {
                                                            iReaderType =
                                                                byte.Parse(sField);
                                                        }
                                                        catch
                                                        {
                                                            bInvalidReaderTypeFormat = true;
                                                        }
                                                    }
                                                    if (bInvalidReaderTypeFormat == true)
                                                    {
                                                        LogError("message_invalid_reader_type_format");
                                                        LogMessage(sRow);
                                                        if (swLog != null)
                                                        {
                                                            swLog.WriteLine("Error! Invalid reader type(Skipped): " + sRow);
                                                        }
                                                    }
                                                    break;
                                                case "devicename":
                                                    // The device name is trimmed and sent as NChar(50).
                                                    // SQL Server pads shorter values with trailing
                                                    // spaces.
                                                    sDeviceName = sField.Trim();
                                                    break;
                                                case "inouttype":
                                                    {
                                                        // This is guarded like the reader type. The value is
                                                        // sent as @InOutType for in/out rows only, and purse
                                                        // rows never use it.
                                                        bInvalidEntryTypeFormat = false;
                                                        try
                                                        {
                                                            iEntryType = byte.Parse(sField);
                                                        }
                                                        catch
                                                        {
                                                            bInvalidEntryTypeFormat = true;
                                                        }
                                                    }
                                                    if (bInvalidEntryTypeFormat == true)
                                                    {
                                                        LogError("message_invalid_entry_type_format");
                                                        LogMessage(sRow);
                                                        if (swLog != null)
                                                        {
                                                            swLog.WriteLine("Error! Invalid entry type(Skipped): " + sRow);
                                                        }
                                                    }
                                                    break;
                                                case "change":
                                                    // change and decimal are parsed without a guard, so
                                                    // text that is not a number here ends the whole run
                                                    // through the outer catch rather than skipping the
                                                    // row.
                                                    lChange = long.Parse(sField);
                                                    break;
                                                case "decimal":
                                                    iDecimal = int.Parse(sField);
                                                    break;
                                                // A checked template item whose text is not a known
                                                // column stops the entire import, not just this row.
                                                default:
                                                    {
                                                        // With bResult false, the item loop and the row loop
                                                        // both end, and this row is not inserted because the
                                                        // test below requires bResult.
                                                        bResult = false;
                                                        LogError("message_unrecognize_destination_table_column");
                                                        if (swLog != null)
                                                        {
                                                            swLog.WriteLine("Error! Unrecognize destination table's column.");
                                                        }
                                                    }
                                                    break;
                                            }
                                        }
                                    }
                                    // A row with an invalid date, time, reader type or entry type
                                    // has already been logged as skipped, and nothing is stored
                                    // for it. The bInvalid flags are reset at the start of every
                                    // row.
                                    if (bResult == true &&
                                        bInvalidDateFormat == false && bInvalidTimeFormat == false &&
                                        bInvalidReaderTypeFormat == false && bInvalidEntryTypeFormat == false)
                                    {
                                        // A new connection is opened and closed for every row. A
                                        // failure only affects that row's insert, unless the outer
                                        // catch ends the run.
                                        SqlConnection oConnection =
                                            new SqlConnection(sConnectionString.Replace("master", "dbDataCenter"));

                                        // Replace changes every exact, case-sensitive "master" in
                                        // the connection string, so "Initial Catalog=master"
                                        // becomes "Initial Catalog=dbDataCenter". A string without
                                        // that text is used as given.
                                        try
                                        {
                                            // The parameters shared by both destinations are built
                                            // before the connection opens. Each row gets new
                                            // parameter objects, so none is reused across
                                            // commands.
                                            SqlParameter parCardID =
                                                new SqlParameter(
                                                "@CardID",
                                                SqlDbType.BigInt);
                                            // Each Value is boxed from its C# variable. The
                                            // SqlDbType given to the constructor sets how it is
                                            // sent.
                                            parCardID.Value = lCardID;

                                            SqlParameter parCardDate_Year =
                                                new SqlParameter(
                                                "@Year",
                                                SqlDbType.TinyInt);
                                            // Without a checked date item, the year, month and day
                                            // stay at the per-row reset value 0 and are sent as 0.
                                            parCardDate_Year.Value = iYear;

                                            SqlParameter parCardDate_Month =
                                                new SqlParameter(
                                                "@Month",
                                                SqlDbType.TinyInt);
                                            parCardDate_Month.Value = iMonth;

                                            SqlParameter parCardDate_Day =
                                                new SqlParameter(
                                                "@Day",
                                                SqlDbType.TinyInt);
                                            parCardDate_Day.Value = iDay;

                                            SqlParameter parCardDate_Hour =
                                                new SqlParameter(
                                                "@Hour",
                                                SqlDbType.TinyInt);
                                            // Without a checked time item, the hour, minute and
                                            // second are likewise sent as 0 from the per-row
                                            // reset.
                                            parCardDate_Hour.Value = iHour;

                                            SqlParameter parCardDate_Minute =
                                                new SqlParameter(
                                                "@Minute",
                                                SqlDbType.TinyInt);
                                            parCardDate_Minute.Value = iMinute;

                                            SqlParameter parCardDate_Second =
                                                new SqlParameter(
                                                "@Second",
                                                SqlDbType.TinyInt);
                                            parCardDate_Second.Value = iSecond;

                                            SqlParameter parReaderType =
                                                new SqlParameter(
                                                "@ReaderType",
                                                SqlDbType.TinyInt);
                                            parReaderType.Value = iReaderType;

                                            SqlParameter parDeviceName =
                                                new SqlParameter(
                                                "@DeviceName",
                                                SqlDbType.NChar,
                                                50);
                                            parDeviceName.Value = sDeviceName;

                                            // Open comes after all shared parameters are built, so
                                            // building them cannot leave a connection open. A
                                            // failure to open throws SqlException and is handled
                                            // by the catch below.
                                            oConnection.Open();

                                            SqlParameter[] arParameters = null;

                                            // enDestination picks the stored procedure and its
                                            // extra parameters. Both branches send the nine shared
                                            // parameters built above.
                                            switch (_CImportDataTemplate.enDestination)
                                            {
                                                case
                                                    EDataType.InOutData:
                                                    {
                                                        SqlParameter parInOutType =
                                                            new SqlParameter(
                                                            "@InOutType",
                                                            SqlDbType.TinyInt);
                                                        parInOutType.Value = iEntryType;

                                                        SqlParameter parResult =
                                                            new SqlParameter(
                                                            "@Result",
                                                            SqlDbType.Int);
                                                        // After the call, parResult.Value is read and cast
                                                        // to int for the status test below.
                                                        parResult.Value = 0;
                                                        // The procedure's return value is read as its
                                                        // status. Any value other than 1 is logged and the
                                                        // row is skipped, but the import continues.
                                                        parResult.Direction = ParameterDirection.ReturnValue;

                                                        // Parameters are bound by name, so their order in
                                                        // this array does not matter for a stored procedure
                                                        // call.
                                                        arParameters =
                                                            new SqlParameter[]
                                                            {
                                                                parCardID,
                                                                parCardDate_Year,
                                                                parCardDate_Month,
                                                                parCardDate_Day,
                                                                parCardDate_Hour,
                                                                parCardDate_Minute,
                                                                parCardDate_Second,
                                                                parInOutType,
                                                                parReaderType,
                                                                parDeviceName,
                                                                parResult
                                                            };

                                                        // SqlHelper receives the connection that is already
                                                        // open, the command type and the procedure name, and
                                                        // the status is read from parResult once it returns.
                                                        SqlHelper.ExecuteNonQuery(
                                                            oConnection,
                                                            CommandType.StoredProcedure,
                                                            "sp_InsertInOutCardData;1",
                                                            arParameters);

                                                        if ((int)parResult.Value != 1)
                                                        {
                                                            LogError("message_unknown_response_when_storing_data_into_database");
                                                            LogMessage(sRow);
                                                            if (swLog != null)
                                                            {
                                                                swLog.WriteLine("Error! Unknown response received when storing data into database(Skipped): " + sRow);
                                                            }
                                                        }
                                                    }
                                                    break;
                                                case
                                                    EDataType.ElectronicPurseData:
                                                    {
                                                        SqlParameter parChange =
                                                            new SqlParameter(
                                                            "@Change",
                                                            SqlDbType.BigInt);
                                                        // lChange and iDecimal are sent as parsed, and each
                                                        // is 0 when its item is not checked.
                                                        parChange.Value = lChange;

                                                        SqlParameter parDecimal =
                                                            new SqlParameter(
                                                            "@Decimal",
                                                            SqlDbType.SmallInt);
                                                        parDecimal.Value = iDecimal;

                                                        SqlParameter parJustStore =
                                                            new SqlParameter(
                                                            "@JustStore",
                                                            SqlDbType.Bit);
                                                        // JustStore is always 1 for imported purse rows. The
                                                        // credit and verification outputs below are
                                                        // requested but never read; only Response decides
                                                        // how the row is reported.
                                                        parJustStore.Value = 1;

                                                        SqlParameter parExistCredit =
                                                            new SqlParameter(
                                                            "@ExistCredit",
                                                            SqlDbType.BigInt);
                                                        parExistCredit.Value = 0;
                                                        parExistCredit.Direction = ParameterDirection.Output;

                                                        SqlParameter parExistCreditDecimal =
                                                            new SqlParameter(
                                                            "@ExistCreditDecimal",
                                                            SqlDbType.SmallInt);
                                                        parExistCreditDecimal.Value = 0;
                                                        parExistCreditDecimal.Direction = ParameterDirection.Output;

                                                        SqlParameter parPasswordNeeded =
                                                            new SqlParameter(
                                                            "@PasswordNeeded",
                                                            SqlDbType.Bit);
                                                        parPasswordNeeded.Value = 0;
                                                        parPasswordNeeded.Direction = ParameterDirection.Output;

                                                        SqlParameter parFingerPrintNeeded =
                                                            new SqlParameter(
                                                            "@FingerPrintNeeded",
                                                            SqlDbType.Bit);
                                                        parFingerPrintNeeded.Value = 0;
                                                        parFingerPrintNeeded.Direction = ParameterDirection.Output;

                                                        SqlParameter parResponse =
                                                            new SqlParameter(
                                                            "@Response",
                                                            SqlDbType.TinyInt);
                                                        parResponse.Value = 0;
                                                        parResponse.Direction = ParameterDirection.Output;

                                                        arParameters =
                                                            new SqlParameter[]
                                                            {
                                                                parCardID,
                                                                parCardDate_Year,
                                                                parCardDate_Month,
                                                                parCardDate_Day,
                                                                parCardDate_Hour,
                                                                parCardDate_Minute,
                                                                parCardDate_Second,
                                                                parChange,
                                                                parDecimal,
                                                                parReaderType,
                                                                parJustStore,
                                                                parDeviceName,
                                                                parExistCredit,
                                                                parExistCreditDecimal,
                                                                parPasswordNeeded,
                                                                parFingerPrintNeeded,
                                                                parResponse
                                                            };

                                                        // The purse call uses the same open connection. The
                                                        // Close and the finally block below run whether or
                                                        // not the connection is still open afterwards.
                                                        SqlHelper.ExecuteNonQuery(
                                                            oConnection,
                                                            CommandType.StoredProcedure,
                                                            "sp_InsertElectronicPurseCardData;1",
                                                            arParameters);

                                                        // Response 0 is success. 1, 8 and 10 are logged as
                                                        // skipped rows, and any other value is logged as
                                                        // unknown. None of these stop the import.
                                                        switch ((byte)parResponse.Value)
                                                        {
                                                            // Response 0 needs no action: the row counts as
                                                            // stored, and nothing is logged for it.
                                                            case 0: // Ok
                                                                break;
                                                            case 1: // Card ID not found
                                                                LogError("message_card_id_not_found_on_credit_table");
                                                                LogMessage(sRow);
                                                                if (swLog != null)
                                                                {
                                                                    swLog.WriteLine("Error! Card ID not found on 'Credit Table'(Skipped): " + sRow);
                                                                }
                                                                break;
                                                            // Responses 1 and 8 are logged through LogError with
                                                            // different keys. Both leave bResult true.
                                                            case 8: // Can not update date
                                                                LogError("message_can_not_update_credit_table");
                                                                LogMessage(sRow);
                                                                if (swLog != null)
                                                                {
                                                                    swLog.WriteLine("Error! Can not update 'Credit Table'(Skipped): " + sRow);
                                                                }
                                                                break;
                                                            // Response 10 goes through LogWarning rather than
                                                            // LogError, the same as SQL error 2627 in the catch
                                                            // below.
                                                            case 10:// This record already exist
                                                                LogWarning("message_this_record_already_exist");
                                                                LogMessage(sRow);
                                                                if (swLog != null)
                                                                {
                                                                    swLog.WriteLine("Warning! This record already exist(Skipped): " + sRow);
                                                                }
                                                                break;
                                                            // An unexpected Response reuses the unknown-response
                                                            // key of the in/out branch, so both destinations
                                                            // report it the same way.
                                                            default:
                                                                LogError("message_unknown_response_when_storing_data_into_database");
                                                                LogMessage(sRow);
                                                                if (swLog != null)
                                                                {
                                                                    swLog.WriteLine("Error! Unknown response received when storing data into database(Skipped): " + sRow);
                                                                }
                                                                break;
                                                        }
                                                    }
                                                    break;
                                                // An unknown destination stops the import after the
                                                // connection was already opened. The finally block
                                                // closes that connection.
                                                default:
                                                    {
                                                        // Because bResult is false, the row loop stops after
                                                        // this row. The connection is closed by the Close
                                                        // just below, since no exception was thrown.
                                                        bResult = false;
                                                        LogError("message_unrecognize_destination_table");
                                                        if (swLog != null)
                                                        {
                                                            swLog.WriteLine("Error! Unrecognize destination table.");
                                                        }
                                                    }
                                                    break;
                                            }
                                            // On the normal path the connection is closed here,
                                            // once per row, before the loop moves on.
                                            oConnection.Close();
                                        }
                                        catch (SqlException exp)
                                        {
                                            // A SqlException with number 2627 (primary key
                                            // violation) is reported as a duplicate record and the
                                            // import continues with the next row. Any other
                                            // SqlException stops the import.
                                            if (exp.Number == 2627)
                                            {
                                                LogWarning("message_this_record_already_exist");
                                                LogMessage(sRow);
                                                if (swLog != null)
                                                {
                                                    swLog.WriteLine("Warning! This record already exist(Skipped): " + sRow);
                                                }
                                            }
                                            else
                                            {
                                                // Any other SQL error, including a failed Open, sets
                                                // bResult false, so no further rows are attempted
                                                // after this one.
                                                bResult = false;
                                                LogError(exp.ToString());
                                                if (swLog != null)
                                                {
                                                    swLog.WriteLine(exp.ToString());
                                                }
                                            }
                                        }
                                        catch (Exception exp)
                                        {
                                            // Non-SQL exceptions during the insert, such as one
                                            // raised while reading an output value, also end the
                                            // run.
                                            bResult = false;
                                            LogError(exp.ToString());
                                            if (swLog != null)
                                            {
                                                swLog.WriteLine(exp.ToString());
                                            }
                                        }
                                        finally
                                        {
                                            // This closes the connection on every exception path.
                                            // The normal path has already closed it at the end of
                                            // the try block.
                                            if (oConnection.State != ConnectionState.Closed)
                                            {
                                                // Reached only when an exception left the connection
                                                // open, for example one thrown by the stored
                                                // procedure call after Open succeeded.
                                                oConnection.Close();
                                            }
                                        }
                                    }
                                }
                                // This single increment serves every path through the loop body:
                                // rows rejected, inserted, skipped as duplicates or failed all
                                // advance i by one.
                                i++;
                            }
                        }
                        catch (Exception exp)
                        {
                            // The outer catch receives exceptions from outside the per-row insert,
                            // such as an unguarded Parse, a Substring past the end of a field, or
                            // a null template member.
                            bResult = false;
                            LogError(exp.ToString());
                            if (swLog != null)
                            {
                                swLog.WriteLine(exp.ToString());
                            }
                        }
                    }
                }
            }
            // The step log is closed only here. An exception escaping before this point leaves the
            // file unflushed.
            if (swLog != null)
            {
                // The footer is written on both success and failure whenever the log was opened,
                // so each logged run has a start stamp and an end stamp.
                swLog.WriteLine("");
                swLog.WriteLine("#################################################################");
                swLog.WriteLine("Task ended at: " + DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString());
                swLog.WriteLine("#################################################################");
                swLog.WriteLine("");
                swLog.WriteLine("");
                // Flush writes the buffered text before Close releases the file. Close would also
                // flush on its own.
                swLog.Flush();
                swLog.Close();
            }
            // TaskDone is true only when no run-stopping error occurred. Skipped rows do not make
            // it false.
            TaskDone(bResult);
        }
    }
}
