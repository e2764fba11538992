/*
 * Runs three library tasks against a local SQL Server in order: a text-file import, an export of
 * the imported rows, and one console log line. All three use the same connection string, built
 * from the port. Import and export report only through events: their handlers print each message,
 * and the TaskDone handlers store the completion flag in locals. Those locals are read as soon as
 * the Do... calls return, so a TaskDone raised after that point would not count. The exit code is
 * 0 only when both tasks reported completion; the console write has no effect on it.
 */
using System;
using System.Configuration;
using System.IO;
using MivaBex;

namespace MivaBexExample
{
    /// <summary>
    /// The library's example: imports InOut.txt into dbDataCenter through CImportData, exports the
    /// rows not yet exported to InOut_Export.txt through CExportData, and writes a console line
    /// through CSQLConsole, printing what the events report.
    /// Usage: mono MivaBexExample.exe [port]; the port defaults to App.config's SqlServerPort.
    /// </summary>
    static class Program
    {
        #region Main
        static int Main(string[] args)
        {
            string sPort = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["SqlServerPort"];
            string sConnectionString = "Data Source=127.0.0.1," + sPort + ";Initial Catalog=dbDataCenter;User ID=sa;Password=sa;";
            // The input and output files sit next to the executable, whatever the current
            // directory is.
            string sFolder = AppDomain.CurrentDomain.BaseDirectory;
            // These flags change only inside the TaskDone handlers, so they stay false if TaskDone
            // is never raised.
            bool bImportDone = false;
            bool bExportDone = false;

            // Import: a header row, then CardID, Date, Time, InOutType (IN/OUT mapped to 1/2),
            // ReaderType and DeviceName, comma separated, one row per line.
            CImportDataTemplate oImportTemplate = new CImportDataTemplate();
            oImportTemplate.enDestination = EDataType.InOutData;
            oImportTemplate.sSourceFileName = Path.Combine(sFolder, "InOut.txt");
            oImportTemplate.bTextFileReadOptionsLogTaskSteps = false;
            oImportTemplate.bFirstRowHasColumnNames = true;
            // Delimiters are given by name ("Comma", "{LF}") rather than as the characters
            // themselves; the export template below does the same with "Semicolon".
            oImportTemplate.sColumnDelimiter = "Comma";
            oImportTemplate.sRowDelimiter = "{LF}";
            // nSourceCheckedItems is raised once per added checked item, so after the loop it
            // equals arItems' six entries; the two must stay in step when columns are added or
            // removed.
            foreach (string sColumn in new string[] { "CardID", "Date", "Time", "InOutType", "ReaderType", "DeviceName" })
            {
                CImportDataTemplate.SItems sItems = new CImportDataTemplate.SItems();
                sItems.bChecked = true;
                sItems.sText = sColumn;
                sItems.sCaption = sColumn;
                sItems.sPadding = "";
                oImportTemplate.arItems.Add(sItems);
                oImportTemplate.nSourceCheckedItems++;
            }
            // The arguments are column, value found in the file, value stored. A row whose
            // InOutType is OUT is therefore written with 2.
            oImportTemplate.arFieldMapping.Add(ImportMapping("InOutType", "IN", "1"));
            oImportTemplate.arFieldMapping.Add(ImportMapping("InOutType", "OUT", "2"));

            CImportData oImport = new CImportData();
            oImport.ConnectionString = sConnectionString;
            // Handlers are attached before DoImportDataFromTextFile so that events raised during
            // the call get printed; attaching them afterwards would miss those events.
            oImport.Progress1Message += delegate (string sMessage) { Console.WriteLine("import: " + sMessage); };
            oImport.LogMessage += delegate (string sMessage) { Console.WriteLine("import:   " + sMessage); };
            oImport.LogWarning += delegate (string sMessage) { Console.WriteLine("import: warning " + sMessage); };
            oImport.LogError += delegate (string sMessage) { Console.WriteLine("import: error " + sMessage); };
            oImport.TaskDone += delegate (bool bCompleted) { bImportDone = bCompleted; Console.WriteLine("import: done " + bCompleted); };
            // A failed import does not stop the run: the export still goes ahead, and the failure
            // shows only in the exit code.
            oImport.DoImportDataFromTextFile(oImportTemplate);

            // Export: the rows whose ReadCounter lacks flag 1, semicolon separated with Persian
            // dates; each exported row gets flag 1, so a second run exports only new rows.
            CExportDataTemplate oExportTemplate = new CExportDataTemplate();
            oExportTemplate.enSource = EDataType.InOutData;
            oExportTemplate.sDestinationFileName = Path.Combine(sFolder, "InOut_Export.txt");
            oExportTemplate.sColumnDelimiter = "Semicolon";
            oExportTemplate.sRowDelimiter = "{LF}";
            oExportTemplate.bDateTypePersian = true;
            oExportTemplate.byExportFlagMask = 0x01;
            // Only five columns are exported: ReaderType is imported but left out, so
            // nSourceCheckedItems ends at 5.
            foreach (string sColumn in new string[] { "CardID", "Date", "Time", "InOutType", "DeviceName" })
            {
                CExportDataTemplate.SItems sItems = new CExportDataTemplate.SItems();
                sItems.bChecked = true;
                sItems.sText = sColumn;
                sItems.sCaption = sColumn;
                sItems.sPadding = "";
                oExportTemplate.arItems.Add(sItems);
                oExportTemplate.nSourceCheckedItems++;
            }

            CExportData oExport = new CExportData();
            oExport.ConnectionString = sConnectionString;
            oExport.Progress1Message += delegate (string sMessage) { Console.WriteLine("export: " + sMessage); };
            oExport.LogMessage += delegate (string sMessage) { Console.WriteLine("export:   " + sMessage); };
            oExport.LogWarning += delegate (string sMessage) { Console.WriteLine("export: warning " + sMessage); };
            oExport.LogError += delegate (string sMessage) { Console.WriteLine("export: error " + sMessage); };
            oExport.TaskDone += delegate (bool bCompleted) { bExportDone = bCompleted; Console.WriteLine("export: done " + bCompleted); };
            oExport.DoExportDataToTextFile(oExportTemplate);
            // The file is printed only after a completed export, so ReadAllText does not run on a
            // file that the export did not finish.
            if (bExportDone)
            {
                Console.WriteLine("export: " + oExportTemplate.sDestinationFileName + ":");
                Console.Write(File.ReadAllText(oExportTemplate.sDestinationFileName));
            }

            // Console: one line into tblConsole (CSQLConsole reports nothing, even on failure).
            new CSQLConsole(sConnectionString).Write("MivaBexExample", "Import and export finished.");
            // This line is printed unconditionally, because the console write gives no result to
            // check.
            Console.WriteLine("console: line written through sp_Console_Write;1");

            // Example: import completed and export not gives exit code 1.
            return bImportDone && bExportDone ? 0 : 1;
        }
        #endregion

        #region private methods
        /// <summary>
        /// Packs one value replacement for a named column into the template's mapping type, so each
        /// mapping above takes a single call.
        /// </summary>
        private static CImportDataTemplate.SFieldMapping ImportMapping(string sColumnName, string sOldValue, string sNewValue)
        {
            CImportDataTemplate.SFieldMapping sFieldMapping = new CImportDataTemplate.SFieldMapping();
            sFieldMapping.sColumnName = sColumnName;
            sFieldMapping.sOldValue = sOldValue;
            sFieldMapping.sNewValue = sNewValue;
            return sFieldMapping;
        }
        #endregion
    }
}
