/*
 * Tests the data center's text-file import and export and its console writer against the
 * dbDataCenter database. Each test builds a template with ImportTemplate or ExportTemplate, which
 * write or name a file in a per-test temporary folder. It runs the template through Import or
 * Export and gets back a CEventLog holding every raised event in order. Assertions then read the
 * tables back through Query, whose rows are trimmed column values joined by spaces, and compare
 * the log's Problems list with exact expected lines. The constructor creates the folder and
 * Dispose deletes it with its contents.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Net.Sockets;
using MivaBex;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// CImportData, CExportData and CSQLConsole against dbDataCenter on the SQL Server stand-in.
    /// Each test works on its own card numbers, so no test reads another's rows.
    /// </summary>
    public class DataCenterTests : IDisposable
    {
        #region helpers
        /// <summary>
        /// Every helper, and every import or export run except the unreachable-database test, uses
        /// this one connection string.
        /// </summary>
        private readonly string sConnectionString = TestDatabase.ConnectionString("dbDataCenter");
        /// <summary>
        /// Holds source.txt, export.txt and the step log; because it is per instance, files from
        /// one test are never read by another.
        /// </summary>
        private readonly string sFolder;

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs once per test and the Guid gives
        /// every test a folder no other run shares.
        /// </summary>
        public DataCenterTests()
        {
            // A '.' in the folder: the step log name is cut at the file name's first '.' alone.
            sFolder = Path.Combine(Path.GetTempPath(), "DataCenterTests." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sFolder);
        }

        public void Dispose()
        {
            // Deletes recursively, so the source, export and step log files go with the folder.
            Directory.Delete(sFolder, true);
        }

        /// <summary>
        /// Every event that CImportData or CExportData raises, in order, as "kind text".
        /// </summary>
        private sealed class CEventLog
        {
            /// <summary>
            /// Each entry is the event kind followed by a space and the event text, e.g. "error
            /// message_invalid_date_format".
            /// </summary>
            public readonly List<string> arLines = new List<string>();
            /// <summary>
            /// Stays null until TaskDone is raised, so an assertion on true or false fails when the
            /// task never reported completion at all.
            /// </summary>
            public bool? bDone;

            /// <summary>
            /// The import and export classes raise the same four events but are separate types, so
            /// each gets its own constructor with the same handlers.
            /// </summary>
            public CEventLog(CImportData oImport)
            {
                oImport.LogError += delegate (string s) { arLines.Add("error " + s); };
                oImport.LogWarning += delegate (string s) { arLines.Add("warning " + s); };
                oImport.LogMessage += delegate (string s) { arLines.Add("message " + s); };
                oImport.TaskDone += delegate (bool b) { bDone = b; };
            }

            public CEventLog(CExportData oExport)
            {
                oExport.LogError += delegate (string s) { arLines.Add("error " + s); };
                oExport.LogWarning += delegate (string s) { arLines.Add("warning " + s); };
                oExport.LogMessage += delegate (string s) { arLines.Add("message " + s); };
                oExport.TaskDone += delegate (bool b) { bDone = b; };
            }

            /// <summary>
            /// The errors and warnings, each followed by the row it names.
            /// </summary>
            public List<string> Problems()
            {
                List<string> arProblems = new List<string>();
                for (int i = 0; i < arLines.Count; i++)
                {
                    if (arLines[i].StartsWith("error ") || arLines[i].StartsWith("warning "))
                    {
                        // A following message line names the row, and Substring(8) drops its
                        // "message " prefix. So "error message_invalid_time_format" then "message
                        // 711002, ..." becomes "error message_invalid_time_format | 711002, ...".
                        // A problem on the last line, or followed by another problem, gets nothing
                        // appended.
                        arProblems.Add(arLines[i] + (i + 1 < arLines.Count && arLines[i + 1].StartsWith("message ") ? " | " + arLines[i + 1].Substring(8) : ""));
                    }
                }
                return arProblems;
            }
        }

        /// <summary>
        /// Writes sText to source.txt, overwriting the previous test's content. Every named column
        /// is checked with empty padding, and nSourceCheckedItems is counted alongside so it
        /// matches the checked items. The step log stays off unless a test turns it on.
        /// </summary>
        private CImportDataTemplate ImportTemplate(EDataType enDestination, string sText, string sColumnDelimiter, string sRowDelimiter, params string[] arColumns)
        {
            CImportDataTemplate oTemplate = new CImportDataTemplate();
            oTemplate.enDestination = enDestination;
            oTemplate.sSourceFileName = Path.Combine(sFolder, "source.txt");
            File.WriteAllText(oTemplate.sSourceFileName, sText);
            oTemplate.bTextFileReadOptionsLogTaskSteps = false;
            oTemplate.sColumnDelimiter = sColumnDelimiter;
            oTemplate.sRowDelimiter = sRowDelimiter;
            foreach (string sColumn in arColumns)
            {
                CImportDataTemplate.SItems sItems = new CImportDataTemplate.SItems();
                sItems.bChecked = true;
                sItems.sText = sColumn;
                sItems.sCaption = sColumn;
                sItems.sPadding = "";
                oTemplate.arItems.Add(sItems);
                oTemplate.nSourceCheckedItems++;
            }
            return oTemplate;
        }

        private CEventLog Import(CImportDataTemplate oTemplate)
        {
            CImportData oImport = new CImportData();
            oImport.ConnectionString = sConnectionString;
            CEventLog oLog = new CEventLog(oImport);
            // The tests read the log right after this returns, so they rely on every event being
            // raised during this call.
            oImport.DoImportDataFromTextFile(oTemplate);
            return oLog;
        }

        /// <summary>
        /// arQuery holds the filter's fields four at a time: logical operator, column, operator and
        /// value. sQuery gets their text, as a user reads it.
        /// </summary>
        private CExportDataTemplate ExportTemplate(EDataType enSource, string[] arQuery, string sColumnDelimiter, string sRowDelimiter, params string[] arColumns)
        {
            // arQuery must hold a multiple of four entries, or the loop below reads past its end.
            CExportDataTemplate oTemplate = new CExportDataTemplate();
            oTemplate.enSource = enSource;
            oTemplate.bDataUseQuery = true;
            oTemplate.bQuery = true;
            // Trim removes the space left by an empty first logical operator, giving e.g. "CardID
            // >= 740001 AND CardID <= 740002".
            oTemplate.sQuery = string.Join(" ", arQuery).Trim();
            for (int i = 0; i < arQuery.Length; i += 4)
            {
                CExportDataTemplate.SQueryFields sQueryFields = new CExportDataTemplate.SQueryFields();
                sQueryFields.sLogicalOperator = arQuery[i];
                sQueryFields.sColumnName = arQuery[i + 1];
                sQueryFields.sMathOperator = arQuery[i + 2];
                sQueryFields.sDataValue = arQuery[i + 3];
                oTemplate.arQueryFields.Add(sQueryFields);
            }
            // Every export writes to export.txt in the test folder, where the assertions read it
            // back.
            oTemplate.sDestinationFileName = Path.Combine(sFolder, "export.txt");
            oTemplate.sColumnDelimiter = sColumnDelimiter;
            oTemplate.sRowDelimiter = sRowDelimiter;
            foreach (string sColumn in arColumns)
            {
                CExportDataTemplate.SItems sItems = new CExportDataTemplate.SItems();
                sItems.bChecked = true;
                sItems.sText = sColumn;
                sItems.sCaption = sColumn;
                sItems.sPadding = "";
                oTemplate.arItems.Add(sItems);
                oTemplate.nSourceCheckedItems++;
            }
            return oTemplate;
        }

        private CEventLog Export(CExportDataTemplate oTemplate)
        {
            CExportData oExport = new CExportData();
            oExport.ConnectionString = sConnectionString;
            CEventLog oLog = new CEventLog(oExport);
            oExport.DoExportDataToTextFile(oTemplate);
            return oLog;
        }

        /// <summary>
        /// Runs one parameterized command and returns its rows, each as its columns joined by ' '.
        /// </summary>
        private List<string> Query(string sSQL, params object[] arNamesAndValues)
        {
            // arNamesAndValues alternates parameter name and value. The helper is also used for
            // INSERT statements, which return no rows and so give an empty list.
            List<string> arRows = new List<string>();
            using (SqlConnection oConnection = new SqlConnection(sConnectionString))
            using (SqlCommand oCommand = new SqlCommand(sSQL, oConnection))
            {
                for (int i = 0; i < arNamesAndValues.Length; i += 2)
                {
                    oCommand.Parameters.AddWithValue((string)arNamesAndValues[i], arNamesAndValues[i + 1]);
                }
                oConnection.Open();
                using (SqlDataReader oReader = oCommand.ExecuteReader())
                {
                    while (oReader.Read())
                    {
                        string[] arValues = new string[oReader.FieldCount];
                        for (int j = 0; j < oReader.FieldCount; j++)
                        {
                            // A database null turns into an empty string here, and Trim strips
                            // fixed-width padding. So an assertion cannot tell a null from an
                            // empty value, or a padded value from an unpadded one.
                            arValues[j] = oReader.GetValue(j).ToString().Trim();
                        }
                        arRows.Add(string.Join(" ", arValues));
                    }
                }
            }
            return arRows;
        }

        private List<string> InOutRows(long lFromCardID, long lToCardID)
        {
            // Ordering by card, date and time keeps the returned list in a fixed order for the
            // exact-sequence assertions.
            return Query("SELECT CardID, [Date], [Time], InOutType, ReaderType, DeviceName, ReadCounter FROM tblInOutData WHERE CardID >= @From AND CardID <= @To ORDER BY CardID, [Date], [Time]",
                "@From", lFromCardID, "@To", lToCardID);
        }

        private List<string> PurseRows(long lFromCardID, long lToCardID)
        {
            // Change and Decimal come out as two columns, so an amount such as 5.25 reads back as
            // "5 25".
            return Query("SELECT CardID, [Date], [Time], Change, [Decimal], ReaderType, DeviceName, ReadCounter FROM tblElectronicPurseData WHERE CardID >= @From AND CardID <= @To ORDER BY CardID, [Date], [Time]",
                "@From", lFromCardID, "@To", lToCardID);
        }

        private void AddCredit(long lCardID, long lCredit, short nCreditDecimal)
        {
            // Electronic-purse imports need a credit row for the card; without one the row is
            // reported as not found.
            Query("INSERT INTO tblElectronicPurseCredit (CardID, Credit, CreditDecimal, PasswordNeeded, FingerPrintNeeded) VALUES (@CardID, @Credit, @CreditDecimal, 0, 0)",
                "@CardID", lCardID, "@Credit", lCredit, "@CreditDecimal", nCreditDecimal);
        }
        #endregion

        #region CImportData
        [Fact]
        public void ImportInOut_StoresRowsAfterHeaderWithMappingAndStepLog()
        {
            // Three lines, the first a header; the second line's device name has spaces around it,
            // which the trimmed read-back ignores.
            CImportDataTemplate oTemplate = ImportTemplate(EDataType.InOutData,
                "CardID,Date,Time,InOutType,ReaderType,DeviceName\r\n" +
                "710001,2024/03/20,08:01:15,IN,1, Gate A \r\n" +
                "710002,2024/03/20,17:30:02,out,3,Gate B",
                "Comma", "{CR}{LF}", "CardID", "Date", "Time", "InOutType", "ReaderType", "DeviceName");
            oTemplate.bFirstRowHasColumnNames = true;
            // Turns on the step log that ImportTemplate disables, so the step log file below gets
            // written.
            oTemplate.bTextFileReadOptionsLogTaskSteps = true;
            CImportDataTemplate.SFieldMapping sIn = new CImportDataTemplate.SFieldMapping();
            // The mappings are matched ignoring case: "IN" is changed by the "in" mapping and
            // "out" by the "OUT" mapping, both ending as the numbers 1 and 2.
            sIn.sColumnName = "InOutType"; sIn.sOldValue = "in"; sIn.sNewValue = "1";
            CImportDataTemplate.SFieldMapping sOut = new CImportDataTemplate.SFieldMapping();
            sOut.sColumnName = "InOutType"; sOut.sOldValue = "OUT"; sOut.sNewValue = "2";
            oTemplate.arFieldMapping.Add(sIn);
            oTemplate.arFieldMapping.Add(sOut);

            CEventLog oLog = Import(oTemplate);

            Assert.True(oLog.bDone);
            Assert.Empty(oLog.Problems());
            // The header row is still reported as a message, its fields joined by ", ".
            Assert.Contains("message CardID, Date, Time, InOutType, ReaderType, DeviceName", oLog.arLines);
            // Dates are stored as six-digit year, month, day numbers and times as HHMMSS numbers,
            // so 08:01:15 becomes 80115 with its leading zero lost. New rows get ReadCounter 0.
            Assert.Equal(new string[] { "710001 240320 80115 1 1 Gate A 0", "710002 240320 173002 2 3 Gate B 0" }, InOutRows(710001, 710002));
            string sStepLog = File.ReadAllText(Path.Combine(sFolder, "source__Task__Steps.txt"));
            // The count is of lines in the file, so the header is included in the 3.
            Assert.Contains("Number of records to import: 3", sStepLog);
            Assert.Contains("Skip first row which marked as Column Names. The row is: CardID, Date, Time, InOutType, ReaderType, DeviceName", sStepLog);
        }

        [Fact]
        public void ImportInOut_LogsAndSkipsBadAndRepeatedLines()
        {
            // Each of the first three lines fails one check: a month of 13, a minute of 75, and
            // four columns where six are checked. The last two lines share card, date and time and
            // differ only in InOutType.
            CImportDataTemplate oTemplate = ImportTemplate(EDataType.InOutData,
                "711001,2024/13/20,08:00:00,1,1,Gate\n" +
                "711002,2024/03/20,08:75:00,1,1,Gate\n" +
                "711003,2024/03/20,08:00:00,1\n" +
                "711004,2024/03/20,08:00:00,1,1,Gate\n" +
                "711004,2024/03/20,08:00:00,2,1,Gate\n",
                "Comma", "{LF}", "CardID", "Date", "Time", "InOutType", "ReaderType", "DeviceName");

            CEventLog oLog = Import(oTemplate);

            Assert.True(oLog.bDone);
            // Problems come in line order; bad lines are errors, while the repeat of card, date
            // and time is only a warning, and the run still finishes with true.
            Assert.Equal(new string[]
            {
                "error message_invalid_date_format | 711001, 2024/13/20, 08:00:00, 1, 1, Gate",
                "error message_invalid_time_format | 711002, 2024/03/20, 08:75:00, 1, 1, Gate",
                "error message_invalid_column_count | 711003, 2024/03/20, 08:00:00, 1",
                "warning message_this_record_already_exist | 711004, 2024/03/20, 08:00:00, 2, 1, Gate"
            }, oLog.Problems());
            // Only the first 711004 line is stored; the later one with a different InOutType does
            // not replace it.
            Assert.Equal(new string[] { "711004 240320 80000 1 1 Gate 0" }, InOutRows(711001, 711004));
        }

        [Fact]
        public void ImportInOut_StopsWhenTheDatabaseCannotBeReached()
        {
            // A listener opened and closed again leaves a port that refuses connections.
            TcpListener oListener = new TcpListener(IPAddress.Loopback, 0);
            oListener.Start();
            int nPort = ((IPEndPoint)oListener.LocalEndpoint).Port;
            oListener.Stop();
            CImportDataTemplate oTemplate = ImportTemplate(EDataType.InOutData,
                "712001,2024/03/20,08:00:00\n712002,2024/03/20,09:00:00\n",
                "Comma", "{LF}", "CardID", "Date", "Time");
            CImportData oImport = new CImportData();
            // Connect Timeout=2 bounds how long the failed connection attempt holds up the test.
            oImport.ConnectionString = "Data Source=127.0.0.1," + nPort + ";Initial Catalog=dbDataCenter;User ID=sa;Password=sa;Connect Timeout=2;";
            CEventLog oLog = new CEventLog(oImport);

            oImport.DoImportDataFromTextFile(oTemplate);

            // The failed connection stops the run at the first row; it is no duplicate record.
            Assert.False(oLog.bDone);
            Assert.StartsWith("error System.Data.SqlClient.SqlException", Assert.Single(oLog.Problems()));
        }

        [Fact]
        public void ImportInOut_ReadsPersianDatesSuppressedSeparatorsAndHexCardIDs()
        {
            // Tab separated; the date is Persian 1403/01/01 (Gregorian 2024/03/20) without its
            // separators, the time HHMM without seconds, and the card number hexadecimal.
            CImportDataTemplate oTemplate = ImportTemplate(EDataType.InOutData,
                "B1001\t14030101\t0830\t1\n" +
                "B1002\t14030102\t2359\t2\n",
                "Tab", "{LF}", "CardID", "Date", "Time", "InOutType");
            // A Persian calendar date with its separators suppressed, and an HH:MM time, also
            // without its separator.
            oTemplate.bDateTypePersian = true;
            oTemplate.bSuppressDateSeparator = true;
            oTemplate.sTimeFormat = "HH:MM";
            oTemplate.bSuppressTimeSeparator = true;
            // The card-number item is read out of arItems, given the "HEX(" padding that makes its
            // text read as hexadecimal, and stored back into arItems.
            CImportDataTemplate.SItems sCardID = (CImportDataTemplate.SItems)oTemplate.arItems[0];
            sCardID.sPadding = "HEX(";
            oTemplate.arItems[0] = sCardID;

            CEventLog oLog = Import(oTemplate);

            Assert.True(oLog.bDone);
            Assert.Empty(oLog.Problems());
            // B1001 hexadecimal is 11×65536 + 4096 + 1 = 724993. ReaderType, absent from the file,
            // reads back as 0, and the empty DeviceName leaves two spaces between the fields
            // around it.
            Assert.Equal(new string[] { "724993 240320 83000 1 0  0", "724994 240321 235900 2 0  0" }, InOutRows(724993, 724994));
        }

        [Fact]
        public void ImportElectronicPurse_StoresSignedAmountsAndUpdatesCredit()
        {
            // Starts card 730001 with credit 10.0, which the two lines then change.
            AddCredit(730001, 10, 0);
            CImportDataTemplate oTemplate = ImportTemplate(EDataType.ElectronicPurseData,
                "730001;2024-03-20;10:00:00;5.25;2;Shop\r\n" +
                "730001;2024-03-20;11:00:00;-3.50;2;Shop\r\n",
                "Semicolon", "{CR}{LF}", "CardID", "Date", "Time", "Change", "Decimal", "ReaderType", "DeviceName");
            // The '-' of the date is no sign of the amount.
            oTemplate.sDateFormat = "YYYY-MM-DD";
            oTemplate.sDateSeparator = "-";

            CEventLog oLog = Import(oTemplate);

            Assert.True(oLog.bDone);
            Assert.Empty(oLog.Problems());
            // The amount is split at its decimal point into Change and Decimal, and a negative
            // amount puts the sign on both parts: -3.50 becomes -3 and -50.
            Assert.Equal(new string[] { "730001 240320 100000 5 25 2 Shop 0", "730001 240320 110000 -3 -50 2 Shop 0" }, PurseRows(730001, 730001));
            // 10.00 + 5.25 - 3.50 = 11.75, held as 11 and 75.
            Assert.Equal(new string[] { "11 75" }, Query("SELECT Credit, CreditDecimal FROM tblElectronicPurseCredit WHERE CardID = @CardID", "@CardID", 730001L));
        }

        [Fact]
        public void ImportElectronicPurse_ReportsRepeatedUnknownAndOverdrawnLines()
        {
            // Credit 1.00 for card 731001; card 731002 is never given a credit row.
            AddCredit(731001, 1, 0);
            CImportDataTemplate oTemplate = ImportTemplate(EDataType.ElectronicPurseData,
                "731001,2024/03/21,10:00:00,0.50,2,Shop\n" +
                "731001,2024/03/21,10:00:00,0.50,2,Shop\n" +
                "731002,2024/03/21,10:05:00,1.00,2,Shop\n" +
                "731001,2024/03/21,10:10:00,-2.00,2,Shop\n",
                "Comma", "{LF}", "CardID", "Date", "Time", "Change", "Decimal", "ReaderType", "DeviceName");

            CEventLog oLog = Import(oTemplate);

            Assert.True(oLog.bDone);
            // The repeated line is only a warning. Card 731002 has no credit row, and -2.00 would
            // take the 1.50 credit below zero, so both are errors. The messages show the amount
            // already split, with 1.00 as "1, 00" and -2.00 as "-2, -00".
            Assert.Equal(new string[]
            {
                "warning message_this_record_already_exist | 731001, 2024/03/21, 10:00:00, 0, 50, 2, Shop",
                "error message_card_id_not_found_on_credit_table | 731002, 2024/03/21, 10:05:00, 1, 00, 2, Shop",
                "error message_can_not_update_credit_table | 731001, 2024/03/21, 10:10:00, -2, -00, 2, Shop"
            }, oLog.Problems());
            // Only the first 0.50 line is stored; the repeat, the unknown card and the refused
            // debit leave no purse rows.
            Assert.Equal(new string[] { "731001 240321 100000 0 50 2 Shop 0" }, PurseRows(731001, 731002));
            // 1.00 + 0.50 = 1.50; the refused -2.00 leaves the credit as it was.
            Assert.Equal(new string[] { "1 50" }, Query("SELECT Credit, CreditDecimal FROM tblElectronicPurseCredit WHERE CardID = @CardID", "@CardID", 731001L));
        }
        #endregion

        #region CExportData
        [Fact]
        public void ExportInOut_WritesUnmarkedRowsWithHeaderAndQualifiersThenMarksThem()
        {
            string sInsert = "INSERT INTO tblInOutData (CardID, [Date], [Time], InOutType, ReaderType, DeviceName, ReadCounter) VALUES (@CardID, @Date, @Time, @InOutType, 1, @DeviceName, @ReadCounter)";
            // ReadCounter 0: the 0x04 mask bit is clear, so this row is due for export.
            Query(sInsert, "@CardID", 720001L, "@Date", 240320, "@Time", 80115, "@InOutType", (byte)1, "@DeviceName", "Gate A", "@ReadCounter", (byte)0);
            // A date number with fewer than six digits, to show the export padding the missing
            // leading zero; ReadCounter 2 has other bits set but not 0x04.
            Query(sInsert, "@CardID", 720002L, "@Date", 50321, "@Time", 90000, "@InOutType", (byte)2, "@DeviceName", "Gate B", "@ReadCounter", (byte)2);
            // ReadCounter 4 already has the 0x04 bit set, so this row matches the filter but is
            // not written.
            Query(sInsert, "@CardID", 720003L, "@Date", 240322, "@Time", 100000, "@InOutType", (byte)1, "@DeviceName", "Gate C", "@ReadCounter", (byte)4);
            // Excluded by the DeviceName filter, so neither written nor marked.
            Query(sInsert, "@CardID", 720004L, "@Date", 240322, "@Time", 100500, "@InOutType", (byte)1, "@DeviceName", "Gate D's", "@ReadCounter", (byte)0);
            // The filter's values go to the database as they are typed, quote and all.
            CExportDataTemplate oTemplate = ExportTemplate(EDataType.InOutData,
                new string[] { "", "CardID", ">=", "720001", "AND", "CardID", "<=", "720004", "AND", "DeviceName", "<>", "Gate D's" },
                "Vertical Bar", "{CR}{LF}", "CardID", "Date", "Time", "InOutType", "ReaderType", "DeviceName");
            // ReaderType is not checked, so it is neither written nor named in the header.
            CExportDataTemplate.SItems sReaderType = (CExportDataTemplate.SItems)oTemplate.arItems[4];
            sReaderType.bChecked = false;
            oTemplate.arItems[4] = sReaderType;
            oTemplate.nSourceCheckedItems--;
            oTemplate.bFirstRowHasColumnNames = true;
            // Every written value, header names included, is wrapped in double quotes.
            oTemplate.sFieldQualifier = "Double Quote {\"}";
            oTemplate.sDateFormat = "DD-MM-YY";
            oTemplate.sDateSeparator = "-";
            // Rows whose ReadCounter has this bit clear are written, and the bit is then set on
            // each written row.
            oTemplate.byExportFlagMask = 0x04;
            CExportDataTemplate.SFieldMapping sOut = new CExportDataTemplate.SFieldMapping();
            // Export mappings run the other way from import ones: the stored value 2 is written as
            // OUT.
            sOut.sColumnName = "InOutType"; sOut.sOldValue = "2"; sOut.sNewValue = "OUT";
            oTemplate.arFieldMapping.Add(sOut);

            CEventLog oLog = Export(oTemplate);

            Assert.True(oLog.bDone);
            Assert.Empty(oLog.Problems());
            // 240320 is written day first as 20-03-24 and 50321 as 21-03-05; time 80115 regains
            // its zero as 08:01:15. The unchecked ReaderType is absent, and every line, including
            // the last, ends with the row delimiter.
            Assert.Equal(
                "\"CardID\"|\"Date\"|\"Time\"|\"InOutType\"|\"DeviceName\"\r\n" +
                "\"720001\"|\"20-03-24\"|\"08:01:15\"|\"1\"|\"Gate A\"\r\n" +
                "\"720002\"|\"21-03-05\"|\"09:00:00\"|\"OUT\"|\"Gate B\"\r\n",
                File.ReadAllText(oTemplate.sDestinationFileName));
            // Written rows get the mask ORed in: 0 | 4 = 4 and 2 | 4 = 6. Row 720003 already had 4
            // and row 720004 was filtered out, so both are unchanged.
            Assert.Equal(new string[] { "720001 4", "720002 6", "720003 4", "720004 0" },
                Query("SELECT CardID, ReadCounter FROM tblInOutData WHERE CardID >= @From AND CardID <= @To ORDER BY CardID", "@From", 720001L, "@To", 720004L));
        }

        [Fact]
        public void ExportElectronicPurse_WritesPersianDatesAndMarksRows()
        {
            string sInsert = "INSERT INTO tblElectronicPurseData (CardID, [Date], [Time], Change, [Decimal], ReaderType, DeviceName, ReadCounter) VALUES (@CardID, @Date, @Time, @Change, @Decimal, 2, N'Shop', 0)";
            Query(sInsert, "@CardID", 740001L, "@Date", 240320, "@Time", 120000, "@Change", 5L, "@Decimal", (short)25);
            Query(sInsert, "@CardID", 740002L, "@Date", 250101, "@Time", 73000, "@Change", -3L, "@Decimal", (short)-50);
            CExportDataTemplate oTemplate = ExportTemplate(EDataType.ElectronicPurseData, new string[] { "", "CardID", ">=", "740001", "AND", "CardID", "<=", "740002" },
                "Tab", "{LF}", "CardID", "Date", "Time", "Change", "Decimal");
            oTemplate.bDateTypePersian = true;
            oTemplate.sTimeFormat = "HH:MM";
            // With mask 0x01 both rows, stored with ReadCounter 0, are due for export and then
            // marked.
            oTemplate.byExportFlagMask = 0x01;

            CEventLog oLog = Export(oTemplate);

            Assert.True(oLog.bDone);
            // No header or qualifier here, since neither is set. HH:MM drops the seconds, so 73000
            // is written as 07:30, and negative amounts keep their sign in both columns.
            Assert.Equal("740001\t1403/01/01\t12:00\t5\t25\n740002\t1403/10/12\t07:30\t-3\t-50\n", File.ReadAllText(oTemplate.sDestinationFileName));
            // 0 | 1 = 1 on both exported rows.
            Assert.Equal(new string[] { "740001 1", "740002 1" },
                Query("SELECT CardID, ReadCounter FROM tblElectronicPurseData WHERE CardID >= @From AND CardID <= @To ORDER BY CardID", "@From", 740001L, "@To", 740002L));
        }
        #endregion

        #region CSQLConsole
        [Fact]
        public void SqlConsoleWrite_AddsItsLine()
        {
            // A fresh Guid in the Source makes the WHERE clause match only the line this test
            // writes.
            string sSource = "DataCenterTests" + Guid.NewGuid().ToString("N");

            new CSQLConsole(sConnectionString).Write(sSource, "Line from the test");

            Assert.Equal(new string[] { "Line from the test" }, Query("SELECT Message FROM tblConsole WHERE Source = @Source", "@Source", sSource));
        }
        #endregion
    }
}
